/*
 * Runs three support-library calls in turn and prints each result: a channel frequency, a list of
 * doubles filled from delimited text and written back, and a baseband filter's Gain after
 * ApplyQuadratureLH.
 */
using System;
using System.Collections.Generic;
using Keysight.ModularInstruments.M9xxxSupport;

namespace M9xxxSupport.Example
{
    /// <summary>
    /// Uses the support library as a driver would.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            double hz = ChannelPlan.Frequency(Band.Gsm1800, Direction.Uplink, 512);
            Console.WriteLine("GSM 1800 uplink channel 512: {0} Hz", hz);

            var levels = new List<double>();
            levels.PopulateFromStringCsv(" 1.5; 2.25\n\n-3 ");
            // TrimEnd drops trailing whitespace first, so a final newline does not turn into a
            // dangling "; " at the end of the printed line.
            Console.WriteLine("CSV list read and written back: {0}", levels.ToStringCsv().TrimEnd().Replace("\n", "; "));

            var filter = new M9xxxBasebandFilter();
            filter.ApplyQuadratureLH(0.01);
            Console.WriteLine("Baseband filter gain after ApplyQuadratureLH(0.01): {0}", filter.Gain);
        }
    }
}
