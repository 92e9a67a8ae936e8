// Stand-in for R.NET's RDotNet.REngine: one embedded R session per process, run in-process by
// the libR.so of $R_HOME (Debian's R); every call into R is serialized on one lock.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using static RDotNet.NativeMethods;

namespace RDotNet
{
    public class REngine
    {
        private static readonly object sync = new object();
        private static REngine instance;

        private readonly IntPtr globalEnv;
        private readonly IntPtr nilValue;
        private readonly IntPtr unboundValue;
        internal readonly IntPtr NaString;

        public static REngine GetInstance()
        {
            lock (sync)
            {
                if (instance == null)
                    instance = new REngine();
                return instance;
            }
        }

        private REngine()
        {
            string library = Path.Combine(Environment.GetEnvironmentVariable("R_HOME") ?? "", "lib", "libR.so");
            IntPtr handle = dlopen(library, RTLD_NOW | RTLD_GLOBAL);
            if (handle == IntPtr.Zero)
                throw new DllNotFoundException(Marshal.PtrToStringAnsi(dlerror()));
            // R's signal handlers would replace the ones Mono relies on.
            Marshal.WriteInt32(dlsym(handle, "R_SignalHandlers"), 0);
            // R reorders the argument array in place and keeps its strings, so they are never freed.
            IntPtr[] args = new[] { "REngine", "--quiet", "--no-save", "--no-restore", "--no-readline" }.Select(Marshal.StringToHGlobalAnsi).ToArray();
            Rf_initialize_R(args.Length, args);
            // Calls come from many threads, while R's C stack check knows only the first one.
            Marshal.WriteIntPtr(dlsym(handle, "R_CStackLimit"), new IntPtr(-1));
            setup_Rmainloop();
            globalEnv = Marshal.ReadIntPtr(dlsym(handle, "R_GlobalEnv"));
            nilValue = Marshal.ReadIntPtr(dlsym(handle, "R_NilValue"));
            unboundValue = Marshal.ReadIntPtr(dlsym(handle, "R_UnboundValue"));
            NaString = Marshal.ReadIntPtr(dlsym(handle, "R_NaString"));
        }

        /// <summary>Parses the text and evaluates each of its statements in the global environment; returns the last value.</summary>
        public SymbolicExpression Evaluate(string statement)
        {
            lock (sync)
            {
                IntPtr expressions = Rf_protect(TryEval(Rf_lang2(Rf_install("str2expression"), NewStrings(new[] { statement }))));
                try
                {
                    IntPtr result = nilValue;
                    long count = (long)Rf_xlength(expressions);
                    for (long i = 0; i < count; i++)
                        result = TryEval(VECTOR_ELT(expressions, new IntPtr(i)));
                    return new SymbolicExpression(this, result);
                }
                finally
                {
                    Rf_unprotect(1);
                }
            }
        }

        /// <summary>The value bound to the name, seen from the global environment; null when it is unbound.</summary>
        public SymbolicExpression GetSymbol(string name)
        {
            lock (sync)
            {
                IntPtr value = Rf_findVar(Rf_install(name), globalEnv);
                return value == unboundValue ? null : new SymbolicExpression(this, value);
            }
        }

        public void SetSymbol(string name, SymbolicExpression expression)
        {
            lock (sync)
                Rf_defineVar(Rf_install(name), expression.Handle, globalEnv);
        }

        public NumericVector CreateNumericVector(double[] vector)
        {
            lock (sync)
            {
                IntPtr sexp = Rf_allocVector(REALSXP, new IntPtr(vector.Length));
                Marshal.Copy(vector, 0, REAL(sexp), vector.Length);
                return new NumericVector(this, sexp);
            }
        }

        public IntegerVector CreateIntegerVector(int[] vector)
        {
            lock (sync)
            {
                IntPtr sexp = Rf_allocVector(INTSXP, new IntPtr(vector.Length));
                Marshal.Copy(vector, 0, INTEGER(sexp), vector.Length);
                return new IntegerVector(this, sexp);
            }
        }

        public LogicalVector CreateLogicalVector(bool[] vector)
        {
            lock (sync)
            {
                IntPtr sexp = Rf_allocVector(LGLSXP, new IntPtr(vector.Length));
                Marshal.Copy(vector.Select(value => value ? 1 : 0).ToArray(), 0, LOGICAL(sexp), vector.Length);
                return new LogicalVector(this, sexp);
            }
        }

        public CharacterVector CreateCharacterVector(string[] vector)
        {
            lock (sync)
                return new CharacterVector(this, NewStrings(vector));
        }

        /// <summary>R's as.vector(value, mode) wrapped by the factory; null for R's NULL.</summary>
        internal T Coerce<T>(SymbolicExpression expression, string mode, Func<IntPtr, T> wrap) where T : class
        {
            lock (sync)
            {
                if (TYPEOF(expression.Handle) == NILSXP)
                    return null;
                return wrap(TryEval(Rf_lang3(Rf_install("as.vector"), expression.Handle, NewStrings(new[] { mode }))));
            }
        }

        internal void Release(IntPtr sexp)
        {
            lock (sync)
                R_ReleaseObject(sexp);
        }

        private IntPtr NewStrings(string[] values)
        {
            IntPtr sexp = Rf_protect(Rf_allocVector(STRSXP, new IntPtr(values.Length)));
            for (int i = 0; i < values.Length; i++)
                SET_STRING_ELT(sexp, new IntPtr(i), values[i] == null ? NaString : Rf_mkCharCE(values[i], CE_UTF8));
            Rf_unprotect(1);
            return sexp;
        }

        private IntPtr TryEval(IntPtr call)
        {
            int error;
            Rf_protect(call);
            IntPtr value = R_tryEval(call, globalEnv, out error);
            Rf_unprotect(1);
            if (error == 0)
                return value;
            // R's message spans lines; callers send it on in an HTTP header, so it is made one line.
            throw new InvalidOperationException(Regex.Replace(Marshal.PtrToStringAnsi(R_curErrorBuf()).Trim(), @"\s*\n\s*", " "));
        }
    }
}
