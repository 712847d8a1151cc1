/*
 * Service contract listing the calls a client can make to the folder polling host, from lifecycle
 * control to status and folder access checks.
 */
using NormeRex.Common;
using System.ServiceModel;

namespace FolderPoll.WCF
{
	[ServiceContract]
	public interface IFolderPollContract
	{
		[OperationContract]void Init(string configFilePath);
		[OperationContract] void Run();
		[OperationContract] void Stop();
		[OperationContract] void Shutdown();
		[OperationContract] bool GetIsServiceRunning();
		[OperationContract] string GetConfigFilePath();
		[OperationContract] ValidationResult ValidateFolderAccess(ImpersonationSettings settings, string folderPath);
	}
}
