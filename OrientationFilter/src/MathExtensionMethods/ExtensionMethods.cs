/*
 * Adds a Moore–Penrose pseudo-inverse for Math.NET matrices, computed through singular value
 * decomposition.
 */
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.Linq;

namespace OrientationFilter.MathExtensionMethods
{
    public static class ExtensionMethods
    {
        public static Matrix PseudoInverse(this Matrix M)
        {
            var svd = M.Svd(true);
            var W = (Matrix)svd.W;
            var S = (Vector)svd.S;
            // The tolerance is machine epsilon times the larger dimension times the largest
            // singular value. Values below it are zeroed rather than inverted.
            var eps = Precision.EpsilonOf(2d) * Math.Max(M.RowCount, M.ColumnCount) * W[0, 0];
            for (int i = 0; i < S.Count; i++)
            {
                if (S[i] < eps)
                {
                    S[i] = 0;
                }
                    
                else
                {
                    S[i] = 1 / S[i];
                }
                    
            }
            W.SetDiagonal(S);
            var MPseudoInverse = svd.U * W * svd.VT;
            // U·W·VT with inverted values, transposed, gives V·W⁺·Uᵀ, the n×m pseudo-inverse.
            MPseudoInverse = (Matrix)MPseudoInverse.Transpose();
            return (Matrix)MPseudoInverse;
        }

    }
}
