namespace Keysight.ModularInstruments.M9xxxSupport
{
    /// <summary>Provides access to the auxiliary AWG core. </summary>
    public interface IAuxAwgProvider
    {
        /// <summary>
        /// The auxiliary AWG core. The getter exposes it and offers no setter.
        /// </summary>
        IAuxAwg AuxAwg { get; }
    }
}
