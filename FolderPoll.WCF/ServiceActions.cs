/*
 * Client-side helpers that call the folder polling service over a local named pipe.
 * ServiceFunction builds a new channel factory on each call and runs the caller's function on a
 * channel. If anything throws, it logs the exception and returns onError's result or default. It
 * then tries to close the factory. ServiceAction wraps ServiceFunction for calls that return
 * nothing.
 */
using System;
using System.ServiceModel;
using FolderPoll.Core;
using JetBrains.Annotations;
using NormeRex.Common;

namespace FolderPoll.WCF
{
	public static class ServiceActions
	{
		private static readonly string _svcUri = "net.pipe://localhost/FolderPollService/service";

		private static ChannelFactory<IFolderPollContract> GetFactory()
		{
			return new ChannelFactory<IFolderPollContract>(new NetNamedPipeBinding(), _svcUri);
		}

		public static T ServiceFunction<T>([NotNull] Func<IFolderPollContract, T> func, Func<Exception, T> onError = null)
		{
			ChannelFactory<IFolderPollContract> factory = null;
			try
			{
				factory = GetFactory();
				var contract = factory.CreateChannel();
				return func(contract);
			}
			catch (Exception ex)
			{
				Logger.Write.Error("Failed to execute the service request.", ex);
				// With no onError, a failure returns default(T), so a bool query such as
				// GetIsServiceRunning gives false.
				return onError is null ? default(T) : onError(ex);
			}
			finally
			{
				SafeChannelClose(factory);
			}
		}

		public static void ServiceAction(Action<IFolderPollContract> action, Action<Exception> onError = null)
		{
			ServiceFunction(c =>
			{
				action(c);
				return true;
			}, ex =>
			{
				onError?.Invoke(ex);
				return false;
			});
		}

		private static void SafeChannelClose(ChannelFactory factory)
		{
			try
			{
				factory.Close();
			}
			catch (CommunicationObjectFaultedException ex)
			{
				Logger.Write.Warn("Aborted communication between the parties.", ex);
			}
			catch (Exception ex)
			{
				Logger.Write.Error("Failed to close the channel for unknown reason.", ex);
			}
		}

		public static ServiceStatus GetServiceStatus(this IFolderPollContract contract)
		{
			return contract.GetIsServiceRunning()
				? ServiceStatus.Running
				: ServiceStatus.Stopped;
		}
	}
}
