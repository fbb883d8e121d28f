/*
 * Callback type taking a capture memory segment and timeout, returning bool.
 */
namespace Agilent.ModularInstruments.M9xxxSupport.Settings
{
    public delegate bool WaitForDataDelegate(Keysight.ModularInstruments.ICaptureMemorySegment segment, int timeout);
}
