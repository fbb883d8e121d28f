// Stand-in for the instrument maker's framework (not available): module self-test base, test
// results, file system, settings, memory blocks, peripherals, the Max1031 ADC and capabilities.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Breckenridge.Module;
using Keysight.ModularInstruments.Core.InternalTest;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.InternalTest;

namespace Keysight.ModularInstruments.Core.InternalTest
{
    /// <summary>Kind of internal test.</summary>
    public enum InternalTestType
    {
        /// <summary>The standard self-test.</summary>
        Standard,
    }

    /// <summary>
    /// The records of a test run.
    /// </summary>
    public class TestResults : ITestResults
    {
        private readonly List<InstrumentTestRecord> mRecords = new List<InstrumentTestRecord>();

        /// <summary>Creates an empty result set.</summary>
        public TestResults(InternalTestType type, IErrorLog errorLog)
        {
        }

        /// <summary>The records, in the order added.</summary>
        public IList<InstrumentTestRecord> Records
        {
            get { return mRecords; }
        }

        /// <inheritdoc/>
        public void Add(InstrumentTestRecord record)
        {
            mRecords.Add(record);
        }
    }
}

namespace Keysight.ModularInstruments.Core.Breckenridge.InternalTest
{
    /// <summary>The test sets a module test runs.</summary>
    public enum TestSets
    {
        /// <summary>The module's own tests.</summary>
        Module,
        /// <summary>Trig 1 to Trig 2 loopback.</summary>
        HwTriggerTest,
        /// <summary>Calibration and FPGA checks.</summary>
        BasicConfigCheck,
    }

    /// <summary>
    /// Base of a module's self-test.
    /// </summary>
    public abstract class CommonModuleTest
    {
        private const int InternalTestErrorCode = -2147205102;

        /// <summary>The test set being run.</summary>
        protected TestSets mTestSet;
        /// <summary>The results of the run.</summary>
        protected TestResults mTestResults;
        /// <summary>The module under test, when it is a common module.</summary>
        protected CommonModule mCommonModule;

        /// <summary>Creates the test of the instrument.</summary>
        protected CommonModuleTest(IInstrument instrument, string name, IErrorLog errorLog)
        {
            mCommonModule = instrument as CommonModule;
            ErrorLog = errorLog;
            mTestResults = new TestResults(InternalTestType.Standard, errorLog);
        }

        /// <summary>The error log.</summary>
        protected IErrorLog ErrorLog { get; private set; }

        /// <summary>Runs the test set and returns its results.</summary>
        public TestResults RunTest(TestSets testSet)
        {
            mTestSet = testSet;
            mTestResults = new TestResults(InternalTestType.Standard, ErrorLog);
            Execute();
            return mTestResults;
        }

        /// <summary>Runs the current test set.</summary>
        protected virtual void Execute()
        {
            if (mTestSet == TestSets.Module)
                TestModule();
        }

        /// <summary>The module's tests.</summary>
        protected virtual void TestModule()
        {
            TestFpgaVersion();
        }

        /// <summary>Adds a record that passes at value 1.</summary>
        protected void AddTestRecord(string name, double value, int errorCode, string message, bool isInformational)
        {
            mTestResults.Add(new InstrumentTestRecord(mCommonModule.ModelNumber, mCommonModule.SerialNumber,
                mCommonModule.SecureSettings.ManufacturingNumber, mCommonModule.Slot, name, value, mCommonModule.Temperature)
            {
                LowerLimit = 1,
                UpperLimit = 1,
                IsInclusiveLimits = true,
                CustomErrorCode = errorCode,
                CustomErrorMessage = message,
                IsInformational = isInformational,
            });
        }

        /// <summary>Records the module's FPGA version (the FpgaVersion setting), for information.</summary>
        protected void TestFpgaVersion()
        {
            string version;
            mCommonModule.options.TryGetValue("FpgaVersion", out version);
            AddTestRecord("FpgaVersion", version == null ? double.NaN : double.Parse(version), InternalTestErrorCode,
                "The FPGA version could not be read.", true);
        }
    }
}

namespace Keysight.ModularInstruments.Core.FileSystem
{
    /// <summary>An entry of a file system catalog.</summary>
    public interface IDirectoryItem
    {
        /// <summary>File name.</summary>
        string Name { get; }
    }

    /// <summary>A module's file system.</summary>
    public interface IFileSystem
    {
        /// <summary>The files.</summary>
        IEnumerable<IDirectoryItem> Catalog { get; }

        /// <summary>The contents of the file.</summary>
        byte[] Read(string name);
    }

    /// <summary>
    /// A file system held in memory.
    /// </summary>
    public class MemoryFileSystem : IFileSystem
    {
        private class Item : IDirectoryItem
        {
            public string Name { get; set; }
        }

        private readonly Dictionary<string, byte[]> mFiles = new Dictionary<string, byte[]>();

        /// <summary>Stores the file.</summary>
        public void Write(string name, byte[] contents)
        {
            mFiles[name] = contents;
        }

