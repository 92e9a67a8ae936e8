// Stand-in for what Mono's WebHttpBehavior lacks on the server side: it reads a wrapped JSON
// request of several parameters ({"a":…,"b":…}), which Mono's formatter fails on, and answers a
// WebFaultException with its HTTP status and the response headers set before it was thrown.
using System.Linq;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace System.ServiceModel.Web
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoWebHttpAttribute : Attribute, IOperationBehavior, IErrorHandler
    {
        public void ApplyDispatchBehavior(OperationDescription operation, DispatchOperation dispatch)
        {
            dispatch.Formatter = new WrappedJsonRequestFormatter(operation, dispatch.Formatter);
            var handlers = dispatch.Parent.ChannelDispatcher.ErrorHandlers;
            if (!handlers.Any(handler => handler is MonoWebHttpAttribute))
                handlers.Add(this);
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            WebFaultException webFault = error as WebFaultException;
            if (webFault == null)
                return;
            HttpResponseMessageProperty response = new HttpResponseMessageProperty { StatusCode = webFault.StatusCode };
            if (WebOperationContext.Current != null)
                response.Headers.Add(WebOperationContext.Current.OutgoingResponse.Headers);
            fault = Message.CreateMessage(version, null);
            fault.Properties.Add(HttpResponseMessageProperty.Name, response);
        }

        public bool HandleError(Exception error)
        {
            return error is WebFaultException;
        }

        public void AddBindingParameters(OperationDescription operation, BindingParameterCollection parameters) { }

        public void ApplyClientBehavior(OperationDescription operation, ClientOperation client) { }

        public void Validate(OperationDescription operation) { }

        private class WrappedJsonRequestFormatter : IDispatchMessageFormatter
        {
            private readonly OperationDescription operation;
            private readonly IDispatchMessageFormatter inner;

            public WrappedJsonRequestFormatter(OperationDescription operation, IDispatchMessageFormatter inner)
            {
                this.operation = operation;
                this.inner = inner;
            }

            public void DeserializeRequest(Message message, object[] parameters)
            {
                OperationContext.Current.Extensions.Add(new WebOperationContext(OperationContext.Current));
                if (message.IsEmpty)
                    return;
                // Only the body is read: values named in a URI template or query string are not
                // bound to parameters, unlike WebHttpBehavior in .NET Framework.
                MessagePartDescriptionCollection parts = operation.Messages[0].Body.Parts;
                var reader = message.GetReaderAtBodyContents();
                reader.ReadStartElement("root");
                while (reader.IsStartElement())
                {
                    MessagePartDescription part = parts.FirstOrDefault(p => p.Name == reader.LocalName);
                    if (part == null)
                        reader.Skip();
                    else
                        parameters[parts.IndexOf(part)] = new DataContractJsonSerializer(part.Type, part.Name).ReadObject(reader, false);
                }
            }

            public Message SerializeReply(MessageVersion version, object[] parameters, object result)
            {
                return inner.SerializeReply(version, parameters, result);
            }
        }
    }
}
