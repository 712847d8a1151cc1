namespace FolderPoll.WindowsService
{
  using System.ComponentModel;
  using System.Configuration.Install;
  using System.ServiceProcess;

  partial class ProjectInstaller
  {
    #region fields

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private ServiceProcessInstaller FolderPollServiceProcessInstaller;
    private ServiceInstaller FolderPollServiceInstaller;

    #endregion fields

    #region methods

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.FolderPollServiceProcessInstaller = new ServiceProcessInstaller();
      this.FolderPollServiceInstaller = new ServiceInstaller();
      // 
      // FolderPollServiceProcessInstaller
      // 
      this.FolderPollServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
      this.FolderPollServiceProcessInstaller.Password = null;
      this.FolderPollServiceProcessInstaller.Username = null;
      // 
      // FolderPollServiceInstaller
      // 
      this.FolderPollServiceInstaller.ServiceName = "FolderPollWindowsService";
      this.FolderPollServiceInstaller.StartType = ServiceStartMode.Automatic;
      // 
      // ProjectInstaller
      // 
      Installers.AddRange(new Installer[]{FolderPollServiceProcessInstaller, FolderPollServiceInstaller});
    }

    #endregion methods
  }
}
