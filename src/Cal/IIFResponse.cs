namespace Keysight.ModularInstruments.M9xxxSupport.Cal
{
    using System.Collections.Generic;
    using Keysight.ModularInstruments.Core.DspLib;

    public interface IIFResponse
    {
        /// <summary>
        /// Each entry is expected to line up with the entry of Frequencies at the same index.
        /// </summary>
        IList<Complex> IResponse { get; }
        IList<Complex> QResponse { get; }
        IList<double> Frequencies { get; }
        double LOFrequency { get; }
    }
}
