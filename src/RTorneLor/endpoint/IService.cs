/*
 * Declares the R operations the web host serves, each one a JSON POST whose URI template is the
 * operation name. The body wraps the arguments by parameter name, for example
 * {"varName":"x","arrayDoubleList":[1.5,2.5],"token":...}, and the reply is the bare JSON result.
 * Every operation takes the token as its last parameter, and the tests expect a wrong token to
 * give 403 Forbidden and an R error to give 400 with the message in a response header. MonoWebHttp
 * on each operation installs the formatter that reads such multi-field bodies and the handler that
 * turns a WebFaultException into its status code. IEndpoint extends this contract with close.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace RTorneLor.endpoint
{
    /// <summary>
    /// Web contract of the R operations: each one is posted as JSON to &lt;base&gt;/&lt;operationName&gt;
    /// with its parameters wrapped by name, and answers with the bare JSON result.
    /// </summary>
    [ServiceContract]
    public interface IService
    {
        /// <summary>
        /// The expression is evaluated in R and the reply is its value as doubles: after
        /// setDoubleVector has put [1.5,2.5] in x, the expression x*2 answers [3,5].
        /// </summary>
        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "getDoubleVector", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<double> getDoubleVector(string expresion, string token);

        /// <summary>
        /// The JSON field names must equal these parameter names, here varName, arrayDoubleList and
        /// token, because the formatter matches body fields to parameters by name.
        /// </summary>
        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "setDoubleVector", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void setDoubleVector(string varName, List<double> arrayDoubleList, string token);

        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "getIntVector", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<int> getIntVector(string expresion, string token);

        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "setIntVector", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void setIntVector(string varName, List<int> arrayInt, string token);

        /// <summary>
        /// In the tests, a name bound nowhere gives 400, with the RException header reading "R
        /// could not find var: " followed by the name.
        /// </summary>
        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "getStringVarByName", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        string getStringVarByName(string varName, string token);

        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "getStringVector", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<string> getStringVector(string expresion, string token);

        /// <summary>
        /// Strings travel as JSON strings, so apostrophes and escaped quotes survive the round trip
        /// to R and back unchanged.
        /// </summary>
        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "setStringVector", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void setStringVector(string varName, List<string> arrayString, string token);

        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "setStringVar", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void setStringVar(string varName, string value, string token);

        /// <summary>
        /// The code may hold several statements, such as z &lt;- 6; z &lt;- z + 1, and the tests
        /// expect all of them to run in order. An R error gives 400 with an RException header, and
        /// a parse error gives 400 with a CException header.
        /// </summary>
        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "evaluateNoResult", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void evaluateNoResult(string code, string token);

        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "evalExpresionForDoubleResult", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        double evalExpresionForDoubleResult(string expresion, string token);

        /// <summary>
        /// The reply is a bare JSON number; for example, length(letters) answers 26.
        /// </summary>
        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "evalExpresionForIntResult", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        int evalExpresionForIntResult(string expresion, string token);

        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "evalExpresionForBoolResult", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        bool evalExpresionForBoolResult(string expresion, string token);

        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "evalExpresionForStringResult", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        string evalExpresionForStringResult(string expresion, string token);

        /// <summary>
        /// Despite its name, varName carries R code: with b set to [true,false], the tests send !b
        /// and get [false,true].
        /// </summary>
        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "getBooleanVector", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        List<bool> getBooleanVector(string varName, string token);

        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "setBooleanVector", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void setBooleanVector(string varName, List<bool> arrayBoolean, string token);

        /// <summary>
        /// The file runs in the R session, so its assignments stay visible to later calls such as
        /// getStringVarByName.
        /// </summary>
        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "setSource", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void setSource(string fileName, string token);

        /// <summary>
        /// The reply is a JSON string in which each / is escaped as \/, so a path /tmp/x comes back
        /// as "\/tmp\/x".
        /// </summary>
        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "getWorkingDirectory", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        string getWorkingDirectory(string token);

        [OperationContract, MonoWebHttp]
        [WebInvoke(Method = "POST", UriTemplate = "setWorkingDirectory", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void setWorkingDirectory(string directory, string token);
    }
}
