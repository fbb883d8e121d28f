/*
 * Exercises support helpers through xUnit facts, each building its inputs in memory, calling the
 * helper and checking the observable result. One group of facts covers text conversion: CSV
 * parsing and writing for lists, arrays and sorted maps, and XML settings that must read back the
 * same under any current culture. Another group covers cellular channel-to-frequency lookup and
 * its error messages. A third covers change-notifying alignment objects, authorization hashing and
 * an adjustment cache that persists to a file. The last group covers a background monitor,
 * capability XML lookup and event argument types. The one shared piece of state is the current
 * culture, which one fact changes and then restores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using Keysight.ModularInstruments.Core.Module.Capability;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;
using Keysight.ModularInstruments.M9xxxSupport;
using Keysight.ModularInstruments.M9xxxSupport.Cal;
using Xunit;

namespace M9xxxSupport.Tests
{
    /// <summary>A settings object as a driver keeps it.</summary>
    public class DriverSettings
    {
        /// <summary>
        /// Each of the first three collection fields serializes as CSV text inside its XML element,
        /// so XmlSettingsRoundTrip can check its text and read it back as the same collection type.
        /// </summary>
        public CsvSerializableList<double> Levels = new CsvSerializableList<double>();
        public CsvSerializableSortedDictionary<int, int[]> Offsets = new CsvSerializableSortedDictionary<int, int[]>();
        public CsvSerializableSortedList<string, double> Gains = new CsvSerializableSortedList<string, double>();
        /// <summary>
        /// Built with a frequency resolution of 1e6 and 2 as its second argument; the round trip
        /// checks that the resolution and a complex coefficient survive serialization.
        /// </summary>
        public M9xxxBasebandFilter Filter = new M9xxxBasebandFilter(1e6, 2);
    }

    /// <summary>
    /// The facts share no state and can run in any order. The exception is XmlSettingsRoundTrip,
    /// which changes CultureInfo.CurrentCulture and restores it in a finally block.
    /// </summary>
    public class HelperTests
    {
        [Fact]
        public void CsvTextToAndFromCollections()
        {
            var list = new List<double>();
            // Records split at ';' or a line break, and each record is trimmed. The blank line and
            // the empty record after the final ';' add nothing, so three values remain.
            list.PopulateFromStringCsv(" 1.5;2\r\n\r\n 3 ;");
            Assert.Equal(new[] { 1.5, 2, 3 }, list);
            // Writing puts one record per line, each ending in '\n', with no separator after the
            // value, including the last one.
            Assert.Equal("1.5\n2\n3\n", list.ToStringCsv());

            var arrays = new List<int[]>();
            // For an element type that is an array, each record becomes one array. Its fields
            // split at ',' and are trimmed, so "1, 2" becomes {1, 2}.
            arrays.PopulateFromStringCsv("1, 2\n3");
            Assert.Equal(new[] { 1, 2 }, arrays[0]);
            Assert.Equal(new[] { 3 }, arrays[1]);
            Assert.Equal("1,2\n3\n", arrays.ToStringCsv());

            // A dictionary record splits at its first comma; a record without one is skipped.
            var dic = new SortedDictionary<string, int[]>();
            // "nokey" has no comma and is dropped. "a" takes {1, 2} and "b" takes {3}, and the
            // keys come back in sorted order.
            dic.PopulateFromStringCsv("a,1,2;nokey;b,3");
            Assert.Equal(new[] { "a", "b" }, dic.Keys);
            Assert.Equal(new[] { 1, 2 }, dic["a"]);
            Assert.Equal("a,1,2\nb,3\n", dic.ToStringCsv());

            var flat = new List<int>();
            // Unlike PopulateFromStringCsv on an array list, this flattens commas and record
            // breaks alike into one sequence of values.
            flat.PopulateFromCsv("1,2;3\n4");
            Assert.Equal(new[] { 1, 2, 3, 4 }, flat);
            // The empty field between ',' and ';' is dropped, and the surrounding spaces are
            // trimmed.
            Assert.Equal(new[] { "5", "6" }, " 5 ,;6".ParseCsv());
            Assert.Equal(new long[] { 7, 8 }, "7,8".ConvertToArray<long>());
            Assert.Equal(new[] { 1.5, 2 }, (double[])"1.5,2".ConvertToArray(typeof(double)));
            Assert.Equal(3, "3".ChangeType<int>());
            Assert.False(double.NaN.IsNumber());
            Assert.False(double.PositiveInfinity.IsNumber());
            Assert.True(1.0.IsNumber());

            var sorted = new List<int> { 1, 3, 5 };
            // The result is the index of a match, or else the index where the value would be
            // inserted. 4 falls between 3 and 5 and gives 2, and 9 lies past the end and gives the
            // count, 3.
            Assert.Equal(1, CollectionHelpers.BinarySearch(sorted, 3));
            Assert.Equal(2, CollectionHelpers.BinarySearch(sorted, 4));
            Assert.Equal(3, CollectionHelpers.BinarySearch(sorted, 9));

            // Matching follows base classes and implemented interfaces, not only the type itself:
            // a CsvSerializableList<int> counts as a List<>, and a List<int> counts as an
            // IEnumerable<>.
            Assert.True(typeof(CsvSerializableList<int>).IsGenericTypeOf(typeof(List<>)));
            Assert.True(typeof(List<int>).IsGenericTypeOf(typeof(IEnumerable<>)));
            Assert.False(typeof(string).IsGenericTypeOf(typeof(List<>)));
        }

        [Fact]
        public void XmlSettingsRoundTrip()
        {
            // The entries are added out of key order on purpose, so the test shows that
            // serialization writes them sorted by key.
            var settings = new DriverSettings();
            settings.Levels.AddRange(new[] { 1.5, -2.0 });
            settings.Offsets[3] = new[] { 4, 5 };
            settings.Offsets[1] = new[] { 6 };
            settings.Gains["q"] = 0.5;
            settings.Gains["i"] = 0.25;
            // The filter is indexed by integer and takes an H2X2. The fourth constructor argument,
            // 3.5, is later read back as h22.re.
            settings.Filter[1] = new Keysight.ModularInstruments.M9xxxSupport.H2X2(2, 0, 0, 3.5);

            string xml = settings.XmlSerializeToString();
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            // Offsets serializes as a single text node: sorted rows of key then values, "1,6" and
            // then "3,4,5", each ending in '\n'.
            Assert.Equal("1,6\n3,4,5\n", doc.SelectSingleNode("//Offsets").InnerText);
            // Levels is one child node, its CSV text, rather than one XML element per value.
            Assert.Single(doc.SelectSingleNode("//Levels").ChildNodes);

            var back = xml.XmlDeserializeFromString<DriverSettings>();
            Assert.Equal(settings.Levels, back.Levels);
            Assert.Equal(new[] { 1, 3 }, back.Offsets.Keys);
            Assert.Equal(new[] { 4, 5 }, back.Offsets[3]);
            Assert.Equal(new[] { "i", "q" }, back.Gains.Keys);
            Assert.Equal(0.5, back.Gains["q"]);
            Assert.Equal(1e6, back.Filter.FrequencyResolution);
            Assert.Equal(3.5, back.Filter[1].h22.re);

            // Under a culture whose decimal separator is a comma the text is the same and reads back.
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE the decimal separator is a comma, which would clash with the CSV field
            // separator if numbers were formatted by culture. Byte-identical output shows the
            // conversion ignores the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The output is compared with the XML built under the original culture, so any
                // culture-dependent formatting would make the strings differ.
                Assert.Equal(xml, settings.XmlSerializeToString());
                back = xml.XmlDeserializeFromString<DriverSettings>();
                Assert.Equal(settings.Levels, back.Levels);
                Assert.Equal(0.5, back.Gains["q"]);
                Assert.Equal(3.5, back.Filter[1].h22.re);
            }
            finally
            {
                // The restore runs in finally, so a failed assertion does not leave de-DE in place
                // for facts that run later on this thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ChannelPlanFrequenciesAndRefusals()
        {
            // ChannelPlan.Frequency takes a band, a direction and a channel number, and returns
            // the frequency in hertz.
            Assert.Equal(890.2e6, ChannelPlan.Frequency(Band.Gsm850, Direction.Uplink, 1));
            Assert.Equal(2112.4e6, ChannelPlan.Frequency(Band.WcdmaBandI, Direction.Downlink, 10562));
            Assert.Equal(1850e6, ChannelPlan.Frequency(Band.LteBandI, Direction.Uplink, 0));
            Assert.Equal(898.0125e6, ChannelPlan.Frequency(Band.LteBandV, Direction.Uplink, 801));
            Assert.Equal(1710.2e6, ChannelPlan.Frequency(Band.Gsm1800, Direction.Uplink, 512));
            // WCDMA ranges at their first channel.
            Assert.Equal(700.5e6, ChannelPlan.Frequency(Band.WcdmaBandXII, Direction.Uplink, 3702));
            // Band XIX uses the same channel, 1024, in both directions, and the uplink lies 45e6
            // below the downlink (860.04e6 minus 815.04e6).
            Assert.Equal(860.04e6, ChannelPlan.Frequency(Band.WcdmaBandXIX, Direction.Downlink, 1024));
            Assert.Equal(815.04e6, ChannelPlan.Frequency(Band.WcdmaBandXIX, Direction.Uplink, 1024));
            // From here on the comparisons allow a tolerance of 1e-3 Hz, because the computed
            // frequency may differ from the literal in its last floating-point digits.
            Assert.Equal(1852.4e6, ChannelPlan.Frequency(Band.WcdmaBandII, Direction.Uplink, 9262), 1e-3);
            Assert.Equal(2112.4e6, ChannelPlan.Frequency(Band.WcdmaBandIV, Direction.Downlink, 1537), 1e-3);
            Assert.Equal(871.4e6, ChannelPlan.Frequency(Band.WcdmaBandV, Direction.Downlink, 4357), 1e-3);
            Assert.Equal(779.5e6, ChannelPlan.Frequency(Band.WcdmaBandXIII, Direction.Uplink, 3842), 1e-3);
            Assert.Equal(790.5e6, ChannelPlan.Frequency(Band.WcdmaBandXIV, Direction.Uplink, 3942), 1e-3);

            // Channel 200 lies outside both E-GSM 900 ranges, [1,124] and [975,1024]. The message
            // holds one line per range that was tried, joined by '\n'.
            var outOfRange = Assert.Throws<ArgumentException>(() => ChannelPlan.Frequency(Band.Egsm900, Direction.Uplink, 200));
            Assert.Equal(
                "Channel 200 is out of range for valid channels [1,124] for E-GSM 900 Uplink\n" +
                "Channel 200 is out of range for valid channels [975,1024] for E-GSM 900 Uplink", outOfRange.Message);
            // Channels below the Band IV and V downlink and Band XIV uplink ranges are refused.
            Assert.Throws<ArgumentException>(() => ChannelPlan.Frequency(Band.WcdmaBandIV, Direction.Downlink, 1000));
            Assert.Throws<ArgumentException>(() => ChannelPlan.Frequency(Band.WcdmaBandV, Direction.Downlink, 4000));
            Assert.Throws<ArgumentException>(() => ChannelPlan.Frequency(Band.WcdmaBandXIV, Direction.Uplink, 3600));

            // 7 is not a defined Direction value. The message names the numeric value and the
            // band's enum name.
            var direction = Assert.Throws<ArgumentException>(() => ChannelPlan.Frequency(Band.Gsm850, (Direction)7, 1));
            Assert.Equal("The direction (device) specified, 7, is not valid for the band Gsm850.", direction.Message);

            // An undefined band is refused before any channel checks, with its numeric value in
            // the message.
            var band = Assert.Throws<ArgumentException>(() => ChannelPlan.Frequency((Band)99, Direction.Uplink, 1));
            Assert.Equal("No channel plan for band 99", band.Message);
        }

        [Fact]
        public void ImpairmentsKeepValuesNotifyOnChangeAndRefuseOutOfLimit()
        {
            // Each refused value adds one entry to this log, so the entry count below shows how
            // many setters refused.
            var log = new ErrorLog();
            var impairments = new ImpairmentsImpl { ErrorLog = log };
            int changes = 0;
            impairments.ChangedEvent += () => changes++;

            // Setting the value it already holds raises no ChangedEvent. The two counted changes
            // come from the first IOffset assignment and the Enabled assignment.
            impairments.IOffset = 10;
            impairments.IOffset = 10;
            impairments.Enabled = true;
            Assert.Equal(2, changes);

            // Refused values throw ArgumentOutOfRangeException. Together with the accepted -50
            // below, this shows that IOffset and QOffset allow magnitudes up to 50, Ratio refuses
            // 11 and QuadratureSkew refuses 20.1.
            Assert.Throws<ArgumentOutOfRangeException>(() => impairments.IOffset = 50.5);
            Assert.Throws<ArgumentOutOfRangeException>(() => impairments.QOffset = -51);
            Assert.Throws<ArgumentOutOfRangeException>(() => impairments.Ratio = 11);
            Assert.Throws<ArgumentOutOfRangeException>(() => impairments.QuadratureSkew = 20.1);
            // A refused assignment leaves the earlier value unchanged and raises no change event,
            // so the count is still 2.
            Assert.Equal(10, impairments.IOffset);
            Assert.Equal(4, log.Entries.Count);
            // The fourth refusal, QuadratureSkew, writes the fourth entry, and that entry names
            // the property.
            Assert.Contains("QuadratureSkew", log.Entries[3]);
            Assert.Equal(2, changes);

            // The limits are inclusive and Skew has none.
            impairments.QOffset = -50;
            impairments.Skew = 1000;
            Assert.Equal(1000, impairments.Skew);

            // Reset turns Enabled off and sets the offsets and Skew back to 0.
            impairments.Reset();
            Assert.False(impairments.Enabled);
            Assert.Equal(0, impairments.IOffset);
            Assert.Equal(0, impairments.QOffset);
            Assert.Equal(0, impairments.Skew);
        }

        [Fact]
        public void DCAlignmentsKeepValuesAndNotifyOnChange()
        {
            var dc = new DCAlignments();
            int changes = 0;
            dc.ChangedEvent += () => changes++;
            // As with impairments, repeating the same value raises no event. The count of 2 comes
            // from the first IOffset assignment and the Quadrature assignment.
            dc.IOffset = 0.1;
            dc.IOffset = 0.1;
            dc.Quadrature = 2;
            Assert.Equal(2, changes);
            Assert.Equal(0.1, dc.IOffset);

            // Reset puts each value back to its default: offsets to 0, GainRatio to 1 and
            // Temperature to -1. Every value that actually changes raises its own event.
            dc.Reset();
            Assert.Equal(0, dc.IOffset);
            Assert.Equal(1, dc.GainRatio);
            Assert.Equal(-1, dc.Temperature);
            // IOffset, Quadrature, GainRatio and Temperature changed; QOffset was already 0.
            Assert.Equal(6, changes);
        }

        [Fact]
        public void AuthorizationSeedsAreFreshAndTheHashIsMd5OfSeedAndSecret()
        {
            string first = AuthorizationHelper.GenerateAuthorizationSeed();
            string second = AuthorizationHelper.GenerateAuthorizationSeed();
            // The seed is 32 lowercase hex digits, the width of a 16-byte value. Two calls give
            // different seeds.
            Assert.Matches("^[0-9a-f]{32}$", first);
            Assert.NotEqual(first, second);

            // The expected value is computed by hand: MD5 over the ASCII bytes of seed + secret,
            // printed as lowercase hex with two digits per byte.
            string expected = string.Concat(MD5.HashData(Encoding.ASCII.GetBytes(first + "phrase")).Select(b => b.ToString("x2")));
            Assert.Equal(expected, AuthorizationHelper.ComputeAuthorization(first, "phrase"));
        }

        /// <summary>
        /// A minimal AdjustmentCache that stores a string-to-double table as "key,value" lines in a
        /// .csv file. The base class owns the file path, the version line, the calibration date,
        /// dirty tracking and saving on dispose.
        /// </summary>
        private sealed class OffsetCache : AdjustmentCache
        {
            public readonly Dictionary<string, double> Table;
            private readonly string mName;
            private readonly string mVersion;

            public OffsetCache(string name, IApiSession session, string version = "Version,1")
                : base(" SN1 ", session, "M9999A")
            {
                mName = name;
                mVersion = version;
                // Table has to exist before LoadTable runs, because loading fills it through
                // LoadAllEntries and may call Clear.
                Table = new Dictionary<string, double>();
                // Loading runs in the constructor, so a read failure is thrown from new
                // OffsetCache(...), as the last step of the cache test shows.
                LoadTable();
            }

            public void Set(string key, double value)
            {
                Table[key] = value;
                // Setting Dirty is what makes disposing the cache write the file. Without it the
                // next instance would find nothing saved.
                Dirty = true;
            }

            public string Path { get { return GetFilePath(); } }
            /// <summary>
            /// A null version falls back to the base class's version text. The test passes
            /// "Version,2" to show that a mismatched version line is refused.
            /// </summary>
            protected override string GetVersionInfo() { return mVersion ?? base.GetVersionInfo(); }
            protected override string GetFileExtension() { return ".csv"; }
            protected override string GetCalFileName() { return mName; }
            protected override object GetTable() { return Table; }
            public override void Clear() { if (Table != null) Table.Clear(); }

            /// <summary>
            /// Each line is "key,value", split at the first comma. The value is parsed with
            /// double.Parse under the current culture.
            /// </summary>
            protected override void LoadAllEntries(StreamReader reader)
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Split(',');
                    Table[parts[0]] = double.Parse(parts[1]);
                }
            }

            protected override void SaveAllEntries(StreamWriter writer)
            {
                foreach (var entry in Table)
                    writer.WriteLine(entry.Key + "," + entry.Value);
            }
        }

        [Fact]
        public void AdjustmentCacheSavesOnDisposeAndLoadsInTheNextInstance()
        {
            // A GUID in the name keeps this run's files apart from any others in the same
            // directory. The finally block deletes every file that starts with this name.
            string name = "cache" + Guid.NewGuid().ToString("N");
            var session = new ApiSession();
            string path;
            var calibrated = new DateTime(2026, 3, 4, 5, 6, 7);
            // The first instance finds no file, records one entry and a calibration stamp, and
            // saves both when disposed.
            using (var cache = new OffsetCache(name, session))
            {
                path = cache.Path;
                Assert.Equal("SN1", cache.ModuleSerialNumber);
                cache.Set("a", 1.5);
                cache.StampCalibration(calibrated);
            }
            try
            {
                // The second instance loads the value and the calibration date written by the
                // first. Its own Set makes it dirty, so disposing it saves again.
                using (var cache = new OffsetCache(name, session))
                {
                    Assert.Equal(1.5, cache.Table["a"]);
                    Assert.Equal(calibrated, cache.CalibratedOn);
                    cache.Set("b", 2);
                }
                // The earlier file is kept aside under a tick-stamped name.
                var kept = Directory.GetFiles(System.IO.Path.GetDirectoryName(path), name + "*.csv");
                // The second save moves the existing file aside under the name followed by digits,
                // then writes a new file at the original path, so two files match.
                Assert.Equal(2, kept.Length);
                Assert.Matches(name + "[0-9]+\\.csv$", kept.Single(f => f != path));

                // A wrong version line leaves the table empty.
                using (var cache = new OffsetCache(name, session, "Version,2"))
                    Assert.Empty(cache.Table);

                // A read failure reaches the session's error log.
                File.WriteAllText(path, "Version,1\nnot a date\n");
                // The file has the right version line followed by text that does not parse. The
                // constructor throws InternalApplicationException, and the parse error reaches the
                // ErrorLog of the session given to the cache.
                Assert.Throws<InternalApplicationException>(() => new OffsetCache(name, session));
                Assert.Contains(((ErrorLog)session.ErrorLog).Entries, e => e.Contains("not a date"));
            }
            finally
            {
                foreach (var file in Directory.GetFiles(System.IO.Path.GetDirectoryName(path), name + "*"))
                    File.Delete(file);
            }
        }

        /// <summary>
        /// An empty IModule used only as the key that a module calibration handler is registered
        /// under.
        /// </summary>
        private sealed class MonitoredModule : Keysight.ModularInstruments.IModule
        {
        }

        [Fact]
        public void CorrectionsMonitorPollsHandlersWhileEnabled()
        {
            // The argument is the polling interval, here 10 ms, which keeps the sleeps and waits
            // below short.
            var monitor = new CorrectionsMonitor(TimeSpan.FromMilliseconds(10));
            int moduleCalls = 0, fieldCalls = 0;
            // The module handler counts its call and then throws. The test checks that the
            // exception is logged and that polling carries on calling both handlers.
            monitor.AddModuleCalibrationMonitorEvent(new MonitoredModule(), () => { Interlocked.Increment(ref moduleCalls); throw new InvalidOperationException("module handler failed"); });
            monitor.AddFieldCalibrationMonitorEvent(() => Interlocked.Increment(ref fieldCalls));
            Assert.True(monitor.HasSubscriber);

            monitor.Start();
            // A second Start on a monitor that is already running throws
            // InternalApplicationException.
            Assert.Throws<InternalApplicationException>(() => monitor.Start());
            Thread.Sleep(100);
            // Start alone does not poll: no field handler runs until PollingEnabled is set.
            Assert.Equal(0, fieldCalls);

            monitor.PollingEnabled = true;
            Assert.True(SpinWait.SpinUntil(() => fieldCalls >= 3, 5000));
            Assert.True(moduleCalls >= 3);
            // The failure of the throwing module handler reaches the root logger, which this fact
            // expects to be a MemoryLogger.
            Assert.Contains(((MemoryLogger)LogManager.RootLogger).Events, e => e.Message.Contains("module handler failed"));

            // Close stops polling: the field count is recorded right after Close and must not grow
            // during the next 100 ms.
            monitor.Close();
            int afterClose = fieldCalls;
            Thread.Sleep(100);
            Assert.Equal(afterClose, fieldCalls);

            // Start works again after Close, and polling resumes without setting PollingEnabled
            // again.
            monitor.Start();
            Assert.True(SpinWait.SpinUntil(() => fieldCalls > afterClose, 5000));
            monitor.Dispose();
        }

        /// <summary>
        /// The capability XML covers the branches the lookup must handle: a full property with a
        /// range and an item list, a property whose Mutable is "yes" rather than "True", an Int32
        /// with a range, a name holding both kinds of quote, and a Decimal value type.
        /// </summary>
        private const string Capabilities =
            "<InstrumentCapability><Specialization>" +
            "<Property><Name>CableLength</Name><DisplayName>Cable Length</DisplayName><Units>meters</Units>" +
            "<ValueType>Double</ValueType><Range Min=\"0\" Max=\"10.5\" Res=\"0.5\"/><Mutable>True</Mutable>" +
            "<Visibility>Advanced</Visibility><ItemList><Name>short</Name><Name>long</Name></ItemList></Property>" +
            "<Property><Name>Mode</Name><ValueType>String</ValueType><Mutable>yes</Mutable></Property>" +
            "<Property><Name>Count</Name><ValueType>Int32</ValueType><Range Min=\"1\" Max=\"8\" Res=\"0\"/></Property>" +
            "<Property><Name>it's \"quoted\"</Name><ValueType>Boolean</ValueType></Property>" +
            "<Property><Name>Odd</Name><ValueType>Decimal</ValueType></Property>" +
            "</Specialization></InstrumentCapability>";

        [Fact]
        public void CapabilityXmlIsFoundTypedAndCopied()
        {
            var doc = new XmlDocument();
            doc.LoadXml(Capabilities);

            double min = -1, max = -1, res = -1;
            // The out values are overwritten only when the property has a Range element. Mode has
            // none, so the call returns false.
            Assert.True(doc.TryFindCapabilityPropertyRange("CableLength", ref min, ref max, ref res));
            Assert.Equal(new[] { 0, 10.5, 0.5 }, new[] { min, max, res });
            Assert.False(doc.TryFindCapabilityPropertyRange("Mode", ref min, ref max, ref res));

            var cable = doc.TryFindCapabilityProperty<double>("CableLength");
            Assert.True(cable.HasRange);
            Assert.Equal(10.5, cable.Maximum);
            Assert.Equal(0.5, cable.Resolution);
            Assert.Equal("Cable Length", cable.DisplayName);
            Assert.Equal("meters", cable.Units);
            Assert.True(cable.Mutable);
            Assert.Equal(VisibilityType.Advanced, cable.Visibility);
            Assert.Equal(new[] { "short", "long" }, cable.ItemList);

            // Mode has no Range element and no item list, and its Mutable text "yes" reads as
            // false; only the text "True" counts as mutable.
            var mode = doc.TryFindCapabilityProperty<string>("Mode");
            Assert.False(mode.HasRange);
            Assert.False(mode.Mutable);
            Assert.Null(mode.ItemList);
            // A name holding both ' and " can still be found, so the lookup must build its XPath
            // literal for that case.
            Assert.NotNull(doc.TryFindCapabilityProperty<bool>("it's \"quoted\""));
            Assert.Null(doc.TryFindCapabilityProperty<double>("Missing"));
            // The ValueType text "Int32" maps to typeof(int).
            Assert.Equal(typeof(int), doc.SelectSingleNode("//Property[Name='Count']").GetCapabilityPropertyType());

            var all = new CapabilityGroup();
            // Every supported property is copied, typed by its ValueType. "Odd" has the Decimal
            // type and is left out.
            all.CopySpecificProperties(doc);
            Assert.IsType<CapabilityProperty<int>>(all.GetSpecializedProperty("Count"));
            Assert.IsType<CapabilityProperty<bool>>(all.GetSpecializedProperty("it's \"quoted\""));
            Assert.Null(all.GetSpecializedProperty("Odd"));

            var some = new CapabilityGroup();
            // The filter receives each Property node, and only nodes for which it returns true are
            // copied.
            some.CopySpecificProperties(doc, p => p.TryGetInnerTextForSubNode("Name") == "Mode");
            Assert.NotNull(some.GetSpecializedProperty("Mode"));
            Assert.Null(some.GetSpecializedProperty("Count"));
        }

        [Fact]
        public void HardwareEventArgumentsAndPlainSettings()
        {
            Keysight.ModularInstruments.IHardwareEventArgs args =
                new HardwareDependencyEventArgs(HardwareDependencyEventArgsType.QueryLoHetBand, 42);
            Assert.Equal(HardwareDependencyEventArgsType.QueryLoHetBand, args.Type);
            Assert.Equal(42, args.Arguments);
            // HardwareDependencyEventArgs reports an empty Message rather than null.
            Assert.Equal("", args.Message);

            args = new KeyValueEventArgs("kind", "text", new KeyValuePair<object, object>("k", 7));
            Assert.Equal("kind", args.Type);
            Assert.Equal("text", args.Message);
            Assert.Equal(new KeyValuePair<object, object>("k", 7), args.Arguments);

            var tuned = new SignalTunedEventArgs { HardwareWaits = 2, SettlingTime = 3 };
            args = tuned;
            Assert.Equal("Hardware Tuned", args.Message);
            Assert.Equal(Keysight.ModularInstruments.Core.Events.CoreHardwareEventTypes.SignalTuned, args.Type);
            Assert.Equal(3, tuned.SettlingTime);
            // HardwareWaits is read back from Arguments, so replacing Arguments with a string
            // resets HardwareWaits to 0.
            tuned.Arguments = "replaced";
            Assert.Equal(0, tuned.HardwareWaits);

            // 5.6e9 / 2e9 is 2.8 and comes out as 3. The next line gives 1e9 / 4e9, which is 0.25
            // and comes out as 1.
            Assert.Equal(3, new FrequencyPlanResponse { RfFrequency = 5.6e9, SynthFrequency = 2e9 }.ConversionRatio);
            Assert.Equal(1, new FrequencyPlanResponse { RfFrequency = 1e9, SynthFrequency = 4e9 }.ConversionRatio);

            var am = new AMControlParams();
            Assert.True(am.IsOff);
            Assert.Equal(Keysight.ModularInstruments.Source.AMType.LinearGain, am.AMType);
            Assert.Equal(Keysight.ModularInstruments.Source.AMGainState.Guaranteed, am.AMGain);
            // The constructor argument sets the RMS target in volts. Gain imbalance starts at 1
            // and quadrature at 0.
            var dc = new M9xxxIQModulatorDCCorrections(0.7);
            Assert.Equal(0.7, dc.IQRmsTarget_Vrms);
            Assert.Equal(1, dc.IQGainImb);
            Assert.Equal(0, dc.IQQuadrature);
        }
    }
}
