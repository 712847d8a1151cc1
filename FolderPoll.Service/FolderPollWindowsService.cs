/*
 * Hosts the folder-polling contract as a WCF named-pipe service and drives its lifecycle as a
 * Windows service. The constructor builds the dependency container, resolves the log writer,
 * licensing manager and disk manager, sets up the log from the XML config, registers the contract
 * and creates the host. Start must follow construction: it validates the license, opens the
 * endpoint, then finds the config file and passes its path to the contract's Init. Stop asks the
 * contract to shut down. WriteLog sends each message both to the local log writer and to the
 * shared service logger.
 */
using System;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using FolderPoll.Core;
using FolderPoll.WCF;
using NormeRex.Desktop.Licensing.Common;
using Unity;
using Unity.Lifetime;
using Unity.Wcf;

namespace FolderPoll.WindowsService
{
  public class FolderPollWindowsService
  {
    #region fields

    /// <summary>
    /// Base address of the host; EndpointUri appends "service" to it to form the endpoint address.
    /// </summary>
    private const string ServiceHostUri = "net.pipe://localhost/FolderPollService/";

    private readonly FolderPollContainer _container;

    private readonly UnityServiceHost _serviceHost;
    private readonly ILogWriter _logWriter;
    private readonly ILicensingManager _licensingManager;
    private readonly IDiskOperationsManager _operationsManager;

    #endregion fields

    #region constructors

    public FolderPollWindowsService()
    {
      try
      {
        _container = new FolderPollContainer();

        _logWriter = _container.Resolve<ILogWriter>();

        _licensingManager = _container.Resolve<ILicensingManager>();

        _operationsManager = _container.Resolve<IDiskOperationsManager>();

        // Runs after the three resolves because it reads the config through the disk manager and
        // then initializes the log writer; its own failures are logged and swallowed, so
        // construction goes on.
        InitializeConfigLogger();

        WriteLog(string.Format("The service host URI: {0}", ServiceHostUri));

        // Both the interface and the concrete type get container-controlled lifetime, so repeated
        // resolves of either key return one instance for the life of the container; the host below
        // resolves FolderPollContract from this container.
        _container.RegisterType<IFolderPollContract, FolderPollContract>(new ContainerControlledLifetimeManager());
        _container.RegisterType<FolderPollContract>(new ContainerControlledLifetimeManager());

        //Unity
        _serviceHost = new UnityServiceHost(_container, typeof(FolderPollContract), 
          new Uri(ServiceHostUri));

        WriteLog(string.Format("Opened web service host at {0}", ServiceHostUri));
      }
      catch (Exception e)
      {
        // LogWriter may be null here if resolving it threw, hence the null-conditional call; the
        // rethrow makes construction fail for the caller.
        LogWriter?.WriteLog("Folder Poll Windows Service failed to start due to an error: " + e);
        ServiceLogger.Write.Fatal("Folder Poll Windows Service failed to start due to an error: ", e);
        throw;
      }
    }

    #endregion constructors

    #region properties

    private static string EndpointUri
    {
      // Appends "service" to the base address, giving the pipe address the endpoint listens on.
      get { return ServiceHostUri + "service"; }
    }

    private ILogWriter LogWriter
    {
      get { return _logWriter; }
    }

    private ILicensingManager LicensingManager
    {
      get { return _licensingManager; }
    }

    private IDiskOperationsManager OperationsManager
    {
      get { return _operationsManager; }
    }

    #endregion properties

    #region methods

    public void Start()
    {
      WriteLog("Folder Poll service is initializing...");

      string error;
      if (TryValidateLicense(out error))
        WriteLog("License is validated and confirmed.");

      // Start aborts whenever an error text is set, which is checked separately from the return
      // value; when both license checks fail, the text comes from the last check tried, with the
      // prefix added by TryValidateLicense.
      if (!string.IsNullOrEmpty(error))
      {
        WriteLog(error + @" Service will not be started.");
        throw new Exception(@"The service could not be started: " + error);
      }

      string configError;

      try
      {
        // The endpoint is added just before Open and uses the named-pipe binding with default
        // settings; any failure is logged and rethrown wrapped, with the original kept as the
        // inner exception.
        _serviceHost.AddServiceEndpoint(typeof(IFolderPollContract), new NetNamedPipeBinding(), EndpointUri);
        _serviceHost.Open();
      }
      catch (Exception serviceEx)
      {        
        LogWriter.WriteLog(string.Format("Failed to start the service. {0}", serviceEx));
        throw new Exception(@"The service could not be started: " + serviceEx.Message, serviceEx);
      }

      WriteLog(@"Opened service endpoint " + EndpointUri);
      WriteLog(@"Windows service was started.");

      // The config is looked up only after the host is open, so a missing file leaves the endpoint
      // open but the contract uninitialized.
      var configPath = GetConfigFilePath(out configError);

      // if the first operation fails, log what happened into a local log file, don't initialize service, and get stopped
      if (configPath != null)
        InitService(configPath);
      else
      {
        LogWriter.WriteLog(configError);
        ServiceLogger.Write.Warn(configError);
      }
    }

