/*
 * Runs startup for the folder poll manager window. It resolves services from the Unity container,
 * shows a splash window and checks or activates a license, shutting down if that fails. It may
 * then offer a preconfigured poll set, chosen by which Kaleido version is installed, before
 * swapping the splash for the manager window. A two-second timer signals a wait handle that
 * OnStartup waits on, so the splash stays up for a short minimum time. IsClosing is raised both on
 * normal exit and after a fatal unhandled exception.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using FolderPoll.Core;
using FolderPoll.Manager.Data;
using FolderPoll.Manager.Utility;
using GalaSoft.MvvmLight.Threading;
using log4net;
using NormeRex.Common;
using NormeRex.Desktop.Licensing.Common;
using Unity;

namespace CastHelpers
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    internal partial class App : Application
    {
        /// <summary>
        /// Raised on a thread-pool thread; ElapsedEvent stops it after its first tick and signals
        /// m_WaitHandle.
        /// </summary>
        private readonly System.Timers.Timer m_Timer = new System.Timers.Timer(2000);

        public ApplicationService PollService;

        public FolderPollConfiguration Configuration;

        public ILicensingManager LicensingManager;

        private MainWindow m_ManagerWindow;

        static App()
        {
            // The static constructor runs once before any App member is used, so the MvvmLight
            // dispatcher helper is set up before any view model needs it.
            DispatcherHelper.Initialize();
        }

        /// <summary>
        /// Must be assigned before OnStartup runs, because every service is resolved from it there.
        /// </summary>
        public Unity.IUnityContainer Container { get; set; }

        public bool IsClosing { get; private set; } = false;

        /// <summary>
        /// Starts unsignaled and stays signaled once Set, even if nobody is waiting yet.
        /// </summary>
        private readonly AutoResetEvent m_WaitHandle = new AutoResetEvent(false);

        protected override void OnStartup(StartupEventArgs e)
        {
            PollService = Container.Resolve<ApplicationService>();

            Configuration = Container.Resolve<FolderPollConfiguration>();

            LicensingManager = Container.Resolve<ILicensingManager>();

            SplashWindow loadingWindow = new SplashWindow();

            //Show loading window
            loadingWindow.Show();

            // The splash becomes MainWindow so that the license dialogs and the configuration
            // question have an owner window.
            MainWindow = loadingWindow;

            m_Timer.Elapsed += ElapsedEvent;

            m_Timer.Start();

            // On failure the app returns before the manager window or configuration offer is
            // created.
            if (!CheckLicense(LicensingManager))
            {
                Shutdown();
                return;
            }

            OfferDefaultConfiguration();

            m_ManagerWindow = new MainWindow {DataContext = Container.Resolve<PollServicesViewModel>() };

            MainWindow = m_ManagerWindow;

            // Blocks for at most two seconds. Because the timer started before the license check,
            // a slow check or activation may already have set the handle, and then this returns at
            // once.
            m_WaitHandle.WaitOne(2000);

            m_ManagerWindow.Show();

            // If the app is not in the foreground, the new window flashes three times to draw
            // attention.
            if (!ApplicationHelper.GetIsApplicationInForeground())
            {
                ApplicationHelper.FlashWindow(m_ManagerWindow, 3);
            }

            loadingWindow.Close();

            NormeRex.ContextSensitiveHelper.HelpContext.Instance.InjectContext(()=> NormeRex.ContextSensitiveHelper.HelpContext.FromFile(@"Help\Folder Poll User's Guide.chm").Invoke());
        }

        private void OfferDefaultConfiguration()
        {
            // A null result means there is nothing to offer, so no question is asked.
            Addin? kaleidoVersion = LoadPollConfigurations(Configuration);

            if (kaleidoVersion != null)
            {
                Addin addin = kaleidoVersion.Value;

                MessageBoxResult result = MessageBox.Show(
                    MainWindow, addin.GetMessageBoxQuestion(), addin.GetMessageBoxTitle(),
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                if (result == MessageBoxResult.Yes)
                {
                    LoadDefaultPollConfiguration(addin);
                }
            }
        }

        /// <summary>
        /// An existing configuration always wins. Otherwise versions are tried from newest to
        /// oldest, each needing the analysis app and data root. For example, with 4.0 and 3.0 both
        /// installed and configured, Kaleido40 is chosen. 2.0 without that setup yields the workout
        /// addin only if its variables are initialized.
        /// </summary>
        private Addin? LoadPollConfigurations(FolderPollConfiguration configuration)
        {
            Addin? kaleidoVersion;

            // config found
            if (configuration.Exists)
            {
                kaleidoVersion = null;
            }

            //if kaleido version 4.1
            else if (KaleidoUtility.IsKaleido41Installed() && IsAnalysisAppAndDataRootConfigured())
            {
                kaleidoVersion = Addin.Kaleido41NormeRexAnalysis;
            }

            //if kaleido version 4.0
            else if (KaleidoUtility.IsKaleido40Installed() && IsAnalysisAppAndDataRootConfigured())
            {
                kaleidoVersion = Addin.Kaleido40NormeRexAnalysis;
            }

            //if kaleido version 3.0
            else if (KaleidoUtility.IsKaleido30Installed() && IsAnalysisAppAndDataRootConfigured())
            {
                kaleidoVersion = Addin.Kaleido30NormeRexAnalysis;
            }

            //if kaleido version 2.0
            else if (KaleidoUtility.IsKaleido20Installed() && IsAnalysisAppAndDataRootConfigured())
            {
                kaleidoVersion = Addin.Kaleido20NormeRexAnalysis;
            }
            else if (KaleidoUtility.IsKaleido20Installed() && !IsAnalysisAppAndDataRootConfigured())
            {
                // If 2.0 is installed but normerex not set
                if (WorkOutVariables.IsInitialized)
                {
                    kaleidoVersion = Addin.KaleidoWorkout;
                }
                else
                {
                    kaleidoVersion = null;
                }
            }
            else
            {
                kaleidoVersion = null;
            }

            return kaleidoVersion;
        }

        private static bool IsAnalysisAppAndDataRootConfigured()
        {
            return File.Exists(NormeRexDesktopVariables.AnalysisAppPath) && NormeRexDesktopVariables.IsDataRootConfigured;
        }

        private void LoadDefaultPollConfiguration(Addin addin)
        {
            try
            {
                Logger.Write.InfoFormat("Applying default Kaleido Folder Poll configuration...");

                // The polls are committed before the service starts, so a freshly started service
                // sees them.
                var polls = PreconfiguredPolls.Get(addin);

                foreach (var poll in polls)
                {
                    Configuration.AddPoll(poll);
                }

                Configuration.SubmitChanges();

                if (PollService.GetCurrentServiceStatus() == ServiceStatus.Stopped)
                {
                    PollService.StartService(); //Start service process 
                }

                PollService.UpdateFileWatchers(Configuration.Path); //update file watchers after service loaded.
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so the manager still opens, possibly with
                // only some polls added.
                Logger.Write.Error("Unhandled exception occured while loading kaleido xml config.", ex);
            }

        }

        private void ElapsedEvent(object sender, ElapsedEventArgs e)
        {
            // Stopping here limits the timer to one tick, since it would otherwise fire every two
            // seconds.
            m_Timer.Stop();
            m_WaitHandle.Set();
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Write.Fatal("Application unhandled exception occured.", e.Exception);

            var message = "An internal error occured while processing the operation. Please contact support for more information:\n" + e.Exception;

            MessageBox.Show(MainWindow, message, "Folder Poll", MessageBoxButton.OK, MessageBoxImage.Hand);

            // Marking the exception handled stops the default crash, but the app still shuts down
            // after showing the full exception text.
            e.Handled = true;

            IsClosing = true;

            Shutdown();
        }

        /// <summary>
        /// The bundled license is tried first, then the folder poll license. Only when both fail is
        /// the splash hidden and activation offered. Only an activation result equal to true lets
        /// startup continue.
        /// </summary>
        private bool CheckLicense(ILicensingManager licensing)
        {
            //Check bundled first (analysis or notifications)
	        if (licensing.TryValidateBundledLicense(MainWindow, true, out _, out _))
	        {
		        return true;
	        }

	        //Check folder poll license
	        if (licensing.TryValidateFolderPollLicense(MainWindow, true, out _))
	        {
		        return true;
	        }

	        //Hide splashscreen before showing license dialog
	        MainWindow?.Hide();

	        var hasActivated = licensing.ActivateFolderPollLicense(MainWindow);

	        if (hasActivated == true)
	        {
		        MainWindow?.Show();
	        }

	        //Close the attempted "show" of this application if not done initially.
	        return hasActivated == true;
        }

        private void App_OnExit(object sender, ExitEventArgs e)
        {
            // Marks shutdown on a normal exit, matching the fatal-error path.
            IsClosing = true;
        }
    }
}
