using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.ModularInstruments.Core.DspLib;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    public static class DspExtensions
    {
        /// <summary>
        /// Computes the phase of a complex number
        /// </summary>
        /// <param name="cx"></param>
        /// <returns></returns>
        public static double Phase( this Complex cx )
        {
            // Atan2 gives a result in (-π, π], with im before re.
            return Math.Atan2( cx.im, cx.re );
        }

        /// <summary>
        /// Vector copy
        /// </summary>
        /// <param name="vec">input vector</param>
        /// <returns>new vector with identical values</returns>
        public static Complex[] Duplicate( this Complex[] vec )
        {
            return (Complex[])vec.Clone();
        }

        /// <summary>
        /// In place multiplication of each element
        /// </summary>
        /// <param name="mul">(double) Multiplier</param>
        /// <returns>The vector itself, in order to allow chaining</returns>
        public static Complex[] MultiplyInPlace( this Complex[] vec, double mul )
        {
            for (int i = 0; i < vec.Length; i++)
            {
                // Works on the array slot itself, so the caller's array is changed.
                vec[i] *= mul;
            }
            return vec;
        }

        /// <summary>
        /// In place multiplication of each element
        /// </summary>
        /// <param name="mul">(Complex) Multiplier</param>
        /// <returns>The vector itself, in order to allow chaining</returns>
        public static Complex[] MultiplyInPlace( this Complex[] vec, Complex mul )
        {
            for (int i = 0; i < vec.Length; i++)
            {
                vec[i] *= mul;
            }
            return vec;
        }

        /// <summary>
        /// In place element wise complex multiplication with another vector
        /// </summary>
        /// <param name="byvec">(Complex[]) Multiplier</param>
        /// <returns>The vector itself, in order to allow chaining</returns>
        public static Complex[] MultiplyInPlace( this Complex[] vec, Complex[] byvec )
        {
            // byvec must hold at least vec.Length elements, otherwise indexing throws.
            for (int i = 0; i < vec.Length; i++)
            {
                vec[i] *= byvec[i];
            }
            return vec;
        }

        /// <summary>
        /// In place multiplication of each element by a Scalar
        /// </summary>
        /// <param name="mul">(double) Multiplier</param>
        /// <returns>The Complex Collection itself, in order to allow chaining</returns>
        public static IList<Complex> MultiplyInPlace( this IList<Complex> vec, double mul )
        {
            for (int i = 0; i < vec.Count; i++)
            {
                vec[i] *= mul;
            }
            return vec;
        }

        /// <summary>
        /// In place multiplication of each element by a Complex Scalar
        /// </summary>
        /// <param name="mul">(Complex) Multiplier</param>
        /// <returns>The Complex Collection itself, in order to allow chaining</returns>
        public static IList<Complex> MultiplyInPlace( this IList<Complex> vec, Complex mul )
        {
            for (int i = 0; i < vec.Count; i++)
            {
                vec[i] *= mul;
            }
            return vec;
        }

        /// <summary>
        /// Out of place multiplication
        /// </summary>
        /// <param name="mul">(double) Multiplier</param>
        /// <returns>new vector</returns>
        public static Complex[] Multiply( this Complex[] vec, double mul )
        {
            // Clones first, so the input stays unchanged.
            return vec.Duplicate().MultiplyInPlace( mul );
        }

        /// <summary>
        /// Out of place multiplication
        /// </summary>
        /// <param name="mul">(Complex) Multiplier</param>
        /// <returns>new vector</returns>
        public static Complex[] Multiply( this Complex[] vec, Complex mul )
        {
            return vec.Duplicate().MultiplyInPlace( mul );
        }

        /// <summary>
        /// Adds zeros to the end of the vector
        /// </summary>
        /// <param name="zerosToPad">N zeros to add</param>
        /// <returns>a new vector, with 0's at the end</returns>
        public static Complex[] ZeroPad( this Complex[] input, int zerosToPad )
        {
            // A negative zerosToPad shrinks the length below input.Length and Array.Copy throws.
            var retval = new Complex[input.Length + zerosToPad];
            Array.Copy( input, retval, input.Length );
            return retval;
        }

        /// <summary>
        /// In place rotation. this assumes a CCW rotation. if you want clockwise, just
        /// supply a negative value.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="phase"></param>
        public static void Rotate( this Complex[] input, double phase )
        {
            // Multiplying by e^(j·phase) with |phi| = 1 changes only the phase, not the magnitude.
            Complex phi = new Complex( Math.Cos( phase ), Math.Sin( phase ) );
            input.MultiplyInPlace( phi );
        }

        /// <summary>
        /// In place phase ramp
        /// </summary>
        /// <param name="input">the vector to process</param>
        /// <param name="phaseStep">the phase step for the ramp</param>
        public static void PhaseRamp( this Complex[] input, double phaseStep )
        {
            // Replaces the contents rather than rotating them: sample i becomes e^(j·i·phaseStep),
            // so sample 0 is always 1.
            for (int i = 0; i < input.Length; i++)
            {
                // compute appropriate phase step
                var phi = phaseStep * i;
                // set sample to the unit phasor
                input[i] = MakeUnitPhaser( phi );
            }
        }

        /// <summary>
        /// Negate the real part of each element of the vector
        /// </summary>
        /// <param name="input"></param>
        public static void NegateRe( this Complex[] input )
        {
            for (int i = 0; i < input.Length; i++)
            {
                input[i].re = -input[i].re;
            }
        }

        /// <summary>
        /// Negate the imaginary part of each element of the vector
        /// </summary>
        /// <param name="input"></param>
        public static void NegateIm( this Complex[] input )
        {
            for (int i = 0; i < input.Length; i++)
            {
                input[i].im = -input[i].im;
            }
        }

        /// <summary>
        /// return real and imginary component values as alternate collection elements
        /// for performance, compute the response directly into the required format, if possible.
        /// </summary>
        /// <param name="inputValues"></param>
        /// <returns>Collection with real and imginary component values as alternate collection elements</returns>
        public static double[] ConvertToInterleavedRealImag( this Complex[] inputValues )
        {
            var computedResponse = new double[inputValues.Length * /*re,im*/ 2];
            for (int i = 0; i < inputValues.Length; i++)
            {
                computedResponse[2 * i] = inputValues[i].re;
                computedResponse[2 * i + 1] = inputValues[i].im;
            }
            return computedResponse;
        }

        /// <summary>
        /// Convert a vector from a format that has the componets as adjacent pairs (ie. re0,im0,re1,im1..reN,imN)
        /// to vector that has complex values in each element.
        /// </summary>
        /// <param name="inputValues"></param>
        /// <returns></returns>
        public static Complex[] ConvertFromInterleavedRealImagToComplex( this double[] inputValues )
        {
            // An odd length drops the trailing value; 5 doubles give 2 complex values.
            var retVal = new Complex[inputValues.Length / 2];

            for (int i = 0; i < retVal.Length; i++)
            {
                retVal[i] = new Complex( inputValues[2 * i], inputValues[2 * i + 1] );
            }
            return retVal;
        }

        /// <summary>
        /// Detrends linear phase ramps. Useful for processing measured.. non zero group delay frf sweeps, etc.
        /// would not recommend using unless you know what you doing
        /// </summary>
        /// <param name="vec"></param>
        public static void DetrendPhase( this IList<Complex> vec )
        {
            // Least-squares slope of the raw, unwrapped phase against index; a ramp that wraps
            // past ±π skews theta.
            var n = vec.Count;
            double sum = 0, covar = 0;
            for (int i = 0; i < n; i++)
            {
                var ph = Phase( vec[i] );
                sum += ph;
                covar += i * ph;
            }
            // st = Σi and tsqrd = Σi² for i = 0..n-1; n = 4 gives 6 and 14.
            double st = n * ( n - 1.0 ) / 2, tsqrd = ( n - 1.0 ) * n * ( 2.0 * n - 1 ) / 6;

            // With n < 2 the denominator is zero and theta becomes NaN or infinite.
            double theta = ( n * covar - st * sum ) / ( n * tsqrd - ( st * st ) );
            // Index 0 has a zero correction, so it is skipped; sample i is rotated by -theta·i.
            for (int i = 1; i < n; i++)
            {
                var alfa = -1 * theta * i;
                vec[i] *= MakeUnitPhaser( alfa );
            }
        }

        /// <summary>
        /// Slope per index step, fitted against x = 0..n-1, using the same closed-form sums as
        /// DetrendPhase.
        /// </summary>
        public static double LinRegSlope( IList<double> y )
        {
            var n = y.Count;
            double sum = 0, covar = 0;

            for (int i = 0; i < n; i++)
            {
                sum += y[i];
                covar += i * y[i];
            }
            double st = n * ( n - 1.0 ) / 2, tsqrd = ( n - 1.0 ) * n * ( 2.0 * n - 1 ) / 6;

            double theta = ( n * covar - st * sum ) / ( n * tsqrd - ( st * st ) );
            return theta;
        }

        public static double ZeroCrossingLinReg( double x0, double dx, IList<double> y )
        {
            // linear interpolate
            // y = m*x + yoff
            // x = (y-yoff)/m
            double m = LinRegSlope( y ) / dx;
            // Zero crossing of the fitted slope m through the point (x0, y[0]): x = x0 - y[0]/m.
            // For example x0 = 0, dx = 1, y = {-1,1} gives 0.5.
            return -1 * ( y[0] - x0 * m ) / m ;
        }

        /// <summary>
        /// Compute the element-wise inverse of any complex vector
        /// </summary>
        /// <param name="vec">The vector to invert.</param>
        public static void Invert( this IList<Complex> vec )
        {
            for (int i = 0; i < vec.Count; i++)
            {
                // A zero element yields an infinite or NaN result rather than an exception.
                vec[i] = 1 / vec[i];
            }
        }

        /// <summary>
        /// Computes a rotation vector to make the phase of a vector zero at the center frequency.
        /// </summary>
        /// <param name="vec">The vector to phase align at the center frequency</param>
        public static void RotateForZeroPhaseAtCenter( this IList<Complex> vec )
        {
            var len = vec.Count;
            // len/2 is the upper of the two middle elements for an even count; an empty list
            // throws.
            Complex delayCorrAtCenter = vec[len / 2];
            // |c|/c equals e^(-j·arg c), so the center sample becomes real and positive and
            // magnitudes remain unchanged.
            var derotation = delayCorrAtCenter.Mag() / delayCorrAtCenter;
            vec.MultiplyInPlace( derotation );
        }

        /// <summary>
        /// Normalizes a response to a max magnitude of 1
        /// </summary>
        /// <param name="vec"></param>
        public static void NormalizeToMaxMag( this IList<Complex> vec )
        {
            double normalizer = 1 / vec.MaxMag();
            for (int i = 0; i < vec.Count; i++)
            {
                vec[i] *= normalizer;
            }
        }

        public static double MaxMag( this IList<Complex> vec )
        {
            // The start value means an empty list returns double.MinValue, and NormalizeToMaxMag
            // then scales by a tiny negative factor.
            var maxTerm = double.MinValue;
            foreach (var term in vec)
            {
                maxTerm = Math.Max( maxTerm, term.Mag() );
            }
            return maxTerm;
        }

        public static double MaxAbs( this IList<double> vec )
        {
            var maxTerm = double.MinValue;
            foreach (var term in vec)
            {
                maxTerm = Math.Max( maxTerm, Math.Abs( term ) );
            }
            return maxTerm;
        }

        public static double Max( this IList<double> vec )
        {
            var maxTerm = double.MinValue;
            foreach (var term in vec)
            {
                maxTerm = Math.Max( maxTerm, term );
            }
            return maxTerm;
        }

        public static double Min( this IList<double> vec )
        {
            var minTerm = double.MaxValue;
            foreach (var term in vec)
            {
                minTerm = Math.Min( minTerm, term );
            }
            return minTerm;
        }

        public static T[] ToArray<T>( this IList<T> l )
        {
            var retVal = new T[l.Count];
            for (int i = 0; i < retVal.Length; i++)
            {
                retVal[i] = l[i];
            }
            return retVal;
        }


        public static double[] Interpolate( IList<double> y1, IList<double> y2, double DX, double x )
        {
            // y = m*(x-x1)+b
            var retVal = new double[y1.Count];
            // pre-compute inverse of DX for computational efficiency
            var invDx = 1 / DX;
            // linear interpolation loop
            for (int i = 0; i < retVal.Length; i++)
            {
                // x is the offset from the y1 point, so x = 0 gives y1 and x = DX gives y2; y2
                // needs at least as many elements as y1.
                retVal[i] = y1[i] + ( y2[i] - y1[i] ) * invDx * x;
            }

            return retVal;
        }

        public static Complex[] Interpolate( IList<Complex> y1, IList<Complex> y2, double DX, double x )
        {
            // y = m*(x-x1)+b
            var retVal = new Complex[y1.Count];
            // pre-compute inverse of DX for computational efficiency
            var invDx = 1 / DX;
            // linear interpolation loop
            for (int i = 0; i < retVal.Length; i++)
            {
                retVal[i] = y1[i] + ( y2[i] - y1[i] ) * invDx * x;
            }
            return retVal;
        }

        /// <summary>
        /// MATLAB equiv: z = mag.*exp(1i.*ph);
        /// </summary>
        /// <param name="mag"></param>
        /// <param name="ang"></param>
        /// <returns></returns>
        public static Complex MakeComplexFromPolar( double mag, double ang )
        {
            return new Complex( mag * Math.Cos( ang ), mag * Math.Sin( ang ) );
        }

        public static Complex MakeUnitPhaser( double ang )
        {
            return new Complex( Math.Cos( ang ), Math.Sin( ang ) );
        }

        /// <summary>
        /// MATLAB equiv: z = mag.*exp(1i.*ph);
        /// </summary>
        /// <param name="mag"></param>
        /// <param name="ph"></param>
        /// <returns></returns>
        public static Complex[] MakeComplexFromPolar( IList<double> mag, IList<double> ph )
        {
            var numFreq = mag.Count;
            var retVal = new Complex[numFreq];
            for (int i = 0; i < numFreq; i++)
            {
                // z = mag*(cos(ph)+1i*sin(ph));
                retVal[i].re = mag[i] * Math.Cos( ph[i] );
                retVal[i].im = mag[i] * Math.Sin( ph[i] );
            }
            return retVal;
        }

        ///<summary>
        /// x1 and x2 must be monotonically increasing/strictly increasing.
        ///</summary>
        public static double[] LinearInterpExtrap( IList<double> x1, IList<double> y1, IList<double> x2 )
        {
            var x1Len = x1.Count;
            var x2Len = x2.Count;
            // Needs at least two points in x1 to define the edge slopes.
            var x1Begin = x1[0];
            var x1End = x1[x1Len - 1];
            var y2 = new double[x2Len];

            // tk only moves forward, which is why x2 must be ascending; a smaller x2 later would
            // reuse a segment further right.
            int tk = 0;
            for (int i = 0; i < x2Len; i++)
            {
                // Handle out-of-bounds below lowest point
                if (x2[i] <= x1Begin)
                {
                    // Extrapolation

                    // Looking at the line defined by the first two points:
                    // y = m*x+b: (y-y1)/(x-x1)=(y2-y1)/(x2-x1) 
                    // m = (y2-y1)/(x2-x1)
                    // y = m*(x-x1)+y1
                    var m = ( y1[1] - y1[0] ) / ( x1[1] - x1[0] );
                    y2[i] = y1[0] + m * ( x2[i] - x1[0] );
                }
                // Handle out-of-bounds above highest point
                else if (x2[i] >= x1End)
                {
                    // Extrapolation

                    // Looking at the line defined by the last two points:
                    // y = m*x+b: (y-y1)/(x-x1)=(y2-y1)/(x2-x1) 
                    // m = (y2-y1)/(x2-x1)
                    // y = m*(x-x1)+y1
                    var m = ( y1[x1Len - 1] - y1[x1Len - 2] ) / ( x1[x1Len - 1] - x1[x1Len - 2] );
                    y2[i] = y1[x1Len - 1] + m * ( x2[i] - x1[x1Len - 1] );
                }
                // Interpolation
                else
                {
                    // Stops at the first x1 greater than x2[i], so x2[i] lies in [x1[tk-1],
                    // x1[tk]); tk ≥ 1 holds because x2[i] > x1[0].
                    while (tk < x1Len && x2[i] >= x1[tk])
                        tk++;
                    var m = ( y1[tk] - y1[tk - 1] ) / ( x1[tk] - x1[tk - 1] );
                    y2[i] = y1[tk - 1] + m * ( x2[i] - x1[tk - 1] );
                }
            }
            return y2;
        }

        /// <summary>
        /// Computes the component Filters for correcting IQ Modulation data.
        /// At the moment, only IF filter response is supported.
        /// Only pass in one portion of the complex gain, to just fix gain & not phase.
        /// </summary>
        /// <param name="rfCorrection"></param>
        /// <returns></returns>
        public static Tuple<Complex[], Complex[]> ComputeABFromRF( this Complex[] rfCorrection )
        {
            // Compute IF interpolator filter from path.
            var eqStep = Dsp.fft( rfCorrection, -1 );
            var AEq = new Complex[rfCorrection.Length];
            for (int i = 0; i < AEq.Length; i++)
            {
                AEq[i].re = eqStep[i].re;
            }

            var BEq = new Complex[rfCorrection.Length];
            for (int i = 0; i < BEq.Length; i++)
            {
                BEq[i].re = eqStep[i].im;
            }

            // Each half is taken back with direction 1; both results have the same length as
            // rfCorrection.
            AEq = Dsp.fft( AEq, 1 );
            BEq = Dsp.fft( BEq, 1 );

            return new Tuple<Complex[], Complex[]>( AEq, BEq );
        }

        public static void MultiplyInterlevedInPlace( this double[] vec, Complex[] by )
        {
            // vec holds re,im pairs, and by must have at least vec.Length/2 elements.
            for (int i = 0; i < vec.Length / 2; i++)
            {
                int j = 2 * i;
                var mul = new Complex( vec[j], vec[j + 1] ) * by[i];
                vec[j] = mul.re;
                vec[j + 1] = mul.im;
            }
        }

        public static void MultiplyInterlevedInPlaceInv( this double[] vec, Complex[] by )
        {
            for (int i = 0; i < vec.Length / 2; i++)
            {
                int j = 2 * i;
                // Divides by the factor, undoing MultiplyInterlevedInPlace.
                var mul = new Complex( vec[j], vec[j + 1] ) / by[i];
                vec[j] = mul.re;
                vec[j + 1] = mul.im;
            }
        }

        /// <summary>
        /// Rotates right by offset using three reversals; offset 1 on {a,b,c} gives {c,a,b}.
        /// </summary>
        public static void ShiftCircularArray( this double[] array, int offset )
        {
            if (offset != 0 && array.Length > 1)
            {
                // Reduces the offset to within ±Length, and a negative offset becomes the equal
                // right rotation.
                offset %= array.Length;
                if (offset != 0)
                {
                    if (offset < 0)
                        offset = array.Length + offset;

                    Array.Reverse( array, 0, array.Length );
                    Array.Reverse( array, 0, offset );
                    Array.Reverse( array, offset, array.Length - offset );
                }
            }
        }

        public static H2X2 MakeHMatrixFromQuadrature( double quadrature )
        {

            // -quadrature/(2π) is then multiplied back by 2π, so the angle used is just
            // -quadrature in radians.
            var quadratureNorm = -1 * quadrature / 2 / Math.PI;

            return new H2X2( 1, Math.Sin( 2 * Math.PI * quadratureNorm ), 0, Math.Cos( 2 * Math.PI * quadratureNorm ) );
        }

        public static H2X2 MakeHMatrixFromGainSymmetric( double gainRatio )
        {
            // Splits the ratio evenly between the two paths: a ratio of 3 gives 0.5, so the
            // diagonal is 1.5 and 0.5, keeping the 3:1 ratio.
            var gainNorm =  ( gainRatio - 1 ) / ( gainRatio + 1 );
            return new H2X2( 1 + gainNorm, 0, 0, 1 - gainNorm );
        }

        public static H2X2 MakeHMatrixFromGainAsymmetric( double gainRatio )
        {
            // The larger path stays at 1 and the other is scaled down; a ratio of 2 gives diag(1,
            // 0.5), and a ratio of 0.5 gives diag(0.5, 1).
            return !( gainRatio < 1 ) ? new H2X2( 1, 0, 0, 1 / gainRatio ) : new H2X2( gainRatio, 0, 0, 1 );
        }

        public static H2X2 MakeHMatrixFromGainAndQuad( double gainRatio, double quadrature )
        {
            var gainNorm = (gainRatio - 1) / (gainRatio + 1);
            var quadratureNorm = -1 * quadrature / 2 / Math.PI;
            var outI = 1 + gainNorm;
            var outQs = (1 - gainNorm) * Math.Sin(2 * Math.PI * quadratureNorm);
            var outQc = (1 - gainNorm) * Math.Cos(2 * Math.PI * quadratureNorm);

            return new H2X2( outI, outQs, 0, outQc );
        }

        public static H2X2 MakeHMatrixComplete( double gainRatio, double quadrature, bool invertI, bool invertQ, bool swapInputs)
        {
            // Inversions and the swap are applied after gain and quadrature, and normalization is
            // applied last so the final matrix is scaled.
            var h = MakeHMatrixFromGainAndQuad( gainRatio, quadrature );
            if (invertI)
                h.InvertInputI();
            if (invertQ)
                h.InvertInputQ();
            if (swapInputs)
                h.SwapColumns();

            h.NormalizePathsToMaxMag();

            return h;
        }
    }
}
