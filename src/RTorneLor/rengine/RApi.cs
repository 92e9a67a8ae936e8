/*
 * Exposes an embedded R session to web service calls. Each getter wraps the caller's R expression
 * so that its value lands in the global .evalexpressionreturn and any error in .myErrorMessage,
 * then reads those globals back and converts them into .NET lists or scalars. Each setter builds
 * an R vector from the request and binds it to a name. All methods share the one REngine held by
 * the RCore singleton, so variables set by one call stay visible to later calls. Failures come
 * back as HTTP 400, with R error text in an RException response header and .NET exception text in
 * a CException header.
 */
using log4net;
using RDotNet;
using RTorneLor.helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel.Web;


namespace RTorneLor.rengine
{
    partial class RApi : endpoint.IService
    {
        /// <summary>
        /// Set once from RCore's single instance, so every RApi object drives the same R session
        /// and sees the variables left by earlier calls.
        /// </summary>
        private RCore rCore=null;


        public RApi()
        {
            rCore = RCore.GetInstance();
        }

        /// <summary>
        /// Evaluates the expression in the eval wrapper and returns all elements of the result
        /// after AsNumeric; for 'c(1, 2.5)' the list is [1, 2.5].
        /// </summary>
        public List<double> getDoubleVector(string expresion, string token)
        {
            CharacterVector errorMessage = null;
            string exception = "";
            NumericVector resultEvaluate = null;
            WebOperationContext ctx = WebOperationContext.Current;
            try
            {
                // Presets the error global before running. The wrapper resets it to NULL only once
                // its tryCatch actually starts, so if the wrapped code never runs, the check below
                // still finds this text and reports it.
                rCore.Engine.Evaluate(Constant.R_ERROR + "='Syntaxis error'");
                // The wrapper first sets .evalexpressionreturn to NULL, so a value left by an
                // earlier request cannot be mistaken for this result.
                rCore.Engine.Evaluate(RExceptor.addExceptionEval(expresion));
                resultEvaluate = rCore.Engine.GetSymbol(Constant.EVAL_VAR).AsNumeric();
                // The code takes a null here as no R error; otherwise element 0 of the converted
                // error becomes the RException header text.
                errorMessage = rCore.Engine.GetSymbol(Constant.R_ERROR).AsCharacter();
                if (errorMessage != null || resultEvaluate == null)
                {
                    exception = errorMessage[0];
                    ctx.OutgoingResponse.Headers.Add("RException", exception);
                    // This fault is caught by the handler below, which rethrows a fresh 400
                    // without adding a CException header.
                    throw new WebFaultException(HttpStatusCode.BadRequest);
                }
                // ToList walks the R vector, so an empty result such as numeric(0) gives an empty
                // list.
                return resultEvaluate.ToList();
            }
            catch (Exception ex)
            {
                // Exact type comparison: only the faults thrown on purpose above skip the
                // CException header. Any other .NET exception adds its full ToString text before
                // the same 400.
                if (ex.GetType() != typeof(WebFaultException))
                    ctx.OutgoingResponse.Headers.Add("CException", ex.ToString());
                throw new WebFaultException(HttpStatusCode.BadRequest);
            }
        }


        /// <summary>
        /// Reads an R variable by name without evaluating any code and returns element 0 of it as
        /// text, so a name bound to c('a','b') yields 'a'.
        /// </summary>
        public string getStringVarByName(string varName, string token)
        {
            // The logger is fetched on each call under RApi's type and records only the requested
            // name, at debug level.
            ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            string exception = "";
            CharacterVector resultEvaluate = null;
            WebOperationContext ctx = WebOperationContext.Current;
            log.Debug(varName);
            try
            {
                // The code treats a null symbol as an unbound name and reports it as an R error,
                // e.g. 'R could not find var: foo' for the name foo.
                if (rCore.Engine.GetSymbol(varName) == null)
                {
                    exception = Constant.R_VAR_NOT_FOUND + varName;
                    ctx.OutgoingResponse.Headers.Add(Constant.R_EXCEPTION, exception);
                    throw new WebFaultException(HttpStatusCode.BadRequest);
                }
                // The symbol is fetched a second time here rather than reusing the lookup above.
                resultEvaluate = rCore.Engine.GetSymbol(varName).AsCharacter();
                // Only element 0 is returned; any further elements of the R vector are dropped.
                return resultEvaluate[0];
            }
            catch (Exception ex)
            {
                if (ex.GetType() != typeof(WebFaultException))
                    ctx.OutgoingResponse.Headers.Add(Constant.C_EXCEPTION, ex.ToString());
                throw new WebFaultException(HttpStatusCode.BadRequest);
            }
        }



