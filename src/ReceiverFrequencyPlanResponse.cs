using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    /// <summary>
    /// Internal Class - Do Not Use
    /// Frequency Plan
    /// </summary>
    [ComVisible(false)]
    public class ReceiverFrequencyPlanResponse
    {
        /// <summary>
        /// Whether the receiver plan lands in the low band.
        /// </summary>
        public bool IsLowBand { get; set; }
    }
}
