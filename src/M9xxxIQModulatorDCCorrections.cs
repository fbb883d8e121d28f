namespace Keysight.ModularInstruments.M9xxxSupport
{
	//
	// Carries the modulator DC corrections that go with a signal modulation request.
	//
	public struct M9xxxIQModulatorDCCorrections
	{
		public double IQPathGainInt;
		public double IQPathGainExt;
		public double IQRmsTarget_Vrms;
		public double IQGainImb;
		public double IQQuadrature;
		public double IQOccupiedBandwidthAdjustment;
		/// <summary>
		/// Gains default to unity and quadrature to zero, so only the RMS target has to be
		/// supplied.
		/// </summary>
		public M9xxxIQModulatorDCCorrections(double rmsTarget_Vrms)
		{
			IQPathGainInt = 1.0;
			IQPathGainExt = 1.0;
			IQGainImb = 1.0;
			IQQuadrature = 0.0;
			IQRmsTarget_Vrms = rmsTarget_Vrms;
			IQOccupiedBandwidthAdjustment = 1.0;
		}
	}
}
