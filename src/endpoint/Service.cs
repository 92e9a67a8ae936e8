/*
 * Web service front end for an R engine. Every operation first checks the caller's token with
 * Security.grantAccess and, on rejection, throws a WebFaultException with HTTP 403 Forbidden
 * before any engine work runs. Accepted calls pass their arguments unchanged, token included, to
 * the RApi owned by the service instance, which does the evaluation and variable transfer. Getters
 * return the engine's result as lists or scalars and setters return nothing. close ends the whole
 * host process instead of calling the engine.
 */
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Collections.Generic;
using RTorneLor.rengine;
using RTorneLor.endpoint;
using System.Net;
using System;
using RTorneLor.helper;
using log4net;
using System.Security.AccessControl;

namespace endpoint
{
    /// <summary>
    /// Allowed lets the service run whether or not ASP.NET compatibility mode is switched on by the
    /// host.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class Service : IEndpoint, IService
    {
        /// <summary>
        /// Created once per Service instance in the constructor and used by every operation of that
        /// instance.
        /// </summary>
        private RApi rApi;
        public Service() { this.rApi = new RApi(); }

        /// <summary>
        /// Evaluates through rApi and returns the result as a list of doubles; the token is checked
        /// here and then passed on again.
        /// </summary>
        public List<double> getDoubleVector(string expresion, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            return rApi.getDoubleVector(expresion, token);
        }

        /// <summary>
        /// Assigns the list to the named engine variable; the list is handed over exactly as
        /// received.
        /// </summary>
        public void setDoubleVector(string varName, List<double> arrayDoubleList, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            rApi.setDoubleVector(varName, arrayDoubleList, token);
        }

        public List<int> getIntVector(string expresion, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            return rApi.getIntVector(expresion, token);
        }

        public void setIntVector(string varName, List<int> arrayInt, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            rApi.setIntVector(varName, arrayInt, token);

        }

        /// <summary>
        /// Looks a variable up by name instead of evaluating an expression, unlike the vector
        /// getters.
        /// </summary>
        public string getStringVarByName(string varName, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            return rApi.getStringVarByName(varName, token);
        }

        public List<string> getStringVector(string expresion, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            return rApi.getStringVector(expresion, token);
        }

        public void setStringVector(string varName, List<string> arrayString, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            rApi.setStringVector(varName, arrayString, token);
        }

        public void setStringVar(string varName, string value, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            rApi.setStringVar(varName, value, token);
        }

        /// <summary>
        /// Runs the code text in the engine and returns nothing, for statements needed only for
        /// their effects.
        /// </summary>
        public void evaluateNoResult(string code, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            rApi.evaluateNoResult(code, token);
        }

        /// <summary>
        /// The evalExpresionFor methods differ only in the scalar type that rApi is asked to
        /// return.
        /// </summary>
        public double evalExpresionForDoubleResult(string expresion, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            return rApi.evalExpresionForDoubleResult(expresion, token);
        }

        public int evalExpresionForIntResult(string expresion, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            return rApi.evalExpresionForIntResult(expresion, token);
        }

        public bool evalExpresionForBoolResult(string expresion, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            return rApi.evalExpresionForBoolResult(expresion, token);
        }

        public string evalExpresionForStringResult(string expresion, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            return rApi.evalExpresionForStringResult(expresion, token);
        }

        /// <summary>
        /// Takes a variable name, not an expression, although it mirrors the other vector getters.
        /// </summary>
        public List<bool> getBooleanVector(string varName, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            return rApi.getBooleanVector(varName, token);
        }

        public void setBooleanVector(string varName, List<bool> arrayBoolean, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            rApi.setBooleanVector(varName, arrayBoolean, token);
        }

        /// <summary>
        /// Hands the file name to rApi unchecked; how the file is located and read is left to rApi.
        /// </summary>
        public void setSource(string fileName, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            rApi.setSource(fileName, token);
        }

        public string getWorkingDirectory(string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            return rApi.getWorkingDirectory(token);
        }

        /// <summary>
        /// Shuts down the host after the token check; Environment.Exit never returns, so the caller
        /// gets no normal reply.
        /// </summary>
        public void close(string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            // Uses exit code 1, the same code as a rejected start-up token, so the two cases look
            // alike to whatever launched the process.
            System.Environment.Exit(1);
        }

        /// <summary>
        /// Passes the directory to rApi; getWorkingDirectory reads the value back through the same
        /// instance.
        /// </summary>
        public void setWorkingDirectory(string directory, string token)
        {
            if (!Security.grantAccess(token)) throw new WebFaultException(HttpStatusCode.Forbidden);
            rApi.setWorkingDirectory(directory, token);
        }
    }
}
