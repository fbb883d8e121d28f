/*
 * Holds an RF frequency, a synthesizer frequency and a mixing mode, and derives the whole-number
 * conversion ratio between the two frequencies.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    /// <summary>
    /// Internal Class - Do Not Use
    /// Frequency Plan
    /// </summary>
    [ComVisible(false)]
    public class FrequencyPlanResponse
    {
        public double RfFrequency { get; set; }

        public double SynthFrequency { get; set; }

        public ConversionMixingMode Mixing { get; set; }

        /// <summary>
        /// RF over synth, rounded to the nearest whole number and at least 1: 6e9/2e9 gives 3,
        /// while 1e9/3e9 rounds to 0 and becomes 1.
        /// </summary>
        public double ConversionRatio { get { return Math.Max(1, Math.Round(RfFrequency / SynthFrequency)); } }
    }
}
