/*
 * Holds a name, an untyped argument object and a quick-cal flag for one calibration step; all
 * three are set once in the constructor and read-only outside the class.
 */
namespace Keysight.ModularInstruments.M9xxxSupport.Cal
{
    public class CalibrationWorkItem
    {
        #region Constructors

        public CalibrationWorkItem(string name, object args, bool isQuickCal)
        {
            Name = name;
            Args = args;
            IsQuickCal = isQuickCal;
        }

        #endregion

        #region Public Properties

        public string Name { get; private set; }
        public object Args { get; private set; }
        public bool IsQuickCal { get; private set; }

        #endregion
    }
}
