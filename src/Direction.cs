namespace Keysight.ModularInstruments.M9xxxSupport
{
    using Keysight.ModularInstruments.Utility;

    /// <summary>
    /// Link direction of a channel. The Description text names it in ChannelPlan's messages.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum Direction
    {
        [Description("Uplink")]
        Uplink,
        [Description("Downlink")]
        Downlink,
    }
}
