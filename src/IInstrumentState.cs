/*
 * Defines a COM-visible contract for saving, recalling, listing and deleting named states,
 * alongside a long flat list of settable properties. The first members report the saved-state
 * folder and names, the current modules, options and configuration ID, and hold LoadPowerOffState
 * and PowerOnState. The methods then act on states by name, with GetStateMetadata returning six
 * values through out parameters. The remaining properties are grouped by a name prefix, such as
 * RF, reference, triggers, modulation, ALC, paths, generators, AuxAwg or DDS clock, and carry int,
 * double, bool and string values, some of them as arrays.
 */
namespace Keysight.ModularInstruments.M9xxxSupport
{
    /// <summary>
    /// Because the interface is visible to COM, early-bound COM clients rely on member order, so
    /// new members belong at the end and existing ones should not be reordered, retyped or removed.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IInstrumentState
    {
        /// <summary>
        /// Get-only, so the folder can be read but not changed through this interface.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        string SavedStateFolder { get; }
        /// <summary>
        /// SavedStateNames is a single string rather than a collection, and the interface fixes no
        /// separator for more than one name.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        string SavedStateNames { get; }
        /// <summary>
        /// These three are get-only strings; CurrentModules and CurrentOptions have the same type
        /// as the modules and options out parameters of GetStateMetadata, so a caller can set a
        /// saved state's values beside the current ones.
        /// </summary>
        string CurrentModules { get; }
        string CurrentOptions { get; }
        string UniqueConfigID { get; }
        /// <summary>
        /// Unlike the members above, these two are settable; LoadPowerOffState is a flag, while
        /// PowerOnState holds a string.
        /// </summary>
        bool LoadPowerOffState { get; set; }
        string PowerOnState { get; set; }

        /// <summary>
        /// Because propName is a plain string, the compiler does not check it against any member;
        /// nameof on a member of this interface yields a compile-checked string where a member name
        /// is what is wanted.
        /// </summary>
        bool IsPropertySet(string propName);
        /// <summary>
        /// Takes no name, so, unlike IsPropertySet, it cannot target one property.
        /// </summary>
        void ClearPropertySet();
        /// <summary>
        /// customStateXml is passed as a plain string, so its type does not ensure well-formed XML;
        /// the three string arguments are distinguished only by position.
        /// </summary>
        void SaveState(string stateName, string description, string customStateXml);
        /// <summary>
        /// customStateXml is an out parameter, so an implementation must assign it before returning
        /// normally, and a caller receives a value even when it has no use for one.
        /// </summary>
        void RecallState(string stateName, out string customStateXml);
        /// <summary>
        /// All six out parameters must be assigned before a normal return. The date comes back as a
        /// long, and matchesCurrentConfig and isDefaultState are plain flags that a caller can test
        /// without comparing strings.
        /// </summary>
        void GetStateMetadata(string stateName,
            out string modules,
            out string options,
            out long date,
            out string description,
            out bool matchesCurrentConfig,
            out bool isDefaultState);
        /// <summary>
        /// DeleteState acts on one name, while DeleteAllStates takes no argument.
        /// </summary>
        void DeleteState(string stateName);
        void DeleteAllStates();

        /// <summary>
        /// In the RF group, Frequency and Level are doubles, while OutputPulseMode, Attenuation and
        /// AmpMode are ints, so a fractional attenuation cannot be carried by this property.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgRF_Frequency { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgRF_OutputEnabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgRF_Level { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgRF_OutputPulseMode { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgRF_Attenuation { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgRF_AttenuatorHoldEnabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgRF_HarmonicFiltersEnabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgRF_AmpMode { get; set; }
        /// <summary>
        /// The reference group holds five flags plus ExternalReferenceFrequency as a double, which
        /// sits beside ExternalReferenceEnabled as a separate property.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgModulesReference_BackPlaneReferenceEnabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgModulesReference_BPOutEnabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgModulesReference_ExternalReferenceEnabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulesReference_ExternalReferenceFrequency { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgModulesReference_OCXOEnabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgModulesReference_Ref10MHzOutEnabled { get; set; }
        /// <summary>
        /// ReferenceOutput pairs an ActiveReferenceOutput string with a bool array. Arrays are
        /// reference types, so a getter or setter may carry null and callers should not assume a
        /// non-null array.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        string IKtMVsgReferenceOutput_ActiveReferenceOutput { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool[] IKtMVsgReferenceOutput_Enabled { get; set; }
        /// <summary>
        /// ReferenceTrigger pairs one string with three arrays: Enabled, Polarity and PulseWidth.
        /// Nothing in their types ties their lengths together, so code that indexes them in step
        /// must check each length.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        string IKtMVsgReferenceTrigger_ActiveReferenceTrigger { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool[] IKtMVsgReferenceTrigger_Enabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int[] IKtMVsgReferenceTrigger_Polarity { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgReferenceTrigger_PulseWidth { get; set; }
        /// <summary>
        /// SynchronizationOutputTrigger has six members; Type and DataMarker appear here but not in
        /// the Settled or End output trigger groups below.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgTriggersSynchronizationOutputTrigger_Enabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersSynchronizationOutputTrigger_Polarity { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgTriggersSynchronizationOutputTrigger_PulseWidth { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersSynchronizationOutputTrigger_Type { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersSynchronizationOutputTrigger_DataMarker { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersSynchronizationOutputTrigger_Destination { get; set; }
        /// <summary>
        /// SettledOutputTrigger and EndOutputTrigger share the same four members (Polarity,
        /// Enabled, PulseWidth and Destination), declared in the same order.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersSettledOutputTrigger_Polarity { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgTriggersSettledOutputTrigger_Enabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgTriggersSettledOutputTrigger_PulseWidth { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersSettledOutputTrigger_Destination { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersEndOutputTrigger_Polarity { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgTriggersEndOutputTrigger_Enabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgTriggersEndOutputTrigger_PulseWidth { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersEndOutputTrigger_Destination { get; set; }
        /// <summary>
        /// Modulation settings mix a flag, int modes and double values; this SampleRate is a
        /// separate property from IKtMVsgAuxAwg_SampleRate further down.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgModulation_Enabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulation_PlaybackMode { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulation_RmsPower { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulation_SampleRate { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulation_Scale { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulation_Source { get; set; }
        /// <summary>
        /// InvertI and InvertQ are separate flags, declared apart with OccupiedBandwidth between
        /// them; that declaration order is part of the COM layout.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgModulation_InvertI { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulation_OccupiedBandwidth { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgModulation_InvertQ { get; set; }
        /// <summary>
        /// The baseband group holds four doubles (Delay, Frequency, Power and Phase) plus an IQSwap
        /// flag.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationBaseband_Delay { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationBaseband_Frequency { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationBaseband_Power { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationBaseband_Phase { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgModulationBaseband_IQSwap { get; set; }
        /// <summary>
        /// Skew and QuadratureSkew are two distinct double properties in this impairment group,
        /// alongside IOffset, QOffset, Ratio and an Enabled flag.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationImpairment_IOffset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationImpairment_QOffset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationImpairment_Ratio { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationImpairment_Skew { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgModulationImpairment_Enabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationImpairment_QuadratureSkew { get; set; }
        /// <summary>
        /// IQInternalModulation carries Mode and ModulatingWaveform as ints, and Rate and Depth as
        /// doubles.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationIQInternalModulation_Mode { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationIQInternalModulation_ModulatingWaveform { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationIQInternalModulation_Rate { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationIQInternalModulation_Depth { get; set; }
        /// <summary>
        /// The phase-noise members are declared F2 before F1, followed by Enabled and LMID; they
        /// are bound by name, so this order does not matter to C# callers, though it does to COM
        /// layout.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationPhaseNoise_F2 { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationPhaseNoise_F1 { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgModulationPhaseNoise_Enabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationPhaseNoise_LMID { get; set; }
        /// <summary>
        /// The ALC group holds an Enabled flag with HoldMode and Leveling as ints.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgALC_Enabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgALC_HoldMode { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgALC_Leveling { get; set; }
        /// <summary>
        /// OutputPulseBlankTrigger has just two int members, Source and Destination.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersOutputPulseBlankTrigger_Source { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersOutputPulseBlankTrigger_Destination { get; set; }
        /// <summary>
        /// AnalogPulse uses numbered scalar pairs (Delay1/Delay2 and PulseWidth1/PulseWidth2)
        /// rather than arrays, beside Frequency, Period, Invert, Destination and Mode.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationAnalogPulse_Type { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogPulse_Delay1 { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogPulse_Delay2 { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogPulse_Frequency { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogPulse_Period { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogPulse_PulseWidth1 { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogPulse_PulseWidth2 { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgModulationAnalogPulse_Invert { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationAnalogPulse_Destination { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationAnalogPulse_Mode { get; set; }
        /// <summary>
        /// PulseTrain has a single int member, StartEvent.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationAnalogPulsePulseTrain_StartEvent { get; set; }
        /// <summary>
        /// PulseModulationExternalTrigger holds Source, Termination and Slope as ints, Level as a
        /// double, and an Enabled flag.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersPulseModulationExternalTrigger_Source { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersPulseModulationExternalTrigger_Termination { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersPulseModulationExternalTrigger_Slope { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgTriggersPulseModulationExternalTrigger_Level { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgTriggersPulseModulationExternalTrigger_Enabled { get; set; }
        /// <summary>
        /// AWGN holds NoiseBandwidth and CarrierToNoiseRatio as doubles, with an Enabled flag
        /// between them.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAWGN_NoiseBandwidth { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgModulationAWGN_Enabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAWGN_CarrierToNoiseRatio { get; set; }
        /// <summary>
        /// The amplitude external source has Coupling and Impedance as ints. The same shape appears
        /// for frequency and phase below, as do the DualFunction pair (AmplitudePercent,
        /// PhaseOffset) and the AMOut, FMOut and PMOut trio (Amplitude, Offset, Source).
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationAnalogAmplitudeSourcesExternal_Coupling { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationAnalogAmplitudeSourcesExternal_Impedance { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogAmplitudeSourcesDualFunction_AmplitudePercent { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogAmplitudeSourcesDualFunction_PhaseOffset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogAmplitudeAMOut_Amplitude { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogAmplitudeAMOut_Offset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationAnalogAmplitudeAMOut_Source { get; set; }
        /// <summary>
        /// ExternalInput has IOffset, QOffset and QuadratureSkew, while ExternalOutput has IOffset
        /// and QOffset plus ICommonOffset and QCommonOffset, so the two groups are not mirror
        /// images.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationImpairmentExternalInput_IOffset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationImpairmentExternalInput_QOffset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationImpairmentExternalInput_QuadratureSkew { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationImpairmentExternalOutput_IOffset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationImpairmentExternalOutput_QOffset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationImpairmentExternalOutput_ICommonOffset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationImpairmentExternalOutput_QCommonOffset { get; set; }
        /// <summary>
        /// Paths pairs an ActivePaths string with Depth, Source and Type arrays, whereas Paths2 and
        /// Paths3 carry Deviation instead of Depth and have no Type array.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        string IKtMVsgPaths_ActivePaths { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgPaths_Depth { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int[] IKtMVsgPaths_Source { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int[] IKtMVsgPaths_Type { get; set; }
        /// <summary>
        /// Generators pair an active string with Frequency, Waveform and DutyCycle arrays.
        /// FunctionGenerators add a PhaseOffset array, and NoiseGenerators have only a Type array;
        /// the numbered 2 and 3 families repeat these shapes.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        string IKtMVsgGenerators_ActiveGenerators { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgGenerators_Frequency { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int[] IKtMVsgGenerators_Waveform { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgGenerators_DutyCycle { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        string IKtMVsgNoiseGenerators_ActiveNoiseGenerators { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int[] IKtMVsgNoiseGenerators_Type { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        string IKtMVsgFunctionGenerators_ActiveFunctionGenerators { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgFunctionGenerators_Frequency { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgFunctionGenerators_PhaseOffset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int[] IKtMVsgFunctionGenerators_Waveform { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgFunctionGenerators_DutyCycle { get; set; }
        /// <summary>
        /// CalibrationPowerSearch holds Mode as an int and two flags, BlankDuringPowerSearch and
        /// CacheEnabled.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgCalibrationPowerSearch_Mode { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgCalibrationPowerSearch_BlankDuringPowerSearch { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgCalibrationPowerSearch_CacheEnabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogFrequencyFMOut_Amplitude { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogFrequencyFMOut_Offset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationAnalogFrequencyFMOut_Source { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationAnalogFrequencySourcesExternal_Coupling { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationAnalogFrequencySourcesExternal_Impedance { get; set; }
        /// <summary>
        /// Paths2 holds only ActivePaths, Deviation and Source, with no Depth or Type arrays.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        string IKtMVsgPaths2_ActivePaths { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgPaths2_Deviation { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int[] IKtMVsgPaths2_Source { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        string IKtMVsgNoiseGenerators2_ActiveNoiseGenerators { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int[] IKtMVsgNoiseGenerators2_Type { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        string IKtMVsgFunctionGenerators2_ActiveFunctionGenerators { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgFunctionGenerators2_Frequency { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgFunctionGenerators2_PhaseOffset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int[] IKtMVsgFunctionGenerators2_Waveform { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgFunctionGenerators2_DutyCycle { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogFrequencySourcesDualFunction_AmplitudePercent { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogFrequencySourcesDualFunction_PhaseOffset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        string IKtMVsgGenerators2_ActiveGenerators { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgGenerators2_Frequency { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int[] IKtMVsgGenerators2_Waveform { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgGenerators2_DutyCycle { get; set; }
        /// <summary>
        /// Paths3 has the same three members as Paths2, declared in the same order.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        string IKtMVsgPaths3_ActivePaths { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgPaths3_Deviation { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int[] IKtMVsgPaths3_Source { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogPhasePMOut_Amplitude { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogPhasePMOut_Offset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationAnalogPhasePMOut_Source { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogPhaseSourcesDualFunction_AmplitudePercent { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogPhaseSourcesDualFunction_PhaseOffset { get; set; }
        /// <summary>
        /// Generators3 declares DutyCycle, Frequency and Waveform in a different order from
        /// Generators and Generators2; the members match by name, not by position.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        string IKtMVsgGenerators3_ActiveGenerators { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgGenerators3_DutyCycle { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgGenerators3_Frequency { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int[] IKtMVsgGenerators3_Waveform { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationAnalogPhaseSourcesExternal_Coupling { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationAnalogPhaseSourcesExternal_Impedance { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        string IKtMVsgFunctionGenerators3_ActiveFunctionGenerators { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgFunctionGenerators3_DutyCycle { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgFunctionGenerators3_Frequency { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double[] IKtMVsgFunctionGenerators3_PhaseOffset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int[] IKtMVsgFunctionGenerators3_Waveform { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        string IKtMVsgNoiseGenerators3_ActiveNoiseGenerators { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int[] IKtMVsgNoiseGenerators3_Type { get; set; }
        /// <summary>
        /// AlcHoldTrigger has two ints, Destination declared before Source.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersAlcHoldTrigger_Destination { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersAlcHoldTrigger_Source { get; set; }
        /// <summary>
        /// PulseSync holds an Enabled flag, a Width double and a Destination int.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgModulationAnalogPulseSync_Enabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgModulationAnalogPulseSync_Width { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationAnalogPulseSync_Destination { get; set; }
        /// <summary>
        /// IQArbMemory has a single int member, Mode.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModulationIQArbMemory_Mode { get; set; }
        /// <summary>
        /// Unlike the other groups with an active string, ModuleTriggerRouting pairs its active
        /// string with scalar Source, Route, Enabled and Destination rather than arrays.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        string IKtMVsgModuleTriggerRouting_ActiveModuleTriggerRouting { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModuleTriggerRouting_Source { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModuleTriggerRouting_Route { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgModuleTriggerRouting_Enabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgModuleTriggerRouting_Destination { get; set; }
        /// <summary>
        /// ListExternalTrigger has nine members, and ArbExternalTrigger below repeats the same nine
        /// in the same order; Timeout is an int, while Delay, Holdoff and Level are doubles.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgTriggersListExternalTrigger_Enabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgTriggersListExternalTrigger_Delay { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgTriggersListExternalTrigger_Holdoff { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgTriggersListExternalTrigger_Level { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersListExternalTrigger_Slope { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersListExternalTrigger_Source { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersListExternalTrigger_Termination { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersListExternalTrigger_Timeout { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersListExternalTrigger_TimeoutMode { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgTriggersArbExternalTrigger_Enabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgTriggersArbExternalTrigger_Delay { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgTriggersArbExternalTrigger_Holdoff { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgTriggersArbExternalTrigger_Level { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersArbExternalTrigger_Slope { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersArbExternalTrigger_Source { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersArbExternalTrigger_Termination { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersArbExternalTrigger_Timeout { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgTriggersArbExternalTrigger_TimeoutMode { get; set; }
        /// <summary>
        /// The AuxAwg group mirrors the IAuxAwg properties, but WaveformPath corresponds to
        /// WaveformFilePath there, and TerminalConfiguration and Mode are ints rather than the enum
        /// types.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgAuxAwg_Enabled { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgAuxAwg_Delay { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgAuxAwg_CommonOffset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgAuxAwg_Offset { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgAuxAwg_Level { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgAuxAwg_SampleRate { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        string IKtMVsgAuxAwg_WaveformPath { get; set; }
        /// <summary>
        /// Casting to AuxAwgTerminalConfiguration maps 0 to SingleEndedPositive and 1 to
        /// Differential. A C# enum cast does not validate, so a value such as 2 becomes an
        /// undefined enum value without an exception.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgAuxAwg_TerminalConfiguration { get; set; }
        /// <summary>
        /// Settable here, just as LoadImpedance is on IAuxAwg.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgAuxAwg_LoadImpedance { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        bool IKtMVsgAuxAwg_OutputEnabled { get; set; }
        /// <summary>
        /// Casting to AuxAwgMode maps 0 to FreeRun and 1 to SynchronousWithIQArb; any other int
        /// passes through the cast unchecked.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgAuxAwg_Mode { get; set; }
        /// <summary>
        /// ServiceDDSClock holds Frequency as a double (the same type as
        /// IDirectDigitalSynthesizer.ClockFrequency), with ReferenceOutFrequency and Source as
        /// ints.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        double IKtMVsgServiceDDSClock_Frequency { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgServiceDDSClock_ReferenceOutFrequency { get; set; }
        [System.Reflection.Obfuscation(Exclude = true)]
        int IKtMVsgServiceDDSClock_Source { get; set; }
    }
}
