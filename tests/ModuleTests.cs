/*
 * Exercises simulated modules and their self tests, alignment loading, peripherals and memory
 * blocks through xUnit facts. Each fact builds a SimulatedModule, a session or a memory block,
 * then drives the code under test and checks the records it produces, its register state or its
 * logged errors. Several helpers stand in for hardware. One driver links a register write to a
 * measured node voltage. A DAC always fails, a calibration verification cannot be read, and an
 * alignment captures the chunks written to flash. The register sweep facts flip the module's
 * "Simulate" option between runs, and the output they expect depends on that option.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Keysight.ModularInstruments;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Breckenridge.InternalTest;
using Keysight.ModularInstruments.Core.Breckenridge.Max1031;
using Keysight.ModularInstruments.Core.Breckenridge.Module;
using Keysight.ModularInstruments.Core.EventReg;
using Keysight.ModularInstruments.Core.FileSystem;
using Keysight.ModularInstruments.Core.InternalTest;
using Keysight.ModularInstruments.Core.Memory;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Peripherals;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.M9xxxSupport.Cal;
using Keysight.ModularInstruments.M9xxxSupport.InternalTests;
using Keysight.ModularInstruments.M9xxxSupport.Peripherals;
using Keysight.ModularInstruments.Trigger;
using Xunit;

namespace M9xxxSupport.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void TemperatureMeasuresTheNodeOnEachRead()
        {
            // The session's Levels map gives the reading for each named node. Changing the reading
            // between reads shows that Temperature measures again on every read instead of caching
            // the value.
            var module = SimulatedModule.Create("M9300A");
            module.Session.Levels["Temperature"] = 41.5;
            Assert.Equal(41.5, module.Temperature);
            module.Session.Levels["Temperature"] = 45;
            Assert.Equal(45, module.Temperature);
        }

        /// <summary>A device whose A-bus node N1 follows the register at 0x80, one volt per 16 counts.</summary>
        private sealed class FollowingDriver : PCIeRegDriver
        {
            /// <summary>
            /// The driver wraps a single SimulatedSession, and Sessions[0] is the session whose
            /// levels the overrides set.
            /// </summary>
            public FollowingDriver() : base(new ISession[] { new SimulatedSession() }, AddressSpace.PxiBar0) { }

            public override void RegWrite(int barOffset, int value)
            {
                base.RegWrite(barOffset, value);
                if (barOffset == 0x80)
                    Sessions[0].Levels["N1"] = value / 16.0;
            }

            /// <summary>
            /// The long overload repeats the int rule, so 64-bit registers move the node the same
            /// way.
            /// </summary>
            public override void RegWrite(int barOffset, long value)
            {
                base.RegWrite(barOffset, value);
                if (barOffset == 0x80)
                    Sessions[0].Levels["N1"] = value / 16.0;
            }
        }

        [Fact]
        public void RegisterSweepWritesEachRowMeasuresAndResets()
        {
            var module = SimulatedModule.Create("M9300A", false, new FollowingDriver());
            module.Session.Levels["Temperature"] = 30;
            var register = new Reg32Enumerable("Dac", 0x80, module.RegDriver);
            // The field sits 4 bits up, so a field value v puts v * 16 in the register. Through
            // the driver that gives v volts on N1, which is why the field sweep on hardware reads
            // 1.0 and 3.0.
            register.AddField(CommonTrigThreshldBF.Polarity, 4, 4);
            module.RegManager.Add(new IRegister[] { register });
            // Each row holds the value to write, the lower limit, the upper limit and, in the last
            // column, the reading used when simulating.
            double[][] table = { new double[] { 1, 0.5, 1.5, 9 }, new double[] { 3, 2.5, 3.5, 9 } };

            // On a simulated module the sweep records the simulated readings of the table.
            module.Options["Simulate"] = "True";
            var fieldResults = new TestResults(InternalTestType.Standard, null);
            new RegisterSweepTest(module, table, "N1", register.Field(CommonTrigThreshldBF.Polarity)).SelfTest(fieldResults);
            // The record name is the node, then the target's name and the written value, then the
            // setup string. With no setup string it ends in a trailing space.
            Assert.Equal(new[] { "N1 | Polarity : 1 ", "N1 | Polarity : 3 " }, fieldResults.Records.Select(r => r.Name));
            Assert.Equal(new[] { 9.0, 9.0 }, fieldResults.Records.Select(r => r.Value));
            Assert.Equal(new[] { 0.5, 2.5 }, fieldResults.Records.Select(r => r.LowerLimit));
            Assert.Equal(new[] { 1.5, 3.5 }, fieldResults.Records.Select(r => r.UpperLimit));
            Assert.All(fieldResults.Records, r => Assert.Equal(30, r.Temperature));
            Assert.Equal("V", fieldResults.Records[0].Units);
            // After the sweep the register is back at 0.
            Assert.Equal(0, module.RegDriver.RegRead(0x80));

            // On hardware each row's write moves the node before it is measured.
            module.Options["Simulate"] = "False";
            var registerResults = new TestResults(InternalTestType.Standard, null);
            var sweep = new RegisterSweepTest(module, table, "N1", (IRegister)register) { mSetupString = "setup" };
            sweep.SelfTest(registerResults);
            Assert.Equal("N1 | Dac : 3 setup", registerResults.Records[1].Name);
            // Writing the whole register puts 1 or 3 straight into it, so N1 reads 1/16 and 3/16
            // volts.
            Assert.Equal(new[] { 1 / 16.0, 3 / 16.0 }, registerResults.Records.Select(r => r.Value));
            Assert.Equal(0, module.RegDriver.RegRead(0x80));

            var fieldOnHardware = new TestResults(InternalTestType.Standard, null);
            new RegisterSweepTest(module, table, "N1", register.Field(CommonTrigThreshldBF.Polarity)).SelfTest(fieldOnHardware);
            Assert.Equal(new[] { 1.0, 3.0 }, fieldOnHardware.Records.Select(r => r.Value));

            // A 64-bit register takes each row's value through its driver's 64-bit write.
            var wideResults = new TestResults(InternalTestType.Standard, null);
            // With SizeInBytes = 8 the sweep writes through the long overload, and the readings
            // match the 32-bit register case.
            new RegisterSweepTest(module, table, "N1", new Register("Wide", 0x80, module.RegDriver) { SizeInBytes = 8 }).SelfTest(wideResults);
            Assert.Equal(new[] { 1 / 16.0, 3 / 16.0 }, wideResults.Records.Select(r => r.Value));
        }

        /// <summary>
        /// A bit field whose writes always throw, so the trigger self test's error path can be
        /// driven for one trigger.
        /// </summary>
        private sealed class ThrowingDac : IBitField
        {
            public string Name { get { return "Dac"; } }
            public int Value { get; set; }
            public void Apply(bool force) { }
            public void Write(int value) { throw new InvalidOperationException("DAC not responding"); }
            public void Write(IRegDriver driver, int value) { Write(value); }
            public int Read() { return Value; }
        }

        [Fact]
        public void AnalogTriggerSelfTestRecordsEachTriggerAndLogsAFailingStep()
        {
            var module = SimulatedModule.Create("M9300A", true);
            var results = new TestResults(InternalTestType.Standard, null);
            new SelfTestAnalogTrigger(module).SelfTest(results);
            Assert.Equal(
                new[] { "Trig1Input", "Trigger1ExpectedCount", "Trigger1ExpectedCount", "Trig2Input", "Trigger2ExpectedCount", "Trigger2ExpectedCount" },
                results.Records.Select(r => r.Name));
            // For each trigger the input is recorded at -3.5 with an upper limit of 3.5, followed
            // by two count records whose expected values are 0 and 1.
            Assert.Equal(new[] { -3.5, 0, 1, -3.5, 0, 1 }, results.Records.Select(r => r.Value));
            Assert.Equal(new[] { 3.5, 0, 1, 3.5, 0, 1 }, results.Records.Select(r => r.UpperLimit));

            var failing = new TestResults(InternalTestType.Standard, null);
            var dacs = new Dictionary<LogicalTrigger, IBitField> { { LogicalTrigger.Trigger1, new ThrowingDac() } };
            // The name map renames Trigger2's input record to "T2". Trigger1 gets the throwing
            // DAC, so after its input record its remaining steps are abandoned, while Trigger2
            // still runs in full.
            new SelfTestAnalogTrigger(module, new Dictionary<LogicalTrigger, string> { { LogicalTrigger.Trigger2, "T2" } }, null, dacs).SelfTest(failing);
            Assert.Equal(new[] { "Trig1Input", "T2", "Trigger2ExpectedCount", "Trigger2ExpectedCount" }, failing.Records.Select(r => r.Name));
            var entry = Assert.Single(((ErrorLog)module.ErrorLog).Entries);
            // The failure is logged once, naming the trigger and carrying the DAC's exception
            // text.
            Assert.StartsWith("Error: Trigger (Trigger1) test failed.  DAC not responding", entry);
        }

        /// <summary>
        /// Lets the fact make TestCalibrationData throw on request, to show how a failing step
        /// inside a test set is reported.
        /// </summary>
        private sealed class RfModuleTest : CommonRfModuleTest
        {
            public bool FailCalibrationData;

            public RfModuleTest(IInstrument instrument) : base(instrument, "rf", new ErrorLog()) { }

            protected override void TestCalibrationData()
            {
                if (FailCalibrationData)
                    throw new InvalidOperationException("no calibration data");
            }
        }

        private sealed class UnreadableVerification : CalibrationVerification
        {
            /// <summary>
            /// Reading Status throws, which drives the path where the calibration check itself
            /// fails.
            /// </summary>
            public override CalibrationStatus Status
            {
                get { throw new IOException("status unreadable"); }
                set { }
            }
        }

        [Fact]
        public void RfModuleTests()
        {
            var module = SimulatedModule.Create("M9300A");
            module.Options["FpgaVersion"] = "12";
            var test = new RfModuleTest(module);

            // The hardware trigger test gives one record named after the set, with a value of 1.
            var trigger = test.RunTest(TestSets.HwTriggerTest).Records.Single();
            Assert.Equal("HwTriggerTest", trigger.Name);
            Assert.Equal(1, trigger.Value);

            // With periodic calibration and module calibration warnings on, a NotCalibrated status
            // is recorded as a failing value of 0 with an explanatory message.
            module.SecureSettings.EnablePeriodicCal = true;
            module.SecureSettings.EnableModuleCalWarnings = true;
            module.CalibrationVerification.Status = CalibrationStatus.NotCalibrated;
            var check = test.RunTest(TestSets.BasicConfigCheck).Records;
            Assert.Equal(new[] { "CalibrationVerification", "FpgaVersion" }, check.Select(r => r.Name));
            Assert.Equal(0, check[0].Value);
            Assert.Equal("The module is not calibrated.", check[0].CustomErrorMessage);
            // The FpgaVersion option string "12" appears as the numeric record 12.
            Assert.Equal(12, check[1].Value);

            module.CalibrationVerification.Status = CalibrationStatus.Calibrated;
            Assert.Equal(1, test.RunTest(TestSets.Module).Records.Single(r => r.Name == "CalibrationVerification").Value);

            module.CalibrationVerification = new UnreadableVerification();
            // When the status cannot be read, the check records 0 and a generic failure message
            // instead of letting the IOException escape.
            var unreadable = test.RunTest(TestSets.BasicConfigCheck).Records[0];
            Assert.Equal(0, unreadable.Value);
            Assert.Equal("Calibration verification failed.", unreadable.CustomErrorMessage);

            test.FailCalibrationData = true;
            // When a step inside the set throws, the whole set collapses to one record named after
            // the set, with a NaN value and the exception text in its message.
            var failed = test.RunTest(TestSets.BasicConfigCheck).Records.Single();
            Assert.Equal("BasicConfigCheck", failed.Name);
            Assert.True(double.IsNaN(failed.Value));
            Assert.Contains("no calibration data", failed.CustomErrorMessage);

        }

        /// <summary>
        /// An Alignment that records the allocation request and each chunk passed to Update, while
        /// still writing each chunk to the flash buffer.
        /// </summary>
        private sealed class FlashAlignment : Alignment
        {
            public readonly List<byte[]> Chunks = new List<byte[]>();
            public int AllocatedId, AllocatedSize;

            public FlashAlignment(Buffer32 flash, IBitField error) : base(flash, error) { }

            /// <summary>
            /// Registers the module with an alignment id in the base class's map. LoadAlignment by
            /// id looks here, and an id that is not mapped gives NaN.
            /// </summary>
            public void Map(CommonModule module, int alignmentId) { mMappedAlignments.Add(module, alignmentId); }
            protected override void ResetAlignment() { }
            public override void ApplyAlignment(IRegDriver driver) { }

            protected override void AllocateMemory(CommonModule module, int id, int totalSize)
            {
                AllocatedId = id;
                AllocatedSize = totalSize;
            }

            protected override bool Update(CommonModule module, byte[] data, int byteOffset, int byteCount)
            {
                mFlashBuffer.Write(data, byteOffset, byteCount);
                Chunks.Add(data.Skip(byteOffset).Take(byteCount).ToArray());
                return true;
            }
        }

        /// <summary>
        /// Alignment files hold a string-keyed dictionary serialized with BinaryFormatter, and
        /// Alignment.Deserialize reads that format back.
        /// </summary>
        private static byte[] Serialize(Dictionary<string, object> table)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, table);
            return stream.ToArray();
        }

        /// <summary>
        /// Builds a complete alignment table. The table id string selects the header layout, and
        /// DATA_ID is what LoadAlignment compares against the requested value.
        /// </summary>
        private static Dictionary<string, object> Table(string tableId, int alignmentId, float dataId, int[] data)
        {
            return new Dictionary<string, object>
            {
                { Alignment.TABLE_ID, tableId }, { Alignment.ALIGNMENT_ID, alignmentId }, { Alignment.ALIGNMENT_DATE, "2026-01-02" },
                { Alignment.TEMPERATURE, 25.0 }, { Alignment.ALIGNMENT_NAME, "gain" }, { Alignment.ALIGNMENT_VERSION, 2 },
                { Alignment.DATA_ID, dataId }, { Alignment.DATA_START_ENTRY, 1.0f }, { Alignment.DATA_STEP_SIZE, 0.5f },
                { Alignment.DATA_LENGTH, data.Length }, { Alignment.DATA, data },
            };
        }

        [Fact]
        public void AlignmentsArePackedAndWrittenToTheFlashBuffer()
        {
            var module = SimulatedModule.Create("M9300A");
            var files = (MemoryFileSystem)module.FileSystem;
            files.Write("Gain.cal", Serialize(Table("1.16.1", 5, 0, new[] { 1, 2, 0x10003 })));
            // A file without the .cal extension, used to show that LoadAlignments skips files that
            // do not match.
            files.Write("readme.txt", new byte[] { 1 });
            var error = new StatusRegister("Error", 0x200, module.RegDriver);
            error.AddField(CommonTrigThreshldBF.Polarity, 0, 1);
            // The flash buffer is the region at 0x1000 that Update writes each chunk into. The
            // error field is passed to the base class.
            var alignment = new FlashAlignment(new Buffer32(module.RegDriver, 0x1000, 8), error.Field(CommonTrigThreshldBF.Polarity));

            alignment.LoadAlignments(module);
            // The expected packing is the start entry and the step size as floats, then the word 2
            // << 28 | 3, then the data as 16-bit values. The value 0x10003 is kept as just 3, and
            // the data is padded with zero bytes to a whole 32-bit word.
            var expected = BitConverter.GetBytes(1.0f).Concat(BitConverter.GetBytes(0.5f)).Concat(BitConverter.GetBytes(2 << 28 | 3))
                .Concat(new byte[] { 1, 0, 2, 0, 3, 0, 0, 0 }).ToArray();
            Assert.Equal(5, alignment.AllocatedId);
            Assert.Equal(expected.Length, alignment.AllocatedSize);
            // The 20 packed bytes arrive in chunks of 8, 8 and 4, and the allocation request
            // covers the full 20.
            Assert.Equal(new[] { 8, 8, 4 }, alignment.Chunks.Select(c => c.Length));
            Assert.Equal(expected, alignment.Chunks.SelectMany(c => c));
            // The last chunk overwrites the buffer, so its first word, at offset 16 in the packed
            // data, is what 0x1000 reads back.
            Assert.Equal(BitConverter.ToInt32(expected, 16), module.RegDriver.RegRead(0x1000));
            Assert.Equal("gain", alignment.GetValue(module, 5, Alignment.ALIGNMENT_NAME));
            // GetValue finds the stored name for id 5 but returns null for ALIGNMENT_VERSION.
            Assert.Null(alignment.GetValue(module, 5, Alignment.ALIGNMENT_VERSION));

            // Header 2: the smallest data id at or above the requested value is loaded.
            files.Write("a.cal", Serialize(Table("1.8.2", 7, 1, new[] { 4 })));
            files.Write("b.cal", Serialize(Table("1.8.2", 7, 2, new[] { 9 })));
            alignment.Map(module, 7);
            alignment.Chunks.Clear();
            // Two files share id 7, with data ids 1 and 2. A request for 1.5 takes 2, the smallest
            // data id at or above it, and the method returns that data id.
            Assert.Equal(2, alignment.LoadAlignment(module, 7, 1.5));
            // Offset 12 is the first data byte after the 12-byte header, and it holds 9, the value
            // from b.cal.
            Assert.Equal(9, alignment.Chunks.SelectMany(c => c).ElementAt(12));
            Assert.True(double.IsNaN(alignment.LoadAlignment(module, 8, 1)));

            // A missing file gives a null table and logged errors.
            Assert.Null(Alignment.Deserialize(module, "missing.cal", Alignment.FileSystemType.ModuleFileSystem));
            Assert.Contains(((ErrorLog)module.ErrorLog).Entries, e => e.Contains("missing.cal"));

            // With DisableLoadCal set, every load path writes nothing, and loading by id returns
            // NaN.
            module.Options["DisableLoadCal"] = "true";
            alignment.Chunks.Clear();
            alignment.LoadAlignments(module);
            alignment.LoadAlignment(module, "Gain.cal", Alignment.FileSystemType.ModuleFileSystem);
            Assert.True(double.IsNaN(alignment.LoadAlignment(module, 7, 1.5)));
            Assert.Empty(alignment.Chunks);
        }

        [Fact]
        public void PeripheralsReadAndWriteMemoryAndReachTheAdc()
        {
            var memory = new byte[16];
            // A 16-byte block backed directly by the array, so the test can check the bytes that
            // writes leave behind.
            var block = new GenericMemoryBlock("ram", GenericMemoryBlock.MemoryBlockTypes.ComputerMemory, 16, null, memory);
            var bytes = new byte[] { 9, 1, 2, 3 };
            // The arguments are the block offset, the index of the first source element and the
            // count. Here bytes[1..3], which are 1, 2 and 3, go to offsets 0 to 2.
            block.Write8(0, 1, 3, ref bytes);
            var shorts = new short[] { -1, 0x0504, 0x0706 };
            // The shorts are stored little-endian: 0x0504 and 0x0706 become 4, 5, 6 and 7 at
            // offsets 4 to 7. The 32-bit write below does the same, giving 7, 8, 9 and 10 at
            // offsets 8 to 11.
            block.Write16(4, 1, 2, ref shorts);
            var words = new[] { -1, 0x0A090807 };
            block.Write32(8, 1, 1, ref words);
            Assert.Equal(new byte[] { 1, 2, 3, 0, 4, 5, 6, 7, 7, 8, 9, 10 }, memory.Take(12));

            byte[] read8 = null;
            block.Read8(1, 2, ref read8);
            Assert.Equal(new byte[] { 2, 3 }, read8);
            short[] read16 = null;
            block.Read16(0, 2, ref read16);
            // The second 16-bit value covers offsets 2 and 3, which hold 3 and 0, so it reads as
            // 3.
            Assert.Equal(new short[] { 0x0201, 0x0503 & 0x00FF }, read16);
            int[] read32 = null;
            block.Read32(8, 1, ref read32);
            Assert.Equal(0x0A090807, read32[0]);

            // Two words from offset 12 would reach past byte 16, so the read is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => block.Read32(12, 2, ref read32));
            block.WriteProtectMode = 5;
            // Setting WriteProtectMode to 5 reads back as 1, and while the block is protected each
            // write throws OperationErrorException and leaves memory unchanged.
            Assert.Equal(1, block.WriteProtectMode);
            Assert.Throws<OperationErrorException>(() => block.Write32(0, 0, 1, ref words));
            Assert.Throws<OperationErrorException>(() => block.Write8(0, 0, 1, ref bytes));
            Assert.Equal(1, memory[0]);

            var session = new SimulatedSession();
            session.Levels["Max1031 channel 3"] = 1.25;
            session.Levels["Max1031 temperature"] = 36.5;
            var adc = new Max1031Api(session);
            // The manager is given the ADC as a peripheral and again as its own argument. Its
            // Maxim1031 calls pass through to that ADC, as the Averaging check shows.
            IPeripheralManagerEx manager = new PeripheralManagerEx(new IPeripheralApi[] { adc }, new IMemoryBlock[] { block }, adc);
            Assert.Equal(1.25, manager.Maxim1031_ReadChannel(3));
            Assert.Equal(36.5, manager.Maxim1031_ReadTemperature());
            manager.Maxim1031_Averaging = 16;
            Assert.Equal(16, adc.Averaging);
        }
    }
}
