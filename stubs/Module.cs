// Stand-in for the instrument maker's module framework (not available): a simulated common
// module with its registers, triggers, events, file system and settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Breckenridge.Events;
using Keysight.ModularInstruments.Core.Events;
using Keysight.ModularInstruments.Core.EventReg;
using Keysight.ModularInstruments.Core.FileSystem;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Recording;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Settings;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Trigger;
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.Module
{
    /// <summary>The common registers named by id.</summary>
    public enum eCommonReg
    {
        /// <summary>Sets interrupt (command) bits.</summary>
        InterruptSet,
    }

    /// <summary>Calibration state of a module.</summary>
    public enum CalibrationStatus
    {
        /// <summary>Calibrated.</summary>
        [Description("The module is calibrated.")]
        Calibrated,
        /// <summary>Not calibrated.</summary>
        [Description("The module is not calibrated.")]
        NotCalibrated,
        /// <summary>Calibration failed.</summary>
        [Description("The module calibration failed.")]
        Failed,
        /// <summary>Too hot for its calibration.</summary>
        [Description("The module temperature is outside its calibration.")]
        OverTemp,
    }

    /// <summary>The calibration verification of a module.</summary>
    public class CalibrationVerification
    {
        /// <summary>The calibration state.</summary>
        public virtual CalibrationStatus Status { get; set; }
    }

    /// <summary>The registers of a module, in groups.</summary>
    public class RegisterManager
    {
        private readonly List<IRegister[]> mGroups = new List<IRegister[]>();

        /// <summary>Adds a group of registers.</summary>
        public void Add(IRegister[] group)
        {
            mGroups.Add(group);
        }

        /// <summary>The groups.</summary>
        public IList<IRegister[]> GetGroups()
        {
            return mGroups;
        }
    }

    /// <summary>
    /// The registers every module has, at fixed offsets of its default space.
    /// </summary>
    public class CommonRegisters
    {
        /// <summary>Creates the registers on the driver.</summary>
        public CommonRegisters(IRegDriver driver)
        {
            InterruptSet = new Register.Register("InterruptSet", 0x00, driver, RegType.Strobe);
            InterruptMaskSet = new Reg32Enumerable("InterruptMaskSet", 0x04, driver, RegType.Strobe);
            InterruptMaskClr = new Reg32Enumerable("InterruptMaskClr", 0x08, driver, RegType.Strobe);
            Event = new StatusRegister("Event", 0x0C, driver);
            TrigThreshld1 = new Reg32Enumerable("TrigThreshld1", 0x40, driver);
            TrigThreshld1.AddField(Breckenridge.Module.CommonTrigThreshldBF.Polarity, 31, 1);
            TrigThreshld2 = new Reg32Enumerable("TrigThreshld2", 0x44, driver);
            TrigThreshld2.AddField(Breckenridge.Module.CommonTrigThreshldBF.Polarity, 31, 1);
        }

        /// <summary>Sets interrupt bits.</summary>
        public IRegister InterruptSet { get; private set; }
        /// <summary>Enables interrupts.</summary>
        public IRegister InterruptMaskSet { get; private set; }
        /// <summary>Disables interrupts.</summary>
        public IRegister InterruptMaskClr { get; private set; }
        /// <summary>Pending events; writing 1 clears.</summary>
        public IRegister Event { get; private set; }
        /// <summary>Threshold of Trig 1.</summary>
        public Reg32Enumerable TrigThreshld1 { get; private set; }
        /// <summary>Threshold of Trig 2.</summary>
        public Reg32Enumerable TrigThreshld2 { get; private set; }

        /// <summary>The register with that id.</summary>
        public IRegister GetRegCommon(eCommonReg id)
        {
            return InterruptSet;
        }

        /// <summary>All the registers.</summary>
        public IRegister[] All()
        {
            return new IRegister[] { InterruptSet, InterruptMaskSet, InterruptMaskClr, Event, TrigThreshld1, TrigThreshld2 };
        }
    }

    /// <summary>
    /// A module as the core sees it.
    /// </summary>
    public interface ICoreModule
    {
        /// <summary>The model number.</summary>
        string ModelNumber { get; }
        /// <summary>The module's events.</summary>
        ICoreEvents CoreEvents { get; }
        /// <summary>The platform register driver.</summary>
        IRegDriver RegDriver { get; }
        /// <summary>The driver register writes go through now.</summary>
        IRegDriver ActiveDriver { get; }
        /// <summary>The sequence recorder.</summary>
        IRecordingControl RecordingControl { get; }
        /// <summary>The common registers.</summary>
        CommonRegisters CommonReg { get; }
        /// <summary>All registers.</summary>
        RegisterManager RegManager { get; }
    }
}

