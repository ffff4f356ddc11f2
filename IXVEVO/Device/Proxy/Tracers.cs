/*
 * Prints every SOAP request and reply that a WCF service dispatches to the console.
 * ConsoleMessageTracing is an attribute that can serve as a service or endpoint behavior. When WCF
 * applies it, it adds a ConsoleMessageTracer to each endpoint's dispatch runtime. The tracer
 * buffers each message, writes one copy between banners and hands WCF a fresh copy, because a WCF
 * Message can be read only once.
 */
using IXVEVO.Common.Utils;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Collections.ObjectModel;
using System;

namespace IXVEVO.Device.Proxy
{
    // Service Behaviour to log data to console
    public class ConsoleMessageTracing : Attribute, IEndpointBehavior, IServiceBehavior
    {
        #region IClientMessageInspector Members
        /// <summary>
        /// Client channels get no inspector; only the service (dispatch) side is traced.
        /// </summary>
        void IEndpointBehavior.ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            //Do nothing in this sample
        }
        #endregion

        #region IDispatchMessageInspector Members

        void IEndpointBehavior.ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // Used when the behavior is attached to one endpoint. Each endpoint gets its own
            // tracer.
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new ConsoleMessageTracer());
        }

        /// <summary>
        /// Used when the behavior applies to the whole service, e.g. as an attribute on the service
        /// class, and covers every endpoint of every channel dispatcher. An endpoint that also has
        /// the behavior added directly gets two tracers and prints each message twice.
        /// </summary>
        void IServiceBehavior.ApplyDispatchBehavior(ServiceDescription desc, ServiceHostBase host)
        {
            // Enumerate all endpoints
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                foreach (EndpointDispatcher ep in dispatcher.Endpoints)
                {
                    ep.DispatchRuntime.MessageInspectors.Add(new ConsoleMessageTracer());
                }
            }
        }
        #endregion
        #region IEndpointBehavior Members

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
            // do nothing in this sample
        }

        public void Validate(ServiceEndpoint endpoint)
        {
            // do nothing in this sample
        }

        #endregion

        #region IServiceBehavior Members

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
            // do nothing in this sample
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // do nothing in this sample
        }

        #endregion
    }

    // The Dispatcher that traces the incoming and the out going messages
    public class ConsoleMessageTracer : IDispatchMessageInspector
    {
        /// <summary>
        /// Builds two messages from the buffer: one is printed, and the other is returned. Callers
        /// must replace their reference with the returned message, because the original was
        /// consumed by buffering.
        /// </summary>
        private Message TraceMessage(MessageBuffer buffer)
        {
            Message msg = buffer.CreateMessage();
            
            Console.WriteLine("=============================== Begin Log ================================");
            Console.WriteLine("\n{0}\n", msg);
            Console.WriteLine("=============================== End Log ================================");

            return buffer.CreateMessage();
        }

        #region IDispatchMessageInspector Members
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            if (request != null)
            {
                // Int32.MaxValue as the buffer limit means the whole message is held in memory
                // whatever its size. The ref reassignment gives WCF a readable copy.
                request = TraceMessage(request.CreateBufferedCopy(Int32.MaxValue));
            }
            
            // The returned value becomes the correlation state passed to BeforeSendReply, which
            // ignores it.
            return request;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply == null)
            {
                return;
            }
            
            try
            {
                if (reply != null)
                {
                    // Failures while buffering or printing are written to the console and
                    // swallowed, so tracing does not stop the reply.
                    reply = TraceMessage(reply.CreateBufferedCopy(Int32.MaxValue));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception at ConsoleMessageTracing.BeforeSendReply: {0}", ex.Message);
            }
        }
        #endregion

      
    }
}
