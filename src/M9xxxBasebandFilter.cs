using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using IO = System.IO;
using Keysight.ModularInstruments.Core.DspLib;

namespace Keysight.ModularInstruments.M9xxxSupport
{
	[Serializable]
	[System.Reflection.Obfuscation(Exclude = true)]	
	[XmlRoot]
	public class M9xxxBasebandFilter : IXmlSerializable, ICloneable
	{
		public double FrequencyResolution { get; set; }
		public H2X2[] Coefficients { get; private set; }

		public H2X2[] DownSampleCoefficiens()
		{
			// Down sampling takes the conjugate symmetric form and then keeps half of it in the
			// time domain.
			return Coefficients.ConjugateSymmetric().TimeDomainTruncateHalf();
		}

		public H2X2[] UpsampleCoefficients()
		{
			// Up sampling zero pads to double length in time and keeps the upper half, which is
			// why the time skew methods halve their delay.
			return Coefficients.TimeDomainZeroPadDouble().UpperHalf();
		}

		public H2X2 this[int idx]
		{
			get { return Coefficients[idx]; }
			set { Coefficients[idx] = value; }
		}

		[XmlIgnore]
		public int Length
		{
			// Length is 0 when Coefficients is null, but most other members read Coefficients
			// directly and need it to be set.
			get { return (Coefficients == null) ? 0 : Coefficients.Length; }
		}

		public void MultiplyLH(H2X2 lh)
		{
			Coefficients.MultiplyInPlaceLH(lh);
		}

		public void ApplyQuadratureLH(double quad)
		{
			var angle = -1.0 * quad * 2 * Math.PI;
			// Quadrature is in cycles: quad = 0.25 gives angle -pi/2, so the factor holds sin = -1
			// and cos = 0.
			var factor = new H2X2(1.0, Math.Sin(angle), 0.0, Math.Cos(angle));
			Coefficients.MultiplyInPlaceLH(factor);
		}

		public void ApplyQuadratureRH(double quad)
		{
			var angle = -1.0 * quad * 2 * Math.PI;
			var factor = new H2X2(1.0, Math.Sin(angle), 0.0, Math.Cos(angle));
			Coefficients.MultiplyInPlace(factor);
		}

		public Complex[] GetPathTaps(int path)
		{
			var taps = new Complex[Coefficients.Length];
			for (int i = 0; i < taps.Length; i++)
			{
				// path picks one of the four 2x2 elements; the time skew methods use 0 to 3.
				taps[i] = Coefficients[i][path];
			}
			return taps;
		}

		public void SetPathTaps(int path, Complex[] taps)
		{
			// taps must hold at least Coefficients.Length entries.
			for (int i = 0; i < Coefficients.Length; i++)
			{
				Coefficients[i][path] = taps[i];
			}
		}

		[XmlIgnore]
		public double Gain
		{
			get
			{
				// An empty filter reports unity gain; otherwise the gain of tap 0 is used.
				if (Length <= 0)
					return 1.0;
				return TapGain(0);
			}
		}

		public double TapGain(int i)
		{
			double gain = 0;
			// Negative indexes are not caught here, only indexes past the end, which give 0.
			if (i < Length)
				gain = Coefficients[i].Gain();
			return gain;
		}

		public void ApplyTimeSkewOnOutput(double delaySeconds)
		{
			// Example: a 1 ns delay at 2.5 MHz resolution gives 0.0025, halved to 0.00125 for the
			// zero padding.
			var delayInHz = delaySeconds * FrequencyResolution;
			// take into account zero padding
			delayInHz /= 2.0;
			var radsPerHz = -2.0 * System.Math.PI * delayInHz;
			var posrads = new Complex[Coefficients.Length];
			posrads.PhaseRamp(radsPerHz);
			var negrads = (Complex[])posrads.Clone();
			negrads.NegateIm();
			// slide pos the outputs that matter to the I pipe
			Coefficients.MultiplyPathInPlace(0, posrads);
			Coefficients.MultiplyPathInPlace(1, posrads);
			// slide neg the outputs that matter to the Q pipe
			Coefficients.MultiplyPathInPlace(2, negrads);
			Coefficients.MultiplyPathInPlace(3, negrads);
		}

