/*
 * Holds compile-time key names and boolean defaults as constants; C# copies const values into
 * calling assemblies at build time, so changing one needs those callers rebuilt.
 */
namespace Keysight.ModularInstruments.M9xxxSupport
{
    public struct M9xxxKeyValueConstants
    {
        public const string KEY_RECORD_SCENARIO = "RecordScenario";
        public const bool VALUE_RECORD_SCENARIO_TRUE = true;
        public const bool VALUE_RECORD_SCENARIO_FALSE = false;
    }

    public static class SupportConstants
    {
        public const string DISABLE_LOAD_CAL_FLAG = "DisableLoadCal";
        public const bool DISABLE_LOAD_CAL_DEFAULT = false;
    }
}
