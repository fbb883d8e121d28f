using Keysight.ModularInstruments.Source;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    /// <summary>
    /// Internal Class - do not use.
    /// These properties control internal Signal AM within an M9381A (VSG).
    /// </summary>
    [ComVisible(false)]
    public class AMControlParams
    {
        /// <summary>
        /// Constructor: Turns AM off by default.
        /// </summary>
        public AMControlParams()
        {
            // These defaults mean AM is off, the gain is linear, and the gain state is guaranteed.
            IsOff = true;
            AMType = AMType.LinearGain;
            AMGain = AMGainState.Guaranteed;
        }

        /// <summary>
        /// If AM is IsOff (true) or on (false)
        /// </summary>
        public bool IsOff { get; set; }

        /// <summary>
        /// If AM is Log or Linear Gain.  
        /// </summary>
        public AMType AMType { get; set; }

        /// <summary>
        /// Beyond Guaranteed indicates that maximum modulation bandwidth may not be available for all LO to RF coupling ratios.
        /// </summary>
        public AMGainState AMGain { get; set; }


    }
}
