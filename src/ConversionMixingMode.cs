namespace Keysight.ModularInstruments.M9xxxSupport
{
    /// <summary>
    /// How a frequency plan mixes the synthesizer to the RF frequency.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum ConversionMixingMode
    {
    }
}
