/*
 * Holds a capture segment's noise-correction flag, spectrum processor settings and data-wait
 * callback.
 */
namespace Agilent.ModularInstruments.M9xxxSupport.Settings
{
    public class CaptureMemorySegmentSettings
    {
        public bool IsNoiseCorrectionEnabled { get; set; }
        public object SpectrumProcessorSettings { get; set; }
        public WaitForDataDelegate WaitForDataDelegate { get; set; }
    }
}
