/*
 * Install tools find this installer through RunInstaller(true); the constructor calls
 * InitializeComponent, which sets the LocalSystem account and automatic start, and Dispose
 * releases the component container.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace FolderPoll.WindowsService
{
  [RunInstaller(true)]
  public partial class ProjectInstaller : Installer
  {
    #region constructors

    public ProjectInstaller()
    {
      InitializeComponent();
    }

    #endregion constructors

    #region methods

    private void InstallerOnBeforeInstall(object sender, InstallEventArgs e)
    {
    }

    private void InstallerOnAfterInstall(object sender, InstallEventArgs e)
    {
    }

    protected override void Dispose(bool disposing)
    {
      // Components are released only on explicit disposal, not from a finalizer.
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #endregion methods
  }
}