namespace Keysight.ModularInstruments.Core.Breckenridge.Module
{
    /// <summary>Fields of the trigger threshold registers.</summary>
    public enum CommonTrigThreshldBF
    {
        /// <summary>Input polarity: 1 for falling.</summary>
        Polarity,
    }

    /// <summary>Units of measured values.</summary>
    public enum Units
    {
        /// <summary>Volts.</summary>
        Volt,
    }

    /// <summary>
    /// A front panel trigger port with an analog threshold.
    /// </summary>
    public class AnalogTrigger : ICoreTrigger
    {
        private readonly Reg32Enumerable mThreshold;

        /// <summary>Creates the trigger over its threshold register.</summary>
        public AnalogTrigger(LogicalTrigger id, Reg32Enumerable threshold)
        {
            TriggerId = id;
            mThreshold = threshold;
            Reset();
        }

        /// <inheritdoc/>
        public LogicalTrigger TriggerId { get; private set; }
        /// <inheritdoc/>
        public TriggerMode Mode { get; set; }
        /// <inheritdoc/>
        public TriggerPolarity Polarity { get; set; }
        /// <inheritdoc/>
        public bool Invert { get; set; }
        /// <inheritdoc/>
        public double Duration { get; set; }
        /// <inheritdoc/>
        public TriggerDirection Direction { get; set; }
        /// <inheritdoc/>
        public TriggerSource OutputPortSource { get; set; }
        /// <inheritdoc/>
        public TriggerTermination InputTermination { get; set; }
        /// <inheritdoc/>
        public double Threshold { get; set; }

        /// <summary>Restores the defaults: a disabled, active-high input.</summary>
        public void Reset()
        {
            Mode = TriggerMode.Disabled;
            Polarity = TriggerPolarity.ActiveHigh;
            Invert = false;
            Duration = 1e-6;
            Direction = TriggerDirection.Input;
            OutputPortSource = TriggerSource.InProgress;
            InputTermination = TriggerTermination.HighImpedance;
            Threshold = 0.5;
        }

        /// <inheritdoc/>
        public void Apply()
        {
            mThreshold.Field(CommonTrigThreshldBF.Polarity).Write(Polarity == TriggerPolarity.Falling ? 1 : 0);
        }
    }

    /// <summary>
    /// A simulated common module over a session (the simulated device) and a register driver.
    /// </summary>
    public class CommonModule : ICoreModule, IInstrument, IModule
    {
        private static int mLastUniqueId;
        private readonly ISession mSession;
        private readonly Timer mTimer;
        private double mTemperature;

        /// <summary>The settings given at initialization: Model, SerialNumber, Slot, Simulate, DisableLoadCal, ...</summary>
        protected internal readonly Dictionary<string, string> options;

        /// <summary>Creates the module.</summary>
        public CommonModule(string moduleName, int moduleType, ISession visaSession, IRegDriver regDriver,
            Dictionary<string, string> options)
            : this(null, moduleName, moduleType, 0, visaSession, regDriver, options)
        {
        }

        /// <summary>Creates the module for an API session.</summary>
        public CommonModule(IApiSession apiSession, string moduleName, int moduleType, ISession visaSession,
            IRegDriver regDriver, Dictionary<string, string> options)
            : this(apiSession, moduleName, moduleType, 0, visaSession, regDriver, options)
        {
        }

        /// <summary>Creates the module for an API session with an instance id.</summary>
        public CommonModule(IApiSession apiSession, string moduleName, int moduleType, int instanceId,
            ISession visaSession, IRegDriver regDriver, Dictionary<string, string> options)
        {
            this.options = options ?? new Dictionary<string, string>();
            mSession = visaSession;
            ModuleName = moduleName;
            UniqueId = Interlocked.Increment(ref mLastUniqueId);
            RegDriver = regDriver;
            ActiveDriver = regDriver;
            ErrorLog = apiSession == null ? new ErrorLog() : apiSession.ErrorLog;
            CommonReg = new CommonRegisters(regDriver);
            RegManager = new RegisterManager();
            RegManager.Add(CommonReg.All());
            Triggers = new ICoreTrigger[]
            {
                new AnalogTrigger(LogicalTrigger.Trigger1, CommonReg.TrigThreshld1),
                new AnalogTrigger(LogicalTrigger.Trigger2, CommonReg.TrigThreshld2),
            };
            CoreEvents = new CommonCoreEvents();
            RecordingControl = new SequenceRecorder();
            FileSystem = new MemoryFileSystem();
            SecureSettings = new SecureSettings();
            CalibrationVerification = new CalibrationVerification();
            mTimer = new Timer(_ => ((CommonCoreEvents)CoreEvents).Raise((int)eCoreEvents.Timer));
        }

