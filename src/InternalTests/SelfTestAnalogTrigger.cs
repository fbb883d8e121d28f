/*
 * Tests a module's analog front-panel triggers by measuring each trigger's A bus node and then
 * counting trigger callbacks while a DAC bit field is written. Each trigger is described by an
 * AnalogTriggerRecord holding its A bus node name, an event mask used to register the callback,
 * and the DAC field; the first constructor builds records for the first two triggers and the
 * second overwrites their fields from caller dictionaries. SelfTest walks the module's triggers,
 * registers the static callback, and adds one voltage record and two count records per tested
 * trigger. The callback's counter and wait event are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Keysight.ModularInstruments.Core.Breckenridge.Module;
using Keysight.ModularInstruments.Core.InternalTest;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.InternalTest;
using Keysight.ModularInstruments.Trigger;

namespace Keysight.ModularInstruments.M9xxxSupport.InternalTests
{
    public class SelfTestAnalogTrigger
    {
        private readonly CommonModule mModule;
        /// <summary>
        /// Keyed by trigger id; only triggers with an entry here are tested by SelfTest.
        /// </summary>
        private readonly Dictionary<LogicalTrigger, AnalogTriggerRecord> mAnalogTriggerRecords;
        /// <summary>
        /// Static and incremented by the static callback, so callbacks from any instance's
        /// registration add to the same total.
        /// </summary>
        private static int mSelfTestFrontPanelTriggerCount;
        /// <summary>
        /// Auto-reset, so a WaitOne that returns on a signal clears it again for the next wait.
        /// </summary>
        private readonly static AutoResetEvent mSelfTestFrontPanelTriggerEvent = new AutoResetEvent(false);

        /// <summary>
        /// Create SelfTestAnalogTrigger and initializes it with hard coded addresses.
        /// </summary>
        /// <param name="module">CommonModule instnace.</param>
        public SelfTestAnalogTrigger(CommonModule module)
        {
            // With a null module no records are built and both fields stay null.
            if (module != null)
            {
                mModule = module;
                // Reads Triggers[0] and Triggers[1], so the module must expose at least two
                // triggers; the DAC defaults to the Polarity field of TrigThreshld1 and
                // TrigThreshld2.
                mAnalogTriggerRecords = new Dictionary<LogicalTrigger, AnalogTriggerRecord>
                {
                   { mModule.Triggers[0].TriggerId, new AnalogTriggerRecord("Trig1Input", 0x20000000, mModule.CommonReg.TrigThreshld1.Field(CommonTrigThreshldBF.Polarity))},
                   { mModule.Triggers[1].TriggerId, new AnalogTriggerRecord("Trig2Input", 0x10000000, mModule.CommonReg.TrigThreshld2.Field(CommonTrigThreshldBF.Polarity))},
                };
            }
        }

        /// <summary>
        /// Create SelfTestAnalogTrigger and initialize it with parameters supplied by user.
        /// </summary>
        /// <param name="module">CommonModule instnace.</param>
        /// <param name="abusNodes">Dictionary of LogicalTriggers as key and It's A Bus node as values.</param>
        /// <param name="eventMasks">Dictionary of LogicalTriggers as key and It's Event Mask.as values.</param>
        /// <param name="dacs">Dictionary of LogicalTriggers and It's DAC as values.</param>
        public SelfTestAnalogTrigger(CommonModule module, Dictionary<LogicalTrigger, string> abusNodes, Dictionary<LogicalTrigger, int> eventMasks, Dictionary<LogicalTrigger, IBitField> dacs)
            : this(module)
        {
            if (abusNodes != null)
            {
                foreach (KeyValuePair<LogicalTrigger, string> abusNode in abusNodes)
                {
                    // Dictionary keys are unique, so this yields zero or one record; entries for
                    // triggers without a record are ignored.
                    var sameTrigger = from record in mAnalogTriggerRecords where record.Key == abusNode.Key select record;
                    if (sameTrigger.Count() == 1)
                    {
                        // AnalogTriggerRecord is a class, so changing the Value obtained from the
                        // query updates the record stored in the dictionary.
                        sameTrigger.ElementAt(0).Value.AbusNode = abusNode.Value;
                    }
                }
            }
            if (eventMasks != null)
            {
                foreach (KeyValuePair<LogicalTrigger, int> eventMask in eventMasks)
                {
                    var sameTrigger = from record in mAnalogTriggerRecords where record.Key == eventMask.Key select record;
                    if (sameTrigger.Count() == 1)
                    {
                        sameTrigger.ElementAt(0).Value.EventMask = eventMask.Value;
                    }
                }
            }
            if (dacs != null)
            {
                foreach (KeyValuePair<LogicalTrigger, IBitField> dac in dacs)
                {
                    var sameTrigger = from record in mAnalogTriggerRecords where record.Key == dac.Key select record;
                    if (sameTrigger.Count() == 1)
                    {
                        sameTrigger.ElementAt(0).Value.DAC = dac.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for Opc FrontPanelTrigger
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void OnFrontPanelTriggerDetected(object sender, EventArgs e)
        {
            // Counts every trigger callback and sets the event, so the WaitOne calls below return
            // as soon as a trigger arrives.
            mSelfTestFrontPanelTriggerCount++;
            mSelfTestFrontPanelTriggerEvent.Set();
        }

        /// <summary>
        /// Perform test for all analog triggers in the module.
        /// </summary>
        /// <param name="testResults">Test record to log</param>
        public void SelfTest(ITestResults testResults)
        {
            foreach (var trigger in mModule.Triggers)
            {
                var triggerId = trigger.TriggerId;
                // Exact type match: a subclass of AnalogTrigger is skipped, as is any trigger
                // without a record.
                if (trigger.GetType() == typeof(AnalogTrigger) && mAnalogTriggerRecords.ContainsKey(triggerId))
                {
                    var message = String.Format("Trigger ({0}) test failed.  ", triggerId);
                    var abusNode = mAnalogTriggerRecords[triggerId].AbusNode;
                    var eventMask = mAnalogTriggerRecords[triggerId].EventMask;
                    var dac = mAnalogTriggerRecords[triggerId].DAC;
                    try
                    {
                        // Test for rail voltage.
                        var errorMessage = message + "Signal is railed.  Please remove possible signal input.";
                        // Registered before any trigger can be provoked so the callback is in
                        // place for the count tests below.
                        mModule.CoreEvents.AddHandler(eventMask, OnFrontPanelTriggerDetected, false);
                        var absVoltages = mModule.MeasureABus(abusNode, 800, 1, 1, 5, -3.5);
                        // Records the fifth returned value against inclusive limits of -3.5 V and
                        // 3.5 V; a reading outside them produces the railed-signal error.
                        testResults.Add(new InstrumentTestRecord(mModule.ModelNumber, mModule.SerialNumber, mModule.SecureSettings.ManufacturingNumber, mModule.Slot, abusNode, absVoltages[4], mModule.Temperature)
                        {
                            UpperLimit = 3.5,
                            LowerLimit = -3.5,
                            Units = Units.Volt.ToString(),
                            IsInclusiveLimits = true,
                            IsAddLimitsErrorMessage = false,
                            CustomErrorCode = CommonRfModuleTest.InternalTestErrorCode,
                            CustomErrorMessage = errorMessage,
                            IsInformational = false,
                        });

                        //Test FrontPanelTrigger Falling with no pulse.
                        int expected = 0;
                        var testName = trigger.TriggerId + "ExpectedCount";
                        errorMessage = message + "Received unexpected trigger.  Please remove possible trigger input.";
                        // Sets falling polarity, high termination, a 0.5 threshold and input
                        // direction, and applies them before either DAC write.
                        trigger.Mode = TriggerMode.Immediate;
                        trigger.Polarity = TriggerPolarity.Falling;
                        trigger.Invert = false;
                        trigger.Duration = 1e-6;
                        trigger.InputTermination = TriggerTermination.High;
                        trigger.Threshold = 0.5;
                        trigger.Direction = TriggerDirection.Input;
                        trigger.Apply();
                        dac.Write(0xe6f); //See page 40 in DS for range +/-3.5V.
                        // The counter is reset only after this write and a 100 ms pause, so any
                        // trigger caused by the setup or the first write is not counted.
                        Thread.Sleep(100);
                        mSelfTestFrontPanelTriggerCount = 0;
                        mSelfTestFrontPanelTriggerEvent.Reset();
                        mSelfTestFrontPanelTriggerEvent.WaitOne(100); //allow opc to process incoming event if any before reading it's value.
                        // In simulation the count is forced to the expected value so the record
                        // passes without hardware; the voltage record above still uses the
                        // measured value.
                        var measured = mModule.IsSimulated ? expected : mSelfTestFrontPanelTriggerCount;
                        testResults.Add(new InstrumentTestRecord(mModule.ModelNumber, mModule.SerialNumber, mModule.SecureSettings.ManufacturingNumber, mModule.Slot, testName, measured, mModule.Temperature)
                        {
                            UpperLimit = expected,
                            LowerLimit = expected,
                            Units = "",
                            IsInclusiveLimits = true,
                            IsAddLimitsErrorMessage = false,
                            CustomErrorCode = CommonRfModuleTest.InternalTestErrorCode,
                            CustomErrorMessage = errorMessage,
                            IsInformational = false,
                        });

                        //Test FrontPanelTrigger Rising and Falling pulse.
                        expected = 1;
                        testName = trigger.TriggerId + "ExpectedCount";
                        dac.Write(0x190); //See page 40 in DS for range +/-3.5V.
                        // The counter is not reset between the two tests, so this returns on the
                        // next callback or after 100 ms and reads the running total, e.g. one
                        // stray trigger in the first window plus one from this write reads 2.
                        mSelfTestFrontPanelTriggerEvent.WaitOne(100); //allow opc to process incoming event if any before reading it's value.
                        measured = mModule.IsSimulated ? expected : mSelfTestFrontPanelTriggerCount;
                        // Built after the count is read so the message shows the measured number,
                        // e.g. Received 2 triggers.
                        errorMessage = message + String.Format("Expected a single trigger.  Received {0} triggers.", measured);
                        testResults.Add(new InstrumentTestRecord(mModule.ModelNumber, mModule.SerialNumber, mModule.SecureSettings.ManufacturingNumber, mModule.Slot, testName, measured, mModule.Temperature)
                        {
                            UpperLimit = expected,
                            LowerLimit = expected,
                            Units = "",
                            IsInclusiveLimits = true,
                            IsAddLimitsErrorMessage = false,
                            CustomErrorCode = CommonRfModuleTest.InternalTestErrorCode,
                            CustomErrorMessage = errorMessage,
                            IsInformational = false,
                        });
                        continue;
                    }
                    catch (Exception ex)
                    {
                        // Records the failure in the module's error log instead of a test record;
                        // records added before the exception stay in testResults, and the loop
                        // moves to the next trigger.
                        mModule.ErrorLog.AddError(new Exception(message + ex.Message + ex.StackTrace));
                        continue;
                    }
                    finally
                    {
                        // Runs after both success and failure, reapplying a 0.5 threshold before
                        // the next trigger is tested.
                        trigger.Threshold = 0.5;
                        trigger.Apply();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Packages logical trigger's A Bus node, register addresses, and offsets necessary to test analog rear trigger.
    /// </summary>
    internal class AnalogTriggerRecord
    {
        /// <summary>
        /// Public mutable fields so the second constructor can replace the defaults after the first
        /// constructor builds the records.
        /// </summary>
        public string AbusNode;
        public int EventMask;
        public IBitField DAC;
        public AnalogTriggerRecord(string abusNode, int eventMask, IBitField dac)
        {
            AbusNode = abusNode;
            EventMask = eventMask;
            DAC = dac;
        }
    }
}
