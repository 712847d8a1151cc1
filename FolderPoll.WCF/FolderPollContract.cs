/*
 * Runs the folder polling service on the host side of the service contract. Init disposes any
 * earlier service, saves the config path in RegistrySettings, resolves a new FolderPollService
 * from the container and initializes it, then starts polling unless the saved state says stopped.
 * Run and Stop save the wanted state before acting, so the next Init brings it back. After
 * Shutdown or Dispose, Run and Stop only log an error until Init is called again.
 */
using System;
using FolderPoll.Core;
using JetBrains.Annotations;
using NormeRex.Common;
using Unity;

namespace FolderPoll.WCF
{
	public class FolderPollContract : IFolderPollContract, IDisposable
	{
		private readonly IUnityContainer _container;
		private FolderPollService _service;

		public FolderPollContract([NotNull] IUnityContainer container)
		{
			if (container is null)
				throw new ArgumentNullException(nameof(container));

			_container = container;
			// Moves up one level only, to the parent container when there is one.
			if (_container.Parent != null)
				_container = _container.Parent;
		}

		public void Init(string configFilePath)
		{
			Shutdown();

			RegistrySettings.ConfigPath = configFilePath;
			_service = _container.Resolve<FolderPollService>();
			_service.Init(configFilePath);

			// When no state has been saved yet, Init starts polling.
			if (RegistrySettings.ServiceState ?? true)
				Run();

			RegistrySettings.ServiceState = GetIsServiceRunning();
		}

		public void Run()
		{
			if (_service is null)
			{
				EventLogger.Write.Error("Attempt to run service before it was initialized.");
				return;
			}

			// Already polling, so it returns without changing the saved state.
			if (GetIsServiceRunning())
				return;

			RegistrySettings.ServiceState = true;
			_service.Run();
		}

		public void Stop()
		{
			if (_service is null)
			{
				EventLogger.Write.Error("Attempt to stop service before it was initialized.");
				return;
			}

			RegistrySettings.ServiceState = false;
			_service.Stop();
		}

		public void Shutdown()
		{
			Dispose();
		}

		public bool GetIsServiceRunning()
		{
			return _service?.IsPolling ?? false;
		}

		public string GetConfigFilePath()
		{
			return RegistrySettings.ConfigPath;
		}

		public ValidationResult ValidateFolderAccess(ImpersonationSettings settings, string folderPath)
		{
			return settings.ValidateFolderAccess(folderPath);
		}

		public void Dispose()
		{
			_service?.Dispose();
			_service = null;
		}
	}
}
