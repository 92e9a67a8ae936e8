using System.ServiceModel;
using System.ServiceModel.Web;

namespace RTorneLor.endpoint
{
    /// <summary>
    /// The contract the web host serves: every R operation of IService plus close.
    /// </summary>
    [ServiceContract]
    public interface IEndpoint : IService
    {
        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "close", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void close(string token);
    }
}