        /// <inheritdoc/>
        public IEnumerable<IDirectoryItem> Catalog
        {
            get { return mFiles.Keys.Select(name => (IDirectoryItem)new Item { Name = name }).ToList(); }
        }

        /// <inheritdoc/>
        public byte[] Read(string name)
        {
            return mFiles[name];
        }
    }
}

namespace Keysight.ModularInstruments.Core.Settings
{
    /// <summary>
    /// Protected settings of a module.
    /// </summary>
    public class SecureSettings
    {
        /// <summary>Manufacturing number.</summary>
        public string ManufacturingNumber { get; set; }
        /// <summary>Periodic calibration is on.</summary>
        public bool EnablePeriodicCal { get; set; }
        /// <summary>Calibration warnings of the module are on.</summary>
        public bool EnableModuleCalWarnings { get; set; }
    }
}

namespace Keysight.ModularInstruments.Core.Memory
{
    /// <summary>A block of module memory.</summary>
    public interface IMemoryBlock
    {
    }

    /// <summary>
    /// Base of a memory block: range checks and little-endian conversions.
    /// </summary>
    public abstract class AbstractMemoryBlock : IMemoryBlock
    {
        /// <summary>Times the transfers.</summary>
        protected readonly Stopwatch mTimer = new Stopwatch();

        /// <summary>Creates the block.</summary>
        protected AbstractMemoryBlock(string name, int sizeInBytes)
        {
            Name = name;
            SizeInBytes = sizeInBytes;
        }

        /// <summary>Name.</summary>
        public string Name { get; private set; }
        /// <summary>Size in bytes.</summary>
        public int SizeInBytes { get; private set; }
        /// <summary>Whether the memory keeps its contents without power.</summary>
        public bool IsNonvolatile { get; protected set; }
        /// <summary>Status of the block.</summary>
        public abstract int Status { get; }
        /// <summary>Write protection; nonzero protects.</summary>
        public virtual int WriteProtectMode { get; set; }

        /// <summary>Reads bytes.</summary>
        public abstract void Read8(long address, long numberOfBytes, ref byte[] data);
        /// <summary>Reads shorts.</summary>
        public abstract void Read16(long address, long numberOfShorts, ref short[] data);
        /// <summary>Reads words.</summary>
        public abstract void Read32(long address, long numberOfWords, ref int[] data);
        /// <summary>Writes bytes from data[offset].</summary>
        public abstract void Write8(long address, long offset, long numberOfBytes, ref byte[] data);
        /// <summary>Writes shorts from data[offset].</summary>
        public abstract void Write16(long address, long offset, long numberOfShorts, ref short[] data);
        /// <summary>Writes words from data[offset].</summary>
        public abstract void Write32(long address, long offset, long numberOfWords, ref int[] data);

        private void ValidateRange(long address, long numberOfBytes)
        {
            if (address < 0 || numberOfBytes < 0 || address + numberOfBytes > SizeInBytes)
                throw new ArgumentOutOfRangeException("address", string.Format(
                    "[{0}, {1}) is outside the memory block '{2}' of {3} bytes.", address, address + numberOfBytes, Name, SizeInBytes));
        }

        private static void ValidateData(long offset, long count, Array data)
        {
            if (data == null || offset < 0 || offset + count > data.Length)
                throw new ArgumentOutOfRangeException("offset", "The data array does not hold the elements to write.");
        }

        /// <summary>Checks a byte read.</summary>
        protected void ValidateByteOperation(long address, long numberOfBytes) { ValidateRange(address, numberOfBytes); }
        /// <summary>Checks a short read.</summary>
        protected void ValidateShortOperation(long address, long numberOfShorts) { ValidateRange(address, 2 * numberOfShorts); }
        /// <summary>Checks a word read.</summary>
        protected void ValidateWordOperation(long address, long numberOfWords) { ValidateRange(address, 4 * numberOfWords); }

        /// <summary>Checks a byte write.</summary>
        protected void ValidateByteOperation(long address, long offset, long numberOfBytes, byte[] data)
        {
            ValidateRange(address, numberOfBytes);
            ValidateData(offset, numberOfBytes, data);
        }

        /// <summary>Checks a short write.</summary>
        protected void ValidateShortOperation(long address, long offset, long numberOfShorts, short[] data)
        {
            ValidateRange(address, 2 * numberOfShorts);
            ValidateData(offset, numberOfShorts, data);
        }

        /// <summary>Checks a word write.</summary>
        protected void ValidateWordOperation(long address, long offset, long numberOfWords, int[] data)
        {
            ValidateRange(address, 4 * numberOfWords);
            ValidateData(offset, numberOfWords, data);
        }

        /// <summary>byteCount bytes from start as little-endian shorts.</summary>
        protected static short[] ConvertByteToInt16(byte[] data, int start, int byteCount)
        {
            var result = new short[byteCount / 2];
            Buffer.BlockCopy(data, start, result, 0, 2 * result.Length);
            return result;
        }

