using System;
using Keysight.ModularInstruments.Core.DspLib;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    /// <summary>
    /// Helper methods to generate digital data streams representing individual channel filters and channel correction filters.
    /// </summary>
    public class ChannelFilterHelper
    {
        #region Application-level helper functions
        /// <summary>
        /// Apply a phase
        /// ramp to the filter response, corresponding to a group delay compensation. 
        /// </summary>
        /// <param name="H">The filter response</param>
        /// <param name="delay">The delay (in samples).</param>
        public static void ApplyPhaseRamp(Complex[] H, double delay)
        {
            int N = H.Length;

            // Limit the delay to half of the filter_response length
            delay = System.Math.Min(N / 2, System.Math.Max(0, delay));

            double
                thetaStep = -2 * System.Math.PI * delay / N;
            Complex
                unitStep = new Complex(System.Math.Cos(thetaStep), System.Math.Sin(thetaStep)),
                current = unitStep;

            Complex[]
                temp = new Complex[N];
            temp[0] = H[0];

            // Bins b and N-b get conjugate rotations, so a real impulse response stays real after
            // the phase ramp; bin 0 is left unchanged.
            for (int b = 1; b <= N / 2; b++)
            {
                temp[b] = H[b] * current;
                temp[N - b] = H[N - b] * current.Conj();

                current *= unitStep;
            }

            // A scratch array is used and copied back, so the caller's array is updated in place.
            Array.Copy(temp, H, N);
        }

        /// <summary>
        /// Compute the Gain and Phase Error filters
        /// </summary>
        /// <param name="gerr">Gain error </param>
        /// <param name="perr">Phase error </param>
        /// <param name="Ep">The EP filter</param>
        /// <param name="Epp">The EPP filter</param>
        public static void ComputeGainPhaseError(double gerr, double perr, out Complex Ep, out Complex Epp)
        {
            // Complex gain multiplier 'A'
            double Ar = (1.0 + gerr);
            // For gerr = 0 and perr = 0, Ar = 1, Ai = 0 and pt = 1, so Ep = 1 and Epp = 0, and the
            // channels pass through unchanged.
            double Ai = (1.0 - gerr) * System.Math.Sin(2.0 * System.Math.PI * perr);

            double pt = (1.0 - gerr) * System.Math.Cos(2.0 * System.Math.PI * perr);

            // EP = 0.5 * (A + ptp)
            // Epp = 0.5 * (A - ptp)
            // where ptp = complex conjugate of pt;
            Ep.re = 0.5 * (Ar + pt);
            Ep.im = 0.5 * (0 - Ai);

            Epp.re = 0.5 * (Ar - pt);
            Epp.im = 0.5 * (0 + Ai);
        }

        /// <summary>
        /// Create a channel filter with a known gain and phase error
        /// </summary>
        /// <param name="gerr">Gain error</param>
        /// <param name="perr">Phase error</param>
        /// <param name="Hp">Response of baseline c-hannel filter_response</param>
        /// <param name="Hpp">Response of baseline d-channel filter_response</param>
        /// <param name="Cp">Receives the c-channel filter_response with the error applied</param>
        /// <param name="Cpp">Receives the d-channel filter_response with the error applied</param>
        public static void AddGainPhaseError(double gerr, double perr, Complex[] Hp, Complex[] Hpp,
            Complex[] Cp, Complex[] Cpp)
        {
            Complex Ep, Epp;

            // ComputeGainPhaseError
            ComputeGainPhaseError(gerr, perr, out Ep, out Epp);

            // Channel filter_response with gain and phase error
            int numFilterCoeffs = Hp.Length;

            // Apply the Ep, Epp results to generate the result
            for (int f = 0; f < numFilterCoeffs; f++)
            {
                // fd mirrors f to the negative-frequency bin, with DC mapping to itself; for 8
                // coefficients, f = 3 pairs with fd = 5.
                int fd = (f == 0) ? 0 : numFilterCoeffs - f;
                // Each output mixes its own channel through Ep with the conjugated mirrored
                // response of the other channel through Epp, which models the image introduced by
                // the error.
                Cp[f] = Ep * Hp[f] + Epp * Hpp[fd].Conj();
                Cpp[f] = Epp * Hp[fd].Conj() + Ep * Hpp[f];
            }
        }
        /// <summary>
        /// Add inter-channel skew 
        /// </summary>
        /// <param name="skewError">Amount of skew to add</param>
        /// <param name="Hp">Filter for d-channel</param>
        /// <param name="Hpp">Filter for dd-channel</param>
        public static void AddSkewError(double skewError, Complex[] Hp, Complex[] Hpp)
        {
            int fftSize = Hp.Length;
            int numFilterCoeffs = fftSize / 2;

            double
                thetaStep = -2 * System.Math.PI * (skewError / 2) / fftSize;
            Complex
                unitStep = new Complex(System.Math.Cos(thetaStep), System.Math.Sin(thetaStep)),
                current = unitStep;

            Complex[]
                phase0 = new Complex[fftSize],
                phase1 = new Complex[fftSize];
            phase0[0] = phase1[0] = Hp[0];

            for (int f = 1; f <= numFilterCoeffs; f++)
            {
                phase0[f] = Hp[f] * current;
                phase0[fftSize - f] = Hp[fftSize - f] * current.Conj();

                phase1[f] = Hp[f] * current.Conj();
                phase1[fftSize - f] = Hp[fftSize - f] * current;

                current *= unitStep;
            }

            for (int i = 0; i < fftSize; i++)
            {
                // The average and half-difference of the two shifted copies overwrite both inputs;
                // Hpp's original contents are never read.
                Hp[i] = 0.5 * (phase0[i] + phase1[i]);
                Hpp[i] = 0.5 * (phase0[i] - phase1[i]);
            }
        }

        /// <summary>
        /// Create a channel filter with the expected delay (latency) so that the 
        /// filter is not clipped at the boundary
        /// </summary>
        /// <param name="ntaps">Number of taps of the baseline filter_response to generate</param>
        /// <param name="latency">Requested latency (in samples)</param>
        /// <returns>The resulting response</returns>
        public static Complex[] GenerateBaselineChannelFilter(int ntaps, int latency)
        {
            // The FFT is twice the tap count, leaving room to delay the response without wrapping.
            int fftSize = 2 * ntaps;

            // Generate the ideal filter_response
            double[] idealFilter = Dsp.FilterStdResponse(Dsp.FilterTypes.HalfBandLowPass,
                0.9 * fftSize / 2, 0.1, fftSize);

            // Create latency phase ramp
            double
                thetaStep = -2 * System.Math.PI * latency / fftSize;
            Complex
                unitStep = new Complex(System.Math.Cos(thetaStep), System.Math.Sin(thetaStep)),
                current = unitStep;

            // Apply phase ramp on the impulse response
            Complex[]
                h = new Complex[fftSize];

            h[0] = idealFilter[0];

            // Only bins 1..ntaps are filled, with mirrored conjugates, so the response is
            // conjugate-symmetric and its impulse response real.
            for (int i = 1; i <= ntaps; i++)
            {
                h[i] = idealFilter[i] * current;
                h[fftSize - i] = idealFilter[i] * current.Conj();

                current *= unitStep;
            }
            return h;
        }

        /// <summary>
        /// Remove the circular convolution effect from filters for A and B channels
        /// </summary>
        /// <param name="Cp">A-channel filter</param>
        /// <param name="Cpp">B-channel filter</param>
        public static void PreventCircularConvolution(ref Complex[] Cp, ref Complex[] Cpp)
        {
            int fftSize = Cp.Length;
            int numFilterCoeffs = fftSize / 2;

            // Prevent circular convolution for both channels
            Dsp.fft(Cp, fftSize, -1);
            Dsp.fft(Cpp, fftSize, -1);

            // Only the first fftSize/2 taps survive, so filtering with a zero-padded block does
            // not wrap around circularly.
            Array.Clear(Cp, numFilterCoeffs, numFilterCoeffs);
            Array.Clear(Cpp, numFilterCoeffs, numFilterCoeffs);

            Dsp.fft(Cp, fftSize, 1);
            Dsp.fft(Cpp, fftSize, 1);

            for (int n = 0; n < fftSize; n++)
            {
                Cp[n] /= fftSize;
                Cpp[n] /= fftSize;
            }
        }

        /// <summary>
        /// Remove the circular convolution effect from filters
        /// </summary>
        /// <param name="Cp">Channel filter response </param>
        public static void PreventCircularConvolution(ref Complex[] Cp)
        {
            int fftSize = Cp.Length;
            int numFilterCoeffs = fftSize / 2;

            Dsp.fft(Cp, fftSize, -1);
            Array.Clear(Cp, numFilterCoeffs, numFilterCoeffs);
            Dsp.fft(Cp, fftSize, 1);

            for (int i = 0; i < fftSize; i++)
            {
                Cp[i] /= fftSize;
            }
        }
        #endregion
    }
}
