using Keysight.ModularInstruments;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Breckenridge.Module;
using Keysight.ModularInstruments.Core.InternalTest;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.InternalTest;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Utility;
using System.Linq;

namespace Keysight.ModularInstruments.M9xxxSupport.InternalTests
{
    /// <summary>
    /// Sweeps one bit field or register through the rows of a data point table, reads the named
    /// ABUS node after each write, and turns each reading into a limit-checked test record.
    /// </summary>
    public class RegisterSweepTest
    {
        enum RegType 
        { 
            Field = 1, 
            IReg32 = 2, 
            IReg64 = 3 
        };

        private readonly CommonModule mModule;
        private readonly double[][] mDataPointTable;
        private double[] mData;
        /// <summary>
        /// Number of table rows, fixed at construction; mData holds one reading per row in the same
        /// order.
        /// </summary>
        private readonly int dataLength;

        string mAbusNode;
        RegType varWriteType;
        IBitField mField;
        IRegister mReg;

        // DataPoint indexes for DataPoint table
        private const int DP_REG_VAL_IDX = 0;
        private const int DP_LOWER_LIMIT_IDX = 1;
        private const int DP_UPPER_LIMIT_IDX = 2;
        private const int DP_SIM_VAL_IDX = 3;

        // string to identify the test setup. This only appears in the test record for debug purposes
        public string mSetupString;
        // string to identify the unit type of the test point results
        public string mUnits;
        // message string to record with the failed tests
        public string mCustomMessage;
        // test record parameter to determine if the test is informational only, default is false
        public bool mIsInformational;
        // test record parameter to determine if the limits are to be inclusive, default is true
        public bool mIsInclusiveUnits;
        // test record parameter to determine if the message is to include the min and max limits in the error message, default is true
        public bool mIsAddLimitsErrorMessage;
        // test record parameter to set the custom error code, default is the internal test error code
        public int mCustomErrorCode;

        /// <summary>
        /// Selects the name from whichever target the chosen constructor set; the other target
        /// stays null.
        /// </summary>
        private string testVarName
        {
            get
            {
                if (varWriteType == RegType.Field)
                    return mField.Name;
                else
                    return mReg.Name;
            }
        }

        /// <summary>
        /// A class to execute a special test to vary a value across a range of data points and capture the results
        /// to perform a test for functionality or cal of a module
        /// </summary>
        /// <param name="module">The instance of the modular module</param>
        /// <param name="dataPointTable">A multidimensional Data table to define the data sweep for the register used in the test.
        /// The dimensions of the table are DP[n][DataPoints], where DataPoints[0] = the data value for the register write,
        /// DataPoints[1] = lower limit, DataPoints[2] = upper limit, DataPoints[3] = injected value if generating fake data
        /// </param>
        /// <param name="abusNode">A string defining the ABUS node to read for result data</param>
        /// <param name="testField"></param>
        public RegisterSweepTest(CommonModule module, double[][] dataPointTable, string abusNode, IBitField testField) : this(module, dataPointTable, abusNode)
        {
            varWriteType= RegType.Field;
            mField = testField;
        }

        /// <summary>
        /// A class to execute a special test to vary a value across a range of data points and capture the results
        /// to perform a test for functionality or cal of a module
        /// </summary>
        /// <param name="module">The instance of the modular module</param>
        /// <param name="dataPointTable">A multidimensional Data table to define the data sweep for the register used in the test.
        /// The dimensions of the table are DP[n][DataPoints], where DataPoints[0] = the data value for the register write,
        /// DataPoints[1] = lower limit, DataPoints[2] = upper limit, DataPoints[3] = injected value if generating fake data
        /// </param>
        /// <param name="abusNode">A string defining the ABUS node to read for result data</param>
        /// <param name="testReg"></param>
        public RegisterSweepTest(CommonModule module, double[][] dataPointTable, string abusNode, IRegister testReg) : this(module, dataPointTable, abusNode)
        {
            // Only a size of exactly 4 bytes counts as 32-bit; any other size is treated as
            // 64-bit.
            int regSize = testReg.SizeInBytes;

            if (regSize == 4)
                varWriteType = RegType.IReg32;
            else
                varWriteType = RegType.IReg64;

            mReg = testReg;
        }

