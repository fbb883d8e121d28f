/*
 * Checks DspExtensions, H2X2, M9xxxBasebandFilter and ChannelFilterHelper with small hand-made
 * inputs whose results can be worked out by hand. Complex and real values are compared to nine
 * decimal places, complex ones through AssertComplex. Each test builds its own arrays, and several
 * check that an operation followed by its inverse gives back the input, or that the input array is
 * left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Keysight.ModularInstruments.Core.DspLib;
using Keysight.ModularInstruments.M9xxxSupport;
using Xunit;

namespace M9xxxSupport.Tests
{
    public class DspTests
    {
        /// <summary>
        /// Decimal places for Assert.Equal on doubles, used for every approximate comparison here.
        /// </summary>
        private const int Digits = 9;

        /// <summary>
        /// Compares the real and imaginary parts separately to Digits places.
        /// </summary>
        private static void AssertComplex(double re, double im, Complex actual)
        {
            Assert.Equal(re, actual.re, Digits);
            Assert.Equal(im, actual.im, Digits);
        }

        [Fact]
        public void DspExtensionsComputeVectorOperations()
        {
            var ramp = new Complex[4];
            // Element i becomes the unit phasor at angle 0.3·i, starting from 1 at i = 0.
            ramp.PhaseRamp(0.3);
            for (int i = 0; i < 4; i++)
                AssertComplex(Math.Cos(0.3 * i), Math.Sin(0.3 * i), ramp[i]);

            var rotated = new Complex[] { new Complex(2, 0) };
            // A quarter turn maps 2 + 0j to 0 + 2j.
            rotated.Rotate(Math.PI / 2);
            AssertComplex(0, 2, rotated[0]);

            // (1 + 2j)(3 − j) = 3 − j + 6j + 2 = 5 + 5j.
            var product = new Complex[] { new Complex(1, 2) }.Multiply(new Complex(3, -1));
            AssertComplex(5, 5, product[0]);

            var shifted = new double[] { 1, 2, 3, 4, 5 };
            // Shifts towards higher indices with wrap-around, so the last two elements come first;
            // a negative count shifts back.
            shifted.ShiftCircularArray(2);
            Assert.Equal(new double[] { 4, 5, 1, 2, 3 }, shifted);
            shifted.ShiftCircularArray(-2);
            Assert.Equal(new double[] { 1, 2, 3, 4, 5 }, shifted);

            // Below the first point, between points, and above the last point.
            var y = DspExtensions.LinearInterpExtrap(new double[] { 0, 1, 3 }, new double[] { 0, 2, 3 }, new double[] { -1, 0.5, 2, 5 });
            // With x = {0,1,3} and y = {0,2,3}: −1 uses the first segment's slope 2 to give −2,
            // 0.5 gives 1, 2 gives 2.5 on the slope-0.5 segment, and 5 extends that last slope to
            // 4.
            Assert.Equal(new[] { -2.0, 1.0, 2.5, 4.0 }, y);

            // Samples sit at x = start + k·step: (0, −1) and (1, 1) cross at 0.5; (2, −2), (2.5,
            // 0) and (3, 2) cross at 2.5.
            Assert.Equal(0.5, DspExtensions.ZeroCrossingLinReg(0, 1, new double[] { -1, 1 }), Digits);
            Assert.Equal(2.5, DspExtensions.ZeroCrossingLinReg(2, 0.5, new double[] { -2, 0, 2 }), Digits);

            var interleaved = new[] { new Complex(1, 2), new Complex(3, 4) }.ConvertToInterleavedRealImag();
            // Real and imaginary parts alternate, one pair per complex value.
            Assert.Equal(new double[] { 1, 2, 3, 4 }, interleaved);
            AssertComplex(3, 4, interleaved.ConvertFromInterleavedRealImagToComplex()[1]);
            var factors = new[] { new Complex(0, 2), new Complex(1, -1) };
            interleaved.MultiplyInterlevedInPlace(factors);
            // The Inv multiply undoes the first one, returning the values 1, 2, 3, 4.
            interleaved.MultiplyInterlevedInPlaceInv(factors);
            for (int i = 0; i < 4; i++)
                Assert.Equal(i + 1, interleaved[i], Digits);

            var mid = DspExtensions.Interpolate(new[] { new Complex(0, 0) }, new[] { new Complex(4, 2) }, 2, 1);
            // Halfway between 0 and 4 + 2j is 2 + 1j.
            AssertComplex(2, 1, mid[0]);
        }

        [Fact]
        public void DetrendPhaseRemovesALinearPhase()
        {
            // Magnitude 2, with phase rising 0.25 per sample from 0.4.
            var vec = Enumerable.Range(0, 6).Select(i => DspExtensions.MakeComplexFromPolar(2, 0.4 + 0.25 * i)).ToList();
            vec.DetrendPhase();
            foreach (var v in vec)
            {
                Assert.Equal(2, v.Mag(), Digits);
                // Only the slope is removed: the phase at sample 0, 0.4, is kept for every sample,
                // and magnitudes are untouched.
                Assert.Equal(0.4, v.Phase(), Digits);
            }
        }

        [Fact]
        public void ComputeABFromRFSplitsTheResponseIntoAAndBPaths()
        {
            // The transforms are unscaled, so A and B come out N times the response's parts.
            var rf = Enumerable.Repeat(DspExtensions.MakeUnitPhaser(0.5), 8).ToArray();
            var ab = rf.ComputeABFromRF();
            // The input array is left as it was.
            Assert.All(rf, v => AssertComplex(Math.Cos(0.5), Math.Sin(0.5), v));
            Assert.All(ab.Item1, v => AssertComplex(8 * Math.Cos(0.5), 0, v));
            Assert.All(ab.Item2, v => AssertComplex(8 * Math.Sin(0.5), 0, v));
        }

        [Fact]
        public void HMatrixBuildersApplyGainQuadratureInversionAndSwap()
        {
            var gain = DspExtensions.MakeHMatrixFromGainSymmetric(3);
            // Gain 3 is split as 1.5 on h11 and 0.5 on h22, a ratio of 3 between the paths.
            AssertComplex(1.5, 0, gain.h11);
            AssertComplex(0.5, 0, gain.h22);
            var asym = DspExtensions.MakeHMatrixFromGainAsymmetric(0.5);
            // The asymmetric form puts the whole gain 0.5 on h11 and leaves h22 at 1.
            AssertComplex(0.5, 0, asym.h11);
            AssertComplex(1, 0, asym.h22);

            var quad = DspExtensions.MakeHMatrixFromQuadrature(0.1);
            // The quadrature angle 0.1 enters with its sign flipped: h12 = sin(−0.1), h22 =
            // cos(−0.1).
            AssertComplex(Math.Sin(-0.1), 0, quad.h12);
            AssertComplex(Math.Cos(-0.1), 0, quad.h22);

            // Gain 1, no quadrature: identity, then I inverted and the inputs swapped.
            var h = DspExtensions.MakeHMatrixComplete(1, 0, true, false, true);
            AssertComplex(0, 0, h.h11);
            AssertComplex(-1, 0, h.h12);
            AssertComplex(1, 0, h.h21);
            AssertComplex(0, 0, h.h22);

            // Normalisation scales the larger path to a magnitude of 1.
            var scaled = DspExtensions.MakeHMatrixComplete(3, 0, false, false, false);
            // Symmetric gain 3 gives 1.5 and 0.5; dividing by the larger, 1.5, yields 1 and 1/3.
            AssertComplex(1, 0, scaled.h11);
            AssertComplex(1.0 / 3, 0, scaled.h22);
        }

        [Fact]
        public void H2X2AlgebraAndTransforms()
        {
            var a = new H2X2(new Complex(1, 1), new Complex(2, 0), new Complex(0, -1), new Complex(3, 2));
            // A matrix times its inverse gives the identity to nine places.
            var identity = a * a.Inv();
            AssertComplex(1, 0, identity.h11);
            AssertComplex(0, 0, identity.h12);
            AssertComplex(0, 0, identity.h21);
            AssertComplex(1, 0, identity.h22);

            var array = new[] { a, H2X2.One };
            // A round trip through CSV text keeps both matrices and all four entries of each.
            var back = H2X2.AsArrayFromStringCsv(array.ToStringCsv());
            Assert.Equal(2, back.Length);
            for (int k = 0; k < 4; k++)
            {
                AssertComplex(a[k].re, a[k].im, back[0][k]);
                AssertComplex(H2X2.One[k].re, H2X2.One[k].im, back[1][k]);
            }

            // ConjugateSymmetric: last element first, the first in the middle, conjugates below it.
            var vec = new[] { H2X2.One * 1.0, H2X2.One * new Complex(0, 2), H2X2.One * 3.0 };
            var sym = vec.ConjugateSymmetric();
            // Three inputs give 2·(3 − 1) = 4 outputs.
            Assert.Equal(4, sym.Length);
            AssertComplex(3, 0, sym[0].h11);
            AssertComplex(0, -2, sym[1].h11);
            AssertComplex(1, 0, sym[2].h11);
            AssertComplex(0, 2, sym[3].h11);

            var upper = new[] { H2X2.One * 1.0, H2X2.One * 2.0, H2X2.One * 3.0, H2X2.One * 4.0 }.UpperHalf();
            // Four elements give their second half, 3 and 4, followed by the first element, 1.
            Assert.Equal(new[] { 3.0, 4.0, 1.0 }, upper.Select(h => h.h11.re));

            // Doubling the length in the time domain keeps a flat response flat (the unscaled
            // transforms multiply it by the length).
            var flat = Enumerable.Repeat(H2X2.One, 4).ToArray();
            var padded = flat.TimeDomainZeroPadDouble();
            Assert.Equal(8, padded.Length);
            Assert.All(padded, h => AssertComplex(4, 0, h.h11));

            var norm = new[] { H2X2.One * 4.0, H2X2.One * new Complex(0, 2) };
            // The largest magnitude is 4, so 4 becomes 1 and 2j becomes 0.5j.
            norm.NormalizeToMaxMag();
            AssertComplex(1, 0, norm[0].h11);
            AssertComplex(0, 0.5, norm[1].h22);
        }

        [Fact]
        public void BasebandFilterSkewConvolutionGainAndSampling()
        {
            var filter = new M9xxxBasebandFilter();
            // A default filter has 257 taps at unit gain; TapGain one past the last tap reads 0.
            Assert.Equal(257, filter.Length);
            Assert.Equal(1, filter.Gain, Digits);
            Assert.Equal(0, filter.TapGain(257));

            const double delay = 4e-8;
            filter.ApplyTimeSkewOnOutput(delay);
            // The phase step per bin is −π·delay·FrequencyResolution: h11 takes that slope and h22
            // the opposite one, so bin 5 sits at angles ±5·step.
            double step = -2 * Math.PI * delay * filter.FrequencyResolution / 2;
            AssertComplex(Math.Cos(5 * step), Math.Sin(5 * step), filter[5].h11);
            AssertComplex(Math.Cos(5 * step), -Math.Sin(5 * step), filter[5].h22);
            // The same delay negated on the input cancels the output skew, leaving every h11 and
            // h22 at 1.
            filter.ApplyTimeSkewOnInput(-delay);
            Assert.All(filter.Coefficients, h => AssertComplex(1, 0, h.h11));
            Assert.All(filter.Coefficients, h => AssertComplex(1, 0, h.h22));

            var clone = (M9xxxBasebandFilter)filter.Clone();
            // Convolving with a flat response of 2 over all 257 bins gives 2·257 = 514 on the
            // diagonal at bin 7, and nothing off it.
            clone.ConvolveRfResponse(Enumerable.Repeat(new Complex(2, 0), 257).ToArray());
            AssertComplex(2 * 257, 0, clone[7].h11);
            AssertComplex(0, 0, clone[7].h12);
            // NormalizeToMax brings 514 back to 1.
            clone.NormalizeToMax();
            AssertComplex(1, 0, clone[7].h11);
            AssertComplex(1, 0, filter[7].h11);

            filter.ApplyQuadratureLH(0.25);
            // The value 0.25 gives h12 = −1 and h22 = 0, the sine and cosine of minus a quarter
            // turn.
            AssertComplex(-1, 0, filter[0].h12);
            AssertComplex(0, 0, filter[0].h22);

            // Upsampling adds one coefficient (257 to 258); downsampling drops one (257 to 256).
            Assert.Equal(258, new M9xxxBasebandFilter().UpsampleCoefficients().Length);
            Assert.Equal(256, new M9xxxBasebandFilter().DownSampleCoefficiens().Length);
        }

        [Fact]
        public void BasebandFilterXmlAndSerializationInfoForms()
        {
            var filter = new M9xxxBasebandFilter(1e6, new[] { new H2X2(new Complex(1, 2), 0, 0, new Complex(0.5, 0)) });
            // The XML round trip keeps both the resolution and the coefficients.
            var back = filter.XmlSerializeToString().XmlDeserializeFromString<M9xxxBasebandFilter>();
            Assert.Equal(1e6, back.FrequencyResolution);
            AssertComplex(1, 2, back[0].h11);
            AssertComplex(0.5, 0, back[0].h22);

            var info = new SerializationInfo(typeof(M9xxxBasebandFilter), new FormatterConverter());
            info.AddValue("FrequencyResolution", 3e6);
            // Eight numbers per matrix, a real and an imaginary part for each of its four entries
            // with h22 as the last pair, and ';' between matrices.
            info.AddValue("Coefficients", "1,0,0,0,0,0,1,0;2,0,0,0,0,0,2,0");
            var fromInfo = new M9xxxBasebandFilter(info, new StreamingContext());
            Assert.Equal(3e6, fromInfo.FrequencyResolution);
            Assert.Equal(2, fromInfo.Length);
            AssertComplex(2, 0, fromInfo[1].h22);

            // A SerializationInfo without these values throws SerializationException.
            Assert.Throws<SerializationException>(() => new M9xxxBasebandFilter(new SerializationInfo(typeof(M9xxxBasebandFilter), new FormatterConverter()), new StreamingContext()));
        }

        [Fact]
        public void ChannelFilterDesign()
        {
            // Size 8 gives 2·8 = 16 bins.
            var baseline = ChannelFilterHelper.GenerateBaselineChannelFilter(8, 3);
            Assert.Equal(16, baseline.Length);
            for (int i = 1; i < 16; i++)
            {
                // Bin i is the conjugate of bin 16 − i, so the filter is real in the time domain;
                // bin 0 is exactly 1.
                AssertComplex(baseline[16 - i].re, -baseline[16 - i].im, baseline[i]);
            }
            AssertComplex(1, 0, baseline[0]);

            var hp = Enumerable.Range(0, 8).Select(i => new Complex(i, 1)).ToArray();
            var hpp = Enumerable.Range(0, 8).Select(i => new Complex(1, -i)).ToArray();
            var cp = new Complex[8];
            var cpp = new Complex[8];
            // Zero gain and phase error copy Hp and Hpp through unchanged.
            ChannelFilterHelper.AddGainPhaseError(0, 0, hp, hpp, cp, cpp);
            for (int i = 0; i < 8; i++)
            {
                AssertComplex(hp[i].re, hp[i].im, cp[i]);
                AssertComplex(hpp[i].re, hpp[i].im, cpp[i]);
            }

            // A flat response has a single impulse; circular-convolution removal keeps it.
            var flat = Enumerable.Repeat(new Complex(1, 0), 8).ToArray();
            ChannelFilterHelper.PreventCircularConvolution(ref flat);
            Assert.All(flat, v => AssertComplex(1, 0, v));

            // A response delayed by 2 of 8 samples keeps its tap; one delayed by 6 loses it.
            var early = Enumerable.Range(0, 8).Select(k => DspExtensions.MakeUnitPhaser(-2 * Math.PI * 2 * k / 8)).ToArray();
            var late = Enumerable.Range(0, 8).Select(k => DspExtensions.MakeUnitPhaser(-2 * Math.PI * 6 * k / 8)).ToArray();
            var kept = early.Duplicate();
            // A delay of 2 lies within N/2 = 4 samples and is kept unchanged; a delay of 6 lies
            // past it, and the whole late response is zeroed.
            ChannelFilterHelper.PreventCircularConvolution(ref early, ref late);
            for (int k = 0; k < 8; k++)
                AssertComplex(kept[k].re, kept[k].im, early[k]);
            Assert.All(late, v => AssertComplex(0, 0, v));

            // The baseline filter's main lobe, delayed by 8 of 32 taps, is kept.
            var lobe = ChannelFilterHelper.GenerateBaselineChannelFilter(16, 8);
            var windowed = lobe.Duplicate();
            // Size 16 gives 32 bins; the windowing may alter bins slightly, so each may differ by
            // a magnitude below 0.2.
            ChannelFilterHelper.PreventCircularConvolution(ref windowed);
            for (int k = 0; k < 32; k++)
                Assert.True((windowed[k] - lobe[k]).Mag() < 0.2, "bin " + k);

            // The delay is clamped to N/2 = 4 bins of phase ramp.
            var ramped = Enumerable.Repeat(new Complex(1, 0), 8).ToArray();
            ChannelFilterHelper.ApplyPhaseRamp(ramped, 100);
            // With the delay clamped to 4, bin 1 gets angle −2π·4/8 = −π, and bin 7, frequency −1,
            // gets its conjugate.
            var expected = DspExtensions.MakeUnitPhaser(-2 * Math.PI * 4 * 1 / 8);
            AssertComplex(expected.re, expected.im, ramped[1]);
            AssertComplex(expected.re, -expected.im, ramped[7]);

            // A skew error of zero leaves Hp as it is and Hpp zero.
            var skewP = Enumerable.Range(0, 8).Select(i => new Complex(i, 0)).ToArray();
            var skewPP = new Complex[8];
            ChannelFilterHelper.AddSkewError(0, skewP, skewPP);
            AssertComplex(3, 0, skewP[3]);
            AssertComplex(0, 0, skewPP[3]);
        }
    }
}
