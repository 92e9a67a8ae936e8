// Stand-in for R.NET's RDotNet.SymbolicExpression: a handle to one R value, kept from R's garbage
// collector while the handle lives, with the coercions R's as.vector does.
using System;

namespace RDotNet
{
    public class SymbolicExpression
    {
        private readonly REngine engine;
        internal readonly IntPtr Handle;

        internal SymbolicExpression(REngine engine, IntPtr sexp)
        {
            this.engine = engine;
            Handle = sexp;
            NativeMethods.R_PreserveObject(sexp);
        }

        ~SymbolicExpression()
        {
            engine.Release(Handle);
        }

        public NumericVector AsNumeric()
        {
            return engine.Coerce(this, "double", sexp => new NumericVector(engine, sexp));
        }

        public IntegerVector AsInteger()
        {
            return engine.Coerce(this, "integer", sexp => new IntegerVector(engine, sexp));
        }

        public CharacterVector AsCharacter()
        {
            return engine.Coerce(this, "character", sexp => new CharacterVector(engine, sexp));
        }

        public LogicalVector AsLogical()
        {
            return engine.Coerce(this, "logical", sexp => new LogicalVector(engine, sexp));
        }
    }
}
