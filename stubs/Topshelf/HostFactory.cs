// Stand-in for Topshelf (not served here): HostFactory.Run runs the configured service as a console host.
// It constructs the service and calls WhenStarted, runs until Ctrl+C or the end of standard input, then calls
// WhenStopped. A start that throws is reported and ends the host with a failure exit code.
using System;
using System.Threading;

namespace Topshelf
{
    public enum TopshelfExitCode
    {
        Ok = 0,
        AbnormalExit = 1
    }

    /// <summary>What the service's constructor is given.</summary>
    public class HostSettings
    {
        public string ServiceName { get; internal set; }
    }

    /// <summary>Configures how a service of type <typeparamref name="T" /> is created, started and stopped.</summary>
    public class ServiceConfigurator<T>
    {
        internal Func<HostSettings, T> Factory { get; private set; }

        internal Action<T> Start { get; private set; }

        internal Action<T> Stop { get; private set; }

        public void ConstructUsing(Func<HostSettings, T> factory) => this.Factory = factory;

        public void WhenStarted(Action<T> start) => this.Start = start;

        public void WhenStopped(Action<T> stop) => this.Stop = stop;
    }

    /// <summary>Configures the host.</summary>
    public class HostConfigurator
    {
        internal HostSettings Settings { get; } = new HostSettings();

        internal Func<TopshelfExitCode> Runner { get; private set; }

        public void Service<T>(Action<ServiceConfigurator<T>> configure)
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            this.Runner = () => Run(service);
        }

        public void SetServiceName(string name) => this.Settings.ServiceName = name;

        public void SetStartTimeout(TimeSpan timeout)
        {
        }

        public void SetStopTimeout(TimeSpan timeout)
        {
        }

        public void RunAsLocalSystem()
        {
        }

        private TopshelfExitCode Run<T>(ServiceConfigurator<T> service)
        {
            T instance;
            try
            {
                instance = service.Factory(this.Settings);
                service.Start?.Invoke(instance);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"The {this.Settings.ServiceName} service failed to start: {e.Message}");
                return TopshelfExitCode.AbnormalExit;
            }

            Console.WriteLine($"The {this.Settings.ServiceName} service is running; press Ctrl+C or close standard input to stop it.");
            using (var stop = new ManualResetEvent(false))
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                new Thread(() =>
                {
                    while (Console.In.Read() >= 0)
                    {
                    }
                    stop.Set();
                }) { IsBackground = true }.Start();
                stop.WaitOne();
            }

            service.Stop?.Invoke(instance);
            Console.WriteLine($"The {this.Settings.ServiceName} service stopped.");
            return TopshelfExitCode.Ok;
        }
    }

    public static class HostFactory
    {
        /// <summary>Runs the configured service and sets the process exit code from the result.</summary>
        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfigurator();
            configure(configurator);
            var exitCode = configurator.Runner?.Invoke() ?? TopshelfExitCode.AbnormalExit;
            Environment.ExitCode = (int)exitCode;
            return exitCode;
        }
    }
}
