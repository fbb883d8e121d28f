// Stand-in for the instrument maker's event model (not available): event handlers kept per
// event mask, raised by the simulated module.
using System;
using System.Collections.Generic;
using System.Threading;
using Keysight.ModularInstruments.Core.Events;

namespace Keysight.ModularInstruments.Core.Events
{
    /// <summary>Kinds of hardware events.</summary>
    public enum CoreHardwareEventTypes
    {
        /// <summary>The signal was tuned.</summary>
        SignalTuned,
    }

    /// <summary>Event bits of the core.</summary>
    public enum eCoreEvents
    {
        /// <summary>The timer expired.</summary>
        Timer = 0x100,
    }

    /// <summary>Status bits of the interrupt registers.</summary>
    public enum StatusBitType
    {
        /// <summary>Timer 1.</summary>
        Timer1 = 0x100,
    }

    /// <summary>
    /// The events of a module.
    /// </summary>
    public interface ICoreEvents
    {
        /// <summary>Calls the handler when an event of the mask is raised.</summary>
        void AddHandler(int eventMask, EventHandler handler, bool serviceInBackground);
        /// <summary>Removes the handler from the mask.</summary>
        void RemoveHandler(int eventMask, EventHandler handler);
        /// <summary>Clears the pending bits of the mask.</summary>
        void ClearEvent(int eventMask);
        /// <summary>Stops delivering events.</summary>
        void DisableAllEvents();
        /// <summary>Delivers events to their handlers again.</summary>
        void EnableSubscribedEvents();
        /// <summary>Waits up to timeout milliseconds until no handler runs.</summary>
        void WaitForIdle(int timeout);
    }

    /// <summary>Something a sequence waits for.</summary>
    public interface ICoreWaitObject
    {
        /// <summary>The event bits waited for.</summary>
        int EventMask { get; }
    }

    /// <summary>
    /// A wait for event bits.
    /// </summary>
    public class CoreWaitObject : ICoreWaitObject
    {
        /// <summary>Creates the wait for the bits; clear says whether they are cleared when the wait ends.</summary>
        public CoreWaitObject(int eventMask, bool clear)
        {
            EventMask = eventMask;
        }

        /// <inheritdoc/>
        public int EventMask { get; private set; }
    }
}

namespace Keysight.ModularInstruments.Core.Event
{
    /// <summary>
    /// The event model of a module: handlers kept per event mask, a repeated handler for the
    /// same mask once; a raised event sets its pending bits and, while events are enabled, calls
    /// the handlers of every mask it matches.
    /// </summary>
    public class CoreEvents : ICoreEvents
    {
        private readonly List<KeyValuePair<int, EventHandler>> mHandlers = new List<KeyValuePair<int, EventHandler>>();
        private readonly CountdownEvent mRunning = new CountdownEvent(1);
        private bool mEnabled = true;

        /// <summary>Bits raised and not cleared yet.</summary>
        public int Pending { get; private set; }

        /// <inheritdoc/>
        public void AddHandler(int eventMask, EventHandler handler, bool serviceInBackground)
        {
            var entry = new KeyValuePair<int, EventHandler>(eventMask, handler);
            lock (mHandlers)
            {
                if (!mHandlers.Contains(entry))
                    mHandlers.Add(entry);
            }
        }

        /// <inheritdoc/>
        public void RemoveHandler(int eventMask, EventHandler handler)
        {
            lock (mHandlers) mHandlers.Remove(new KeyValuePair<int, EventHandler>(eventMask, handler));
        }

        /// <inheritdoc/>
        public void ClearEvent(int eventMask)
        {
            Pending &= ~eventMask;
        }

        /// <inheritdoc/>
        public void DisableAllEvents()
        {
            mEnabled = false;
        }

        /// <inheritdoc/>
        public void EnableSubscribedEvents()
        {
            mEnabled = true;
        }

        /// <summary>True while events are delivered.</summary>
        public bool Enabled
        {
            get { return mEnabled; }
        }

        /// <inheritdoc/>
        public void WaitForIdle(int timeout)
        {
            SpinWait.SpinUntil(() => mRunning.CurrentCount == 1, timeout);
        }

        /// <summary>Raises the event bits.</summary>
        public virtual void Raise(int bits)
        {
            Pending |= bits;
            if (!mEnabled)
                return;
            List<EventHandler> handlers;
            lock (mHandlers) handlers = mHandlers.FindAll(h => (h.Key & bits) != 0).ConvertAll(h => h.Value);
            mRunning.AddCount();
            try
            {
                foreach (var handler in handlers)
                    handler(this, EventArgs.Empty);
            }
            finally
            {
                mRunning.Signal();
            }
        }
    }
}

namespace Keysight.ModularInstruments.Core.Breckenridge.Events
{
    using Keysight.ModularInstruments.Core.Event;

    /// <summary>Event bits of the common registers.</summary>
    public static class CommonEventBits
    {
        /// <summary>A transition was detected at the Trig 1 input.</summary>
        public const int TriggerInput1TransitionDetected = 0x20000000;
        /// <summary>A transition was detected at the Trig 2 input.</summary>
        public const int TriggerInput2TransitionDetected = 0x10000000;
    }

    /// <summary>
    /// The events of a common module, with the trigger transitions as .NET events.
    /// </summary>
    public class CommonCoreEvents : CoreEvents
    {
        /// <summary>A transition was detected at the Trig 1 input.</summary>
        public event EventHandler Trig1TransitionDetected;

        /// <summary>A transition was detected at the Trig 2 input.</summary>
        public event EventHandler Trig2TransitionDetected;

        /// <inheritdoc/>
        public override void Raise(int bits)
        {
            base.Raise(bits);
            if (!Enabled)
                return;
            EventHandler trig1 = Trig1TransitionDetected, trig2 = Trig2TransitionDetected;
            if ((bits & CommonEventBits.TriggerInput1TransitionDetected) != 0 && trig1 != null)
                trig1(this, EventArgs.Empty);
            if ((bits & CommonEventBits.TriggerInput2TransitionDetected) != 0 && trig2 != null)
                trig2(this, EventArgs.Empty);
        }
    }
}
