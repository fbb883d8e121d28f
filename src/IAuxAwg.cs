namespace Keysight.ModularInstruments.M9xxxSupport
{
    using System.Linq;

    /// <summary>Provides properties and methods to configure and control the auxiliary AWG core. </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IAuxAwg
    {
        /// <summary>Enables or disables signal output. Does not impact output of the multiplexing port output. </summary>
        bool Enabled { get; set; }
        /// <summary>Enables or disables output of AuxAwg multiplexed with the RF output when the respective technology supports that feature.
        /// Additionally, you should enable the auxiliary AWG core output by setting the <see cref="Enabled"/> property. </summary>
        bool OutputEnabled { get; set; }
        /// <summary>Adjust the relative delay between AuxAwg and IQ Arb waveforms. 
        /// Positive delay values mean that AuxAwg progresses AuxAwg waveform with the corresponding delay compared to the IQ Arp waveform. </summary>
        double Delay { get; set; }
        /// <summary>Adjust the offset value common to all AuxAwg waveforms. It has no impact on the waveform values selected from a portfolio. </summary>
        double CommonOffset { get; set; }
        /// <summary>This property affects only waveforms transferred by the WaveformFromDouble() method. </summary>
        double Offset { get; set; }
        /// <summary>Configures the auxiliary AWG core signal output level in volts. The output range depends on the <see cref="TerminalConfiguration"/> property value. </summary>
        double Level { get; set; }
        /// <summary>Configure IQ Arb sample rate. </summary>
        double SampleRate { get; set; }
        /// <summary>Configures the path to the primary file for the waveform transferred to the instrument from a file.
        /// Supported file format is a .bin file. </summary>
        string WaveformFilePath { get; set; }
        /// <summary>
        /// Sets the output range that applies to Level, so set this before Level.
        /// </summary>
        AuxAwgTerminalConfiguration TerminalConfiguration { get; set; }
        /// <summary>
        /// SynchronousWithIQArb ties playback to the IQ Arb segments and their triggers. FreeRun
        /// starts on a port or software trigger.
        /// </summary>
        AuxAwgMode Mode { get; set; }
        /// <summary>This is an informational property, it is expected to be read-only. AuxAwg currently does not have Load Impedance setting.
        /// At the moment, the only supported option is 50 ohms. </summary>
        double LoadImpedance { get; set; }
    }
}