        /// <summary>byteCount bytes from start as little-endian words.</summary>
        protected static int[] ConvertByteToInt32(byte[] data, int start, int byteCount)
        {
            var result = new int[byteCount / 4];
            Buffer.BlockCopy(data, start, result, 0, 4 * result.Length);
            return result;
        }

        /// <summary>The first count shorts as little-endian bytes.</summary>
        protected static byte[] ConvertInt16ToByte(short[] data, int count)
        {
            var result = new byte[2 * count];
            Buffer.BlockCopy(data, 0, result, 0, result.Length);
            return result;
        }

        /// <summary>The first count words as little-endian bytes.</summary>
        protected static byte[] ConvertInt32ToByte(int[] data, int count)
        {
            var result = new byte[4 * count];
            Buffer.BlockCopy(data, 0, result, 0, result.Length);
            return result;
        }
    }
}

namespace Keysight.ModularInstruments.Core.Peripherals
{
    using Keysight.ModularInstruments.Core.Memory;

    /// <summary>A peripheral device of a module.</summary>
    public interface IPeripheralApi
    {
    }

    /// <summary>
    /// The base of a module's peripheral manager.
    /// </summary>
    public class CorePeripheralManager : IPeripheralManager
    {
        /// <summary>Creates the manager of the peripherals and memory blocks.</summary>
        public CorePeripheralManager(IPeripheralApi[] peripherals, IMemoryBlock[] memories)
        {
        }
    }
}

namespace Keysight.ModularInstruments.Core.Breckenridge.Max1031
{
    using Keysight.ModularInstruments.Core.Peripherals;

    /// <summary>
    /// The Max1031 ADC of the simulated module: reads the device's levels named
    /// "Max1031 channel N" and "Max1031 temperature".
    /// </summary>
    public class Max1031Api : IPeripheralApi
    {
        private readonly ISession mSession;

        /// <summary>Creates the ADC of the session's device.</summary>
        public Max1031Api(ISession session)
        {
            mSession = session;
        }

        /// <summary>Number of conversions averaged.</summary>
        public int Averaging { get; set; }

        /// <summary>Voltage at the channel.</summary>
        public double ReadVoltage(short pin)
        {
            return mSession.Levels["Max1031 channel " + pin];
        }

        /// <summary>Temperature of the ADC in degrees Celsius.</summary>
        public double ReadTemperature()
        {
            return mSession.Levels["Max1031 temperature"];
        }
    }
}

namespace Keysight.ModularInstruments.Core.Module.Capability
{
    /// <summary>Where a property is shown.</summary>
    public enum VisibilityType
    {
        /// <summary>Always.</summary>
        Normal,
        /// <summary>Among the advanced properties.</summary>
        Advanced,
        /// <summary>Not shown.</summary>
        Hidden,
    }

    /// <summary>
    /// A capability of an instrument: a named property with its range.
    /// </summary>
    public class CapabilityProperty<T> where T : IComparable
    {
        private CapabilityProperty(string name)
        {
            Name = name;
        }

        /// <summary>An unbounded property.</summary>
        public static CapabilityProperty<T> Create(string name)
        {
            return new CapabilityProperty<T>(name);
        }

        /// <summary>A property with the range.</summary>
        public static CapabilityProperty<T> Create(string name, T minimum, T maximum)
        {
            return new CapabilityProperty<T>(name) { Minimum = minimum, Maximum = maximum, HasRange = true };
        }

        /// <summary>Name.</summary>
        public string Name { get; private set; }
        /// <summary>True when Minimum and Maximum bound the property.</summary>
        public bool HasRange { get; private set; }
        /// <summary>Smallest value.</summary>
        public T Minimum { get; private set; }
        /// <summary>Largest value.</summary>
        public T Maximum { get; private set; }
        /// <summary>Resolution.</summary>
        public double Resolution { get; set; }
        /// <summary>Display name.</summary>
        public string DisplayName { get; set; }
        /// <summary>Units.</summary>
        public string Units { get; set; }
        /// <summary>Whether it can be changed.</summary>
        public bool Mutable { get; set; }
        /// <summary>Visibility.</summary>
        public VisibilityType Visibility { get; set; }
        /// <summary>The allowed items.</summary>
        public List<string> ItemList { get; set; }
    }

    /// <summary>
    /// A group of capabilities.
    /// </summary>
    public class CapabilityGroup
    {
        private readonly Dictionary<string, object> mSpecialized = new Dictionary<string, object>();

        /// <summary>Stores the property under its name.</summary>
        public void AddSpecializedProperty<T>(CapabilityProperty<T> property) where T : IComparable
        {
            mSpecialized[property.Name] = property;
        }

        /// <summary>The property stored under the name, or null.</summary>
        public object GetSpecializedProperty(string name)
        {
            object property;
            mSpecialized.TryGetValue(name, out property);
            return property;
        }
    }
}
