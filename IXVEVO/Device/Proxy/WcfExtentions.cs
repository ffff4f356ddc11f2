/*
 * Adds a ConsoleMessageTracer message inspector on the dispatch side. As a service behavior it
 * covers every endpoint of the host; as an endpoint behavior it covers one endpoint. Every other
 * behavior hook is left empty.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.Collections.ObjectModel;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace IXVEVO.Device.Proxy
{
    class WcfExtentions : Attribute, IServiceBehavior, IEndpointBehavior
    {
        #region IServiceBehavior Members

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {

        }

        /// <summary>
        /// Runs as the host opens. It walks each channel dispatcher and each of its endpoint
        /// dispatchers, giving every endpoint its own tracer instance.
        /// </summary>
        void IServiceBehavior.ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher cDispatcher in serviceHostBase.ChannelDispatchers)
            {
                foreach (EndpointDispatcher eDispatcher in cDispatcher.Endpoints)
                {
                    eDispatcher.DispatchRuntime.MessageInspectors.Add(new ConsoleMessageTracer());
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
        #endregion
        #region IEndpointBehavior Members

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
           
            
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
          
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            
            // Only this endpoint's dispatcher gets a tracer; client-side use adds nothing, because
            // ApplyClientBehavior is empty.
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new ConsoleMessageTracer());
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
        #endregion
    }
   
}
