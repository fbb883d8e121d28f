// Stand-in for the instrument maker's framework (not available): the root instrument contracts,
// the Description attribute, calibration, source, trigger and internal-test types that the
// support library builds on.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Keysight.ModularInstruments
{
    /// <summary>
    /// An instrument or module the driver talks to.
    /// </summary>
    public interface IInstrument
    {
        /// <summary>True when the instrument is simulated.</summary>
        bool IsSimulated { get; }

        /// <summary>An id unique to this instrument in the process.</summary>
        int UniqueId { get; }

        /// <summary>The model number of the module.</summary>
        string ModelNumber { get; }
    }

    /// <summary>An attenuator.</summary>
    public interface IAttenuator
    {
    }

    /// <summary>A segment of capture memory.</summary>
    public interface ICaptureMemorySegment
    {
    }

    /// <summary>
    /// Arguments of a hardware event.
    /// </summary>
    public interface IHardwareEventArgs
    {
        /// <summary>Text of the event.</summary>
        string Message { get; }

        /// <summary>Kind of the event.</summary>
        object Type { get; }

        /// <summary>Arguments of the event.</summary>
        object Arguments { get; }
    }

    /// <summary>A manager of a module's peripherals.</summary>
    public interface IPeripheralManager
    {
    }

    /// <summary>A module of an instrument.</summary>
    public interface IModule
    {
    }
}

namespace Keysight.ModularInstruments.Utility
{
    /// <summary>
    /// Display text of an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class Description : Attribute
    {
        /// <summary>Creates the attribute.</summary>
        public Description(string text)
        {
            Text = text;
        }

        /// <summary>The display text.</summary>
        public string Text { get; private set; }

        /// <summary>
        /// Returns the Description text of an enum member, or the member name when it has none.
        /// </summary>
        public static string GetAttribute(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            Description attribute = field == null ? null : field.GetCustomAttribute<Description>();
            return attribute == null ? value.ToString() : attribute.Text;
        }
    }
}

namespace Keysight.ModularInstruments.Calibration
{
    /// <summary>Called by a corrections monitor once per period.</summary>
    public delegate void CorrectionsMonitorHandler();

    /// <summary>A periodic corrections monitor.</summary>
    public interface ICorrectionsMonitor
    {
    }
}

namespace Keysight.ModularInstruments.Source
{
    /// <summary>Kind of amplitude modulation.</summary>
    public enum AMType
    {
        /// <summary>Linear gain.</summary>
        LinearGain,
    }

    /// <summary>Gain state of amplitude modulation.</summary>
    public enum AMGainState
    {
        /// <summary>Gain within specification.</summary>
        Guaranteed,
    }

    /// <summary>A source output port.</summary>
    public interface ISourceOutputPort
    {
    }

    /// <summary>IQ impairments of a source.</summary>
    public interface IImpairments
    {
    }

    /// <summary>IQ DC alignments of a source.</summary>
    public interface IDCAlignments
    {
    }
}

namespace Keysight.ModularInstruments.Trigger
{
    /// <summary>Trigger mode.</summary>
    public enum TriggerMode
    {
        /// <summary>Off.</summary>
        Disabled,
        /// <summary>Acts at once.</summary>
        Immediate,
    }

    /// <summary>Trigger polarity.</summary>
    public enum TriggerPolarity
    {
        /// <summary>Active high.</summary>
        ActiveHigh,
        /// <summary>Falling edge.</summary>
        Falling,
    }

    /// <summary>Trigger direction.</summary>
    public enum TriggerDirection
    {
        /// <summary>Input.</summary>
        Input,
        /// <summary>Output.</summary>
        Output,
    }

    /// <summary>What drives an output trigger.</summary>
    public enum TriggerSource
    {
        /// <summary>Driven while an operation is in progress.</summary>
        InProgress,
    }

    /// <summary>Input termination of a trigger.</summary>
    public enum TriggerTermination
    {
        /// <summary>High impedance.</summary>
        HighImpedance,
        /// <summary>High.</summary>
        High,
    }

    /// <summary>The front panel triggers.</summary>
    public enum LogicalTrigger
    {
        /// <summary>Trig 1.</summary>
        Trigger1,
        /// <summary>Trig 2.</summary>
        Trigger2,
    }

    /// <summary>
    /// A trigger port of a module.
    /// </summary>
    public interface ICoreTrigger
    {
        /// <summary>Which trigger this is.</summary>
        LogicalTrigger TriggerId { get; }
        /// <summary>Mode.</summary>
        TriggerMode Mode { get; set; }
        /// <summary>Polarity.</summary>
        TriggerPolarity Polarity { get; set; }
        /// <summary>Inverted.</summary>
        bool Invert { get; set; }
        /// <summary>Pulse duration in seconds.</summary>
        double Duration { get; set; }
        /// <summary>Direction.</summary>
        TriggerDirection Direction { get; set; }
        /// <summary>Source of an output.</summary>
        TriggerSource OutputPortSource { get; set; }
        /// <summary>Termination of an input.</summary>
        TriggerTermination InputTermination { get; set; }
        /// <summary>Input threshold in volts.</summary>
        double Threshold { get; set; }
        /// <summary>Writes the settings to the hardware.</summary>
        void Apply();
    }
}

namespace Keysight.ModularInstruments.InternalTest
{
    /// <summary>A set of test records.</summary>
    public interface ITestResults
    {
        /// <summary>Adds a record.</summary>
        void Add(InstrumentTestRecord record);
    }

    /// <summary>
    /// One measured result of a self-test with its limits.
    /// </summary>
    public class InstrumentTestRecord
    {
        /// <summary>Creates a record.</summary>
        public InstrumentTestRecord(string modelNumber, string serialNumber, string manufacturingNumber, int slot,
            string name, double value, double temperature)
        {
            ModelNumber = modelNumber;
            SerialNumber = serialNumber;
            ManufacturingNumber = manufacturingNumber;
            Slot = slot;
            Name = name;
            Value = value;
            Temperature = temperature;
        }

        /// <summary>Model of the module.</summary>
        public string ModelNumber { get; private set; }
        /// <summary>Serial number of the module.</summary>
        public string SerialNumber { get; private set; }
        /// <summary>Manufacturing number of the module.</summary>
        public string ManufacturingNumber { get; private set; }
        /// <summary>Slot of the module.</summary>
        public int Slot { get; private set; }
        /// <summary>Name of the test.</summary>
        public string Name { get; private set; }
        /// <summary>Measured value.</summary>
        public double Value { get; private set; }
        /// <summary>Module temperature.</summary>
        public double Temperature { get; private set; }
        /// <summary>Upper limit.</summary>
        public double UpperLimit { get; set; }
        /// <summary>Lower limit.</summary>
        public double LowerLimit { get; set; }
        /// <summary>Units of the value.</summary>
        public string Units { get; set; }
        /// <summary>Whether the limits are inclusive.</summary>
        public bool IsInclusiveLimits { get; set; }
        /// <summary>Whether the error message names the limits.</summary>
        public bool IsAddLimitsErrorMessage { get; set; }
        /// <summary>Error code of a failure.</summary>
        public int CustomErrorCode { get; set; }
        /// <summary>Error message of a failure.</summary>
        public string CustomErrorMessage { get; set; }
        /// <summary>Whether the record only informs.</summary>
        public bool IsInformational { get; set; }
    }
}
