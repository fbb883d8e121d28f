namespace Keysight.ModularInstruments.M9xxxSupport
{
    /// <summary>Indicates the output terminal configuration of the auxiliary AWG core. </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum AuxAwgTerminalConfiguration
    {
        /// <summary>Output connector selecition: SMA shows positive output.</summary>
        SingleEndedPositive = 0,
        /// <summary>Output connector selecition: Both SMA connectors show output.</summary>
        Differential = 1
    }
}
