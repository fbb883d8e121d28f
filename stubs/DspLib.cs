// Stand-in for the instrument maker's DSP library (not available): a complex number, the
// discrete Fourier transform and a standard low-pass response.
using System;
using System.Globalization;

namespace Keysight.ModularInstruments.Core.DspLib
{
    /// <summary>
    /// A complex number.
    /// </summary>
    [Serializable]
    public struct Complex
    {
        /// <summary>Real part.</summary>
        public double re;

        /// <summary>Imaginary part.</summary>
        public double im;

        /// <summary>Creates the number re + j im.</summary>
        public Complex(double re, double im)
        {
            this.re = re;
            this.im = im;
        }

        /// <summary>A real number.</summary>
        public static implicit operator Complex(double value)
        {
            return new Complex(value, 0);
        }

        /// <summary>Sum.</summary>
        public static Complex operator +(Complex a, Complex b)
        {
            return new Complex(a.re + b.re, a.im + b.im);
        }

        /// <summary>Difference.</summary>
        public static Complex operator -(Complex a, Complex b)
        {
            return new Complex(a.re - b.re, a.im - b.im);
        }

        /// <summary>Negation.</summary>
        public static Complex operator -(Complex a)
        {
            return new Complex(-a.re, -a.im);
        }

        /// <summary>Product.</summary>
        public static Complex operator *(Complex a, Complex b)
        {
            return new Complex(a.re * b.re - a.im * b.im, a.re * b.im + a.im * b.re);
        }

        /// <summary>Quotient.</summary>
        public static Complex operator /(Complex a, Complex b)
        {
            double d = b.MagSqr();
            return new Complex((a.re * b.re + a.im * b.im) / d, (a.im * b.re - a.re * b.im) / d);
        }

        /// <summary>Complex conjugate.</summary>
        public Complex Conj()
        {
            return new Complex(re, -im);
        }

        /// <summary>Magnitude.</summary>
        public double Mag()
        {
            return Math.Sqrt(MagSqr());
        }

        /// <summary>Squared magnitude.</summary>
        public double MagSqr()
        {
            return re * re + im * im;
        }

        /// <summary>The number as "(re, im)".</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", re, im);
        }
    }

    /// <summary>
    /// Signal processing routines.
    /// </summary>
    public static class Dsp
    {
        /// <summary>Standard filter responses.</summary>
        public enum FilterTypes
        {
            /// <summary>Low pass with a raised-cosine roll-off.</summary>
            HalfBandLowPass,
        }

        /// <summary>
        /// Discrete Fourier transform of the first n points of x, in place. direction -1 sums
        /// x[k]·e^+j2πkn/N (a response to its impulse response), +1 sums x[n]·e^-j2πkn/N (back);
        /// neither is scaled.
        /// </summary>
        public static void fft(Complex[] x, int n, int direction)
        {
            var result = new Complex[n];
            for (int k = 0; k < n; k++)
            {
                Complex sum = 0;
                for (int t = 0; t < n; t++)
                {
                    double angle = -direction * 2 * Math.PI * ((long)k * t % n) / n;
                    sum += x[t] * new Complex(Math.Cos(angle), Math.Sin(angle));
                }
                result[k] = sum;
            }
            Array.Copy(result, x, n);
        }

        /// <summary>
        /// Discrete Fourier transform of x into a new array; x is left as it is.
        /// </summary>
        public static Complex[] fft(Complex[] x, int direction)
        {
            var result = (Complex[])x.Clone();
            fft(result, result.Length, direction);
            return result;
        }

        /// <summary>
        /// n real values of a low-pass magnitude response over FFT bins (bin k and bin n-k are the
        /// same frequency): 1 in the pass band, 0 in the stop band and a raised-cosine roll-off of
        /// relative width transition centred on bin edge.
        /// </summary>
        public static double[] FilterStdResponse(FilterTypes type, double edge, double transition, int n)
        {
            var response = new double[n];
            double width = transition * edge;
            double start = edge - width / 2;
            for (int k = 0; k < n; k++)
            {
                double f = Math.Min(k, n - k);
                if (f <= start)
                    response[k] = 1;
                else if (f < start + width)
                    response[k] = 0.5 * (1 + Math.Cos(Math.PI * (f - start) / width));
            }
            return response;
        }
    }
}
