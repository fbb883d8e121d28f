/*
 * Runs a low-priority background thread that wakes once per MonitorPeriod and, while
 * PollingEnabled is true, invokes two multicast callbacks: module calibration handlers first, then
 * field-calibration handlers. Module handlers are tracked in a dictionary so each module has at
 * most one subscribed, while field handlers are added and removed by delegate. Start must not be
 * called again until the thread has exited; Close or Dispose signals the thread and waits up to
 * one second for it to acknowledge. Handler exceptions are logged and do not end the loop.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Keysight.ModularInstruments.Calibration;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;


namespace Keysight.ModularInstruments.M9xxxSupport.Cal
{
    public class CorrectionsMonitor : ICorrectionsMonitor, IDisposable
    {
        /// <summary>
        /// Null until Start runs and set back to null by the thread itself as it exits, which is
        /// what lets Start be called again.
        /// </summary>
        private Thread mMonitorThread;
        private readonly ManualResetEvent mExitEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signalled so Close returns at once when the monitor was never started; Start
        /// resets it and the thread sets it again on exit.
        /// </summary>
        private readonly ManualResetEvent mExitAcknowledgedEvent = new ManualResetEvent(true);
        private readonly Dictionary<IModule, CorrectionsMonitorHandler> mModuleHandlers;

        public CorrectionsMonitor(TimeSpan monitorPeriod)
        {
            // Stored in seconds; the thread converts it to whole milliseconds, e.g. a 2.5 s period
            // gives a 2500 ms wait.
            MonitorPeriod = monitorPeriod.TotalSeconds;
            mModuleHandlers = new Dictionary<IModule, CorrectionsMonitorHandler>();
        }

        private event CorrectionsMonitorHandler CalibrationMonitorEvent;

        private event CorrectionsMonitorHandler FieldCalMonitorEvent;

        public void Start()
        {
            if (mMonitorThread != null)
                throw new InternalApplicationException("CorrectionsMonitor is already started.");

            mExitEvent.Reset();
            mExitAcknowledgedEvent.Reset();
            mMonitorThread = new Thread(MonitorThreadProc)
            {
                Priority = ThreadPriority.BelowNormal,
                IsBackground = true
            };
            mMonitorThread.Start();
        }

        public double MonitorPeriod { get; private set; }
        /// <summary>
        /// Defaults to false, so the thread waits but calls no handlers until this is set; it is
        /// read on every tick and can change while the thread runs.
        /// </summary>
        public bool PollingEnabled { get; set; }

        public void AddModuleCalibrationMonitorEvent(IModule module, CorrectionsMonitorHandler handler)
        {
            // Adding a second handler for the same module unsubscribes the old one first.
            RemoveModuleCalibrationMonitorEvent(module);
            mModuleHandlers[module] = handler;
            CalibrationMonitorEvent += handler;
        }

        public void RemoveModuleCalibrationMonitorEvent(IModule module)
        {
            if (mModuleHandlers.ContainsKey(module))
            {
                CalibrationMonitorEvent -= mModuleHandlers[module];
                mModuleHandlers.Remove(module);
            }
        }

        public void AddFieldCalibrationMonitorEvent(CorrectionsMonitorHandler handler)
        {
            FieldCalMonitorEvent += handler;
        }

        public void RemoveFieldCalibrationMonitorEvent(CorrectionsMonitorHandler handler)
        {
            FieldCalMonitorEvent -= handler;
        }

        public bool HasSubscriber
        {
            get { return FieldCalMonitorEvent != null || CalibrationMonitorEvent != null; }
        }

        public void Close()
        {
            mExitEvent.Set();
            // Waits at most 1000 ms; if the thread is still inside a slow handler, Close returns
            // before it has stopped.
            mExitAcknowledgedEvent.WaitOne(1000);
        }

        private void MonitorThreadProc()
        {
            try
            {
                var sleepMs = (int)(MonitorPeriod * 1000.0);
                // WaitOne returns false on timeout, giving one tick per period, and true as soon
                // as Close sets the exit event, ending the loop without waiting out the rest of
                // the period.
                while (!mExitEvent.WaitOne(sleepMs))
                {
                    if (PollingEnabled)
                        OnTimerElapsed();
                }
            }
            catch (Exception ex)
            {
                // Reached only for exceptions raised outside the handler calls, since
                // OnTimerElapsed catches everything its invocations throw; the thread then ends.
                LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Error,
                    @"CorrectionMonitor SHUTTING DOWN due to error during OnTimerElapsed '{0}'", ex.Message));
            }
            finally
            {
                mMonitorThread = null;
                mExitAcknowledgedEvent.Set();
            }
        }

        private void OnTimerElapsed()
        {
            if (CalibrationMonitorEvent != null)
            {
                try
                {
                    // Invokes every module handler in subscription order on the monitor thread; if
                    // one throws, the handlers after it are not called on this tick.
                    CalibrationMonitorEvent();
                }
                catch (TargetInvocationException ex)
                {
                    LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Error,
                        @"CorrectionMonitor error during CalibrationMonitorEvent.FieldCalMonitorEvent() '{0}'",
                        (ex.InnerException ?? ex).Message));
                }
                // Don't let an errant event subscriber kill the polling loop
                catch (Exception ex)
                {
                    LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Error,
                        @"CorrectionMonitor error during CalibrationMonitorEvent.Invoke() '{0}'", ex.Message));
                }
            }
            if (FieldCalMonitorEvent != null)
            {
                try
                {
                    FieldCalMonitorEvent();
                }
                catch (TargetInvocationException ex)
                {
                    LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Error,
                        @"CorrectionMonitor error during CalibrationMonitorEvent.FieldCalMonitorEvent() '{0}'",
                        (ex.InnerException ?? ex).Message));
                }
                // Don't let an errant event subscriber kill the polling loop
                catch (Exception ex)
                {
                    LogManager.RootLogger.LogAppend(new LoggingEvent(LogLevel.Error,
                        @"CorrectionMonitor error during CalibrationMonitorEvent.FieldCalMonitorEvent() '{0}'",
                        ex.Message));
                }
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
