/*
 * Collects string constants shared across the R bridge: names of R globals, response header names,
 * R snippets for the working directory, and URL prefixes.
 */
namespace RTorneLor.helper
{
    class Constant
    {
        public const string TOKEN = "YOUR_TOKEN_HERE";
        /// <summary>
        /// Must equal the global name written into RExceptor's wrapper text, or R errors raised
        /// inside the wrapper would not be seen.
        /// </summary>
        public const string R_ERROR = ".myErrorMessage";
        public const string R_EXCEPTION = "RException";
        public const string C_EXCEPTION = "CException";
        public const string R_VAR_NOT_FOUND = "R could not find var: ";
        public const string R_SYNTAXIS_ERROR = "Syntaxis error";
        public const string LOCALHOST = " http://localhost:";
        public const string EVAL_VAR = ".evalexpressionreturn";
        public const string GET_WD = "getwd()";
        public const string SET_WD = "setwd";
        public const string ADDRESS = "http://+:";
        public const string R_VERSION = "3.4.0";
        public const string APP_NAME = "RTornelor";
    }
}