        /// <summary>
        /// Same steps as getDoubleVector, but converts with AsCharacter, so every element comes
        /// back as a string.
        /// </summary>
        public List<string> getStringVector(string expresion, string token)
        {
            CharacterVector errorMessage = null;
            string exception = "";
            CharacterVector resultEvaluate = null;
            WebOperationContext ctx = WebOperationContext.Current;
            try
            {
                // Spelled out rather than taken from Constant. These literals must stay equal to
                // Constant.R_ERROR and Constant.EVAL_VAR and to the names inside RExceptor's
                // wrappers.
                rCore.Engine.Evaluate(".myErrorMessage='Syntaxis error'");
                rCore.Engine.Evaluate(RExceptor.addExceptionEval(expresion));
                resultEvaluate = rCore.Engine.GetSymbol(".evalexpressionreturn").AsCharacter();
                errorMessage = rCore.Engine.GetSymbol(".myErrorMessage").AsCharacter();
                if (errorMessage != null || resultEvaluate==null)
                {
                    exception = errorMessage[0];
                    ctx.OutgoingResponse.Headers.Add(Constant.R_EXCEPTION, exception);
                    throw new WebFaultException(HttpStatusCode.BadRequest);
                }
                return resultEvaluate.ToList();
            }
            catch (Exception ex)
            {
                if (ex.GetType() != typeof(WebFaultException))
                    ctx.OutgoingResponse.Headers.Add(Constant.C_EXCEPTION, ex.ToString());
                throw new WebFaultException(HttpStatusCode.BadRequest);
            }

        }

        /// <summary>
        /// Binds the list to varName in the R session as a character vector, replacing any previous
        /// value. No R code is evaluated, so every failure, including a null list, is a .NET
        /// exception reported under CException.
        /// </summary>
        public void setStringVector(string varName, List<string> arrayString, string token)
        {
            CharacterVector vector;
            WebOperationContext ctx = WebOperationContext.Current;
            try
            {
                vector = rCore.Engine.CreateCharacterVector(arrayString.ToArray());
                rCore.Engine.SetSymbol(varName, vector);

            }
            catch (Exception ex)
            {
                // Unlike the other setters, sends the full exception text rather than just the
                // innermost exception.
                ctx.OutgoingResponse.Headers.Add("CException", ex.ToString());
                throw new WebFaultException(HttpStatusCode.BadRequest);
            }

        }

