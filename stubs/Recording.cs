// Stand-in for the instrument maker's control-stream recording (not available): register
// drivers that record writes into a shared buffer instead of sending them, the buffer, and the
// sequence recorder.
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Events;
using Keysight.ModularInstruments.Core.Recording;
using Keysight.ModularInstruments.Core.Register;

namespace Keysight.ModularInstruments.Core.Recording
{
    /// <summary>State of a recorded list.</summary>
    public enum ListStatusEnum
    {
        /// <summary>No list is playing.</summary>
        Idle,
    }

    /// <summary>Recorded control-stream words.</summary>
    public interface IRecordingBuffer
    {
        /// <summary>The words; the first BufferIndex are valid.</summary>
        int[] Buffer { get; }
        /// <summary>Number of valid words.</summary>
        int BufferIndex { get; }
    }

    /// <summary>
    /// The control-stream buffer: address/data word pairs. An address word is the register's
    /// word offset (barOffset &gt;&gt; 2, 17 bits), with the peer-forwarding bits while forwarding
    /// is on; a change of forwarding target is itself recorded as a write of the target's BAR to
    /// the forwarding-address register.
    /// </summary>
    public class RecordingBuffer : IRecordingBuffer
    {
        private readonly int mForwardingAddressOffset;
        private int[] mBuffer = new int[256];
        private int mForwardedBar;
        private bool mForwarding;
        private int mForwardingBits;

        /// <summary>Creates the buffer; forwarding targets are written to the register at that offset.</summary>
        public RecordingBuffer(int forwardingAddressOffset)
        {
            mForwardingAddressOffset = forwardingAddressOffset;
        }

        /// <inheritdoc/>
        public int[] Buffer { get { return mBuffer; } }

        /// <inheritdoc/>
        public int BufferIndex { get; private set; }

        /// <summary>Empties the buffer and forgets the forwarding target.</summary>
        public void Clear()
        {
            BufferIndex = 0;
            DisablePeerForwarding();
        }

        /// <summary>Ends forwarding: the next forwarded write records its target again.</summary>
        public void DisablePeerForwarding()
        {
            mForwarding = false;
            mForwardingBits = 0;
        }

        /// <summary>Appends one word.</summary>
        public void AppendData(int data)
        {
            if (BufferIndex == mBuffer.Length)
                System.Array.Resize(ref mBuffer, 2 * mBuffer.Length);
            mBuffer[BufferIndex++] = data;
        }

        /// <summary>Appends a write, forwarded when forwarding is on.</summary>
        public void AppendAddressAndData(int barOffset, int data)
        {
            AppendWrite(barOffset, mForwardingBits, data);
        }

        /// <summary>Appends a write whose address word carries the flag bits (the master's stall bits, or none).</summary>
        public void AppendWrite(int barOffset, int flags, int data)
        {
            AppendData(((barOffset >> 2) & 0x1FFFF) | flags);
            AppendData(data);
        }

        /// <summary>
        /// Forwards the following writes to the endpoint at bar; mode, shifted up 16 bits, marks
        /// their address words (2 sets bit 17). A new target is written to the forwarding-address
        /// register first.
        /// </summary>
        public void EnablePeerForwarding(int bar, int mode)
        {
            if (!mForwarding || bar != mForwardedBar)
            {
                AppendWrite(mForwardingAddressOffset, 0, bar);
                mForwardedBar = bar;
                mForwarding = true;
            }
            mForwardingBits = mode << 16;
        }
    }

    /// <summary>A driver that records.</summary>
    public interface IRecordingDriver : IRegDriver
    {
        /// <summary>The buffer writes are recorded into.</summary>
        RecordingBuffer RecordingBuffer { get; }
        /// <summary>True while writes are recorded instead of sent.</summary>
        bool Record { get; set; }
    }

    /// <summary>
    /// The master recording driver, on the endpoint that plays the control stream.
    /// </summary>
    public class RecordingMasterDriver : RecordingDriverBase
    {
        private readonly IRegDriver mPlatformDriver;
        private readonly AddressSpace mControlStreamBar;
        private bool mRecord;

