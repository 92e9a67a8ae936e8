// Stand-in for .NET Framework's System.ServiceModel.Web.WebFaultException, which Mono's
// System.ServiceModel.Web runtime assembly lacks: compiled into the program in its place, and
// turned into an HTTP status by MonoWebHttpAttribute.
using System.Net;

namespace System.ServiceModel.Web
{
    public class WebFaultException : FaultException
    {
        public WebFaultException(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }
}
