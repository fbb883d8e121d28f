namespace Keysight.ModularInstruments.M9xxxSupport
{
    /// <summary>Indicates the DDS core mode, which affects triggering and synchronization with the IQ Arb core. </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum AuxAwgMode
    {
        /// <summary>Waveform output start is triggered by either an event on the Port Trigger/Marker connector or a software-generated event.
        /// There is no synchronization with the IQ Arb core. </summary>
        FreeRun = 0,
        /// <summary>This mode is for sequential multiple segment output aligned with the corresponding baseband IQ Arb waveform segments. 
        /// DDS waveform playback begins with IQ Arb segment 0 and ends with its last segment.
        /// Output waveforms are synchronized with corresponding output IQ Arb waveforms and are played back using the same marker and trigger signals applied to the otput IQ Arb core.
        /// </summary>
        SynchronousWithIQArb = 1
    }
}
