/*
 * Enumerates the bands a channel plan covers, each member tagged with a Description whose text
 * Description.GetAttribute returns in place of the member name. With no explicit values the
 * members number from 0 in declaration order, Gsm850 = 0 through LteBandVI = 30, so inserting or
 * reordering members changes the value of every later one.
 */
namespace Keysight.ModularInstruments.M9xxxSupport
{
    using Keysight.ModularInstruments.Utility;

    /// <summary>
    /// Frequency bands that ChannelPlan has a channel plan for. The Description text names the band
    /// in ChannelPlan's messages.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum Band
    {
        /// <summary>
        /// The display text differs from the member name ("GSM 850" against Gsm850), so display
        /// text does not parse back with Enum.Parse.
        /// </summary>
        [Description("GSM 850")]
        Gsm850,
        [Description("E-GSM 900")]
        Egsm900,
        [Description("GSM 1800")]
        Gsm1800,
        [Description("GSM 1900")]
        Gsm1900,
        /// <summary>
        /// Pgsm900 sits after Gsm1900, not beside Egsm900, and so has value 4.
        /// </summary>
        [Description("P-GSM 900")]
        Pgsm900,
        [Description("CDMA 450")]
        Cdma450,
        [Description("GSM 480")]
        Gsm480,
        [Description("CDMA 800")]
        Cdma800,
        [Description("CDMA 1800")]
        Cdma1800,
        [Description("CDMA 1900")]
        Cdma1900,
        [Description("WCDMA Band I")]
        WcdmaBandI,
        [Description("WCDMA Band II")]
        WcdmaBandII,
        [Description("WCDMA Band III")]
        WcdmaBandIII,
        [Description("WCDMA Band IV")]
        WcdmaBandIV,
        [Description("WCDMA Band V")]
        WcdmaBandV,
        [Description("WCDMA Band VI")]
        WcdmaBandVI,
        [Description("WCDMA Band VII")]
        WcdmaBandVII,
        [Description("WCDMA Band VIII")]
        WcdmaBandVIII,
        [Description("WCDMA Band IX")]
        WcdmaBandIX,
        [Description("WCDMA Band X")]
        WcdmaBandX,
        [Description("WCDMA Band XI")]
        WcdmaBandXI,
        [Description("WCDMA Band XII")]
        WcdmaBandXII,
        [Description("WCDMA Band XIII")]
        WcdmaBandXIII,
        [Description("WCDMA Band XIV")]
        WcdmaBandXIV,
        /// <summary>
        /// No members exist for WCDMA bands XV to XVIII, so WcdmaBandXIX has value 24, right after
        /// WcdmaBandXIV at 23.
        /// </summary>
        [Description("WCDMA Band XIX")]
        WcdmaBandXIX,
        [Description("LTE Band I")]
        LteBandI,
        [Description("LTE Band II")]
        LteBandII,
        [Description("LTE Band III")]
        LteBandIII,
        [Description("LTE Band IV")]
        LteBandIV,
        [Description("LTE Band V")]
        LteBandV,
        [Description("LTE Band VI")]
        LteBandVI,
    }
}
