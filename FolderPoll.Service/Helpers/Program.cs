/*
 * Entry point that hands the service lifecycle to Topshelf: it constructs a
 * FolderPollWindowsService, maps Topshelf start and stop to Start and Stop, and runs it as
 * LocalSystem under the name FolderPollService.
 */
using System;
using FolderPoll.WindowsService;
using Topshelf;

namespace Helpers
{
  internal static class ServiceBootstrap
  {
    static void Main(string[] args)
    {   
            HostFactory.Run(configurator =>
            {   
                configurator.Service<FolderPollWindowsService>(service =>
                {
                    service.ConstructUsing(settings => new FolderPollWindowsService());
                    service.WhenStarted(instance => instance.Start());
                    service.WhenStopped(instance => instance.Stop());
                    // Start is given 10 seconds and stop 5.
                    configurator.SetStartTimeout(TimeSpan.FromSeconds(10));
                    configurator.SetStopTimeout(TimeSpan.FromSeconds(5));
                });
                configurator.RunAsLocalSystem();
                configurator.SetServiceName("FolderPollService");
            }
        );
    }
  }
}
