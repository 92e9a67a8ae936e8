// Stand-in for R.NET's native layer: the C entry points of Debian's libR.so (R's embedding API)
// and of the dynamic loader, called by the REngine stand-in.
using System;
using System.Runtime.InteropServices;

namespace RDotNet
{
    internal static class NativeMethods
    {
        private const string R = "libR.so";
        private const string DL = "libdl.so.2";

        internal const int RTLD_NOW = 2;
        internal const int RTLD_GLOBAL = 0x100;

        internal const int NILSXP = 0;
        internal const int LGLSXP = 10;
        internal const int INTSXP = 13;
        internal const int REALSXP = 14;
        internal const int STRSXP = 16;

        internal const int CE_UTF8 = 1;

        [DllImport(DL)] internal static extern IntPtr dlopen(string file, int mode);
        [DllImport(DL)] internal static extern IntPtr dlsym(IntPtr handle, string name);
        [DllImport(DL)] internal static extern IntPtr dlerror();

        [DllImport(R)] internal static extern int Rf_initialize_R(int argc, IntPtr[] argv);
        [DllImport(R)] internal static extern void setup_Rmainloop();
        [DllImport(R)] internal static extern IntPtr R_tryEval(IntPtr expression, IntPtr environment, out int error);
        [DllImport(R)] internal static extern IntPtr R_curErrorBuf();
        [DllImport(R)] internal static extern IntPtr Rf_protect(IntPtr sexp);
        [DllImport(R)] internal static extern void Rf_unprotect(int count);
        [DllImport(R)] internal static extern void R_PreserveObject(IntPtr sexp);
        [DllImport(R)] internal static extern void R_ReleaseObject(IntPtr sexp);
        [DllImport(R)] internal static extern IntPtr Rf_install(string name);
        [DllImport(R)] internal static extern IntPtr Rf_findVar(IntPtr symbol, IntPtr environment);
        [DllImport(R)] internal static extern void Rf_defineVar(IntPtr symbol, IntPtr value, IntPtr environment);
        [DllImport(R)] internal static extern IntPtr Rf_lang2(IntPtr function, IntPtr argument);
        [DllImport(R)] internal static extern IntPtr Rf_lang3(IntPtr function, IntPtr argument1, IntPtr argument2);
        [DllImport(R)] internal static extern IntPtr Rf_mkString(string value);
        [DllImport(R)] internal static extern IntPtr Rf_mkCharCE(string value, int encoding);
        [DllImport(R)] internal static extern IntPtr Rf_translateCharUTF8(IntPtr charsxp);
        [DllImport(R)] internal static extern IntPtr Rf_allocVector(int type, IntPtr length);
        [DllImport(R)] internal static extern IntPtr Rf_xlength(IntPtr sexp);
        [DllImport(R)] internal static extern int TYPEOF(IntPtr sexp);
        [DllImport(R)] internal static extern IntPtr REAL(IntPtr sexp);
        [DllImport(R)] internal static extern IntPtr INTEGER(IntPtr sexp);
        [DllImport(R)] internal static extern IntPtr LOGICAL(IntPtr sexp);
        [DllImport(R)] internal static extern IntPtr STRING_ELT(IntPtr sexp, IntPtr index);
        [DllImport(R)] internal static extern void SET_STRING_ELT(IntPtr sexp, IntPtr index, IntPtr value);
        [DllImport(R)] internal static extern IntPtr VECTOR_ELT(IntPtr sexp, IntPtr index);
    }
}
