/*
 * Lists the kinds of hardware-dependency event arguments with fixed numeric values 0 through 9,
 * each carrying a display text through the Utility Description attribute.
 */
namespace Keysight.ModularInstruments.M9xxxSupport
{
    using Keysight.ModularInstruments.Utility;

    /// <summary>
    /// ComVisible(false) keeps this enum out of COM type exposure, so it is usable from .NET code
    /// but not from COM clients.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum HardwareDependencyEventArgsType
    {
        /// <summary>
        /// Values are written explicitly, so reordering or inserting members does not shift the
        /// number any stored value relies on.
        /// </summary>
        [Description("Modulation Enable")]
        ModulationEnable = 0,
        [Description("IQ Modulation Power Correction")]
        ModulationIfPowerLevel = 1,
        [Description("RMS Modulation Magnitude")]
        ModulationRms = 2,
        [Description("Request Frequency Band ")]
        QueryFrequencyBand = 3,
        [Description("LO HET Band")]
        QueryLoHetBand = 4,
        [Description("LO HET Band Frequency")]
        QueryLoHetBandFrequency = 5,
        [Description("ALC In Use")]
        QueryAlcInUse = 6,
        [Description("Query RF Response")]
        QueryRfResponse = 7,
        [Description("Query RF Path-based Response Calibration")]
        QueryRfPathFlatnessResponse = 8,
        [Description("AM Settings")]
        AMSettings = 9
    }
}
