// Stand-in for Unity.Wcf (not served here): a ServiceHost whose service instances are resolved from a Unity container.
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Unity;

namespace Unity.Wcf
{
    public class UnityServiceHost : ServiceHost
    {
        public UnityServiceHost(IUnityContainer container, Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
            this.Description.Behaviors.Add(new UnityServiceBehavior(container ?? throw new ArgumentNullException(nameof(container))));
        }

        private class UnityServiceBehavior : IServiceBehavior, IInstanceProvider
        {
            private readonly IUnityContainer _container;
            private Type _serviceType;

            public UnityServiceBehavior(IUnityContainer container)
            {
                _container = container;
            }

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                _serviceType = serviceDescription.ServiceType;
                foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
                {
                    foreach (var endpointDispatcher in channelDispatcher.Endpoints)
                    {
                        endpointDispatcher.DispatchRuntime.InstanceProvider = this;
                    }
                }
            }

            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
                Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
            {
            }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
            }

            public object GetInstance(InstanceContext instanceContext) => _container.Resolve(_serviceType);

            public object GetInstance(InstanceContext instanceContext, Message message) => GetInstance(instanceContext);

            public void ReleaseInstance(InstanceContext instanceContext, object instance)
            {
            }
        }
    }
}
