using System.Collections.Generic;
using Keysight.ModularInstruments.Core.DspLib;

namespace Keysight.ModularInstruments.M9xxxSupport.Cal
{
    /// <summary>
    /// A plain holder for IF response data. The lists are not checked for equal length.
    /// </summary>
    public class IFResponseTuple : IIFResponse
    {
        public IList<Complex> IResponse { get; set; }
        public IList<Complex> QResponse { get; set; }
        public IList<double> Frequencies { get; set; }
        public double LOFrequency { get; set; }
    }
}
