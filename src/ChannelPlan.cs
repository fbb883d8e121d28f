/*
 * Turns a channel number into a carrier frequency in hertz for a given band and direction. The
 * static constructor builds a dictionary from each Band to a list of Standard entries. Each entry
 * holds a direction, a channel range and a formula that returns MHz. ChannelPlan.Frequency looks
 * up the band and tries each entry with the requested direction, in list order. Standard.Frequency
 * checks the channel against its range before running the formula, and otherwise throws an
 * ArgumentException that ChannelPlan.Frequency collects. The dictionary is private, filled only in
 * the static constructor and only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    /// <summary>
    /// A class that provides the Channel Frequency Plans that are supported by the Keysight products
    /// </summary>
    [ComVisible(false)]
    public static class ChannelPlan
    {
        #region private data structure

        /// <summary>
        /// Band to Tunnable Element mapping
        /// </summary> 
        private static readonly Dictionary<Band, IList<Standard>> mEntries
            = new Dictionary<Band, IList<Standard>>(32);

        #endregion

        #region private initialization

        /// <summary>
        /// Static Constructor
        /// </summary>
        static ChannelPlan()
        {
            // Channel 1 gives 890 + 0.2 = 890.2 MHz uplink and 935.2 MHz downlink, and channel 124
            // gives 914.8 MHz uplink. For the same channel, downlink is always 45 MHz above
            // uplink. These are the same formulas and range as the first Egsm900 entries below.
            var gsm850 = new List<Standard>
            {
                new Standard(Band.Gsm850, Direction.Uplink, 
                    new PropertyLimits<int>(1, 124),
                    delegate(int channel) { return 890 + 0.2 * channel; }),
                new Standard(Band.Gsm850, Direction.Downlink, 
                    new PropertyLimits<int>(1, 124),
                    delegate(int channel) { return 935 + 0.2 * channel; })
            };

            // Each direction has two ranges. The 975..1024 formulas subtract 1024, so channel 1024
            // lands on the base frequency itself (890.0 MHz uplink). Channel 975 gives 890 + 0.2 *
            // -49 = 880.2 MHz. The ranges do not overlap, so at most one entry per direction
            // accepts a given channel.
            var egsm900 = new List<Standard>
            {
                new Standard(Band.Egsm900, Direction.Uplink, 
                    new PropertyLimits<int>(1, 124),
                    delegate(int channel) { return 890 + 0.2 * channel; }),
                new Standard(Band.Egsm900, Direction.Uplink, 
                    new PropertyLimits<int>(975, 1024),
                    delegate(int channel) { return 890 + 0.2 * (channel - 1024); }),
                new Standard(Band.Egsm900, Direction.Downlink, 
                    new PropertyLimits<int>(1, 124),
                    delegate(int channel) { return 935 + 0.2 * channel; }),
                new Standard(Band.Egsm900, Direction.Downlink,
                    new PropertyLimits<int>(975, 1024),
                    delegate(int channel) { return 935 + 0.2 * (channel - 1024); })
            };

            // The formulas count from channel 512. Uplink 512 gives 1710.2 MHz, and 885 gives
            // 1710.2 + 0.2 * 373 = 1784.8 MHz. Downlink is 95 MHz higher for the same channel.
            var gsm1800 = new List<Standard>
            {
                new Standard(Band.Gsm1800, Direction.Uplink, 
                    new PropertyLimits<int>(512, 885),
                    delegate(int channel) { return 1710.2 + 0.2 * (channel - 512); }),
                new Standard(Band.Gsm1800, Direction.Downlink, 
                    new PropertyLimits<int>(512, 885),
                    delegate(int channel) { return 1805.2 + 0.2 * (channel - 512); })
            };

            // Uplink 512 gives 1850.2 MHz, and 810 gives 1850.2 + 0.2 * 298 = 1909.8 MHz. Downlink
            // is 80 MHz higher for the same channel.
            var gsm1900 = new List<Standard>
            {
                new Standard(Band.Gsm1900, Direction.Uplink, 
                    new PropertyLimits<int>(512, 810),
                    delegate(int channel) { return 1850.2 + 0.2 * (channel - 512); }),
                new Standard(Band.Gsm1900, Direction.Downlink, 
                    new PropertyLimits<int>(512, 810),
                    delegate(int channel) { return 1930.2 + 0.2 * (channel - 512); })
            };

            // This table is like Egsm900, but its second range is 955..1023, so channel 1024 is
            // rejected here. Uplink 1023 gives 890 + 0.2 * -1 = 889.8 MHz, and 955 gives 890 + 0.2
            // * -69 = 876.2 MHz.
            var pgsm900 = new List<Standard>
            {
                new Standard(Band.Pgsm900, Direction.Uplink, 
                    new PropertyLimits<int>(1, 124),
                    delegate(int channel) { return 890 + 0.2 * channel; }),
                new Standard(Band.Pgsm900, Direction.Uplink,
                    new PropertyLimits<int>(955, 1023),
                    delegate(int channel) { return 890 + 0.2 * (channel - 1024); }),
                new Standard(Band.Pgsm900, Direction.Downlink, 
                    new PropertyLimits<int>(1, 124),
                    delegate(int channel) { return 935 + 0.2 * channel; }),
                new Standard(Band.Pgsm900, Direction.Downlink,
                    new PropertyLimits<int>(955, 1023),
                    delegate(int channel) { return 935 + 0.2 * (channel - 1024); })
            };

            // Uplink 256 gives 450.6 MHz, and 293 gives 450.6 + 0.2 * 37 = 458.0 MHz. Downlink
            // adds 10 MHz.
            var cdma450 = new List<Standard> 
            {
                new Standard(Band.Cdma450, Direction.Uplink, 
                    new PropertyLimits<int>(256, 293), 
                    delegate(int channel) { return 450.6 + 0.2 * (channel - 256); }),
                new Standard(Band.Cdma450, Direction.Downlink, 
                    new PropertyLimits<int>(256, 293), 
                    delegate(int channel) { return 460.6 + 0.2 * (channel - 256); })
            };

            // Uplink 306 gives 479.0 MHz, and 340 gives 479 + 0.2 * 34 = 485.8 MHz. Downlink adds
            // 10 MHz.
            var gsm480 = new List<Standard> 
            {
                new Standard(Band.Gsm480, Direction.Uplink, 
                    new PropertyLimits<int>(306, 340), 
                    delegate(int channel) { return 479 + 0.2 * (channel - 306); }),
                new Standard(Band.Gsm480, Direction.Downlink, 
                    new PropertyLimits<int>(306, 340), 
                    delegate(int channel) { return 489 + 0.2 * (channel - 306); })
            };

            // Uplink 128 gives 824.2 MHz, and 251 gives 824.2 + 0.2 * 123 = 848.8 MHz. Downlink
            // adds 45 MHz.
            var cdma800 = new List<Standard>
            {
                new Standard(Band.Cdma800, Direction.Uplink, 
                    new PropertyLimits<int>(128, 251),
                    delegate(int channel) { return 824.2 + 0.2 * (channel - 128); }),
                new Standard(Band.Cdma800, Direction.Downlink, 
                    new PropertyLimits<int>(128, 251),
                    delegate(int channel) { return 869.2 + 0.2 * (channel - 128); })
            };

            // Uplink 438 gives 777.2 MHz, and 516 gives 777.2 + 0.2 * 78 = 792.8 MHz. The downlink
            // base is 747.2, so downlink comes out 30 MHz below uplink for the same channel.
            var cdma1800 = new List<Standard>
            {
                new Standard(Band.Cdma1800, Direction.Uplink, 
                    new PropertyLimits<int>(438, 516),
                    delegate(int channel) { return 777.2 + 0.2 * (channel - 438); }),
                new Standard(Band.Cdma1800, Direction.Downlink, 
                    new PropertyLimits<int>(438, 516),
                    delegate(int channel) { return 747.2 + 0.2 * (channel - 438); })
            };

            // Uplink 350 gives 806.0 MHz, and 425 gives 806 + 0.2 * 75 = 821.0 MHz. Downlink adds
            // 45 MHz.
            var cdma1900 = new List<Standard>
            {
                new Standard(Band.Cdma1900, Direction.Uplink, 
                    new PropertyLimits<int>(350, 425),
                    delegate(int channel) { return 806 + 0.2 * (channel - 350); }),
                new Standard(Band.Cdma1900, Direction.Downlink, 
                    new PropertyLimits<int>(350, 425),
                    delegate(int channel) { return 851 + 0.2 * (channel - 350); })
            };

            // Dividing by 5.0 keeps the division in floating point. With integer division, 10563 /
            // 5 would give 2112 instead of 2112.6. Downlink 10562 gives 2112.4 MHz, and uplink
            // 9612 gives 1922.4 MHz. Listing downlink before uplink does not matter, because
            // Frequency filters entries by direction.
            var wcdmaBandI = new List<Standard>
            {
                new Standard(Band.WcdmaBandI, Direction.Downlink, 
                    new PropertyLimits<int>(10562, 10838),
                    delegate(int channel) { return channel / 5.0; }),
                new Standard(Band.WcdmaBandI, Direction.Uplink, 
                    new PropertyLimits<int>(9612, 9888),
                    delegate(int channel) { return channel / 5.0; })
            };

            // Each direction has a low range with a 1850.1 offset and a high range with none. The
            // two land 0.1 MHz apart at their first channels: downlink 412 gives 82.4 + 1850.1 =
            // 1932.5 MHz, and 9662 gives 1932.4 MHz. Uplink 12 gives 1852.5 MHz, and 9262 gives
            // 1852.4 MHz. A channel outside both ranges makes both entries throw, and their
            // messages are joined.
            var wcdmaBandII = new List<Standard>
            {
                new Standard(Band.WcdmaBandII, Direction.Downlink, 
                    new PropertyLimits<int>(412, 687),
                    delegate(int channel) { return channel / 5.0 + 1850.1; }),
                new Standard(Band.WcdmaBandII, Direction.Downlink, 
                    new PropertyLimits<int>(9662, 9938),
                    delegate(int channel) { return channel / 5.0; }),
                new Standard(Band.WcdmaBandII, Direction.Uplink, 
                    new PropertyLimits<int>(12, 287),
                    delegate(int channel) { return channel / 5.0 + 1850.1; }),
                new Standard(Band.WcdmaBandII, Direction.Uplink, 
                    new PropertyLimits<int>(9262, 9538),
                    delegate(int channel) { return channel / 5.0; })
            };

            // Downlink 1162 gives 232.4 + 1575 = 1807.4 MHz. Uplink 937 gives 187.4 + 1525 =
            // 1712.4 MHz.
            var wcdmaBandIII = new List<Standard>
            {
                new Standard(Band.WcdmaBandIII, Direction.Downlink, 
                    new PropertyLimits<int>(1162, 1513),
                    delegate(int channel) { return channel / 5.0 + 1575; }),
                new Standard(Band.WcdmaBandIII, Direction.Uplink, 
                    new PropertyLimits<int>(937, 1288),
                    delegate(int channel) { return channel / 5.0 + 1525; })
            };

            // The second range in each direction starts 0.1 MHz above the first. Downlink 1537
            // gives 307.4 + 1805 = 2112.4 MHz, and 1887 gives 377.4 + 1735.1 = 2112.5 MHz. Uplink
            // 1312 gives 1712.4 MHz, and 1662 gives 332.4 + 1380.1 = 1712.5 MHz.
            var wcdmaBandIV = new List<Standard>
            {
                new Standard(Band.WcdmaBandIV, Direction.Downlink, 
                    new PropertyLimits<int>(1537, 1738),
                    delegate(int channel) { return channel / 5.0 + 1805; }),
                new Standard(Band.WcdmaBandIV, Direction.Downlink, 
                    new PropertyLimits<int>(1887, 2087),
                    delegate(int channel) { return channel / 5.0 + 1735.1; }),
                new Standard(Band.WcdmaBandIV, Direction.Uplink, 
                    new PropertyLimits<int>(1312, 1513),
                    delegate(int channel) { return channel / 5.0 + 1450; }),
                new Standard(Band.WcdmaBandIV, Direction.Uplink, 
                    new PropertyLimits<int>(1662, 1862),
                    delegate(int channel) { return channel / 5.0 + 1380.1; })
            };

            // Downlink 1007 gives 201.4 + 670.1 = 871.5 MHz. The 4357..4458 range uses channel /
            // 5.0 with no offset.
            var wcdmaBandV = new List<Standard>
            {
                new Standard(Band.WcdmaBandV, Direction.Downlink, 
                    new PropertyLimits<int>(1007, 1087),
                    delegate(int channel) { return channel / 5.0 + 670.1; }),
                new Standard(Band.WcdmaBandV, Direction.Downlink, 
                    new PropertyLimits<int>(4357, 4458),
                    delegate(int channel) { return channel / 5.0; }),
                new Standard(Band.WcdmaBandV, Direction.Uplink, 
                    new PropertyLimits<int>(782, 862),
                    delegate(int channel) { return channel / 5.0 + 670.1; }),
                new Standard(Band.WcdmaBandV, Direction.Uplink, 
                    new PropertyLimits<int>(4132, 4233),
                    delegate(int channel) { return channel / 5.0; })
            };

            // This band uses the same offsets as WcdmaBandV, with narrower ranges that sit inside
            // V's. Downlink 1037 gives 207.4 + 670.1 = 877.5 MHz, and 4387 gives 877.4 MHz. Uplink
            // 812 gives 832.5 MHz, and 4162 gives 832.4 MHz.
            var wcdmaBandVI = new List<Standard>
            {
                new Standard(Band.WcdmaBandVI, Direction.Downlink, 
                    new PropertyLimits<int>(1037, 1062),
                    delegate(int channel) { return channel / 5.0 + 670.1; }),
                new Standard(Band.WcdmaBandVI, Direction.Downlink, 
                    new PropertyLimits<int>(4387, 4413),
                    delegate(int channel) { return channel / 5.0; }),
                new Standard(Band.WcdmaBandVI, Direction.Uplink, 
                    new PropertyLimits<int>(812, 837), 
                    delegate(int channel) { return channel / 5.0 + 670.1; }),
                new Standard(Band.WcdmaBandVI, Direction.Uplink, 
                    new PropertyLimits<int>(4162, 4188), 
                    delegate(int channel) { return channel / 5.0; })
            };

            // Downlink 2237 gives 447.4 + 2175 = 2622.4 MHz, and 2587 gives 517.4 + 2105.1 =
            // 2622.5 MHz. Uplink 2012 gives 2502.4 MHz, and 2362 gives 472.4 + 2030.1 = 2502.5
            // MHz.
            var wcdmaBandVII = new List<Standard>
            {
                new Standard(Band.WcdmaBandVII, Direction.Downlink, 
                    new PropertyLimits<int>(2237, 2563),
                    delegate(int channel) { return channel / 5.0 + 2175; }),
                new Standard(Band.WcdmaBandVII, Direction.Downlink, 
                    new PropertyLimits<int>(2587, 2912),
                    delegate(int channel) { return channel / 5.0 + 2105.1; }),
                new Standard(Band.WcdmaBandVII, Direction.Uplink, 
                    new PropertyLimits<int>(2012, 2338), 
                    delegate(int channel) { return channel / 5.0 + 2100; }),
                new Standard(Band.WcdmaBandVII, Direction.Uplink, 
                    new PropertyLimits<int>(2362, 2687), 
                    delegate(int channel) { return channel / 5.0 + 2030.1; })
            };

            // Both directions use the same +340 offset. The 45 MHz gap between them comes from the
            // 225-channel gap between the ranges, since 225 / 5 = 45. Downlink 2937 gives 927.4
            // MHz, and uplink 2712 gives 882.4 MHz.
            var wcdmaBandVIII = new List<Standard>
            {
                new Standard(Band.WcdmaBandVIII, Direction.Downlink, 
                    new PropertyLimits<int>(2937, 3088),
                    delegate(int channel) { return channel / 5.0 + 340; }),
                new Standard(Band.WcdmaBandVIII, Direction.Uplink, 
                    new PropertyLimits<int>(2712, 2863),
                    delegate(int channel) { return channel / 5.0 + 340; })
            };

            // There is no offset, so the frequency is simply channel / 5. Downlink 9237 gives
            // 1847.4 MHz, and uplink 8762 gives 1752.4 MHz.
            var wcdmaBandIX = new List<Standard>
            {
                new Standard(Band.WcdmaBandIX, Direction.Downlink, 
                    new PropertyLimits<int>(9237, 9387),
                    delegate(int channel) { return channel / 5.0; }),
                new Standard(Band.WcdmaBandIX, Direction.Uplink, 
                    new PropertyLimits<int>(8762, 8912),
                    delegate(int channel) { return channel / 5.0; })
            };

            // Downlink 3112 gives 622.4 + 1490 = 2112.4 MHz, and 3412 gives 682.4 + 1430.1 =
            // 2112.5 MHz. Uplink 2887 gives 577.4 + 1135 = 1712.4 MHz, and 3187 gives 637.4 +
            // 1075.1 = 1712.5 MHz.
            var wcdmaBandX = new List<Standard>
            {
                new Standard(Band.WcdmaBandX, Direction.Downlink, 
                    new PropertyLimits<int>(3112, 3388),
                    delegate(int channel) { return channel / 5.0 + 1490; }),
                new Standard(Band.WcdmaBandX, Direction.Downlink, 
                    new PropertyLimits<int>(3412, 3687),
                    delegate(int channel) { return channel / 5.0 + 1430.1; }),
                new Standard(Band.WcdmaBandX, Direction.Uplink, 
                    new PropertyLimits<int>(2887, 3163), 
                    delegate(int channel) { return channel / 5.0 + 1135; }),
                new Standard(Band.WcdmaBandX, Direction.Uplink, 
                    new PropertyLimits<int>(3187, 3462), 
                    delegate(int channel) { return channel / 5.0 + 1075.1; })
            };

            // Downlink 3712 gives 742.4 + 736 = 1478.4 MHz. Uplink 3487 gives 697.4 + 733 = 1430.4
            // MHz.
            var wcdmaBandXI = new List<Standard>
            {
                new Standard(Band.WcdmaBandXI, Direction.Downlink, 
                    new PropertyLimits<int>(3712, 3812),
                    delegate(int channel) { return channel / 5.0 + 736; }),
                new Standard(Band.WcdmaBandXI, Direction.Uplink, 
                    new PropertyLimits<int>(3487, 3587),
                    delegate(int channel) { return channel / 5.0 + 733; })
            };

            // The offsets are negative here. Downlink 3837 gives 767.4 - 37 = 730.4 MHz, and 3927
            // gives 785.4 - 54.9 = 730.5 MHz. Uplink 3612 gives 722.4 - 22 = 700.4 MHz, and 3702
            // gives 740.4 - 39.9 = 700.5 MHz.
            var wcdmaBandXII = new List<Standard>
            {
                new Standard(Band.WcdmaBandXII, Direction.Downlink, 
                    new PropertyLimits<int>(3837, 3903),
                    delegate(int channel) { return channel / 5.0 - 37; }),
                new Standard(Band.WcdmaBandXII, Direction.Downlink, 
                    new PropertyLimits<int>(3927, 3992),
                    delegate(int channel) { return channel / 5.0 - 54.9; }),
                new Standard(Band.WcdmaBandXII, Direction.Uplink, 
                    new PropertyLimits<int>(3612, 3678), 
                    delegate(int channel) { return channel / 5.0 - 22; }),
                new Standard(Band.WcdmaBandXII, Direction.Uplink, 
                    new PropertyLimits<int>(3702, 3767), 
                    delegate(int channel) { return channel / 5.0 - 39.9; })
            };

            // Downlink uses negative offsets and uplink positive ones. Downlink 4017 gives 803.4 -
            // 55 = 748.4 MHz, and 4067 gives 813.4 - 64.9 = 748.5 MHz. Uplink 3792 gives 758.4 +
            // 21 = 779.4 MHz, and 3842 gives 768.4 + 11.1 = 779.5 MHz.
            var wcdmaBandXIII = new List<Standard>
            {
                new Standard(Band.WcdmaBandXIII, Direction.Downlink, 
                    new PropertyLimits<int>(4017, 4043),
                    delegate(int channel) { return channel / 5.0 - 55; }),
                new Standard(Band.WcdmaBandXIII, Direction.Downlink, 
                    new PropertyLimits<int>(4067, 4092),
                    delegate(int channel) { return channel / 5.0 - 64.9; }),
                new Standard(Band.WcdmaBandXIII, Direction.Uplink, 
                    new PropertyLimits<int>(3792, 3818), 
                    delegate(int channel) { return channel / 5.0 + 21; }),
                new Standard(Band.WcdmaBandXIII, Direction.Uplink, 
                    new PropertyLimits<int>(3842, 3867), 
                    delegate(int channel) { return channel / 5.0 + 11.1; })
            };

            // Downlink 4117 gives 823.4 - 63 = 760.4 MHz. The second uplink range, 3942..3967,
            // sits 225 channels below the second downlink range.
            var wcdmaBandXIV = new List<Standard>
            {
                new Standard(Band.WcdmaBandXIV, Direction.Downlink, 
                    new PropertyLimits<int>(4117, 4143),
                    delegate(int channel) { return channel / 5.0 - 63; }),
                new Standard(Band.WcdmaBandXIV, Direction.Downlink, 
                    new PropertyLimits<int>(4167, 4192),
                    delegate(int channel) { return channel / 5.0 - 72.9; }),
                new Standard(Band.WcdmaBandXIV, Direction.Uplink, 
                    new PropertyLimits<int>(3892, 3918), 
                    delegate(int channel) { return channel / 5.0 + 12; }),
                new Standard(Band.WcdmaBandXIV, Direction.Uplink, 
                    new PropertyLimits<int>(3942, 3967), 
                    delegate(int channel) { return channel / 5.0 + 2.1; })
            };

            // The step here is 0.03 MHz rather than 0.2 MHz. Uplink 1 gives 825.03 MHz, 991 gives
            // 825 + 0.03 * -32 = 824.04 MHz, and 1024 gives 815.04 MHz. Downlink 1024 gives 860.04 MHz,
            // 45 MHz above its uplink.
            var wcdmaBandXIX = new List<Standard>
            {
                new Standard(Band.WcdmaBandXIX, Direction.Uplink, 
                    new PropertyLimits<int>(1, 799),
                    delegate (int channel) { return channel * 0.03 + 825; }),
                new Standard(Band.WcdmaBandXIX, Direction.Uplink, 
                    new PropertyLimits<int>(991, 1023),
                    delegate(int channel) { return (channel - 1023) * 0.03 + 825; }),
                new Standard(Band.WcdmaBandXIX, Direction.Uplink, 
                    new PropertyLimits<int>(1024, 1323),
                    delegate(int channel) { return (channel - 1024) * 0.03 + 815.04; }),
                new Standard(Band.WcdmaBandXIX, Direction.Downlink,
                    new PropertyLimits<int>(1, 799),
                    delegate(int channel) { return channel * 0.03 + 870; }),
                new Standard(Band.WcdmaBandXIX, Direction.Downlink,
                    new PropertyLimits<int>(991, 1023),
                    delegate(int channel) { return (channel - 1023) * 0.03 + 870; }),
                new Standard(Band.WcdmaBandXIX, Direction.Downlink,
                    new PropertyLimits<int>(1024, 1323),
                    delegate(int channel) { return (channel - 1024) * 0.03 + 860.04; })
            };

            // Channels start at 0 with a 0.05 MHz step. Uplink 0 gives 1850 MHz, and 1199 gives
            // 1850 + 59.95 = 1909.95 MHz. Downlink is 80 MHz higher.
            var lteBandI = new List<Standard>
            {
                new Standard(Band.LteBandI, Direction.Uplink,
                    new PropertyLimits<int>(0, 1199),
                    delegate(int channel) { return channel*0.05 + 1850;}),
                new Standard(Band.LteBandI, Direction.Downlink,
                    new PropertyLimits<int>(0, 1199),
                    delegate(int channel) { return channel*0.05 + 1930;}),
            };

            // Uplink 0 gives 1920 MHz, and 1199 gives 1979.95 MHz. Downlink is 180 MHz higher.
            var lteBandII = new List<Standard>
            {
                new Standard(Band.LteBandII, Direction.Uplink,
                    new PropertyLimits<int>(0, 1199),
                    delegate(int channel) { return channel*0.05 + 1920;}),
                new Standard(Band.LteBandII, Direction.Downlink,
                    new PropertyLimits<int>(0, 1199),
                    delegate(int channel) { return channel*0.05 + 2100;})
            };

            // The formulas match LteBandI, but the range runs to 1299. Uplink 1299 gives 1850 +
            // 64.95 = 1914.95 MHz.
            var lteBandIII = new List<Standard>
            {
                new Standard(Band.LteBandIII, Direction.Uplink,
                    new PropertyLimits<int>(0, 1299),
                    delegate(int channel) { return channel*0.05 + 1850;}),
                new Standard(Band.LteBandIII, Direction.Downlink,
                    new PropertyLimits<int>(0, 1299),
                    delegate(int channel) { return channel*0.05 + 1930;})
            };

            // The range starts at 140, not 0. Uplink 140 gives 7 + 2495 = 2502 MHz, and 1459 gives
            // 72.95 + 2495 = 2567.95 MHz. Downlink is 122 MHz higher.
            var lteBandIV = new List<Standard>
            {
                new Standard(Band.LteBandIV, Direction.Uplink,
                    new PropertyLimits<int>(140, 1459),
                    delegate(int channel) { return channel*0.05 + 2495;}),
                new Standard(Band.LteBandIV, Direction.Downlink,
                    new PropertyLimits<int>(140, 1459),
                    delegate(int channel) { return channel*0.05 + 2617;})
            };

            // The step is 0.0125 MHz, and each direction has four ranges. Channels 0, 800, 1040,
            // 1200 and anything above 1600 fall in no range, so every entry throws. Uplink 1 gives
            // 915.0125 MHz, 801 gives 898.0125 MHz, 1041 gives 887.0125 MHz, and 1201 gives
            // 893.0125 MHz. In each range, downlink is 55 MHz below uplink.
            var lteBandV = new List<Standard>
            {
                new Standard(Band.LteBandV, Direction.Uplink,
                    new PropertyLimits<int>(1, 799),
                    delegate(int channel) { return channel*0.0125 + 915;}),
                new Standard(Band.LteBandV, Direction.Uplink,
                    new PropertyLimits<int>(801, 1039),
                    delegate(int channel) { return (channel - 800)*0.0125 + 898;}),
                new Standard(Band.LteBandV, Direction.Uplink,
                    new PropertyLimits<int>(1041, 1199),
                    delegate(int channel) { return (channel - 1040)*0.0125 + 887;}),
                new Standard(Band.LteBandV, Direction.Uplink,
                    new PropertyLimits<int>(1201, 1600),
                    delegate(int channel) { return (channel - 1200)*0.0125 + 893;}),
                new Standard(Band.LteBandV, Direction.Downlink,
                    new PropertyLimits<int>(1, 799),
                    delegate(int channel) { return channel*0.0125 + 860;}),
                new Standard(Band.LteBandV, Direction.Downlink,
                    new PropertyLimits<int>(801, 1039),
                    delegate(int channel) { return (channel - 800)*0.0125 + 843;}),
                new Standard(Band.LteBandV, Direction.Downlink,
                    new PropertyLimits<int>(1041, 1199),
                    delegate(int channel) { return (channel - 1040)*0.0125 + 832;}),
                new Standard(Band.LteBandV, Direction.Downlink,
                    new PropertyLimits<int>(1201, 1600),
                    delegate(int channel) { return (channel - 1200)*0.0125 + 838;}),
            };

            // Uplink 0 gives 1750 MHz, and 599 gives 1750 + 29.95 = 1779.95 MHz. Downlink is 90
            // MHz higher.
            var lteBandVI = new List<Standard>
            {
                new Standard(Band.LteBandVI, Direction.Uplink,
                    new PropertyLimits<int>(0, 599),
                    delegate(int channel) { return channel*0.05 + 1750;}),
                new Standard(Band.LteBandVI, Direction.Downlink,
                    new PropertyLimits<int>(0, 599),
                    delegate(int channel) { return channel*0.05 + 1840;})
            };

            // --------------------------------------------------------------------------
            // Initialize the Entry (Band-Standard) with a tunnable element
            mEntries.Add(Band.Gsm850, gsm850);
            // Dictionary.Add throws on a key that is already present. Adding a band twice would
            // fail the static constructor, and the type could then not be used at all.
            mEntries.Add(Band.Egsm900, egsm900);
            mEntries.Add(Band.Gsm1800, gsm1800);
            mEntries.Add(Band.Gsm1900, gsm1900);
            mEntries.Add(Band.Pgsm900, pgsm900);
            mEntries.Add(Band.Cdma450, cdma450);
            mEntries.Add(Band.Gsm480, gsm480);
            mEntries.Add(Band.Cdma800, cdma800);
            mEntries.Add(Band.Cdma1800, cdma1800);
            mEntries.Add(Band.Cdma1900, cdma1900);
            mEntries.Add(Band.WcdmaBandI, wcdmaBandI);
            mEntries.Add(Band.WcdmaBandII, wcdmaBandII);
            mEntries.Add(Band.WcdmaBandIII, wcdmaBandIII);
            mEntries.Add(Band.WcdmaBandIV, wcdmaBandIV);
            mEntries.Add(Band.WcdmaBandV, wcdmaBandV);
            mEntries.Add(Band.WcdmaBandVI, wcdmaBandVI);
            mEntries.Add(Band.WcdmaBandVII, wcdmaBandVII);
            mEntries.Add(Band.WcdmaBandVIII, wcdmaBandVIII);
            mEntries.Add(Band.WcdmaBandIX, wcdmaBandIX);
            mEntries.Add(Band.WcdmaBandX, wcdmaBandX);
            mEntries.Add(Band.WcdmaBandXI, wcdmaBandXI);
            mEntries.Add(Band.WcdmaBandXII, wcdmaBandXII);
            mEntries.Add(Band.WcdmaBandXIII, wcdmaBandXIII);
            mEntries.Add(Band.WcdmaBandXIV, wcdmaBandXIV);
            mEntries.Add(Band.WcdmaBandXIX, wcdmaBandXIX);
            // The six LTE lists complete the table: 10 GSM/CDMA, 15 WCDMA and 6 LTE bands, 31 in
            // all. The initial capacity of 32 holds them without resizing.
            mEntries.Add(Band.LteBandI, lteBandI);
            mEntries.Add(Band.LteBandII, lteBandII);
            mEntries.Add(Band.LteBandIII, lteBandIII);
            mEntries.Add(Band.LteBandIV, lteBandIV);
            mEntries.Add(Band.LteBandV, lteBandV);
            mEntries.Add(Band.LteBandVI, lteBandVI);
        }

        #endregion

        #region public static method

        /// <summary>
        /// Get the frequency corresponding to a specific channel according to the specified band and direction.
        /// </summary>
        /// <param name="band">the Band</param>
        /// <param name="direction">the Direction</param>
        /// <param name="channel">the arbitrary channel required</param>
        /// <returns>The required frequency based on the specified channel</returns>
        public static double Frequency(Band band, Direction direction, int channel)
        {
            /* If the Band is in the lookup table */
            if (mEntries.TryGetValue(band, out var standards))
            {
                // This collects the range failures from entries whose direction matches. It stays
                // null if no entry has the requested direction, which decides which exception is
                // thrown after the loop.
                Exception exceptions = null;
                /** Find the standard by looping through the available standards
                 * * in that band */
                foreach (Standard s in standards)
                {
                    /* Check for direction */
                    if (s.Direction == direction)
                    {
                        // The first matching entry whose range accepts the channel wins. In the
                        // table as built, ranges within one band and direction never overlap, so
                        // list order does not change the result.
                        try {
                            // The formula returns MHz, and multiplying by 1e6 gives Hz. Rounding
                            // to a whole number removes floating-point residue: 890.2 * 1e6 lands
                            // a fraction away from 890200000 and rounds to it.
                            // MidpointRounding.ToEven only matters for results exactly halfway
                            // between two integers.
                            return Math.Round(s.Frequency(channel) * 1e6,
                                                         MidpointRounding.ToEven);
                        }
                        catch (ArgumentException e) {
                            // Only ArgumentException is caught, so other exception types pass
                            // straight out. Messages from several failing entries are joined with
                            // newlines into a new ArgumentException. For example, Egsm900 uplink
                            // channel 500 yields two lines, one naming [1,124] and one naming
                            // [975,1024].
                            exceptions = exceptions == null
                                            ? e
                                            : new ArgumentException(exceptions.Message + "\n" + e.Message);
                        }
                    }
                }
                
                // Reaching this point with a non-null value means at least one entry had the
                // direction but rejected the channel. The joined range message is rethrown.
                if (exceptions != null)
                    throw exceptions;
                // This is reached only when no entry in the band's list carries the requested
                // direction. Every list built above has both Uplink and Downlink entries.
                throw new ArgumentException(string.Format("The direction (device) specified, {0}, is not valid for the band {1}.",direction, band));
            }

            /* else if the band is not found in the lookup table */
            throw new ArgumentException(string.Format("No channel plan for band {0}",band));
        }

        #endregion
    }

    /// <summary>
    /// A base class that provides the Channel Frequency Plans
    /// that are supported by the Keysight products
    /// </summary> 
    internal class Standard
    {
        /// <summary>
        /// Calculation
        /// </summary>
        private readonly Func<int, double> mFunction;

        /// <summary>
        /// Std Constructor
        /// </summary>
        internal Standard(Band b, Direction d, PropertyLimits<int> r, Func<int, double> function)
        {
            // The band, direction and range are set once here. Their setters are private, so a
            // Standard is fixed after construction.
            this.Band = b;
            this.Direction = d;
            this.Range = r;
            // The formula is stored without a null check, and Frequency calls it only after the
            // range check passes.
            this.mFunction = function;
        }
        
        /// <summary>
        /// Gets the Band
        /// </summary>
        internal Band Band { get; private set; }

        /// <summary>
        /// Gets the Direction
        /// </summary>
        internal Direction Direction { get; private set; }

        /// <summary>
        /// Gets the Range
        /// </summary>
        internal PropertyLimits<int> Range { get; private set; }

        /// <summary>
        /// Returns a frequency in MHz from a channel in an Evaluation Standard (Band & Direction)
        /// </summary>
        /// <param name="channel">channel used to evaluate a standard</param>
        /// <returns>a frequency (in MHz)</returns>
        internal double Frequency(int channel)
        {
            // The formula runs only for channels the range accepts, so each formula needs to be
            // right only within its range.
            if(Range.IsValid(channel))
                return mFunction(channel);
            // The message gives the channel, the range bounds and descriptions of the band and
            // direction. These messages are the pieces that ChannelPlan.Frequency joins when
            // several entries fail.
            throw new ArgumentException(string.Format(
                "Channel {0} is out of range for valid channels [{1},{2}] for {3} {4}",
                channel,
                Range.Minimum, 
                Range.Maximum,
                Utility.Description.GetAttribute(Band),
                Utility.Description.GetAttribute(Direction)));
        }
    }
}
