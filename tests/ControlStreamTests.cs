/*
 * Drives the static ControlStreamSupport against two simulated modules, an M9300A master and an
 * M9312A slave whose driver is chained to the master's. The tests check what reaches the master's
 * Bar2 FIFO, the recording buffer, and the log, disassembly and register-dump files. Each test
 * calls Build first, which creates fresh modules and drivers through ControlStreamSupport's
 * factory methods, and the static calls that follow act on them. Streamed data is a flat list of
 * word pairs: an address word (byte offset shifted right by 2, with bit 17 set for a slave write)
 * followed by its value. Where the stream switches from master to slave writes, a pair writing
 * SlaveBar to the forward-address register comes first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Event;
using Keysight.ModularInstruments.Core.Events;
using Keysight.ModularInstruments.Core.Recording;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.M9xxxSupport;
using Xunit;

namespace M9xxxSupport.Tests
{
    /// <summary>
    /// ControlStreamSupport is static, so these tests share one class and never run in parallel.
    /// </summary>
    public class ControlStreamTests : IDisposable
    {
        /// <summary>
        /// Bit 0 (Stream) and bit 1 (Forward) of the control register at 0x120; an immediate
        /// session starts by writing 3 there, which sets both.
        /// </summary>
        private enum CsControl { Stream, Forward }

        /// <summary>
        /// Byte offset of the forward-address register, so the forward pair in every expected
        /// stream starts with FwdOffset &gt;&gt; 2 = 0x40.
        /// </summary>
        private const int FwdOffset = 0x100;
        /// <summary>
        /// Used both as the slave platform's InternalBAR and as the value the forward pair carries.
        /// </summary>
        private const int SlaveBar = ControlStreamSupport.M9312_INTERNAL_BAR;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder for log
        /// files; the constructor creates it and Dispose deletes it with its contents.
        /// </summary>
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "cs" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set by each Build call; a second Build in one test replaces all of them.
        /// </summary>
        private SimulatedModule mMaster, mSlave;
        private CsParams mParams;
        private ModifiedRecordingMasterDriver mMasterDriver;
        private ChunkNotingDriver mMasterPlatform;
        private IRecordingDriver mSlaveDriver;

        public ControlStreamTests()
        {
            Directory.CreateDirectory(mFolder);
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        /// <summary>
        /// Base log path passed in SetValue strings; the written files carry added suffixes, so the
        /// tests find them with patterns such as log*.txt and log*.cs.txt.
        /// </summary>
        private string LogPath { get { return Path.Combine(mFolder, "log"); } }

        /// <summary>A master module and a slave, joined as a driver joins them.</summary>
        private void Build(int fifoSize = -1)
        {
            // The master sits on ChunkNotingDriver so tests can read back array-write lengths and
            // get its scripted FIFO fill level.
            mMaster = SimulatedModule.Create("M9300A", false, mMasterPlatform = new ChunkNotingDriver());
            IRegDriver d = mMaster.RegDriver;
            var control = new Reg32Enumerable("CsControl", 0x120, d);
            control.AddField(CsControl.Stream, 0, 1);
            control.AddField(CsControl.Forward, 1, 1);
            var fwd = new Register("CsFwrdAddr", FwdOffset, d);
            var fifoState = new Register("CsFifoState", 0x110, d, RegType.ReadOnly);
            // Only fwd, control and fifoState go into the register manager; the other registers
            // are reached only through mParams.
            mMaster.RegManager.Add(new IRegister[] { fwd, control, fifoState });
            // FifoSize -1 is used by the immediate and recorded tests; Build(4) gives a four-word
            // FIFO, so sends go out through ArrayWrite in chunks.
            mParams = new CsParams(fwd, new Register("CsResume", 0x104, d), mMaster.CommonReg.Event, new Register("CsStatus", 0x108, d),
                new Register("CsProgress", 0x10C, d), fifoState, new Register("CsTimer", 0x114, d), new Register("TimeoutTimer", 0x118, d),
                control.Field(CsControl.Stream), control.Field(CsControl.Forward)) { FifoSize = fifoSize };
            // The cast checks that the factory returns the recording master driver type the tests
            // use for Record, RecordingBuffer and SendControlBuffer.
            mMasterDriver = (ModifiedRecordingMasterDriver)ControlStreamSupport.CreateMasterDriver(mMaster, mParams);

            var slavePlatform = new PCIeRegDriver(new ISession[] { new SimulatedSession() }, AddressSpace.PxiBar0) { InternalBAR = SlaveBar };
            mSlave = SimulatedModule.Create("M9312A", false, slavePlatform);
            // Passing mMasterDriver chains the slave driver to the master, which is why slave
            // writes show up in the master's FIFO and recording buffer tagged with bit 17.
            mSlaveDriver = ControlStreamSupport.CreateSlaveDriver(mSlave, slavePlatform.Sessions, new IRegDriver[] { slavePlatform }, mMasterDriver);
        }

        /// <summary>
        /// A platform driver that notes the length of each array write, over a FIFO of four words
        /// that reports two words free before the first chunk and drains after each.
        /// </summary>
        private sealed class ChunkNotingDriver : PCIeRegDriver
        {
            /// <summary>
            /// Length of each ArrayWrite call, in order; for example, {2, 4} for a six-word send
            /// into this FIFO.
            /// </summary>
            public readonly List<int> Chunks = new List<int>();

            public ChunkNotingDriver() : base(new ISession[] { new SimulatedSession() }, AddressSpace.PxiBar0)
            {
            }

            public override void ArrayWrite(AddressSpace bar, int barOffset, int[] data32, int length)
            {
                // Noted before the write, so the fill level that RegRead reports changes once the
                // first chunk goes out.
                Chunks.Add(length);
                base.ArrayWrite(bar, barOffset, data32, length);
            }

            public override int RegRead(int barOffset)
            {
                // 0x110 is CsFifoState: it reads 2 until the first chunk is written and 4
                // afterwards. A six-word send with FifoSize 4 therefore splits into 2 and then 4
                // words; other offsets read the simulated session.
                return barOffset == 0x110 ? (Chunks.Count == 0 ? 2 : 4) : base.RegRead(barOffset);
            }
        }

        /// <summary>
        /// Words that reached the master session's Bar2 FIFO, in order; Bar=2 is the bar that
        /// GetValue reports.
        /// </summary>
        private List<int> Fifo { get { return mMaster.Session.Fifo(AddressSpace.PxiBar2); } }

        private int[] Recorded
        {
            // Only the first BufferIndex words are filled; the rest of Buffer is spare capacity.
            get { return mMasterDriver.RecordingBuffer.Buffer.Take(mMasterDriver.RecordingBuffer.BufferIndex).ToArray(); }
        }

        private string[] ReadOnly(string pattern)
        {
            // Single fails the test if the pattern matches no file or more than one.
            return File.ReadAllLines(Directory.GetFiles(mFolder, pattern).Single());
        }

        // The pairs an immediate session starts with, a master write at 0x40, and a slave write at 0x44.
        private static readonly int[] ImmediatePairs =
        {
            0x120 >> 2, 3, 0x40 >> 2, 5, FwdOffset >> 2, SlaveBar, 1 << 17 | 0x44 >> 2, 6,
        };

        [Fact]
        public void ImmediateModeSendsEachWriteToTheFifoBufferAndLog()
        {
            Build();
            // Turning Immediate mode on starts a session: the control pair is sent, the session
            // timeout is raised and the Stream bit is set, as the asserts below check.
            ControlStreamSupport.SetValue("Mode=Immediate,Log=" + LogPath);
            // GetValue fills in Bar=2, which the setting did not contain.
            Assert.Equal("Mode=Immediate,Bar=2,Log=" + LogPath, ControlStreamSupport.GetValue());
            Assert.Equal(100000, mMaster.Session.Timeout);
            Assert.Equal(1, mMaster.RegDriver.RegRead(0x120) & 1);

            mMasterDriver.RegWrite(0x40, 5);
            mSlaveDriver.RegWrite(0x44, 6);
            // The slave write at 0x44 arrives as 1 << 17 | 0x11 = 0x20011 after the forward pair,
            // and the same words are kept in the recording buffer.
            Assert.Equal(ImmediatePairs, Fifo);
            Assert.Equal(ImmediatePairs, Recorded);

            // A 64-bit write goes out low word first; an AddressSpace write of the slave is forwarded.
            mMasterDriver.RegWrite(0x48, 9L << 32 | 8);
            mSlaveDriver.RegWrite(AddressSpace.PxiBar0, 0x4C, 10);
            // 0x48 >> 2 = 0x12 gets the low word 8 and 0x13 the high word 9; the forward pair is
            // sent again because the previous write came from the master.
            Assert.Equal(new[] { 0x12, 8, 0x13, 9, FwdOffset >> 2, SlaveBar, 1 << 17 | 0x4C >> 2, 10 }, Fifo.Skip(ImmediatePairs.Length));

            // Mode=Off ends the session, closes the log and restores DefaultTimeout.
            ControlStreamSupport.SetValue("Mode=Off");
            Assert.Equal(PCIeRegDriver.DefaultTimeout, mMaster.Session.Timeout);
            var log = ReadOnly("log*.txt");
            Assert.Equal("--- CS log : format version 1.0", log[0]);
            Assert.StartsWith("#     OrgAddr", log[1]);
            // Log columns as seen here are: sequence number, original byte address, 1 for a slave
            // write, a zero column, the address word and the value. Entry 0002 is the second pair,
            // since the control pair is 0001.
            Assert.Equal("0002  0x0040    0    0    0x00000010    0x00000005", log.Single(l => l.StartsWith("0002")));
            Assert.Equal("0004  0x0044    1    0    0x00020011    0x00000006", log.Single(l => l.StartsWith("0004")));
            // The high half of the 64-bit write is logged at 0x4C, its own word address 0x13 times
            // 4.
            Assert.Equal("0006  0x004C    0    0    0x00000013    0x00000009", log.Single(l => l.StartsWith("0006")));
            Assert.Equal("0008  0x004C    1    0    0x00020013    0x0000000A", log.Single(l => l.StartsWith("0008")));
            // Eight numbered lines: four pairs from each half of the test, control and forward
            // pairs included.
            Assert.Equal(8, log.Count(l => char.IsDigit(l[0])));
            Assert.Contains("--- To:M9312A", log);

            // Outside Immediate mode a direct write does nothing.
            mMasterDriver.DirectWrite(0x40, 7);
            // Still ImmediatePairs.Length + 8 = 16 words.
            Assert.Equal(ImmediatePairs.Length + 8, Fifo.Count);
        }

        [Fact]
        public void PlaybackSendsTheLoggedWritesAgain()
        {
            Build();
            string played = Path.Combine(mFolder, "played.log");
            File.WriteAllLines(played, new[]
            {
                "--- CS log : format version 1.0",
                "0001  0x0040    0    0    0x00000010    0x00000005",
                "/* a comment block",
                "0002  0x0044    0    0    0x00000011    0x00000009",
                "*/",
                "--- skip module:M9312A",
                "--- To:M9312A",
                "0003  0x0100    0    0    0x00000040    0x00000001",
                "--- To:M9300A",
                "0004  0x0048    0    0    0x00000012    0x00000003",
            });
            ControlStreamSupport.SetValue("Log=" + LogPath);
            ControlStreamSupport.Play(played, ControlStreamSupport.PlayMode.Single, 0, 0);
            // A single play opens an immediate session first, so the control pair 0x48, 3 leads,
            // and the mode is left at Immediate.
            Assert.Equal(new[] { 0x120 >> 2, 3, 0x10, 5, 0x12, 3 }, Fifo);
            Assert.Equal(ControlStreamSupport.ModeEnum.Immediate, ControlStreamSupport.Mode);
            ControlStreamSupport.SetValue("Mode=Off");

            // A line with only four columns is malformed; the error names its sequence number.
            File.AppendAllText(played, "0005 0x0040 0 0\n");
            var bad = Assert.Throws<InternalApplicationException>(() => ControlStreamSupport.Play(played, ControlStreamSupport.PlayMode.Single, 0, 0));
            Assert.Equal("Error at line:0005", bad.Message);
            // Reset after the failed play so the next call starts from Off.
            ControlStreamSupport.SetValue("Mode=Off");
            // A missing play file also throws.
            Assert.Throws<InternalApplicationException>(() => ControlStreamSupport.Play(Path.Combine(mFolder, "none.log"), ControlStreamSupport.PlayMode.Single, 0, 0));

            // Block mode sends the pairs through WriteArray in chunks of at most the FIFO size.
            Build(4);
            File.WriteAllLines(played, new[]
            {
                "0001  0x0040    0    0    0x00000010    0x00000005",
                "0002  0x0044    0    0    0x00000011    0x00000006",
                "0003  0x0048    0    0    0x00000012    0x00000007",
            });
            ControlStreamSupport.Play(played, ControlStreamSupport.PlayMode.Block, 0, 0.2);
            // The FIFO is polled for up to 5 s for all eight words rather than checked right after
            // Play.
            Assert.True(SpinWait.SpinUntil(() => Fifo.Count >= 8, 5000));
            Assert.Equal(new[] { 0x120 >> 2, 3, 0x10, 5, 0x11, 6, 0x12, 7 }, Fifo);
            // Three pairs make six words: 2 while CsFifoState reads 2, then the remaining 4. The
            // control pair did not go through ArrayWrite, since the chunks add up to 6 of the 8
            // FIFO words.
            Assert.Equal(new[] { 2, 4 }, mMasterPlatform.Chunks);
            // Unlike Single, Block leaves the mode Off afterwards.
            Assert.Equal(ControlStreamSupport.ModeEnum.Off, ControlStreamSupport.Mode);
        }

        [Fact]
        public void RecordedStreamIsSentDecodedFilteredAndDumped()
        {
            Build();
            // With Record on, writes only go into the recording buffer, so 0x40 on the hardware
            // still reads 0 below.
            mMasterDriver.Record = true;
            mMasterDriver.RegWrite(0x40, 5);
            mSlaveDriver.RegWrite(0x44, 6);
            mSlaveDriver.ArrayWrite(768, new[] { 11 }, 1);
            mMasterDriver.RegWrite(0x44, 8);
            mSlaveDriver.RegWrite(772, 12);
            // 768 = 0x300 gives 0xC0 and 772 gives 0xC1. The forward pair appears only where the
            // stream switches from master to slave, not between the two consecutive slave writes.
            int[] stream = { 0x10, 5, FwdOffset >> 2, SlaveBar, 0x20011, 6, 0x200C0, 11, 0x11, 8, FwdOffset >> 2, SlaveBar, 0x200C1, 12 };
            Assert.Equal(stream, Recorded);
            Assert.Equal(0, mMaster.RegDriver.RegRead(0x40));

            // Sending copies the buffer to the FIFO unchanged and puts the session timeout back
            // afterwards.
            mMasterDriver.SendControlBuffer(mMasterDriver.RecordingBuffer, 5000);
            Assert.Equal(stream, Fifo);
            Assert.Equal(PCIeRegDriver.DefaultTimeout, mMaster.Session.Timeout);

            // Only the slave pairs at 0x300 and 0x304 pass the filter; master writes, forward
            // pairs and the slave write at 0x44 are dropped.
            Assert.Equal(new[] { 0x200C0, 11, 0x200C1, 12 }, ControlStreamSupport.FilterControlStream(mMasterDriver.RecordingBuffer));

            // Diag mode with a log path makes SaveControlStream write a disassembly file.
            ControlStreamSupport.SetValue("Mode=Diag,Log=" + LogPath);
            ControlStreamSupport.SaveControlStream(mMasterDriver.RecordingBuffer);
            var disassembly = ReadOnly("log*.cs.txt");
            // The stream switches to the slave twice, giving two To:M9312A headers.
            Assert.Equal(2, disassembly.Count(l => l == "--- To:M9312A PxiBar0"));
            Assert.Contains("--- To:M9300A PxiBar0", disassembly);
            // Entries are numbered by pair from 0000, forward pairs included, and each address is
            // named by register: 0x40 on the master, 0x44 on the slave.
            Assert.EndsWith("TrigThreshld1", disassembly.Single(l => l.StartsWith("0000")));
            Assert.EndsWith("TrigThreshld2", disassembly.Single(l => l.StartsWith("0002")));
            Assert.Equal("0002    0x00000044  1 0    0x00020011    0x00000006   TrigThreshld2", disassembly.Single(l => l.StartsWith("0002")));

            // A register at offset 0x40 of the slave's Bar2 holding 0x77, so the dump gets a Bar2
            // section whose 0x40 differs from Bar0's.
            var twin = new Register("Bar2Twin", 0x40, new PCIeRegDriver(new[] { mSlave.Session }, AddressSpace.PxiBar2));
            twin.Write32(0x77);
            mSlave.RegManager.Add(new IRegister[] { twin });
            // The dump to a separate path starts with the master's PxiBar0 section, and no
            // InterruptSet line is written.
            ControlStreamSupport.DumpRegStates(Path.Combine(mFolder, "forced"), true);
            var dump = ReadOnly("forced*.reg.txt");
            Assert.Equal("---------------- M9300A PxiBar0", dump[0]);
            Assert.Contains(dump, l => l.StartsWith("00000040   00000000   TrigThreshld1"));
            Assert.DoesNotContain(dump, l => l.Contains("InterruptSet"));
            // This dump is limited to M9312A, and its file name is built from the log path with
            // "two" added.
            ControlStreamSupport.DumpRegStates2("two", new[] { "M9312A" });
            var two = ReadOnly("log*two.reg.txt");
            Assert.Equal("---------------- M9312A   PxiBar0", two[0]);
            int bar2 = Array.IndexOf(two, "---------------- M9312A   PxiBar2");
            Assert.Contains("00000040   00000000", two.Take(bar2));
            // The Bar2 section holds only the twin register, with 0x77; Bar0's 0x40 still reads 0.
            Assert.Equal(new[] { "00000040   00000077" }, two.Skip(bar2 + 1));
            ControlStreamSupport.SetValue("Mode=Off");

            // One extra word leaves the buffer with an odd count, which SaveControlStream rejects.
            mMasterDriver.RecordingBuffer.AppendData(1);
            ControlStreamSupport.SetValue("Mode=Diag");
            Assert.Throws<InternalApplicationException>(() => ControlStreamSupport.SaveControlStream(mMasterDriver.RecordingBuffer));
            ControlStreamSupport.SetValue("Mode=Off");

            // With a FIFO size the buffer goes out through WriteArray in chunks.
            Build(4);
            mMasterDriver.Record = true;
            mMasterDriver.RegWrite(0x40, 5);
            mMasterDriver.RegWrite(0x44, 6);
            mMasterDriver.RegWrite(0x48, 7);
            // Runs on a task with a 5 s wait, so a send that blocks fails the test instead of
            // hanging it.
            Assert.True(Task.Run(() => mMasterDriver.SendControlBuffer(mMasterDriver.RecordingBuffer, 5000)).Wait(5000));
            Assert.Equal(new[] { 0x10, 5, 0x11, 6, 0x12, 7 }, Fifo);
            Assert.Equal(new[] { 2, 4 }, mMasterPlatform.Chunks);
            // Record is reset so the driver stops capturing writes.
            mMasterDriver.Record = false;
        }

        [Fact]
        public void EventsAndTriggersReachTheMasterModule()
        {
            Build();
            // The first call writes the address 0x7000 to the forward register.
            ControlStreamSupport.EnableForwarding(0x7000, false, "M9312A");
            Assert.Equal(0x7000, mMaster.RegDriver.RegRead(FwdOffset));
            mMaster.RegDriver.RegWrite(FwdOffset, 0);
            // A repeat call with false does not write again, so the register keeps the 0 the test
            // put there; with true it is written again.
            ControlStreamSupport.EnableForwarding(0x7000, false, "M9312A");
            Assert.Equal(0, mMaster.RegDriver.RegRead(FwdOffset));
            ControlStreamSupport.EnableForwarding(0x7000, true, "M9312A");
            Assert.Equal(0x7000, mMaster.RegDriver.RegRead(FwdOffset));

            ControlStreamSupport.SendSoftwareTrigger();
            // The software trigger is written to offset 0 as UserCommandBit.
            Assert.Equal(mParams.UserCommandBit, mMaster.RegDriver.RegRead(0));

            var events = (CoreEvents)mMaster.CoreEvents;
            int timerEvents = 0;
            EventHandler onTimer = (s, e) => Interlocked.Increment(ref timerEvents);
            ControlStreamSupport.AddTimerEventHandler(onTimer, false);
            ControlStreamSupport.FlushTimerEvent();
            // The count is polled with SpinUntil and updated with Interlocked, so the handler may
            // run on another thread.
            Assert.True(SpinWait.SpinUntil(() => timerEvents == 1, 5000));
            ControlStreamSupport.RemoveTimerEventHandler(onTimer);
            events.Raise((int)eCoreEvents.Timer);
            // After removal, a raised Timer event no longer reaches the handler.
            Assert.Equal(1, timerEvents);

            // Steps grows as the calls below record waits and event waits.
            var steps = ((SequenceRecorder)ControlStreamSupport.RecordingControl).Steps;
            ControlStreamSupport.StopTriggerTimeoutTimer();
            // StopTriggerTimeoutTimer writes Timer1 to offsets 0x08 and 0x04 and records two
            // waits: 5E-07, then 1E-07.
            Assert.Equal((int)StatusBitType.Timer1, mMaster.RegDriver.RegRead(0x08));
            Assert.Equal((int)StatusBitType.Timer1, mMaster.RegDriver.RegRead(0x04));
            Assert.Equal(new[] { "Wait 5E-07", "Wait 1E-07" }, steps);

            events.Raise(0x20000000 | 0x1000 | 0x4);
            // With -1 nothing is recorded. With 0, a wait on 0x20000000 with 50 is recorded, and
            // that bit is cleared from Pending, leaving 0x1004.
            ControlStreamSupport.WaitForExternalTrigger(-1, 50);
            Assert.Equal(2, steps.Count);
            ControlStreamSupport.WaitForExternalTrigger(0, 50);
            Assert.Equal("WaitForEvent 0x20000000 50", steps[2]);
            // Timer is masked out because Timer events raised earlier in the test may still be
            // pending.
            Assert.Equal(0x1004, events.Pending & ~(int)eCoreEvents.Timer);
            ControlStreamSupport.WaitForSoftwareTrigger();
            Assert.Equal("WaitForEvent 0x1000 0", steps[3]);
            // Clearing the software trigger removes only 0x1000; ClearEvents then clears 0x4 as
            // well.
            ControlStreamSupport.ClearSoftwareTrigger();
            Assert.Equal(0x4, events.Pending & ~(int)eCoreEvents.Timer);
            ControlStreamSupport.ClearEvents();
            Assert.Equal(0, events.Pending & ~(int)eCoreEvents.Timer);

            // Without PaddingNeeded, AddNops records nothing; with it, 256 steps are added (4 to
            // 260), the last being "Step 7".
            ControlStreamSupport.AddNops(ControlStreamSupport.RecordingControl, 7);
            Assert.Equal(4, steps.Count);
            mParams.PaddingNeeded = true;
            ControlStreamSupport.AddNops(ControlStreamSupport.RecordingControl, 7);
            Assert.Equal(260, steps.Count);
            Assert.Equal("Step 7", steps[259]);

            // DisableEvents turns events off on both modules; EnableEvents with a module turns on
            // only that one, and the call without arguments enables the master.
            ControlStreamSupport.DisableEvents();
            Assert.False(events.Enabled);
            Assert.False(((CoreEvents)mSlave.CoreEvents).Enabled);
            ControlStreamSupport.EnableEvents(mSlave);
            Assert.False(events.Enabled);
            Assert.True(((CoreEvents)mSlave.CoreEvents).Enabled);
            ControlStreamSupport.EnableEvents();
            Assert.True(events.Enabled);
        }
    }
}
