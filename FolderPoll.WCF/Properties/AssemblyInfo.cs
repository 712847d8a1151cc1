using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using FolderPoll.Support;

#region Auto-generated

[assembly: AssemblyTitle("FolderPollWCF")]
[assembly: AssemblyDescription("FolderPollWCF")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("10.3.242.907")]
[assembly: AssemblyFileVersion("10.0.98.15")]
[assembly: AssemblyCopyright("Copyright ©  2019")]
[assembly: FolderPoll.Support.AssemblyInfo("21-Sep-2019 12:38")]
#endregion