        /// <summary>Stall bits added to the address word of each recorded write.</summary>
        protected int mStall;

        /// <summary>
        /// Creates the master over the platform driver; controlStreamBar is the device's FIFO
        /// window, where the control stream is sent, and forwarding targets are written to the
        /// register at forwardingAddressOffset. The control registers are those the sequencer uses.
        /// </summary>
        public RecordingMasterDriver(ISession[] sessions, IRegDriver platformDriver, AddressSpace controlStreamBar,
            IRegister resumeReg, IRegister eventReg, IRegister timerReg, IRegister statusReg,
            IRegister timeoutTimerReg, int timeoutMaskBit, IRegister progressReg,
            int forwardingAddressOffset, int peerForwardingAddress)
            : base(sessions, platformDriver.AddressSpace, new RecordingBuffer(forwardingAddressOffset))
        {
            mPlatformDriver = platformDriver;
            mControlStreamBar = controlStreamBar;
            foreach (ISession session in platformDriver.Sessions)
                session.SetFifoWindow(controlStreamBar);
        }

        /// <summary>True while writes are recorded; starting a recording empties the buffer.</summary>
        public override bool Record
        {
            get { return mRecord; }
            set
            {
                if (value && !mRecord)
                    RecordingBuffer.Clear();
                mRecord = value;
            }
        }

        /// <inheritdoc/>
        protected override void RecordWrite(int barOffset, int value)
        {
            RecordingBuffer.DisablePeerForwarding();
            RecordingBuffer.AppendWrite(barOffset, mStall, value);
        }

        /// <summary>Sends the recorded words to the control-stream FIFO of the platform driver.</summary>
        public virtual void SendControlBuffer(IRecordingBuffer csb, int timeout)
        {
            var words = new int[csb.BufferIndex];
            System.Array.Copy(csb.Buffer, words, words.Length);
            mPlatformDriver.VisaTimeOut(mControlStreamBar, timeout);
            try
            {
                mPlatformDriver.FifoWrite(mControlStreamBar, words);
            }
            finally
            {
                mPlatformDriver.VisaTimeOutDefault(mControlStreamBar);
            }
        }
    }

    /// <summary>
    /// A slave recording driver: its recorded writes are forwarded by the master's endpoint to
    /// this endpoint.
    /// </summary>
    public class RecordingSlaveDriver : RecordingDriverBase
    {
        private readonly IRecordingDriver mMaster;
        private readonly int mForwardingMode;

        /// <summary>The BAR the master forwards this endpoint's writes to.</summary>
        protected int mPeerForwardedModulesBAR;

        /// <summary>Creates the slave of the master for the endpoint at internalBar.</summary>
        public RecordingSlaveDriver(ISession[] sessions, AddressSpace space, int internalBar, int forwardingMode,
            IRecordingDriver master)
            : base(sessions, space, master.RecordingBuffer)
        {
            mMaster = master;
            mForwardingMode = forwardingMode;
            mPeerForwardedModulesBAR = internalBar;
            InternalBAR = internalBar;
        }

        /// <summary>The master's recording flag.</summary>
        public override bool Record
        {
            get { return mMaster.Record; }
            set { mMaster.Record = value; }
        }

        /// <summary>Forwards the following recorded writes to this endpoint.</summary>
        public virtual void EnablePeerForwarding()
        {
            RecordingBuffer.EnablePeerForwarding(mPeerForwardedModulesBAR, mForwardingMode);
        }

        /// <inheritdoc/>
        protected override void RecordWrite(int barOffset, int value)
        {
            Resource.WaitOne();
            try
            {
                EnablePeerForwarding();
                RecordingBuffer.AppendAddressAndData(barOffset, value);
            }
            finally
            {
                Resource.ReleaseMutex();
            }
        }
    }

    /// <summary>
    /// Records the steps of a sequence.
    /// </summary>
    public interface IRecordingControl
    {
        /// <summary>Records a wait of that many seconds.</summary>
        void Wait(double seconds);
        /// <summary>Records a wait for the event.</summary>
        void WaitForEvent(ICoreWaitObject waitObject, double timeout);
        /// <summary>Records the current step with its data.</summary>
        void RecordCurrentStep(int data);
    }

