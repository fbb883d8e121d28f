/*
 * Declares three small enumerations, BlazeLoadCalBF, BlazeCommandBF and BlazeCalBF, with explicit
 * values counting up from zero, so each member's number stays fixed.
 */
namespace Keysight.ModularInstruments.M9xxxSupport
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum BlazeLoadCalBF
    {
        Count = 0,
        Offset = 1
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public enum BlazeCommandBF
    {
        Initialize = 0,
        Apply = 1,
        Nop = 2,
        Unused = 3
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public enum BlazeCalBF
    {
        Id = 0,
        TotalSize = 1
    }
}