    public void Stop()
    {
      // The first delegate calls Shutdown on the contract and logs; the second writes whatever
      // exception it is given to both logs without rethrowing it.
      ServiceActions.ServiceAction(contract =>
                                   {
                                     contract.Shutdown();
                                     WriteLog(@"Polling service was stopped");                                     
                                   },
                                   exception =>
                                   {
                                     LogWriter.WriteLog(@"Windows service failed to stop due to an error: " + exception);
                                     ServiceLogger.Write.Error("Polling service failed to stop due to an error.", exception);
                                   });
    }

    private void InitService(string configFilePath)
    {
      // Same pattern as Stop, with Init receiving the config path resolved in Start.
      ServiceActions.ServiceAction(contract =>
                                   {
                                     contract.Init(configFilePath);
                                     WriteLog(@"Polling service was initialized.");
                                   },
                                   exception =>
                                   {
                                     LogWriter.WriteLog(@"Windows service failed to initialize due to an error: " + exception);
                                     ServiceLogger.Write.Error("Polling service failed to initialize due to an error.", exception);
                                   });
    }

    private void InitializeConfigLogger()
    {
      try
      {
        string error;
        string path = GetConfigFilePath(out error);
        // Both errors become exceptions so that the single catch below reports them, and
        // LogWriter.Init is skipped.
        if (!string.IsNullOrEmpty(error))
          throw new Exception(error);

        FolderPoll.Core.FolderPoll config = OperationsManager.DeserializeFolderPollFromFile(path, out error);
        if (!string.IsNullOrEmpty(error))
          throw new Exception(error);

        // Points the log writer at the log file path and the Log setting taken from the
        // deserialized config.
        LogWriter.Init(config.LogFilePath, config.Log, true);
        WriteLog("Configuration logger initialized.");
      }
      catch (Exception exception)
      {
        ServiceLogger.Write.Error("Failed to initialize the configuration logger.", exception);
      }
    }

    private bool TryValidateLicense(out string error)
    {
      ErrorType errorType;      
      // The bundled license is tried first; thanks to the short-circuit ||, the folder-poll
      // license is checked only if that fails, and that check then overwrites error.
      bool serviceLicenseValidated = LicensingManager.TryValidateBundledLicense(null, false, out errorType, out error) ||
        LicensingManager.TryValidateFolderPollLicense(null, false, out error);
      
      if(!serviceLicenseValidated)
        error = "License validation was unsuccessful: " + error;

      return serviceLicenseValidated;
    }

    private string GetConfigFilePath(out string error)
    {
      error = null;

      string entryAssemblyLocation = Assembly.GetEntryAssembly().Location;

      // Looks next to the entry executable, e.g. an exe in \Svc gives \Svc\serviceConfig.xml; an
      // empty directory and a missing file both return null with the same error text.
      string currentAssemblyPath = Path.GetDirectoryName(entryAssemblyLocation);
      if (!string.IsNullOrEmpty(currentAssemblyPath))
      {
        const string configName = "serviceConfig.xml";
        string configPath = Path.Combine(currentAssemblyPath, configName);
        WriteLog("Resolved config file path: " + configPath);
        if (File.Exists(configPath))
        {
          return configPath;
        }
      }

      error = "Service config file was not found.";
      return null;
    }

    private void WriteLog(string message)
    {
      LogWriter.WriteLog(message);
      // Routine messages use Info level; failure paths call Warn, Error or Fatal directly.
      ServiceLogger.Write.Info(message);
    }

    #endregion methods
  }
}    
