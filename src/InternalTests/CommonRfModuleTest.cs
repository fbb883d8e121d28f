/*
 * Runs the RF-module internal tests on top of the shared module test flow. Execute lets the base
 * class run first and then, for two named test sets, makes a fresh result set and runs either a
 * hardware trigger loopback test or a basic configuration check. The regular module test adds a
 * calibration-data step and a calibration-verification step after the base steps. The loopback
 * test drives one trigger as an output and another as an input, then waits on a shared signal that
 * a transition event handler sets.
 */
using System;
using System.Threading;
using Keysight.ModularInstruments;
using Keysight.ModularInstruments.Core.Breckenridge.Events;
using Keysight.ModularInstruments.Core.Breckenridge.InternalTest;
using Keysight.ModularInstruments.Core.Breckenridge.Module;
using Keysight.ModularInstruments.Core.InternalTest;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Settings;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.InternalTest;
using Keysight.ModularInstruments.Trigger;
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.M9xxxSupport.InternalTests
{
    public abstract class CommonRfModuleTest : CommonModuleTest
    {
        /// <summary>
        /// Error code passed with the calibration, configuration-check and register-sweep test
        /// records; RegisterSweepTest also uses it as its default custom code.
        /// </summary>
        internal const int InternalTestErrorCode = unchecked((int)0x80044012);
        /// <summary>
        /// Error code used only for the hardware trigger test record, whose message names the Trig
        /// 1 to Trig 2 cable as a requirement.
        /// </summary>
        private const int InvalidSetupErrorCode = unchecked((int)0x800447D3);

        /// <summary>
        /// Shared by the trigger handler and the waiting test method; it starts unsignaled and is
        /// reset before each pulse, so a signal left over from an earlier run cannot count as a
        /// pass.
        /// </summary>
        private readonly ManualResetEvent mTriggered = new ManualResetEvent(false);
        protected CommonRfModuleTest(IInstrument instrument, string name, IErrorLog errorLog)
            : base(instrument, name, errorLog)
        {
        }

        protected override void Execute()
        {            
            // The base work runs first, whatever the test set; test sets other than the two below
            // add nothing here.
            base.Execute();

            // Each case replaces mTestResults before running, so records from the chosen test set
            // go into a new Standard result set.
            switch (mTestSet)
            {
                case TestSets.HwTriggerTest:
                    mTestResults = new TestResults(InternalTestType.Standard, ErrorLog);
                    HwTriggerTest();
                    break;
                case TestSets.BasicConfigCheck:
                    mTestResults = new TestResults(InternalTestType.Standard, ErrorLog);
                    BasicConfigCheck();
                    break;
            }
        }

        /// <summary>
        /// Tests the basic module calibration data. 
        /// </summary>
        protected virtual void TestCalibrationData()
        {
        }

        protected virtual void TestCalibrationVerification()
        {
            // Starts at 1, so when periodic calibration or calibration warnings are disabled the
            // record passes without the status being read.
            double passVal = 1;
            string errorMessage = "";
            try
            {
                if (mCommonModule.SecureSettings.EnablePeriodicCal
                    && mCommonModule.SecureSettings.EnableModuleCalWarnings)
                {
                    CalibrationStatus status = mCommonModule.CalibrationVerification.Status;

                    switch (status)
                    {
                        // Only these three statuses fail; any other status leaves passVal at 1 and
                        // the message empty.
                        case CalibrationStatus.NotCalibrated:
                        case CalibrationStatus.Failed:
                        case CalibrationStatus.OverTemp:

                            passVal = 0;
                            errorMessage = string.Format(Description.GetAttribute(status));
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception while reading the settings or status is a failure; its text goes
                // to the log, and the record gets a fixed message.
                passVal = 0;
                ErrorLog.AddInformation(e.Message);
                errorMessage = "Calibration verification failed.";
            }
            finally
            {
                // Running in finally means each call adds exactly one record, whether the checks
                // passed, failed or threw.
                AddTestRecord("CalibrationVerification", passVal, InternalTestErrorCode, errorMessage, false);
            }
        }

        protected override void TestModule()
        {
            // Base module tests run before the calibration checks, so their records come first.
            base.TestModule();

            //Test Calibration data
            TestCalibrationData();

            //Test Calibration verification
            TestCalibrationVerification();
        }

        /// <summary>
        /// Basic module verification and configuration
        /// </summary>
        public void BasicConfigCheck()
        {
            // With no module, the method adds no record at all.
            if (mCommonModule != null)
            {
                // An exception in any step skips the later steps and adds a single NaN record in
                // their place.
                try
                {
                    //Test Calibration data
                    TestCalibrationData();

                    //Test Calibration verification
                    TestCalibrationVerification();

                    //Test FPGA version
                    TestFpgaVersion();
                }
                catch (Exception ex)
                {
                    string errorMessage = string.Format(System.Globalization.CultureInfo.InvariantCulture, "An exception occurred running module {0} BasicConfigCheck: ({1}).", mCommonModule.ModelNumber, ex.Message);
                    AddTestRecord("BasicConfigCheck", double.NaN, InternalTestErrorCode, errorMessage, false);
                }
            }
        }

        #region Trigger Test

        /// <summary>
        /// Called when the input trigger reports a transition; it signals the test method waiting
        /// on mTriggered.
        /// </summary>
        private void HwTriggerTestTriggerTransitionHandler(object o, EventArgs e)
        {
            mTriggered.Set();
            ErrorLog.AddInformation("HwTriggerTest: Handler called.");
        }
        /// <summary>
        /// Returns true only if the input trigger sees the output's pulse within 100 ms; which
        /// transition event it listens to depends on whether inputTrigger is the module's first
        /// trigger.
        /// </summary>
        private bool HwTriggerTest(ICoreTrigger outputTrigger, ICoreTrigger inputTrigger)
        {
            try
            {
                //Reset to default
                mCommonModule.Reset();

                //Set output trigger / inprogress
                outputTrigger.Mode = TriggerMode.Disabled;
                // The output is driven by the InProgress source with a 5 µs pulse, so the user
                // event below makes one pulse.
                outputTrigger.Polarity = TriggerPolarity.ActiveHigh;
                outputTrigger.Invert = false;
                outputTrigger.Duration = 5e-6;
                outputTrigger.Direction = TriggerDirection.Output;
                outputTrigger.OutputPortSource = TriggerSource.InProgress;

                //Set input Trigger
                inputTrigger.Mode = TriggerMode.Disabled;
                inputTrigger.Polarity = TriggerPolarity.ActiveHigh;
                inputTrigger.Invert = false;
                inputTrigger.Duration = 5e-6;
                inputTrigger.Direction = TriggerDirection.Input;
                // The input uses high impedance and a 1.4 threshold so it can detect the output's
                // pulse through the external cable.
                inputTrigger.InputTermination = TriggerTermination.HighImpedance;
                inputTrigger.Threshold = 1.4;

                //Commit triger settings
                mCommonModule.Apply();

                //Setup analog input handlers
                if (inputTrigger == mCommonModule.Triggers[0])
                {
                    //GPIO1 - Trig1 Transition Detected Handler Setup 
                    mCommonModule.CoreEvents.ClearEvent(CommonEventBits.TriggerInput1TransitionDetected);
                    ((CommonCoreEvents)mCommonModule.CoreEvents).Trig1TransitionDetected += HwTriggerTestTriggerTransitionHandler;
                }
                else //Trigger2
                {
                    //GPIO2 - Trig2 Transition Detected Handler Setup 
                    mCommonModule.CoreEvents.ClearEvent(CommonEventBits.TriggerInput2TransitionDetected);
                    ((CommonCoreEvents)mCommonModule.CoreEvents).Trig2TransitionDetected += HwTriggerTestTriggerTransitionHandler;
                }

                //Wait for Trigger Pulse
                mTriggered.Reset();

                //Generate one pulse directly on Gpio
                mCommonModule.GenerateUserEvent();

                // WaitOne returns false after 100 ms with no transition, which fails this
                // direction; the finally block still unsubscribes the handler and resets the
                // module.
                return mTriggered.WaitOne(100);
            }
            finally
            {
                //Reset the test triggers
                if (inputTrigger == mCommonModule.Triggers[0])
                {
                    //Revert GPIO1 - Trig1 Transition Detected Handler
                    ((CommonCoreEvents)mCommonModule.CoreEvents).Trig1TransitionDetected -= HwTriggerTestTriggerTransitionHandler;
                }
                else //Trigger2
                {
                    //Revert GPIO2 - Trig2 Transition Detected Handler
                    ((CommonCoreEvents)mCommonModule.CoreEvents).Trig2TransitionDetected -= HwTriggerTestTriggerTransitionHandler;
                }

                //Set Default 
                mCommonModule.Reset();
            }
        }
        public bool HwTriggerTest()
        {
            // The message is built before the result is known and is passed to the record in both
            // the pass and the fail case.
            string failMessage = string.Format("{0} HW Trigger Test failed.  This test requires connecting Trig 1 to Trig2.", mCommonModule.ModelNumber);
            bool pass = false;

            //Validate physical triggers are present
            AnalogTrigger trig1 = mCommonModule.Triggers[0] as AnalogTrigger;
            AnalogTrigger trig2 = mCommonModule.Triggers[1] as AnalogTrigger;

            // If either trigger is not an AnalogTrigger, no pulse is sent and the record shows a
            // failure.
            if (trig1 != null && trig2 != null)
            {
                pass = HwTriggerTest(trig1, trig2);
                // The reverse direction runs only if the first passed, so one failed direction
                // ends the test.
                pass = pass && HwTriggerTest(trig2, trig1);
            }

            // The record name is the test set name, and its value is 1 for a pass and 0 for a
            // failure.
            AddTestRecord(TestSets.HwTriggerTest.ToString(), pass ? 1 : 0, InvalidSetupErrorCode, failMessage, false);

            return pass;
        }

        #endregion
    }
}
