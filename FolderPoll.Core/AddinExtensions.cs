/*
 * Builds the caption and the yes/no prompt text for a dialog that offers to apply a default Folder
 * Poll configuration when an add-in is detected. The question picks a version label for each known
 * add-in value and falls back to the enum member's name for any other value.
 */
namespace FolderPoll.Core
{
    public static class AddinExtensions
    {
        /// <summary>
        /// The add-in argument is ignored, so every add-in gets the same caption.
        /// </summary>
        public static string GetMessageBoxTitle(this Addin addin)
        {
            return "Kaleido Integration";
        }
        public static string GetMessageBoxQuestion(this Addin addin)
        {
            switch (addin)
            {
                // Both of these values share the "Kaleido 2.0" label.
                case Addin.Kaleido20NormeRexAnalysis:
                case Addin.KaleidoWorkout:
                    return GetKaleidoMessageBoxQuestion("Kaleido 2.0");
                case Addin.Kaleido30NormeRexAnalysis:
                    return GetKaleidoMessageBoxQuestion("Kaleido 3.0");
                case Addin.Kaleido40NormeRexAnalysis:
                    return GetKaleidoMessageBoxQuestion("Kaleido 4.0");
                case Addin.Kaleido41NormeRexAnalysis:
                    return GetKaleidoMessageBoxQuestion("Kaleido 4.1");
                default:
                    // Values without a mapped label use their enum name, e.g. "KaleidoXyz software
                    // detected. …".
                    return GetKaleidoMessageBoxQuestion(addin.ToString());
            }
        }
        private static string GetKaleidoMessageBoxQuestion(string version)
        {
            // The version label appears twice, once in each sentence.
            return $"{version} software detected. Would you like to apply the default {version} Folder Poll configuration?";
        }
    }
}