        /// <summary>
        /// Shared setup for both public constructors. Each row of the table must have at least four
        /// entries, since the sweep reads index 3 as the simulated value.
        /// </summary>
        private RegisterSweepTest(CommonModule module, double[][] dataPointTable, string abusNode)
        {
            mModule = module;
            mDataPointTable = dataPointTable;
            mAbusNode = abusNode;
            // For a jagged array GetLength(0) is the row count, so an empty table yields no writes
            // and no records.
            dataLength = dataPointTable.GetLength(0);
            mData = new double[dataLength];

            mSetupString = null;
            mUnits = "V";
            mCustomMessage = "Test Voltage is out of specification.";
            mIsInformational = false;
            mIsInclusiveUnits = true;
            mIsAddLimitsErrorMessage = true;
            mCustomErrorCode = CommonRfModuleTest.InternalTestErrorCode;
        }

        /// <summary>
        /// Test subroutine for capiture of test results. Call this method from the custom test module called in the Test Panel
        /// </summary>
        /// <param name="testResults"></param>
        public void SelfTest (ITestResults testResults)
        {
            // The sweep is in a try so the module is always reset and records are always added,
            // even when a write or measurement throws.
            try
            {
                SweepDataPoints();
            }
            finally
            {
                //set the instrument back to its default state
                mModule.Reset();

                // Rows not reached because of an exception keep their initial reading of 0 and are
                // still recorded against their limits.
                for (int i = 0; i < dataLength; i++)
                {
                    // Example: node "N1", field "F", row value 3 gives "N1 | F : 3 ", with any
                    // setup string appended right after the trailing space.
                    string varValue = string.Format("{0} | {1} : {2} ", mAbusNode, testVarName, mDataPointTable[i][0]);

                    if (mSetupString != null)
                        varValue += mSetupString;

                    testResults.Add(new InstrumentTestRecord(mModule.ModelNumber, mModule.SerialNumber, mModule.SecureSettings.ManufacturingNumber,
                        mModule.Slot, varValue, mData[i], mModule.Temperature)
                    {
                        UpperLimit = mDataPointTable[i][DP_UPPER_LIMIT_IDX],
                        LowerLimit = mDataPointTable[i][DP_LOWER_LIMIT_IDX],
                        Units = mUnits,
                        IsInclusiveLimits = mIsInclusiveUnits,
                        IsAddLimitsErrorMessage = mIsAddLimitsErrorMessage,
                        CustomErrorCode = mCustomErrorCode,
                        CustomErrorMessage = mCustomMessage,
                        IsInformational = mIsInformational,
                    });
                }
            }
        }

        /// <summary>
        /// Writes the row's value to the field or register, then measures the node; a 64-bit
        /// register takes the value through its driver's 64-bit write.
        /// </summary>
        private void SweepDataPoints()
        {
            for (int i = 0; i < dataLength; i++)
            {
                if (varWriteType == RegType.Field)
                {
                    // The table stores doubles, so the value is truncated toward zero; 2.9 writes
                    // 2.
                    mField.Value = (int)mDataPointTable[i][DP_REG_VAL_IDX];
                    mField.Apply(true);
                }
                else if (varWriteType == RegType.IReg32)
                {
                    mReg.Write32((int)mDataPointTable[i][DP_REG_VAL_IDX]);
                    mReg.Apply(true);
                }
                else
                {
                    mReg.Driver.RegWrite(mReg.Offset, (long)mDataPointTable[i][DP_REG_VAL_IDX]);
                }

                // The simulated value from column 3 is passed so a reading can still be produced
                // without hardware; element 4 of the returned array is the one recorded.
                mData[i] = mModule.MeasureABus(mAbusNode, 2000, 1, 1, 5, mDataPointTable[i][DP_SIM_VAL_IDX])[4];
            }
        }
    }
}
