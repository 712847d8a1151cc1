// Stand-in for the maker's licensing library (NormeRex.Desktop.Licensing.Common).
// The licence manager below always refuses: no key, setting or date makes it pass.
namespace NormeRex.Desktop.Licensing.Common
{
    /// <summary>Why a licence was refused.</summary>
    public enum ErrorType
    {
        None,
        NotFound,
        Invalid,
        Expired
    }

    /// <summary>Validates and shows the product licences.</summary>
    public interface ILicensingManager
    {
        bool IsBundledLicense { get; }

        bool HasFeatures { get; }

        bool HasEnhancedSecurityFeature { get; }

        bool TryValidateBundledLicense(object owner, bool showUi, out ErrorType errorType, out string error);

        bool TryValidateFolderPollLicense(object owner, bool showUi, out string error);

        bool ActivateFolderPollLicense(object owner);

        void ShowCurrentLicenseDetails(object owner, out bool shutdown);
    }

    /// <summary>The licence stand-in: it finds no licence, so every check fails.</summary>
    public class UnlicensedLicensingManager : ILicensingManager
    {
        private const string NoLicense = "No valid license was found on this machine.";

        public bool IsBundledLicense => false;

        public bool HasFeatures => false;

        public bool HasEnhancedSecurityFeature => false;

        public bool TryValidateBundledLicense(object owner, bool showUi, out ErrorType errorType, out string error)
        {
            errorType = ErrorType.NotFound;
            error = NoLicense;
            return false;
        }

        public bool TryValidateFolderPollLicense(object owner, bool showUi, out string error)
        {
            error = NoLicense;
            return false;
        }

        public bool ActivateFolderPollLicense(object owner) => false;

        public void ShowCurrentLicenseDetails(object owner, out bool shutdown)
        {
            shutdown = false;
        }
    }
}