		public void ApplyTimeSkewOnInput(double delaySeconds)
		{
			var delayInHz = delaySeconds * FrequencyResolution;
			// take into account zero padding
			delayInHz /= 2.0;
			var radsPerHz = -2.0 * System.Math.PI * delayInHz;
			var posrads = new Complex[Coefficients.Length];
			posrads.PhaseRamp(radsPerHz);
			var negrads = (Complex[])posrads.Clone();
			negrads.NegateIm();
			// slide pos the taps that matter to the I component
			Coefficients.MultiplyPathInPlace(0, posrads);
			// On the input side the paths are paired 0/2 and 1/3, where on the output side they
			// are paired 0/1 and 2/3.
			Coefficients.MultiplyPathInPlace(1, negrads);
			// slide neg the outputs that matter to the Q component
			Coefficients.MultiplyPathInPlace(2, posrads);
			Coefficients.MultiplyPathInPlace(3, negrads);
		}

		public void SwapInput()
		{
			for (int i = 0; i < Coefficients.Length; i++)
				Coefficients[i].SwapColumns();
		}

		public void ConvolveRfResponse(Complex[] rhv)
		{
			// Build a complex response from mag/phase
			var response = H2x2VectorExtensionMethods.CreateFromRf(rhv);

			// Convolve the rf response with the channel
			Coefficients.MultiplyInPlace(response);
		}

		public void NormalizeToMax()
		{
			if (Coefficients != null)
				Coefficients.NormalizeToMaxMag();
		}

		public void NormalizePathGains()
		{
			if (Coefficients != null)
				Coefficients.NormalizePathMag(1.0);
		}

		public M9xxxBasebandFilter(double frequencyResolution, int numCoeffs)
		{
			FrequencyResolution = frequencyResolution;
			Coefficients = new H2X2[numCoeffs];
			for (int i = 0; i < Coefficients.Length; i++)
				Coefficients[i] = H2X2.One;
		}

		public M9xxxBasebandFilter()
			: this(2.5e6, 257)
		{ }

		public M9xxxBasebandFilter(double frequencyResolution, H2X2[] coeffs)
		{
			FrequencyResolution = frequencyResolution;
			// The array is stored without copying, so later changes by the caller show up in this
			// filter.
			Coefficients = coeffs;
		}

		public M9xxxBasebandFilter(M9xxxBasebandFilter f)
		{
			FrequencyResolution = f.FrequencyResolution;
			// Copies the coefficients so the new filter can be changed independently of the
			// source.
			Coefficients = f.Coefficients.Duplicate();
		}

		#region ICloneable Members

		public object Clone()
		{
			return new M9xxxBasebandFilter(this);
		}

		#endregion

		// type safe helper for invocation
		public M9xxxBasebandFilter Duplicate()
		{
			return new M9xxxBasebandFilter(this);
		}

		#region Custom Serialization
		// Custom constructor for IFormatter serialization
		public M9xxxBasebandFilter(SerializationInfo info, StreamingContext context)
		{
			// These two lines are here to make FxCop happy.
			// Without them, they would warn that the object
			// will never be valid due to lack of field initilization
			FrequencyResolution = 0.0;
			Coefficients = null;

			// A missing field or unreadable coefficients throw to the caller.
			FrequencyResolution = info.GetDouble("FrequencyResolution");
			Coefficients = H2X2.AsArrayFromStringCsv(info.GetString("Coefficients"));
		}
		#endregion

		#region IXmlSerializable Members

		public void WriteXml(XmlWriter writer)
		{
			// Written with the current culture while ReadXml parses with the current culture too,
			// so a file written under one locale may not read under another.
			writer.WriteElementString("FrequencyResolution", FrequencyResolution.ToString());
			writer.WriteElementString("Coefficients", Coefficients.ToStringCsv());
		}

		public void ReadXml(XmlReader reader)
		{
			// Steps past the wrapper start element; the loop ends after consuming the wrapper's
			// end element. Malformed XML throws to the caller.
			reader.Read();
			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "FrequencyResolution")
						FrequencyResolution = Double.Parse(reader.ReadElementContentAsString());
					else if (reader.Name == "Coefficients")
						Coefficients = H2X2.AsArrayFromStringCsv(reader.ReadElementContentAsString());
					else
						reader.Skip();
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					reader.Read();
					break;
				}
				else
					reader.Read();
			}
		}

		public XmlSchema GetSchema()
		{
			return null;
		}
		#endregion

	}
}