        /// <summary>
        /// Same as setStringVector but for doubles; the header carries only GetBaseException, the
        /// innermost exception in the chain.
        /// </summary>
        public void setDoubleVector(string varName, List<double> arrayDouble, string token)
        {
            NumericVector vector;
            WebOperationContext ctx = WebOperationContext.Current;
            try
            {
                vector = rCore.Engine.CreateNumericVector(arrayDouble.ToArray());
                rCore.Engine.SetSymbol(varName, vector);
            }
            catch (Exception ex)
            {
                ctx.OutgoingResponse.Headers.Add("CException", ex.GetBaseException().ToString());
                throw new WebFaultException(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Integer counterpart of setDoubleVector; it creates an R integer vector.
        /// </summary>
        public void setIntVector(string varName, List<int> arrayInt, string token)
        {
            IntegerVector vector;
            WebOperationContext ctx = WebOperationContext.Current;
            try
            {
                vector = rCore.Engine.CreateIntegerVector(arrayInt.ToArray());
                rCore.Engine.SetSymbol(varName, vector);
            }
            catch (Exception ex)
            {
                ctx.OutgoingResponse.Headers.Add("CException", ex.GetBaseException().ToString());
                throw new WebFaultException(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Unlike the other getters, checks the R error before reading the result and reports a
        /// missing result as its own not-found case. It converts with AsInteger, so '1:3' returns
        /// [1, 2, 3].
        /// </summary>
        public List<int> getIntVector(string expresion, string token)
        {
            CharacterVector errorMessage = null;
            string exception = "";
            IntegerVector resultEvaluate = null;
            WebOperationContext ctx = WebOperationContext.Current;
            try
            {
                rCore.Engine.Evaluate(".myErrorMessage='Syntaxis error'");
                rCore.Engine.Evaluate(RExceptor.addExceptionEval(expresion));
                errorMessage = rCore.Engine.GetSymbol(".myErrorMessage").AsCharacter();
                if (errorMessage != null)
                {
                    exception = errorMessage[0];
                    ctx.OutgoingResponse.Headers.Add(Constant.R_EXCEPTION, exception);
                    throw new WebFaultException(HttpStatusCode.BadRequest);
                }
                // A null result symbol is reported with the whole expression appended, e.g. 'R
                // could not find var: f(x)'.
                if (rCore.Engine.GetSymbol(".evalexpressionreturn") == null)
                {
                    exception = Constant.R_VAR_NOT_FOUND + expresion;
                    ctx.OutgoingResponse.Headers.Add(Constant.R_EXCEPTION, exception);
                    throw new WebFaultException(HttpStatusCode.BadRequest);
                }
                resultEvaluate = rCore.Engine.GetSymbol(".evalexpressionreturn").AsInteger();
                return resultEvaluate.ToList();
            }
            catch (Exception ex)
            {
                if (ex.GetType() != typeof(WebFaultException))
                    ctx.OutgoingResponse.Headers.Add(Constant.C_EXCEPTION, ex.ToString());
                throw new WebFaultException(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Assigns text to an R variable through a generated literal. The value is escaped and
        /// single-quoted, so name x and value it's give x='it\'s', and a null value gives x=''. The
        /// assignment runs in the plain wrapper, so no result global is written.
        /// </summary>
        public void setStringVar(string varName, string value, string token)
        {
            string code;
            CharacterVector errorMessage = null;
            string exception = "";
            WebOperationContext ctx = WebOperationContext.Current;
            try
            {
                rCore.Engine.Evaluate(".myErrorMessage='Syntaxis error'");
                code = varName + "='" + RExceptor.escapeString(value) + "'";
                // The escaped literal is evaluated as R code, so the escaping is what keeps quotes
                // inside the value from ending the string early.
                rCore.Engine.Evaluate(RExceptor.addException(code));
                errorMessage = rCore.Engine.GetSymbol(".myErrorMessage").AsCharacter();
                if (errorMessage != null)
                {
                    exception = errorMessage[0];
                    ctx.OutgoingResponse.Headers.Add("RException", exception);
                    throw new WebFaultException(HttpStatusCode.BadRequest);
                }
            }
            catch (Exception ex)
            {
                if (ex.GetType() != typeof(WebFaultException))
                    ctx.OutgoingResponse.Headers.Add("CException", ex.ToString());
                throw new WebFaultException(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Evaluates in the eval wrapper and returns only element 0 after AsInteger; for
        /// 'length(c(4,5,6))' the answer is 3.
        /// </summary>
        public int evalExpresionForIntResult(string expresion, string token)
        {
            CharacterVector errorMessage = null;
            string exception = "";
            IntegerVector resultEvaluate = null;
            WebOperationContext ctx = WebOperationContext.Current;
            try
            {
                rCore.Engine.Evaluate(".myErrorMessage='Syntaxis error'");
                rCore.Engine.Evaluate(RExceptor.addExceptionEval(expresion));
                resultEvaluate = rCore.Engine.GetSymbol(".evalexpressionreturn").AsInteger();
                errorMessage = rCore.Engine.GetSymbol(".myErrorMessage").AsCharacter();
                if (errorMessage != null || resultEvaluate==null)
                {
                    exception = errorMessage[0];
                    ctx.OutgoingResponse.Headers.Add(Constant.R_EXCEPTION, exception);
                    throw new WebFaultException(HttpStatusCode.BadRequest);
                }
                // Element 0 only; for '5:9' the call returns 5.
                return resultEvaluate[0];
            }
            catch (Exception ex)
            {
                if (ex.GetType() != typeof(WebFaultException))
                    ctx.OutgoingResponse.Headers.Add(Constant.C_EXCEPTION, ex.ToString());
                throw new WebFaultException(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Runs code only for its side effects through the plain wrapper, so .evalexpressionreturn
        /// keeps whatever an earlier eval call left there. Success returns nothing, and an R error
        /// is sent as RException.
        /// </summary>
        public void evaluateNoResult(string code, string token)
        {
            string exception = "";
            CharacterVector errorMessage = null;
            WebOperationContext ctx = WebOperationContext.Current;
            try
            {
                rCore.Engine.Evaluate(".myErrorMessage='Syntaxis error'");
                rCore.Engine.Evaluate(RExceptor.addException(code));
                errorMessage = rCore.Engine.GetSymbol(Constant.R_ERROR).AsCharacter();
                if (errorMessage != null)
                {
                    exception = errorMessage[0];
                    ctx.OutgoingResponse.Headers.Add(Constant.R_EXCEPTION, exception);
                    throw new WebFaultException(HttpStatusCode.BadRequest);
                }
            }
            catch (Exception ex)
            {
                if (ex.GetType() != typeof(WebFaultException))
                {
                    ctx.OutgoingResponse.Headers.Add("CException", ex.ToString());
                }

                throw new WebFaultException(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Double counterpart of evalExpresionForIntResult: returns element 0 after AsNumeric, so
        /// 'mean(c(1,2))' yields 1.5.
        /// </summary>
        public double evalExpresionForDoubleResult(string expresion, string token)
        {
            CharacterVector errorMessage = null;
            string exception = "";
            NumericVector resultEvaluate = null;
            WebOperationContext ctx = WebOperationContext.Current;
            try
            {
                rCore.Engine.Evaluate(Constant.R_ERROR + "='Syntaxis error'");
                rCore.Engine.Evaluate(RExceptor.addExceptionEval(expresion));
                resultEvaluate = rCore.Engine.GetSymbol(Constant.EVAL_VAR).AsNumeric();
                errorMessage = rCore.Engine.GetSymbol(Constant.R_ERROR).AsCharacter();
                if (errorMessage != null || resultEvaluate == null)
                {
                    exception = errorMessage[0];
                    ctx.OutgoingResponse.Headers.Add(Constant.R_EXCEPTION, exception);
                    throw new WebFaultException(HttpStatusCode.BadRequest);
                }
                return resultEvaluate[0];
            }
            catch (Exception ex)
            {
                if (ex.GetType() != typeof(WebFaultException))
                    ctx.OutgoingResponse.Headers.Add(Constant.C_EXCEPTION, ex.ToString());
                throw new WebFaultException(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Returns element 0 of the result after AsCharacter; 'paste("a","b")' yields "a b".
        /// </summary>
        public string evalExpresionForStringResult(string expresion, string token)
        {
            CharacterVector errorMessage = null;
            string exception = "";
            CharacterVector resultEvaluate = null;
            WebOperationContext ctx = WebOperationContext.Current;
            try
            {
                rCore.Engine.Evaluate(Constant.R_ERROR + "='Syntaxis error'");
                rCore.Engine.Evaluate(RExceptor.addExceptionEval(expresion));
                resultEvaluate = rCore.Engine.GetSymbol(Constant.EVAL_VAR).AsCharacter();
                errorMessage = rCore.Engine.GetSymbol(Constant.R_ERROR).AsCharacter();
                if (errorMessage != null || resultEvaluate == null)
                {
                    exception = errorMessage[0];
                    ctx.OutgoingResponse.Headers.Add(Constant.R_EXCEPTION, exception);
                    throw new WebFaultException(HttpStatusCode.BadRequest);
                }
                return resultEvaluate[0];
            }
            catch (Exception ex)
            {
                if (ex.GetType() != typeof(WebFaultException))
                {
                    ctx.OutgoingResponse.Headers.Add(Constant.C_EXCEPTION, ex.ToString());
                }

                throw new WebFaultException(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Returns element 0 of the result after AsLogical; '3 &gt; 2' yields true.
        /// </summary>
        public bool evalExpresionForBoolResult(string expresion, string token)
        {
            CharacterVector errorMessage = null;
            string exception = "";
            LogicalVector resultEvaluate = null;
            WebOperationContext ctx = WebOperationContext.Current;
            try
            {
                rCore.Engine.Evaluate(Constant.R_ERROR + "='Syntaxis error'");
                rCore.Engine.Evaluate(RExceptor.addExceptionEval(expresion));
                resultEvaluate = rCore.Engine.GetSymbol(Constant.EVAL_VAR).AsLogical();
                errorMessage = rCore.Engine.GetSymbol(Constant.R_ERROR).AsCharacter();
                if (errorMessage != null || resultEvaluate == null)
                {
                    exception = errorMessage[0];
                    ctx.OutgoingResponse.Headers.Add(Constant.R_EXCEPTION, exception);
                    throw new WebFaultException(HttpStatusCode.BadRequest);
                }
                return resultEvaluate[0];
            }
            catch (Exception ex)
            {
                if (ex.GetType() != typeof(WebFaultException))
                {
                    ctx.OutgoingResponse.Headers.Add(Constant.C_EXCEPTION, ex.ToString());
                }

                throw new WebFaultException(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Boolean counterpart of setDoubleVector; it creates an R logical vector.
        /// </summary>
        public void setBooleanVector(string varName, List<bool> arrayBoolean, string token)
        {
            LogicalVector vector;
            WebOperationContext ctx = WebOperationContext.Current;
            try
            {
                vector = rCore.Engine.CreateLogicalVector(arrayBoolean.ToArray());
                rCore.Engine.SetSymbol(varName, vector);
            }
            catch (Exception ex)
            {
                ctx.OutgoingResponse.Headers.Add("CException", ex.GetBaseException().ToString());
                throw new WebFaultException(HttpStatusCode.BadRequest);
            }

        }

        /// <summary>
        /// Follows getIntVector's order: the R error is checked first, then a missing result is
        /// reported as not found, then AsLogical runs. 'c(1,2) &gt; 1' returns [false, true].
        /// </summary>
        public List<bool> getBooleanVector(string expresion, string token)
        {
            string exception = "";

            LogicalVector resultEvaluate = null;
            WebOperationContext ctx = WebOperationContext.Current;
            CharacterVector errorMessage = null;
            try
            {

                // Sets the error global through a literal, while the reads below use
                // Constant.R_ERROR; both name .myErrorMessage.
                rCore.Engine.Evaluate(".myErrorMessage='Syntaxis error'");
                rCore.Engine.Evaluate(RExceptor.addExceptionEval(expresion));
                errorMessage = rCore.Engine.GetSymbol(Constant.R_ERROR).AsCharacter();
                if (errorMessage != null)
                {
                    exception = errorMessage[0];
                    ctx.OutgoingResponse.Headers.Add(Constant.R_EXCEPTION, exception);
                    throw new WebFaultException(HttpStatusCode.BadRequest);
                }
                // The result is looked up by name. A null here means no value was bound, and it is
                // reported as not found with the expression appended.
                if (rCore.Engine.GetSymbol(Constant.EVAL_VAR) == null)
                {
                    exception = Constant.R_VAR_NOT_FOUND + expresion;
                    ctx.OutgoingResponse.Headers.Add(Constant.R_EXCEPTION, exception);
                    throw new WebFaultException(HttpStatusCode.BadRequest);
                }
                resultEvaluate = rCore.Engine.GetSymbol(Constant.EVAL_VAR).AsLogical();

                return resultEvaluate.ToList();
            }
            catch (Exception ex)
            {
                if (ex.GetType() != typeof(WebFaultException))
                    ctx.OutgoingResponse.Headers.Add(Constant.C_EXCEPTION, ex.ToString());
                throw new WebFaultException(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Runs an R script with source() inside the plain wrapper, putting fileName between single
        /// quotes as given: 'C:/scripts/a.R' becomes source('C:/scripts/a.R'). Errors raised while
        /// the script runs come back under RException.
        /// </summary>
        public void setSource(string fileName, string token)
        {
            string code;
            CharacterVector errorMessage = null;
            string exception = "";
            WebOperationContext ctx = WebOperationContext.Current;
            try
            {
                rCore.Engine.Evaluate(".myErrorMessage='Syntaxis error'");
                code = "source('" + fileName + "')";
                rCore.Engine.Evaluate(RExceptor.addException(code));
                errorMessage = rCore.Engine.GetSymbol(".myErrorMessage").AsCharacter();
                if (errorMessage != null)
                {
                    exception = errorMessage[0];
                    ctx.OutgoingResponse.Headers.Add(Constant.R_EXCEPTION, exception);
                    throw new WebFaultException(HttpStatusCode.BadRequest);
                }
            }
            catch (Exception ex)
            {
                if (ex.GetType() != typeof(WebFaultException))
                    ctx.OutgoingResponse.Headers.Add(Constant.C_EXCEPTION, ex.ToString());
                throw new WebFaultException(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Runs getwd() through the eval wrapper and returns element 0 of its result as text.
        /// </summary>
        public string getWorkingDirectory(string token)
        {
            CharacterVector errorMessage = null;
            string exception = "";
            CharacterVector resultEvaluate = null;
            WebOperationContext ctx = WebOperationContext.Current;

            try
            {
                rCore.Engine.Evaluate(".myErrorMessage='Syntaxis error'");
                // Constant.GET_WD is passed as the expression, so the wrapper runs
                // .evalexpressionreturn=getwd().
                rCore.Engine.Evaluate(RExceptor.addExceptionEval(Constant.GET_WD));
                resultEvaluate = rCore.Engine.GetSymbol(Constant.EVAL_VAR).AsCharacter();
                errorMessage = rCore.Engine.GetSymbol(Constant.R_ERROR).AsCharacter();
                if (errorMessage != null || resultEvaluate == null)
                {
                    exception = errorMessage[0];
                    ctx.OutgoingResponse.Headers.Add(Constant.R_EXCEPTION, exception);
                    throw new WebFaultException(HttpStatusCode.BadRequest);
                }
                return resultEvaluate[0];
            }
            catch (Exception ex)
            {
                if (ex.GetType() != typeof(WebFaultException))
                    ctx.OutgoingResponse.Headers.Add(Constant.C_EXCEPTION, ex.ToString());
                throw new WebFaultException(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Builds setwd('directory') with the directory inserted as given and runs it in the plain
        /// wrapper. R's working directory then stays changed for later calls, including source()
        /// with relative file names.
        /// </summary>
        public void setWorkingDirectory(string directory, string token)
        {
            CharacterVector errorMessage = null;
            String exception = "";
            WebOperationContext ctx = WebOperationContext.Current;
            try
            {
                rCore.Engine.Evaluate(".myErrorMessage='Syntaxis error'");
                // With directory C:/data, the evaluated code is setwd('C:/data') inside tryCatch.
                // A missing folder makes R raise an error, which is returned in the RException
                // header.
                rCore.Engine.Evaluate(RExceptor.addException(Constant.SET_WD + "('" + directory + "')"));
                errorMessage = rCore.Engine.GetSymbol(Constant.R_ERROR).AsCharacter();
                if (errorMessage != null)
                {
                    exception = errorMessage[0];
                    ctx.OutgoingResponse.Headers.Add(Constant.R_EXCEPTION, exception);
                    throw new WebFaultException(HttpStatusCode.BadRequest);
                }
            }
            catch (Exception ex)
            {
                if (ex.GetType() != typeof(WebFaultException))
                    ctx.OutgoingResponse.Headers.Add(Constant.C_EXCEPTION, ex.ToString());
                throw new WebFaultException(HttpStatusCode.BadRequest);
            }
        }

    }
}
