/*
 * Builds R source text around caller code. Two wrappers run the code inside tryCatch so that an
 * error object lands in the global .myErrorMessage. A third method escapes text for single-quoted
 * R literals.
 */
using System;
using System.Linq;
using System.Text;

namespace RTorneLor.helper
{
    public class RExceptor
    {

        public static String addException(String code) {

            String a = "tryCatch({.myErrorMessage = NULL; ";
            String b = "  },error=function(e) .myErrorMessage<<-e); .myErrorMessage";
            StringBuilder sb = new StringBuilder(a);
            sb.Append(code);
            sb.Append(b);
            return sb.ToString();

        }

        /// <summary>
        /// Also stores the expression's value after both globals are cleared, so 'sum(1:3)' runs as
        /// .evalexpressionreturn=sum(1:3).
        /// </summary>
        public static String addExceptionEval(String code)
        {
            String a = "tryCatch({.myErrorMessage = NULL; .evalexpressionreturn=NULL ; ";
            String b = "  },error=function(e) .myErrorMessage<<-e); .myErrorMessage";
            StringBuilder sb = new StringBuilder(a);
            sb.Append(".evalexpressionreturn="+code);
            sb.Append(b);
            return sb.ToString();

        }

        public static String escapeString(String value)
        {
            if (value == null)
                return "";
            // Backslashes are doubled first so the ones added before quotes are not doubled again:
            // it's becomes it\'s.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
