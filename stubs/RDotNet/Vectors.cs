// Stand-in for R.NET's vector classes (RDotNet.NumericVector, IntegerVector, CharacterVector,
// LogicalVector): the elements of one R vector, copied out of R when the vector is wrapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using static RDotNet.NativeMethods;

namespace RDotNet
{
    public abstract class Vector<T> : SymbolicExpression, IEnumerable<T>
    {
        /// <summary>
        /// Elements are copied once, when the vector is wrapped, so later changes in R are not seen
        /// here, unlike R.NET, whose vectors read R's memory on each access.
        /// </summary>
        private readonly T[] values;

        internal Vector(REngine engine, IntPtr sexp) : base(engine, sexp)
        {
            values = Read(engine, sexp, (int)Rf_xlength(sexp));
        }

        internal abstract T[] Read(REngine engine, IntPtr sexp, int length);

        /// <summary>
        /// Get-only here; R.NET's indexer also has a setter that writes elements into R.
        /// </summary>
        public T this[int index]
        {
            get { return values[index]; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)values).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class NumericVector : Vector<double>
    {
        internal NumericVector(REngine engine, IntPtr sexp) : base(engine, sexp) { }

        internal override double[] Read(REngine engine, IntPtr sexp, int length)
        {
            double[] values = new double[length];
            Marshal.Copy(REAL(sexp), values, 0, length);
            return values;
        }
    }

    public class IntegerVector : Vector<int>
    {
        internal IntegerVector(REngine engine, IntPtr sexp) : base(engine, sexp) { }

        internal override int[] Read(REngine engine, IntPtr sexp, int length)
        {
            int[] values = new int[length];
            Marshal.Copy(INTEGER(sexp), values, 0, length);
            return values;
        }
    }

    public class LogicalVector : Vector<bool>
    {
        internal LogicalVector(REngine engine, IntPtr sexp) : base(engine, sexp) { }

        internal override bool[] Read(REngine engine, IntPtr sexp, int length)
        {
            int[] values = new int[length];
            Marshal.Copy(LOGICAL(sexp), values, 0, length);
            return values.Select(value => value != 0).ToArray();
        }
    }

    public class CharacterVector : Vector<string>
    {
        internal CharacterVector(REngine engine, IntPtr sexp) : base(engine, sexp) { }

        internal override string[] Read(REngine engine, IntPtr sexp, int length)
        {
            string[] values = new string[length];
            for (int i = 0; i < length; i++)
            {
                IntPtr element = STRING_ELT(sexp, new IntPtr(i));
                values[i] = element == engine.NaString ? null : Marshal.PtrToStringAnsi(Rf_translateCharUTF8(element));
            }
            return values;
        }
    }
}