        private string GetValue(string key, string defaultValue)
        {
            string value;
            return options.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>The boolean setting, or the default when it is absent.</summary>
        public bool GetBooleanValue(string key, bool defaultValue)
        {
            return bool.Parse(GetValue(key, defaultValue.ToString()));
        }

        /// <summary>Name of the module.</summary>
        public string ModuleName { get; private set; }
        /// <inheritdoc/>
        public string ModelNumber { get { return GetValue("Model", ModuleName); } }
        /// <summary>Serial number.</summary>
        public string SerialNumber { get { return GetValue("SerialNumber", ""); } }
        /// <summary>Chassis slot.</summary>
        public int Slot { get { return int.Parse(GetValue("Slot", "0")); } }
        /// <inheritdoc/>
        public bool IsSimulated { get { return GetBooleanValue("Simulate", false); } }
        /// <inheritdoc/>
        public int UniqueId { get; private set; }
        /// <inheritdoc/>
        public IRegDriver RegDriver { get; private set; }
        /// <inheritdoc/>
        public IRegDriver ActiveDriver { get; set; }
        /// <inheritdoc/>
        public CommonRegisters CommonReg { get; private set; }
        /// <inheritdoc/>
        public RegisterManager RegManager { get; private set; }
        /// <inheritdoc/>
        public ICoreEvents CoreEvents { get; private set; }
        /// <inheritdoc/>
        public IRecordingControl RecordingControl { get; private set; }
        /// <summary>The trigger ports, Trig 1 and Trig 2.</summary>
        public ICoreTrigger[] Triggers { get; private set; }
        /// <summary>The module's file system.</summary>
        public IFileSystem FileSystem { get; private set; }
        /// <summary>Further file systems; null when there is only FileSystem.</summary>
        public IFileSystem[] FileSystems { get; set; }
        /// <summary>The error log.</summary>
        public IErrorLog ErrorLog { get; private set; }
        /// <summary>The protected settings.</summary>
        public SecureSettings SecureSettings { get; private set; }
        /// <summary>The calibration verification.</summary>
        public CalibrationVerification CalibrationVerification { get; set; }

        /// <summary>Name of the A-bus node of the temperature sensor.</summary>
        protected string TemperatureABusNodeName
        {
            get { return "Temperature"; }
        }

        /// <summary>The temperature last measured, in degrees Celsius.</summary>
        public virtual double Temperature
        {
            get { return mTemperature; }
        }

        /// <summary>Measures the node: at least five readings of the level the device holds for it.</summary>
        public double[] MeasureABus(string node, int sampleRate, int averages, int settlingTime, int readings)
        {
            double level;
            mSession.Levels.TryGetValue(node, out level);
            return Readings(node, level, readings);
        }

        /// <summary>Measures the node; a simulated module reads the simulated value.</summary>
        public double[] MeasureABus(string node, int sampleRate, int averages, int settlingTime, int readings, double simulatedValue)
        {
            if (IsSimulated)
                return Readings(node, simulatedValue, readings);
            return MeasureABus(node, sampleRate, averages, settlingTime, readings);
        }

        private double[] Readings(string node, double level, int readings)
        {
            if (node == TemperatureABusNodeName)
                mTemperature = level;
            return Enumerable.Repeat(level, Math.Max(5, readings)).ToArray();
        }

        /// <summary>Puts the triggers and the read-write registers back to their defaults.</summary>
        public void Reset()
        {
            foreach (AnalogTrigger trigger in Triggers)
                trigger.Reset();
            foreach (var group in RegManager.GetGroups())
                foreach (var register in group.Where(r => r.RegType == RegType.ReadWrite))
                    register.Write32(0);
        }

        /// <summary>Writes the triggers and the changed registers to the device.</summary>
        public void Apply()
        {
            foreach (var trigger in Triggers)
                trigger.Apply();
            foreach (var group in RegManager.GetGroups())
                foreach (var register in group)
                    register.Apply(false);
        }

        /// <summary>
        /// Pulses every output trigger driven by InProgress; through the cable between Trig 1 and
        /// Trig 2 the other port, when it is an input, detects the transition.
        /// </summary>
        public void GenerateUserEvent()
        {
            int[] inputBits = { CommonEventBits.TriggerInput1TransitionDetected, CommonEventBits.TriggerInput2TransitionDetected };
            for (int i = 0; i < 2; i++)
            {
                ICoreTrigger output = Triggers[i], input = Triggers[1 - i];
                if (output.Direction == TriggerDirection.Output && output.OutputPortSource == TriggerSource.InProgress
                    && input.Direction == TriggerDirection.Input)
                {
                    ((CommonCoreEvents)CoreEvents).Raise(inputBits[1 - i]);
                }
            }
        }

        /// <summary>Raises the Timer event that many seconds from now; a new start replaces a pending one.</summary>
        public void StartTimer(double seconds)
        {
            mTimer.Change((int)(seconds * 1000), Timeout.Infinite);
        }
    }
}
