namespace Keysight.ModularInstruments.M9xxxSupport
{
    /// <summary>
    /// RF booster amplifier control. Apply and Close are part of the contract alongside the Enabled
    /// flag.
    /// </summary>
    public interface IRfBoosterAmp
    {
        /// <summary>
        /// Enabled property
        /// </summary>
        bool Enabled { get; set; }
        /// <summary>
        /// SwitchModelNumber property
        /// </summary>
        string SwitchModelNumber { get; }
        /// <summary>
        /// AmpModelNumber property
        /// </summary>
        string AmpModelNumber { get; }
        /// <summary>
        /// Apply method
        /// </summary>
        void Apply();
        /// <summary>
        /// Close method
        /// </summary>
        void Close();
    }
}