    /// <summary>
    /// A sequence recorder that keeps the steps it is given, in order, as text.
    /// </summary>
    public class SequenceRecorder : IRecordingControl
    {
        private readonly List<string> mSteps = new List<string>();

        /// <summary>The recorded steps, e.g. "Wait 5E-07", "WaitForEvent 0x1000 0", "Step 7".</summary>
        public IList<string> Steps { get { return mSteps; } }

        /// <inheritdoc/>
        public void Wait(double seconds)
        {
            mSteps.Add("Wait " + seconds.ToString(CultureInfo.InvariantCulture));
        }

        /// <inheritdoc/>
        public void WaitForEvent(ICoreWaitObject waitObject, double timeout)
        {
            mSteps.Add(string.Format(CultureInfo.InvariantCulture, "WaitForEvent 0x{0:X} {1}", waitObject.EventMask, timeout));
        }

        /// <inheritdoc/>
        public void RecordCurrentStep(int data)
        {
            mSteps.Add("Step " + data.ToString(CultureInfo.InvariantCulture));
        }
    }
}

namespace Keysight.ModularInstruments.Core
{
    /// <summary>
    /// Base of the recording drivers: while recording, writes go into the recording buffer
    /// instead of the device; otherwise, and for every read, it is the platform driver of its
    /// space.
    /// </summary>
    public abstract class RecordingDriverBase : PCIeRegDriver, IRecordingDriver
    {
        /// <summary>Serialises the writers of the shared buffer.</summary>
        public static readonly Mutex Resource = new Mutex();

        /// <summary>Creates the driver over the sessions' device.</summary>
        protected RecordingDriverBase(ISession[] sessions, AddressSpace space, RecordingBuffer buffer)
            : base(sessions, space)
        {
            RecordingBuffer = buffer;
        }

        /// <inheritdoc/>
        public RecordingBuffer RecordingBuffer { get; private set; }

        /// <inheritdoc/>
        public abstract bool Record { get; set; }

        /// <summary>Records one register write.</summary>
        protected abstract void RecordWrite(int barOffset, int value);

        /// <summary>Checks that the space may be written.</summary>
        protected virtual void Validate(AddressSpace space)
        {
        }

        /// <inheritdoc/>
        public override void RegWrite(int barOffset, int value)
        {
            if (Record) RecordWrite(barOffset, value);
            else base.RegWrite(barOffset, value);
        }

        /// <inheritdoc/>
        public override void RegWrite(int barOffset, long value)
        {
            RegWrite(AddressSpace, barOffset, value);
        }

        /// <inheritdoc/>
        public override void RegWrite(AddressSpace space, int barOffset, int value)
        {
            Validate(space);
            if (Record) RecordWrite(barOffset, value);
            else base.RegWrite(space, barOffset, value);
        }

        /// <inheritdoc/>
        public override void RegWrite(AddressSpace space, int barOffset, long value)
        {
            Validate(space);
            if (Record)
            {
                RecordWrite(barOffset, (int)value);
                RecordWrite(barOffset + 4, (int)(value >> 32));
            }
            else base.RegWrite(space, barOffset, value);
        }

        /// <inheritdoc/>
        public override void ArrayWrite(AddressSpace bar, int barOffset, int[] data32, int length, int offset)
        {
            Validate(bar);
            if (!Record) base.ArrayWrite(bar, barOffset, data32, length, offset);
            else for (int i = 0; i < length; i++) RecordWrite(barOffset + 4 * i, data32[offset + i]);
        }

        /// <inheritdoc/>
        public override void ArrayWrite(AddressSpace bar, int barOffset, byte[] data8, int startByte, int numBytes)
        {
            Validate(bar);
            if (!Record) base.ArrayWrite(bar, barOffset, data8, startByte, numBytes);
            else for (int i = 0; i < numBytes / 4; i++) RecordWrite(barOffset + 4 * i, System.BitConverter.ToInt32(data8, startByte + 4 * i));
        }
    }
}
