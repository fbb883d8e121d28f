/*
 * Represents a 2x2 complex matrix whose four elements can also be read by a flat index 0 to 3 in
 * row order (h11, h12, h21, h22). The struct supplies matrix algebra and CSV round-tripping, and
 * the companion extension class works on arrays of matrices, one per frequency bin. Such an array
 * is handled as four separate complex sequences, one per element index: the path helpers copy one
 * element out of every matrix, run Dsp.fft or a conjugate-symmetric layout on it, and write it
 * back with SetPath. The normalisation helpers scale a whole array by one real factor so that a
 * chosen magnitude measure becomes 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Keysight.ModularInstruments.Core.DspLib;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    [Serializable]
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public struct H2X2
    {
      
        /// <summary>
        /// Identity matrix, so multiplying by it leaves a matrix unchanged; Zero below is the
        /// additive identity.
        /// </summary>
        public readonly static H2X2 One = new H2X2(1.0, 0, 0, 1.0);
        public readonly static H2X2 Zero = new H2X2(0, 0, 0, 0);

        public H2X2(Complex h11, Complex h12, Complex h21, Complex h22)
        {
            this.h11 = h11;
            this.h12 = h12;
            this.h21 = h21;
            this.h22 = h22;
        }

        /// <summary>
        /// Copy constructor; because H2X2 is a struct, plain assignment copies the four fields the
        /// same way.
        /// </summary>
        public H2X2(H2X2 rh)
        {
            this.h11 = rh.h11;
            this.h12 = rh.h12;
            this.h21 = rh.h21;
            this.h22 = rh.h22;
        }

        public Complex h11;
        public Complex h12;
        public Complex h21;
        public Complex h22;


        /// <summary>
        /// Flat index in row order: 0=h11, 1=h12, 2=h21, 3=h22. The path helpers and the m &lt; 4
        /// loops depend on this order. Any other key throws IndexOutOfRangeException on both get
        /// and set.
        /// </summary>
        public Complex this[int key]
        {
            get
            {
                switch (key)
                {
                    case 0:
                        return h11;
                    case 1:
                        return h12;
                    case 2:
                        return h21;
                    case 3:
                        return h22;
                    default:
                        throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (key)
                {
                    case 0:
                        h11 = value;
                        break;
                    case 1:
                        h12 = value;
                        break;
                    case 2:
                        h21 = value;
                        break;
                    case 3:
                        h22 = value;
                        break;
                    default:
                        throw new IndexOutOfRangeException();
                }

            }
        }
         
        /// <summary>
        /// Inv divides by this value.
        /// </summary>
        public Complex Det()
        {
            return this.h11 * this.h22 - this.h12 * this.h21;
        }

        /// <summary>
        /// Inverts by the adjugate formula: swap the diagonal, negate the off-diagonal, then scale
        /// by 1/Det. Example: [[2,0],[0,4]] has Det 8, and its adjugate [[4,0],[0,2]] times 1/8
        /// gives [[0.5,0],[0,0.25]].
        /// </summary>
        public H2X2 Inv()
        {
            Complex invDet = 1.0d / Det();
            H2X2 output;
            output.h11 = this.h22;
            output.h12 = (-this.h12);
            output.h21 = (-this.h21);
            output.h22 = this.h11;
            // output is assigned field by field above, which C# requires before the unassigned
            // local can be used in the operator.
            output *= invDet;
            return output;

        }

        /// <summary>
        /// Conjugates each element in place without transposing.
        /// </summary>
        public H2X2 Conj()
        {
            return new H2X2(this.h11.Conj(), this.h12.Conj(), this.h21.Conj(), this.h22.Conj());
        }

        /// <summary>
        /// Sums the element magnitudes along each row (h11+h12 and h21+h22) and returns the larger
        /// sum; for example [[1,-1],[0,0.5]] gives max(2, 0.5) = 2.
        /// </summary>
        public double MaxPathMag()
        {
            double pathAMag = (h11.Mag() + h12.Mag());
            double pathBMag = (h22.Mag() + h21.Mag());
            return Math.Max(pathAMag, pathBMag);
        }

        /// <summary>
        /// Root-mean-square of the same two row sums that MaxPathMag uses, sqrt((a²+b²)/2). The
        /// identity gives sqrt((1+1)/2) = 1, and row sums of 2 and 0 give sqrt(2).
        /// </summary>
        public double Gain()
        {
            double magH11 = h11.Mag();
            double magH21 = h21.Mag();
            double magH12 = h12.Mag();
            double magH22 = h22.Mag();

            double mixerInputMagPath1 = magH11 + magH12;
            double mixerInputMagPath2 = magH22 + magH21;
            double gain = (mixerInputMagPath1 * mixerInputMagPath1 + mixerInputMagPath2 * mixerInputMagPath2)/2.0d;
            return  Math.Sqrt(gain);            
        }

        /// <summary>
        /// Scales all four elements so that the larger row sum of magnitudes becomes 1. An all-zero
        /// matrix makes MaxPathMag 0, so the factor is infinite.
        /// </summary>
        public void NormalizePathsToMaxMag()
        {
            double factor = 1.0f / MaxPathMag();
            h11 *= factor;
            h12 *= factor;
            h21 *= factor;
            h22 *= factor;
        }

        /// <summary>
        /// Exchanges the first and second columns. Only the first column is saved, because the
        /// second is read before it is overwritten.
        /// </summary>
        public void SwapColumns()
        {
            var h11o = h11;
            var h21o = h21;
            h11 = h12;
            h12 = h11o;
            h21 = h22;
            h22 = h21o;
        }

        /// <summary>
        /// Exchanges the two rows. Only the first row is saved, because the second is read before
        /// it is overwritten.
        /// </summary>
        public void SwapRows()
        {
            var h11o = h11;
            var h12o = h12;
            h11 = h21;
            h12 = h22;
            h21 = h11o;
            h22 = h12o;
        }

        /// <summary>
        /// Negates the first column (h11, h21), which is the column the first entry of a column
        /// vector multiplies.
        /// </summary>
        public void InvertInputI()
        {
            h11 = -h11;
            h21 = -h21;
        }

        /// <summary>
        /// Negates the second column (h12, h22).
        /// </summary>
        public void InvertInputQ()
        {
            h22 = -h22;
            h12 = -h12;
        }

        /// <summary>
        /// Writes eight numbers, the real and imaginary part of each element in row order, using
        /// the invariant-culture Complex ToStringCsv extension; FromStringCsv reads the same layout
        /// back.
        /// </summary>
        public string ToStringCsv()
        {
            string output = this.h11.ToStringCsv() + "," + this.h12.ToStringCsv() + "," + this.h21.ToStringCsv() + "," + this.h22.ToStringCsv();
            return output;
         }

        /// <summary>
        /// Needs at least eight comma-separated numbers; fewer throws IndexOutOfRangeException.
        /// Numbers are read in the invariant culture, as ToStringCsv writes them.
        /// </summary>
        public void FromStringCsv(string csv)
        {
            // Fields after the eighth are ignored, and an empty or non-numeric field makes
            // double.Parse throw.
            string[] elements = csv.Split(',');            
            h11 = new Complex(double.Parse(elements[0], CultureInfo.InvariantCulture), double.Parse(elements[1], CultureInfo.InvariantCulture));
            h12 = new Complex(double.Parse(elements[2], CultureInfo.InvariantCulture), double.Parse(elements[3], CultureInfo.InvariantCulture));
            h21 = new Complex(double.Parse(elements[4], CultureInfo.InvariantCulture), double.Parse(elements[5], CultureInfo.InvariantCulture));
            h22 = new Complex(double.Parse(elements[6], CultureInfo.InvariantCulture), double.Parse(elements[7], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Parses several matrices separated by ';' or line breaks. Spaces are removed first, then
        /// each run of ';', CR and LF collapses to one ';', and a trailing ';' is trimmed, so
        /// "a;\r\n;b;" splits into two entries. Each entry needs the eight numbers FromStringCsv
        /// expects. An empty input leaves one empty entry, and that makes double.Parse throw.
        /// </summary>
        public static H2X2 [] AsArrayFromStringCsv(string value)
        {
            value = value.Replace(" ", "");
            Regex r = new Regex("[;\r\n]+");
            value = r.Replace(value, ";");
            value = value.TrimEnd(';');
            var elements = value.Split(';');
            var hv = new H2X2[elements.Length];
            int counter = 0;
            foreach(var element in elements)
            {
                // Calls the mutating method directly on the array slot. Array elements are
                // variables, so the parsed values land in hv and not in a copy.
                hv[counter].FromStringCsv(element);
                counter++;
            }
            return hv;
        }

        /// <summary>
        /// Formats as [h11 h12; h21 h22] using Complex.ToString; the brackets mean this is not the
        /// layout FromStringCsv reads.
        /// </summary>
        public override string ToString()
        {
            return "[" + h11.ToString() + " " + h12.ToString()+ "; " 
                        + h21.ToString() + " " + h22.ToString() + "]";
        }

        #region operators

        /// <summary>
        /// Element-wise sum. res starts as a copy of lh because H2X2 is a struct, so the caller's
        /// operands are not changed; subtraction below works the same way.
        /// </summary>
        public static H2X2 operator +(H2X2 lh, H2X2 rh)
        {
            H2X2 res = lh;
            res.h11 += rh.h11;
            res.h12 += rh.h12;
            res.h21 += rh.h21;
            res.h22 += rh.h22;
            return res;
        }

        public static H2X2 operator -(H2X2 lh, H2X2 rh)
        {
            H2X2 res = lh;
            res.h11 -= rh.h11;
            res.h12 -= rh.h12;
            res.h21 -= rh.h21;
            res.h22 -= rh.h22;
            return res;
        }

        /// <summary>
        /// Scales every element by a real factor; the overload with the operands reversed and the
        /// two Complex overloads below do the same element by element.
        /// </summary>
        public static H2X2 operator *(H2X2 lh, double rh)
        {
            H2X2 res = lh;
            res.h11 *= rh;
            res.h12 *= rh;
            res.h21 *= rh;
            res.h22 *= rh;
            return res;
        }

        public static H2X2 operator *(double rh, H2X2 lh)
        {
            H2X2 res = lh;
            res.h11 *= rh;
            res.h12 *= rh;
            res.h21 *= rh;
            res.h22 *= rh;
            return res;
        }



        public static H2X2 operator *(H2X2 lh, Complex rh)
        {
            H2X2 res = lh;
            res.h11 *= rh;
            res.h12 *= rh;
            res.h21 *= rh;
            res.h22 *= rh;
            return res;
        }

        public static H2X2 operator *(Complex rh, H2X2 lh)
        {
            H2X2 res = lh;
            res.h11 *= rh;
            res.h12 *= rh;
            res.h21 *= rh;
            res.h22 *= rh;
            return res;
        }

        /// <summary>
        /// Standard matrix product, each row of lh times each column of rh. It is not commutative,
        /// so operand order matters in every overload built on it. Example:
        /// [[1,2],[3,4]]·[[0,1],[1,0]] = [[2,1],[4,3]], while the reverse order gives
        /// [[3,4],[1,2]].
        /// </summary>
        public static H2X2 operator *(H2X2 lh, H2X2 rh)
        {
            H2X2 res;
            res.h11 = lh.h11 * rh.h11 + lh.h12 * rh.h21;
            res.h12 = lh.h11 * rh.h12 + lh.h12 * rh.h22;
            res.h21 = lh.h21 * rh.h11 + lh.h22 * rh.h21;
            res.h22 = lh.h21 * rh.h12 + lh.h22 * rh.h22;
            return res;
        }

        /// <summary>
        /// Copies the array, then right-multiplies every entry by rh (entry times rh); the input
        /// array keeps its values.
        /// </summary>
        public static H2X2 []operator *(H2X2[] lh, H2X2 rh)
        {
            var ret = lh.Duplicate();
            MultiplyInPlace(ret, rh);
            return ret;
        }

        /// <summary>
        /// Copies the array, then left-multiplies every entry (lh times entry).
        /// </summary>
        public static H2X2[] operator *(H2X2 lh, H2X2[] rh)
        {
            var ret = rh.Duplicate();
            MultiplyInPlace(lh, ret);
            return ret;
        }

        /// <summary>
        /// Scales each entry of lh in place. These in-place overloads overwrite the array they are
        /// given.
        /// </summary>
        public static void MultiplyInPlace(H2X2[] lh, double rh)
        {
            int sz = lh.Length;
            for (int n = 0; n < sz; n++)
            {
                lh[n] *= rh;
            }
        }

        public static void MultiplyInPlace(H2X2[] lh, Complex rh)
        {
            int sz = lh.Length;
            for (int n = 0; n < sz; n++)
            {
                lh[n] *= rh;
            }
        }

        public static void MultiplyInPlace(H2X2[] lh, H2X2 rh)
        {
            for (int n = 0; n < lh.Length; n++)
            {
                lh[n] *= rh;
            }
        }

        /// <summary>
        /// This overload writes into its second argument: rh[n] becomes lh times rh[n].
        /// </summary>
        public static void MultiplyInPlace(H2X2 lh, H2X2[] rh)
        {
            for (int n = 0; n < rh.Length; n++)
            {
                rh[n] = lh * rh[n];
            }
        }

        /// <summary>
        /// Entry-wise product lh[n] times rh[n] over lh's length. A shorter rh throws
        /// IndexOutOfRangeException, and extra rh entries are ignored; the Complex[] and double[]
        /// overloads below follow the same length rule.
        /// </summary>
        public static void MultiplyInPlace(H2X2[] lh, H2X2[] rh)
        {
            int sz = lh.Length;
            for (int n = 0; n < sz; n++)
            {
                lh[n] *= rh[n];
            }
        }

        public static void MultiplyInPlace(H2X2[] lh, Complex[] rh)
        {
            int sz = lh.Length;
            for (int n = 0; n < sz; n++)
            {
                lh[n] *= (rh[n]);
            }
        }

        public static void MultiplyInPlace(H2X2[] lh, double[] rh)
        {
            int sz = lh.Length;
            for (int n = 0; n < sz; n++)
            {
                lh[n] *= rh[n];
            }
        }

        /// <summary>
        /// Each Multiply overload copies the array operand with Duplicate and runs the matching
        /// MultiplyInPlace on the copy, so the caller's array is not written.
        /// </summary>
        public static H2X2[] Multiply(H2X2[] lh, double rh)
        {
            var output = lh.Duplicate();
            MultiplyInPlace(output, rh);
            return output;
        }

        public static H2X2[] Multiply(H2X2[] lh, Complex rh)
        {
            var output = lh.Duplicate();
            MultiplyInPlace(output, rh);
            return output;
        }

        public static H2X2[] Multiply(H2X2[] lh, H2X2 rh)
        {
            var output = lh.Duplicate();
            MultiplyInPlace(output, rh);
            return output;
        }

        public static H2X2[] Multiply(H2X2 lh, H2X2[] rh)
        {
            var output = rh.Duplicate();
            MultiplyInPlace(lh, output);
            return output;
        }

        public static H2X2[] Multiply(H2X2[] lh, H2X2[] rh)
        {
            var output = lh.Duplicate();
            MultiplyInPlace(output, rh);
            return output;
        }

        public static H2X2[] Multiply(H2X2[] lh, Complex[] rh)
        {
            var output = lh.Duplicate();
            MultiplyInPlace(output, rh);
            return output;
        }

        public static H2X2[] Multiply(H2X2[] lh, double[] rh)
        {
            var output = lh.Duplicate();
            MultiplyInPlace(output, rh);
            return output;
        }

        #endregion
    }

    /// <summary>
    /// Array-level helpers: wrappers that forward to the static multiply methods, per-element path
    /// extraction, FFTs, conjugate-symmetric layouts and normalisation.
    /// </summary>
    public static class H2x2VectorExtensionMethods
    {
        /// <summary>
        /// Array.Clone returns a new array of the same length, so later slot writes to it do not
        /// reach hv.
        /// </summary>
        public static H2X2[] Duplicate(this H2X2[] hv)
        {
            return (H2X2[])hv.Clone();
        }

        public static H2X2[] Multiply(this H2X2[] lh, H2X2[] rh) { return H2X2.Multiply(lh, rh); }
        public static H2X2[] Multiply(this H2X2[] lh, Complex[] rh) { return H2X2.Multiply(lh, rh); }
        public static H2X2[] Multiply(this H2X2[] lh, double[] rh) { return H2X2.Multiply(lh, rh); }
        public static void MultiplyInPlace(this H2X2[] lh, H2X2[] rh) { H2X2.MultiplyInPlace(lh, rh); }
        public static void MultiplyInPlace(this H2X2[] lh, Complex[] rh) { H2X2.MultiplyInPlace(lh, rh); }
        public static void MultiplyInPlace(this H2X2[] lh, double[] rh) { H2X2.MultiplyInPlace(lh, rh); }
        public static void MultiplyInPlace(this H2X2[] lh, double rh) { H2X2.MultiplyInPlace(lh, rh); }
        public static void MultiplyInPlace(this H2X2[] lh, H2X2 rh) { H2X2.MultiplyInPlace(lh, rh); }

        /// <summary>
        /// Extension form of MultiplyInPlace(lh, rh): the receiver array is overwritten, each entry
        /// becoming lh times that entry.
        /// </summary>
        public static void MultiplyInPlaceLH(this H2X2[] rh, H2X2 lh) { H2X2.MultiplyInPlace(lh, rh); }

        /// <summary>
        /// Multiplies one element (flat index path, 0 to 3) of every matrix by the matching rh
        /// entry and leaves the other three elements alone. rh must be at least as long as lh.
        /// </summary>
        public static void MultiplyPathInPlace(this H2X2 [] lh, int path, Complex[] rh)
        {
            for(int n = 0 ; n< lh.Length ; n++)
            {
                Complex lhPath = lh[n][path];
                lh[n][path] = lhPath * rh[n];
            }
        }

        /// <summary>
        /// Writes "re,im" in the invariant culture, so a decimal comma from the current culture
        /// cannot be mistaken for the separator.
        /// </summary>
        public static string ToStringCsv(this Complex v)
        {
            return v.re.ToString(CultureInfo.InvariantCulture) + "," + v.im.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Joins each matrix's CSV with ';' and removes the trailing ';', which is the format
        /// AsArrayFromStringCsv reads. An empty array makes sb.Remove(-1, 1) throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string ToStringCsv(this H2X2[] array)
        {
            StringBuilder sb = new StringBuilder();
            foreach ( var h in array )
            {
                sb.Append(h.ToStringCsv());
                sb.Append(';');
            }
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        /// <summary>
        /// Copies element pathId of every matrix into path. The ref buffer is reused when its
        /// length already matches and is replaced otherwise, so a caller can pass the same array
        /// across calls.
        /// </summary>
        public static void GetPath(this H2X2[] hv, int pathId, ref Complex[] path)
        {
            if (path == null || path.Length != hv.Length)
            {
                path = new Complex[hv.Length];
            }
            for(int n= 0; n < hv.Length; n++)
            {
                path[n] = hv[n][pathId];
            }
        }

        public static void SetPath(this H2X2[] hv, int pathId, Complex[] path)
        {
            for (int n = 0; n < hv.Length; n++)
            {
                hv[n][pathId] = path[n];
            }
        }

        /// <summary>
        /// Like the Complex overload, but the real and imaginary parts are interleaved, so path
        /// holds 2·N doubles: path[2n] = re and path[2n+1] = im.
        /// </summary>
        public static void GetPath(this H2X2[] hv, int pathId, ref double[] path)
        {
            if (path == null || path.Length != hv.Length*2)
            {
                path = new double [hv.Length * 2];
            }
            for (int n = 0; n < hv.Length; n++)
            {
                Complex p = hv[n][pathId];
                path[n * 2] = p.re;
                path[n * 2 + 1] = p.im;
            }
        }

        /// <summary>
        /// Produces the same layout as the Complex overload below, stored as interleaved doubles:
        /// 2·len complex values become 4·len doubles, where len = hv.Length - 1.
        /// </summary>
        public static void GetPathConjugateSymmetric(this H2X2[] hv, int pathId, ref double[] path)
        {
            int len = hv.Length - 1;
            if (path == null || path.Length != len * 4)
            {
                path = new double[len * 4];
            }
            Complex val = hv[len][pathId];
            path[0] = val.re;
            path[1] = val.im;

            val = hv[0][pathId];
            path[2 * len] = val.re;
            path[2 * len + 1] = val.im;

            for (int n = 1; n < len; n++)
            {
                Complex p = hv[n][pathId];
                path[2 * (len + n)] = p.re;
                path[2 * (len + n) + 1] = p.im;
                path[2 * (len - n)] = p.re;
                path[2 * (len - n) + 1] = -p.im;
            }
        }

        /// <summary>
        /// Expands N = len + 1 one-sided values into a sequence of 2·len values centred on index
        /// len. hv[0] goes to the centre, hv[n] to len + n and its conjugate to len - n, and the
        /// last value hv[len] goes to index 0. For hv of length 5 (len 4) the output is [hv4, hv3*,
        /// hv2*, hv1*, hv0, hv1, hv2, hv3]. Every index is written, so a reused buffer needs no
        /// clearing.
        /// </summary>
        public static void GetPathConjugateSymmetric(this H2X2[] hv, int pathId, ref Complex[] path)
        {
            int len = hv.Length - 1;
            if (path == null || path.Length != len * 2)
            {
                path = new Complex[len * 2];
            }
            path[0] = hv[len][pathId];
            path[len] = hv[0][pathId];

            for (int n = 1; n < len; n++)
            {
                Complex p = hv[n][pathId];
                path[len + n] = p;
                path[len - n] = p.Conj();
            }
        }

        /// <summary>
        /// Same layout applied to whole matrices, with Conj conjugating each element; UpperHalf
        /// reverses it.
        /// </summary>
        public static H2X2[] ConjugateSymmetric(this H2X2[] vec)
        {
            int len = vec.Length - 1;
            var ret = new H2X2[len * 2];
            ret[0] = vec[len];
            ret[len] = vec[0];

            for (int n = 1; n < len; n++)
            {
                ret[len + n] = vec[n];
                ret[len - n] = vec[n].Conj();
            }
            return ret;
        }

        /// <summary>
        /// Builds the conjugate-symmetric sequence for each of the four elements, transforms it at
        /// length 2·len, and reassembles the matrices. One path buffer serves all four passes:
        /// GetPathConjugateSymmetric overwrites every entry, and SetPath copies the values out
        /// before the next pass. The result is read from path after Dsp.fft, so the transform is
        /// expected to be in place.
        /// </summary>
        public static H2X2[] FftAutoConjugateSymetric(this H2X2[] input, int direction)
        {
            int len = input.Length - 1;
            var inputConjugateSymmetric = new H2X2[len * 2];
            Complex[] path = new Complex[len * 2];
            for (int n = 0; n < 4; n++)
            {
                input.GetPathConjugateSymmetric(n, ref path);                
                Dsp.fft(path,path.Length,direction);
                inputConjugateSymmetric.SetPath(n, path);
            }
            return inputConjugateSymmetric;
        }

        /// <summary>
        /// Transforms only the first lengthToConsider entries of each element sequence, so the
        /// output has that length. A lengthToConsider larger than input.Length throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static H2X2[] Fft(this H2X2[] input, int lengthToConsider, int direction)
        {
            int len = lengthToConsider;
            var output = new H2X2[len];
            Complex[] path = new Complex[len];
            for (int n = 0; n < 4; n++)
            {
                for(int m = 0; m < len; m++)
                {
                    path[m] = input[m][n];
                }

                Dsp.fft(path, path.Length, direction);
                output.SetPath(n, path);
            }
            return output;            
        }

        public static H2X2[] Fft(this H2X2[] input, int direction)
        {
            return input.Fft(input.Length, direction);
        }

        /// <summary>
        /// endIdx is inclusive: Slice(2, 4) copies three items, vec[2], vec[3] and vec[4].
        /// </summary>
        public static T[] Slice<T>(this T[] vec, int startIdx, int endIdx) where T: new()
        {
            int len = endIdx - startIdx + 1;
            T[] ret = new T[len];
            Array.Copy(vec, startIdx, ret, 0, len);
            return ret;
        }

        /// <summary>
        /// Builds one matrix per bin in the form [[A, -B], [B, A]]. The length comes from A, so a
        /// shorter B throws.
        /// </summary>
        public static H2X2 [] CreateFromAB(Complex[] AfilterFreqDomain, Complex[] BfilterFreqDomain)
        {
            int len = AfilterFreqDomain.Length;
            H2X2[] filter = new H2X2[len];
            for (int n = 0; n < len; n++)
            {
                filter[n].h11 = AfilterFreqDomain[n];
                filter[n].h12 = -BfilterFreqDomain[n];
                filter[n].h21 = BfilterFreqDomain[n];
                filter[n].h22 = AfilterFreqDomain[n];
            }
            return filter;
        }

        /// <summary>
        /// Item1 of the pair from ComputeABFromRF is used as A and Item2 as B.
        /// </summary>
        public static H2X2[] CreateFromRf(Complex[] rfCorrection)
        {
            var AB = rfCorrection.ComputeABFromRF();
            var filter = CreateFromAB(AB.Item1, AB.Item2);
            return filter;
        }

        /// <summary>
        /// Copies input into a longer array whose trailing numZerosToPad slots keep default H2X2
        /// values.
        /// </summary>
        public static H2X2[] ZeroPad(this H2X2[] input, int numZerosToPad)
        {
            H2X2[] output = new H2X2[input.Length + numZerosToPad];
            Array.Copy(input, output, input.Length);
            return output;
        }        

        /// <summary>
        /// Transforms with direction -1, appends as many default entries as there are bins, then
        /// transforms back with +1, so the result is twice the input length.
        /// </summary>
        public static H2X2[] TimeDomainZeroPadDouble(this H2X2[] input)
        {
            var freqDomain = input.Fft(-1);
            var timeDomainAuto = freqDomain.ZeroPad(freqDomain.Length).Fft(+1);
            return timeDomainAuto;
        }

        /// <summary>
        /// Transforms with -1, then transforms only the first input.Length/2 bins back with +1. An
        /// odd length rounds down, so 9 gives 4.
        /// </summary>
        public static H2X2[] TimeDomainTruncateHalf(this H2X2[] input)
        {
            var freqDomain = input.Fft(-1);

            var freqDomainTruncated = freqDomain.Fft(input.Length/2, 1);
                return freqDomainTruncated;
        }

        /// <summary>
        /// Takes the second half of vec and appends vec[0], giving vec.Length/2 + 1 entries; length
        /// 8 gives [v4, v5, v6, v7, v0]. Applied to the output of ConjugateSymmetric, it gives back
        /// the original one-sided array.
        /// </summary>
        public static H2X2[] UpperHalf(this H2X2[] vec)
        {
            var output = new H2X2[vec.Length/2 + 1];

            for(int n = 0; n < output.Length-1; n++)
            {
                output[n] = vec[n + vec.Length / 2];                
            }
            output[output.Length-1] = vec[0];
            return output;
        }

        /// <summary>
        /// Returns the largest squared magnitude of any single element across all matrices; an
        /// empty array returns double.MinValue.
        /// </summary>
        public static double MaxMagSquered(this H2X2[] vec)
        {
            double max = double.MinValue;

            for(int n =0; n < vec.Length; n++)
            {
                for(int m = 0; m < 4; m++)
                {
                    double magSqr = vec[n][m].MagSqr();
                    max = Math.Max(max, magSqr);
                }
            }
            return max;
        }

        /// <summary>
        /// Scales the array so its largest single-element magnitude becomes 1; a peak of magnitude
        /// 4 (squared 16) gives a factor of 0.25.
        /// </summary>
        public static void NormalizeToMaxMag(this H2X2[] vec)
        {
            double max = vec.MaxMagSquered();
            double scaleFactor = 1.0d/Math.Sqrt(max);
            vec.MultiplyInPlace(scaleFactor);
        }

        /// <summary>
        /// Treats index Length/2 as zero frequency and returns the largest per-matrix MaxPathMag
        /// from there outward on both sides, while n &lt; (Length/2 - 1)·fraction. For length 16
        /// and fraction 0.5, the centre is 8 and the limit is 3.5, so indices 5 to 11 are scanned.
        /// A fraction of 0 checks only the centre.
        /// </summary>
        public static double MaxPathMag(this H2X2 [] generalFilter, double fractionOfBandwidth)
        {
            double zeroFreqIdx = generalFilter.Length / 2;
            double lastIndexToComputeOn = (generalFilter.Length / 2 - 1) * fractionOfBandwidth;

            double max = generalFilter[(int)zeroFreqIdx].MaxPathMag();

            //Compute the maximum from zero freq until 
            //  fractionOfBandwidth*(FilterLen/2-1 )
            for (int n = 1; n < lastIndexToComputeOn; n++)
            {
                double posFreqMax = generalFilter[(int)zeroFreqIdx + n].MaxPathMag();
                double negFreqMax = generalFilter[(int)zeroFreqIdx - n].MaxPathMag();
                max = Math.Max(max, posFreqMax);
                max = Math.Max(max, negFreqMax);
            }
            return max;
        }

        public static void NormalizePathMag(this H2X2[] generalFilter, double fractionOfBandwidth)
        {
            double max = generalFilter.MaxPathMag(fractionOfBandwidth);

            // An all-zero band would give an infinite divisor, so the array is left unchanged.
            if (max == 0)
                return;

            // Scales every bin, including those outside the scanned band, which can end up above
            // 1.
            double divisor = 1.0d / max;
            generalFilter.MultiplyInPlace(divisor);
        }
    }
}
