/*
 * Holds process-wide state for recording, logging and replaying register write streams: a master
 * module with its recording driver, slave modules whose writes go through the master's forwarding
 * register, an in-memory text log and a per-module register index. CreateMasterDriver has to run
 * first, because it sets mCsParams, mSessions and mMasterDriver, which SetValue, Play,
 * EnableStreaming and the trigger helpers use. CreateSlaveDriver then adds forwarding targets.
 * SetValue moves between Off, Immediate and Diag: Immediate disables events, clears the log and
 * turns recording on, and Off stops recording, flushes the log and re-enables events. Recorded
 * buffers hold address/data word pairs, which SaveControlStream and FilterControlStream decode,
 * while Play writes a saved log back through the master driver.
 */
using Keysight.ModularInstruments.Common.IO;
using Keysight.ModularInstruments.Core.Breckenridge.Module;
using Keysight.ModularInstruments.Core.Events;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Recording;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Utility.Log;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    [ComVisible(true)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public static class ControlStreamSupport
    {
        #region Ctrl-Stream

        /// <summary>
        /// SetValue maps any mode text other than immediate, imm or diag to Off.
        /// </summary>
        public enum ModeEnum { Immediate, Diag, Off, Normal };

        public static ModeEnum Mode { get; private set; }
        /// <summary>
        /// Setting a value different from the current one rebuilds ImmediateRegDriver over
        /// mSessions for the matching PxiBar space. Before CreateMasterDriver sets mSessions, only
        /// the number changes. Assigning the same value does nothing, so CreateMasterDriver resets
        /// mBar to -1 first to force a rebuild.
        /// </summary>
        public static int Bar
        {
            get { return mBar; }
            private set
            {
                if (mBar != value)
                {
                    mBar = value;
                    if (mSessions != null)
                    {
                        ImmediateRegDriver = new PCIeRegDriver(mSessions, AddressSpace);
                    }
                }
            }
        }
        public static AddressSpace AddressSpace
        {
            get
            {
                // Bar 0..5 maps to PxiBar0..PxiBar5; DumpRegStates relies on the same mapping
                // when it walks all six spaces.
                return AddressSpace.PxiBar0 + Bar;
            }
        }
        /// <summary>
        /// Register driver over the master's sessions for the space Bar selects; it is replaced
        /// each time Bar changes while sessions exist.
        /// </summary>
        public static IRegDriver ImmediateRegDriver { get; private set; }
        public static string LogPath { get; private set; }
        public static ListStatusEnum ListStatus = ListStatusEnum.Idle;

        /// <summary>
        /// These values are compared with each slave driver's InternalBAR when a
        /// forwarding-register write is decoded. unchecked lets a hex literal with the top bit set
        /// become a negative int.
        /// </summary>
        public const int M9311_INTERNAL_BAR = unchecked((int)0xD0B0_0000);
        public const int M9312_INTERNAL_BAR = unchecked((int)0xD000_0000);
        public const int M9303_INTERNAL_BAR = unchecked((int)0xD0F0_0000);
        public const int M9300_INTERNAL_BAR = unchecked((int)0xD150_4000);
        /// <summary>
        /// When true, both AddLogEntry overloads drop their entries.
        /// </summary>
        static bool mSkipLog = false;
        static int mBar = -1;
        /// <summary>
        /// Filled by AddLogEntry and written by FlushLog. It is cleared when Immediate mode starts
        /// (if LogPath is set) and at the end of Play.
        /// </summary>
        static List<LogEntry> mLogEntries = new List<LogEntry>();
        /// <summary>
        /// Holds either a write record, with every numeric field set, or a remark line. FlushLog
        /// tells them apart by Addr still equalling INVALID, so the remark constructor must leave
        /// Addr untouched.
        /// </summary>
        public class LogEntry
        {
            public const int INVALID = -999;
            public int Addr = INVALID;
            public int OrgAddr = INVALID;
            public int PF = INVALID;
            public int Stall = INVALID;
            public int Value;
            public string Remarks = "";

            public LogEntry(int orgAddr, int pf, int stall, int addr, int value)
            {
                OrgAddr = orgAddr;
                PF = pf;
                Stall = stall;
                Addr = addr;
                Value = value;
            }
            public LogEntry(string remarks)
            {
                Remarks = remarks;
            }
        }

        /// <summary>
        /// Header written by both FlushLog and SaveControlStream above their numbered rows.
        /// </summary>
        const string LOG_HEADER = "#     OrgAddr   PF   Stall      Addr          Value";
        /// <summary>
        /// Cache filled by GetModuleRegisters, keyed by module and address space. Nothing here
        /// clears it, so entries persist across CreateMasterDriver calls.
        /// </summary>
        static Dictionary<Tuple<ICoreModule, AddressSpace>, IRegister[]> mRegisters = new Dictionary<Tuple<ICoreModule, AddressSpace>, IRegister[]>();

        #region Write BAR2 history (suppress redundant writes)
        /// <summary>
        /// Marks that writes go to the master rather than to a slave. EnableStreaming resets
        /// mLastForwardingAddr to it.
        /// </summary>
        const int FORWARDING_OFF = -1;
        /// <summary>
        /// Last address EnableForwarding put in the forwarding register; lets it skip writes that
        /// would select the same target again.
        /// </summary>
        static int mLastForwardingAddr = FORWARDING_OFF;
        /// <summary>
        /// Re-entrancy guard. It is true while EnableForwarding logs and writes the forwarding
        /// register, so a nested call made during that write returns at once.
        /// </summary>
        static bool mIsForwardSettingChanging = false;
        static ILogger mLogger = LogManager.RootLogger;
        /// <summary>
        /// Signalled by ClearTimerEvents from the timer event handler; FlushTimerEvent blocks on
        /// it.
        /// </summary>
        static readonly AutoResetEvent mClearTimerEvent = new AutoResetEvent(false);

        #endregion

        #region Parameters

        /// <summary>
        /// Binary semaphore (one slot, one initial count) exposed to callers; no method in this
        /// class acquires it.
        /// </summary>
        public static Semaphore Lock = new Semaphore(1, 1);
        static CsParams mCsParams;
        static ICoreModule mMasterModule = null;
        static List<ICoreModule> mModules = new List<ICoreModule>();
        static ModifiedRecordingMasterDriver mMasterDriver = null;
        /// <summary>
        /// Pairs a slave module's recording driver with the register drivers it was created with.
        /// The decoders match a forwarding write's data against each Underlier's InternalBAR to
        /// learn which module and space it selected.
        /// </summary>
        class SlaveDriver
        {
            internal ModifiedRecordingSlaveDriver RecordDriver;
            internal IRegDriver[] Underlier;
            internal SlaveDriver(ModifiedRecordingSlaveDriver recordDriver, IRegDriver[] underlier)
            {
                RecordDriver = recordDriver;
                Underlier = underlier;
            }
        }
        static List<SlaveDriver> mSlaveDrivers = new List<SlaveDriver>();
        /// <summary>
        /// Sessions of the master's register driver; the Bar setter needs them to build
        /// ImmediateRegDriver.
        /// </summary>
        static ISession[] mSessions;

        #endregion

        /// <summary>
        /// Bar = 0 differs from the initial mBar of -1, so the setter runs. mSessions is still
        /// null, so no driver is built yet.
        /// </summary>
        static ControlStreamSupport()
        {
            Mode = ModeEnum.Off;
            Bar = 0;
            LogPath = "CSLog";
        }

        #region Utility
        /// <summary>
        /// Inverse of ModelNumberToInternalBar; any value that is not one of the four constants
        /// gives an empty string.
        /// </summary>
        public static string InternalBarToModelNumber(int x)
        {
            switch (x)
            {
                case M9311_INTERNAL_BAR: return "M9311B";
                case M9312_INTERNAL_BAR: return "M9312A";
                case M9303_INTERNAL_BAR: return "M9303A";
                case M9300_INTERNAL_BAR: return "M9300A";
            }
            return "";
        }
        /// <summary>
        /// Unknown model strings give 0, which matches none of the internal BAR constants.
        /// </summary>
        public static int ModelNumberToInternalBar(string module)
        {
            switch (module)
            {
                case "M9303A": return M9303_INTERNAL_BAR;
                case "M9300A": return M9300_INTERNAL_BAR;
                // Both M9311 strings map to the constant, so InternalBarToModelNumber's "M9311B"
                // round-trips.
                case "M9311A": return M9311_INTERNAL_BAR;
                case "M9311B": return M9311_INTERNAL_BAR;
                case "M9312A": return M9312_INTERNAL_BAR;
            }
            return 0;
        }
        /// <summary>
        /// Receives parameters for dll controlstreamer
        /// Mode={Immediate|Diag|Off}
        /// Bar=(0..5)
        /// Log=LogPath
        /// </summary>
        public static void SetValue(string args)
        {
            // Items are split at commas and then at '='. Keys are case-insensitive, and items
            // without exactly one '=' or with unknown keys are ignored. Log is applied first, then
            // Bar, then mode, so a mode change in the same call uses the new path and space. For
            // example, "Mode=imm,Bar=3" sets Bar to 3, rebuilding ImmediateRegDriver, and then
            // enters Immediate. A non-numeric bar makes int.Parse throw before the mode is
            // touched.
            string mode = "";
            string bar = "";
            string log = "";
            foreach (string item in args.Split(','))
            {
                string[] pair = item.Split('=');
                if (pair.Length == 2)
                {
                    switch (pair[0].ToLower())
                    {
                        case "mode":
                            // Only the mode text is lowercased; the log path is kept as typed.
                            mode = pair[1].ToLower();
                            break;
                        case "bar":
                            bar = pair[1];
                            break;
                        case "log":
                            log = pair[1];
                            break;
                    }
                }
            }
            if (log != "") LogPath = log;
            if (bar != "")
            {
                Bar = int.Parse(bar);
            }

            if (mode != "")
            {
                // Requires mMasterDriver from CreateMasterDriver. Events are disabled before Mode
                // and Record change, so no event handlers run while writes are being recorded.
                if (mode == "immediate" || mode == "imm")
                {
                    mMasterDriver.SetTimeout(100000);   // 100 seconds
                    DisableEvents(null);
                    Mode = ModeEnum.Immediate;
                    if (LogPath != "") mLogEntries.Clear();
                    mMasterDriver.Record = true;
                }
                else if (mode == "diag")
                {
                    Mode = ModeEnum.Diag;
                }
                else  // off
                {
                    mMasterDriver.Record = false;
                    Mode = ModeEnum.Off;
                    if (LogPath != "")
                    {
                        FlushLog();
                    }
                    EnableEvents(null);
                    mMasterDriver.SetTimeout(-1);
                }
            }
        }

        /// <summary>
        /// returns parameters for dll controlstreamer
        /// Mode={Immediate|Diag|Off|Normal}
        /// Bar=(0..5)
        /// Log=LogPath
        /// </summary>
        public static string GetValue()
        {
            // Right after construction this returns "Mode=Off,Bar=0,Log=CSLog"; after
            // CreateMasterDriver, Bar reads 2.
            return "Mode=" + Mode + ",Bar=" + Bar + ",Log=" + LogPath;
        }
        #endregion

        #region Playback driver
        public enum PlayMode { Single, Block };

        public static void Play(string path, PlayMode mode, int stopAt, double autoOff)
        {
            if (!File.Exists(path))
            {
                throw new InternalApplicationException("Cannot find the file: " + path);
            }

            SetValue("Mode=Off");       // To ensure the old session ended
            SetValue("Mode=Immediate");
            bool skipping = false;
            bool skipModule = false;
            HashSet<string> skipModules = new HashSet<string>();

            List<int> buffer = new List<int>();
            foreach (string _line in File.ReadLines(path))
            {
                string line = _line.Trim();
                // The skip-module marker is matched case-insensitively, but "--- To:" is
                // case-sensitive. The module text is not trimmed after the colon, and
                // SaveControlStream's "--- To:" lines also carry the space name, so a skip entry
                // must repeat that whole text.
                if (line.ToLowerInvariant().StartsWith("--- skip module:"))
                {
                    string module = line.Substring(line.IndexOf(":") + 1);
                    skipModules.Add(module);

                }
                if (line.StartsWith("--- To:"))
                {
                    string module = line.Substring(line.IndexOf(":") + 1);
                    if (skipModules.Contains(module))
                    {
                        skipModule = true;
                    }
                    else
                    {
                        skipModule = false;
                    }
                }
                if (skipModule)
                {
                    continue;
                }
                if (line.StartsWith("*/"))
                {
                    skipping = false;
                }
                else if (line.StartsWith("/*"))
                {
                    skipping = true;
                }
                else if (!skipping && !line.StartsWith("#") && !line.StartsWith("---"))
                {
                    // In FlushLog's row format, words 4 and 5 are Addr and Value. In
                    // SaveControlStream's format they are the raw recorded word and the data.
                    string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length < 6)
                    {
                        // A blank line has no words, so its message names no line.
                        throw new InternalApplicationException("Error at line:" + (words.Length > 0 ? words[0] : ""));
                    }
                    // Int32Converter accepts a "0x" prefix, so "0x000000FF" parses as 255.
                    int addr = (int)new Int32Converter().ConvertFromString(words[4]);
                    int data = (int)new Int32Converter().ConvertFromString(words[5]);

                    // Single writes each pair at once. Block collects address and data alternately
                    // and sends them all in one WriteArray call.
                    if (mode == PlayMode.Single)
                    {
                        mMasterDriver.DirectWrite(addr, data);
                    }
                    else
                    {
                        buffer.Add(addr);
                        buffer.Add(data);
                    }
                }
            }
            if (mode == PlayMode.Block)
            {
                // The block write runs on a new thread that Play does not join, so Play continues
                // to the autoOff sleep and log flush while the write may still be in progress.
                new System.Threading.Thread(() =>
                {
                    var pairs = buffer.ToArray();
                    mMasterDriver.WriteArray(pairs, pairs.Length);
                }).Start();
            }
            // Switching Off here flushes the log once through SetValue, and FlushLog below writes
            // it again under a fresh timestamped name.
            if (autoOff > 0)
            {
                Thread.Sleep((int)(autoOff * 1000));
                SetValue("Mode=Off");
            }
            FlushLog();
            mLogEntries.Clear();
        }

        #endregion

        #region Logging

        public static void AddLogEntry(int orgAddr, int pf, int stall, int addr, int value)
        {
            if (mSkipLog) return;
            mLogEntries.Add(new LogEntry(orgAddr, pf, stall, addr, value));
        }
        public static void AddLogEntry(string remarks)
        {
            if (mSkipLog) return;
            mLogEntries.Add(new LogEntry(remarks));
        }

        /// <summary>
        /// Writes the current entries to a new timestamped ".txt" file without removing them from
        /// the list. Remarks are written as-is, and writes are numbered from 1, zero-padded to four
        /// digits. For example, OrgAddr 0x1A, PF 0, Stall 1, Addr 0x68 and Value 255 give "0001
        /// 0x001A    0    1    0x00000068    0x000000FF".
        /// </summary>
        public static void FlushLog()
        {
            if (LogPath == "") return;
            StreamWriter wr = new StreamWriter(GetFilePath(LogPath, ".txt"));

            wr.WriteLine("--- CS log : format version 1.0");
            wr.WriteLine(LOG_HEADER);
            int count = 0;
            foreach (var entry in mLogEntries)
            {
                if (entry.Addr == LogEntry.INVALID)
                {
                    wr.WriteLine(entry.Remarks);
                }
                else
                {
                    count += 1;
                    wr.WriteLine(count.ToString().PadLeft(4, '0') + "  0x" + entry.OrgAddr.ToString("X4") + "    " + entry.PF + "    " + entry.Stall + "    0x" + entry.Addr.ToString("X8") + "    0x" + entry.Value.ToString("X8"));
                }
            }
            wr.Close();
        }
        /// <summary>
        /// Dumps the cached register values of modules whose model is listed, grouped per module
        /// and address space, each space sorted by offset.
        /// </summary>
        public static void DumpRegStates2(string ext, string[] modelsToInclude)
        {
            // For each listed module and each of the six PxiBar spaces, a header is written when
            // the space has registers. Offsets of registers with a driver follow in ascending
            // order. sortedInSpace is reused and cleared for each space, and if two registers
            // share an offset, the later one's Value32 wins. Values are read from Value32 without
            // calling UpdateRegVal.
            StreamWriter wr = new StreamWriter(GetFilePath(LogPath, ext + ".reg.txt"));
            SortedDictionary<int, int> sortedInSpace = new SortedDictionary<int, int>();
            Dictionary<RegType, SortedDictionary<int, int>> sortedByType = new Dictionary<RegType, SortedDictionary<int, int>>();
            foreach (RegType _type in Enum.GetValues(typeof(RegType)))
            {
                sortedByType[_type] = new SortedDictionary<int, int>();
            }
            foreach (var module in mModules)
            {
                if (Array.Exists(modelsToInclude, x => x == module.ModelNumber))
                {
                    for (int space = 0; space < 6; space++)
                    {
                        var addrSpace = AddressSpace.PxiBar0 + space;
                        IRegister[] regs = GetModuleRegisters(module, addrSpace);
                        if (regs.Length > 0)
                        {
                            wr.WriteLine("---------------- " + module.ModelNumber + "   " + addrSpace);
                        }
                        foreach (IRegister reg in regs)
                        {
                            if (reg.Driver != null)
                            {
                                sortedInSpace[reg.Offset] = reg.Value32;
                            }
                        }

                        {
                            foreach (var item in sortedInSpace)
                            {
                                wr.WriteLine(item.Key.ToString("X8") + "   " + item.Value.ToString("X8"));
                            }
                            sortedInSpace.Clear();
                        }
                    }
                }
            }
            wr.Close();
        }
        /// <summary>
        /// Without force, this runs only in Diag mode with a log path set, and names the file from
        /// LogPath plus ext. With force, ext itself is the base path handed to GetFilePath.
        /// </summary>
        public static void DumpRegStates(string ext, bool force = false)
        {
            string path;
            if (!force)
            {
                if (Mode != ModeEnum.Diag) return;
                if (LogPath == "") return;
                path = GetFilePath(LogPath, ext + ".reg.txt");
            }
            else
            {
                path = GetFilePath(ext, ".reg.txt");
            }
            StreamWriter wr = new StreamWriter(path);
            foreach (var module in mModules)
            {
                for (int space = 0; space < 6; space++)
                {
                    var addrSpace = AddressSpace.PxiBar0 + space;
                    IRegister[] regs = GetModuleRegisters(module, addrSpace);
                    if (regs.Length > 0)
                    {
                        wr.WriteLine("---------------- " + module.ModelNumber + " " + addrSpace);
                    }
                    foreach (IRegister reg in regs)
                    {
                        // Registers with "Jtag" in their name on that one model are listed by name
                        // only. Other registers are skipped when their RegType has any bit of
                        // 0x30C set.
                        if (module.ModelNumber == "M9305A" && reg.NameBase.Contains("Jtag"))
                        {
                            wr.WriteLine(reg.NameBase);
                        }
                        else if (((int)reg.RegType & 0x30C) == 0)
                        {
                            if (reg.Driver != null)
                            {
                                // The value and NeedApply are captured before UpdateRegVal. Each
                                // row shows the offset, the Value32 read after UpdateRegVal, the
                                // name, the earlier value in decimal, and a NeedApply flag.
                                int v = reg.Value32;
                                bool needApply = reg.NeedApply;
                                reg.UpdateRegVal();
                                wr.WriteLine(reg.Offset.ToString("X8") + "   " + reg.Value32.ToString("X8") + "   " + reg.NameBase + "   " + v + "  " + (needApply ? "NeedApply" : ""));
                            }
                        }
                    }
                }
            }
            wr.Close();
        }
        /// <summary>
        /// On the first request, this walks every group in the module's RegManager and keeps
        /// non-null registers whose driver uses the given space. The array, even an empty one, is
        /// cached and returned as-is on later calls.
        /// </summary>
        private static IRegister[] GetModuleRegisters(ICoreModule module, AddressSpace space)
        {
            var key = new Tuple<ICoreModule, AddressSpace>(module, space);
            IRegister[] list = null;
            if (mRegisters.TryGetValue(key, out list))
            {
                return list;
            }
            else
            {
                List<IRegister> list2 = new List<IRegister>();
                var groups = module.RegManager.GetGroups();
                foreach (var regBank in groups)
                {
                    foreach (var reg in regBank)
                    {
                        if (reg != null && reg.Driver != null && reg.Driver.AddressSpace == space)
                        {
                            list2.Add(reg);
                        }
                    }
                }
                list = list2.ToArray();
                mRegisters.Add(key, list);
                return list;
            }
        }

        /// <summary>
        /// Only in Diag mode with a log path set. This writes a disassembly of the recorded pairs
        /// that tracks which module each write targets and names the register at each decoded
        /// offset.
        /// </summary>
        public static void SaveControlStream(RecordingBuffer recBuffer)
        {
            if (Mode != ModeEnum.Diag) return;
            if (LogPath == "") return;

            using StreamWriter wr = new StreamWriter(GetFilePath(LogPath, ".cs.txt"));
            int[] buffer = recBuffer.Buffer;
            // Entries are address/data pairs, so an odd word count is rejected.
            if (recBuffer.BufferIndex % 2 != 0) throw new InternalApplicationException("Invalid recording buffer size.");
            wr.WriteLine("--- CS Log (disassembled buffer) : format version 1.0");
            wr.WriteLine(LOG_HEADER);
            bool isSlave = false;
            string model = "";
            IRegister[] regs = GetModuleRegisters(mMasterModule, AddressSpace.PxiBar0);

            for (int i = 0; i < (recBuffer.BufferIndex + 1) / 2; i++)
            {
                int orgAddr = buffer[i * 2];
                int data = buffer[i * 2 + 1];
                // Decoding example: raw 0x8002001A sets both tested bits, so PF=1 and Stall=1.
                // Shifting left by 2 gives 0x00080068, which is masked to byte offset 0x68. The PF
                // bit is shifted out of the masked range.
                bool pf = (orgAddr & 0x20000) != 0;
                bool stall = ((uint)orgAddr & 0x80000000) != 0;
                int addr = (orgAddr << 2) & 0x1ffff;
                // The data of a forwarding-register write is compared with each slave driver's
                // InternalBAR in creation order. The first match switches the name lookup to that
                // module and space and logs a "--- To:" line. If nothing matches, the current
                // target is kept.
                if (addr == mCsParams.CsFwrdAddrReg.Offset)
                {
                    bool success = false;
                    for (int slaveId = 0; slaveId < mSlaveDrivers.Count; slaveId++)
                    {
                        var slave = mSlaveDrivers[slaveId];
                        for (int regId = 0; regId < slave.Underlier.Length; regId++)
                        {
                            var reg = slave.Underlier[regId];
                            if (data == reg.InternalBAR)
                            {
                                model = ((IInstrument)slave.RecordDriver.mModule).ModelNumber;
                                wr.WriteLine("--- To:" + model + " " + reg.AddressSpace);
                                isSlave = true;
                                regs = GetModuleRegisters(slave.RecordDriver.mModule, reg.AddressSpace);
                                success = true;
                                break;
                            }
                        }
                        if (success) break;
                    }
                }
                else
                {
                    // A write without the PF bit, made while a slave is selected, returns the
                    // target to the master's PxiBar0. Writes with the PF bit stay with the slave.
                    if (isSlave && !pf)
                    {
                        model = ((IInstrument)mMasterModule).ModelNumber;
                        wr.WriteLine("--- To:" + model + " PxiBar0");
                        isSlave = false;
                        regs = GetModuleRegisters(mMasterModule, AddressSpace.PxiBar0);
                    }
                }
                // Linear search by offset in the current target's register list; the name is empty
                // when no register matches.
                string name = "";
                if (regs != null)
                {
                    for (int j = 0; j < regs.Length; j++)
                    {
                        if (regs[j].Offset == addr)
                        {
                            name = regs[j].NameBase;
                            break;
                        }
                    }
                }
                wr.WriteLine(i.ToString().PadLeft(4, '0') + "    0x" + addr.ToString("X8") + "  " + (pf ? "1 " : "0 ") + (stall ? "1 " : "0 ") + "   0x" + orgAddr.ToString("X8") + "    0x" + data.ToString("X8") + "   " + name);
            }
            wr.Close();
        }
        /// <summary>
        /// Uses the same decoding and target tracking as SaveControlStream, but returns the raw
        /// pairs that Purge keeps. model starts empty, so writes before any forwarding write are
        /// checked against an empty model and purged. Forwarding-register writes are themselves
        /// checked against the model they select. Unlike SaveControlStream, an odd word count is
        /// not rejected here.
        /// </summary>
        public static int[] FilterControlStream(RecordingBuffer recBuffer)
        {
            List<int> filtered = new List<int>();
            int[] buffer = recBuffer.Buffer;
            bool isSlave = false;
            string model = "";
            for (int i = 0; i < (recBuffer.BufferIndex + 1) / 2; i++)
            {
                int orgAddr = buffer[i * 2];
                int data = buffer[i * 2 + 1];
                // For this single bit, "> 0" gives the same result as "!= 0".
                bool pf = (orgAddr & 0x20000) > 0;
                int addr = (orgAddr << 2) & 0x1ffff;
                if (addr == mCsParams.CsFwrdAddrReg.Offset)
                {
                    bool success = false;
                    for (int slaveId = 0; slaveId < mSlaveDrivers.Count; slaveId++)
                    {
                        var slave = mSlaveDrivers[slaveId];
                        for (int regId = 0; regId < slave.Underlier.Length; regId++)
                        {
                            var reg = slave.Underlier[regId];
                            if (data == reg.InternalBAR)
                            {
                                model = ((IInstrument)slave.RecordDriver.mModule).ModelNumber;
                                isSlave = true;
                                success = true;
                                break;
                            }
                        }
                        if (success) break;
                    }
                }
                else
                {
                    if (isSlave && !pf)
                    {
                        model = ((IInstrument)mMasterModule).ModelNumber;
                        isSlave = false;
                    }
                }

                if (!Purge(model, addr, data))
                {
                    filtered.Add(orgAddr);
                    filtered.Add(data);
                }
            }
            return filtered.ToArray();
        }
        /// <summary>
        /// addr is the decoded byte offset, not the raw recorded word. Only M9312A offsets 768..796
        /// survive; every other write, from any model, is purged.
        /// </summary>
        private static bool Purge(string model, int addr, int value)
        {
            bool purge = false;
            if (model == "M9312A")
            {
                if (addr == 0)
                {
                    purge = true; // CmdInterrupt
                }
                else if (addr == 4)
                {
                    purge = true; // StatInterruptMaskSet
                }
                else if (addr == 52)
                {
                    purge = true; // ILC WaitForTrigger 
                }
                else if (addr == 120)
                {
                    purge = true;
                }
                else if (addr == 124)
                {
                    purge = true;
                }
                else if (addr == 548)
                {
                    purge = true;
                }
                else if (768 <= addr && addr <= 796)
                {
                    purge = false; // Levels
                }
                else
                {
                    purge = true;
                }
            }
            else if (model == "M9303A")
            {
                purge = true;
            }
            else
            {
                purge = true;
            }
            return purge;
        }

        /// <summary>
        /// A bare file name is placed under the user's Personal folder; any path with a directory
        /// part is used as given. The "u" timestamp is appended directly with no separator, after
        /// colons become underscores and the trailing Z is removed. For example, "CSLog" becomes
        /// the Personal folder joined with "CSLog" followed by "yyyy-MM-dd HH_mm_ss" and ext. A
        /// file with the same name from the same second is deleted first.
        /// </summary>
        private static string GetFilePath(string path, string ext)
        {
            string dir;
            if (Path.GetFileName(path) == path)
            {
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), path);
            }
            else
            {
                dir = path;
            }
            var now = DateTime.Now.ToString("u");
            now = now.Replace(':', '_');
            now = now.Replace("Z", "");
            var path2 = dir + now + ext;
            if (File.Exists(path2))
            {
                File.Delete(path2);
            }
            return path2;
        }

        #endregion

        #region ICoreModule
        public static ILogger Logger
        {
            get
            {
                return mLogger;
            }
        }

        public static ModifiedRecordingMasterDriver MasterRecordingDriver
        {
            get
            {
                return mMasterDriver;
            }
        }

        /// <summary>
        /// Returns null until CreateMasterDriver has set a master module.
        /// </summary>
        public static IRecordingControl RecordingControl
        {
            get
            {
                if (mMasterModule == null) return null;
                return mMasterModule.RecordingControl;
            }
        }
        /// <summary>
        /// In Immediate mode, this writes the stream-enable field directly. Enabling also logs a
        /// remark, sets forward-enable through the master driver and resets mLastForwardingAddr, so
        /// the next EnableForwarding always writes. In any other mode, only enabling has an effect,
        /// and it only sets the field's Value.
        /// </summary>
        public static void EnableStreaming(bool enable)
        {
            if (Mode == ModeEnum.Immediate)
            {
                mCsParams.EnableStreamBF.Write(enable ? 1 : 0);
                if (enable)
                {
                    AddLogEntry(string.Format("--- Control streaming is enabled in Immediate mode. PxiBar{0} is used for subsequent writes.", Bar));
                    mCsParams.EnableForwardBF.Write(mMasterDriver, 1);
                    mLastForwardingAddr = FORWARDING_OFF; // Forward to "None" at the beginning
                }
                else
                {
                    AddLogEntry("--- Control streaming is disabled.");
                }
            }
            else
            {
                if (enable)
                {
                    mCsParams.EnableStreamBF.Value = 1;
                }
            }
        }
        /// <summary>
        /// Acts only when forced or when addr differs from the last target. A real address is
        /// logged and written to the forwarding register through the master driver. FORWARDING_OFF
        /// only logs the master's model and leaves the register unwritten. The guard is cleared in
        /// finally, so a failed write does not block later calls, but mLastForwardingAddr keeps the
        /// new address.
        /// </summary>
        public static void EnableForwarding(int addr, bool force, string modelNumber)
        {
            if (mIsForwardSettingChanging) return;
            if (force || addr != mLastForwardingAddr)
            {
                try
                {
                    mIsForwardSettingChanging = true;
                    mLastForwardingAddr = addr;
                    if (addr != FORWARDING_OFF)
                    {
                        AddLogEntry("--- To:" + modelNumber);
                        mCsParams.CsFwrdAddrReg.Write32(mMasterDriver, addr);
                    }
                    else
                    {
                        AddLogEntry("--- To:" + mMasterModule.ModelNumber);
                    }
                }
                finally
                {
                    mIsForwardSettingChanging = false;
                }
            }
        }

        /// <summary>
        /// Sets the user command bit through the master's InterruptSet common register; this does
        /// nothing without a master.
        /// </summary>
        public static void SendSoftwareTrigger()
        {
            if (mMasterModule != null)
                mMasterModule.CommonReg.GetRegCommon(eCommonReg.InterruptSet).Write32(mCsParams.UserCommandBit);
        }
        
        public static void ClearEvents()
        {
            if (mMasterModule != null)
                mMasterModule.CoreEvents.ClearEvent(-1);
        }
        /// <summary>
        /// Relies on a Timer event arriving after StartTimer(0). The signal is reset first so that
        /// an earlier Set cannot satisfy the wait. The handler is added in the foreground, and the
        /// method waits up to 100 seconds and throws on timeout. The handler is removed in finally
        /// whether or not the wait succeeds.
        /// </summary>
        public static void FlushTimerEvent()
        {
            if (mMasterModule != null)
            {
                try
                {
                    mClearTimerEvent.Reset();
                    AddTimerEventHandler(ClearTimerEvents, false);
                    StartTimer(0);
                    if (!mClearTimerEvent.WaitOne(100 * 1000)) throw new InternalApplicationException("List.Play clear (abort) timer pending events failed.");
                }
                finally
                {
                    RemoveTimerEventHandler(ClearTimerEvents);
                }
            }
        }
        static void ClearTimerEvents(object sender, EventArgs args)
        {
            mClearTimerEvent.Set();
        }
        /// <summary>
        /// Does nothing when no master module is set; RemoveTimerEventHandler follows the same
        /// rule.
        /// </summary>
        public static void AddTimerEventHandler(EventHandler handler, bool serviceInBackground)
        {
            if (mMasterModule != null)
                mMasterModule.CoreEvents.AddHandler((int)eCoreEvents.Timer, handler, serviceInBackground);
        }
        public static void RemoveTimerEventHandler(EventHandler handler)
        {
            if (mMasterModule != null)
                mMasterModule.CoreEvents.RemoveHandler((int)eCoreEvents.Timer, handler);
        }

        /// <summary>
        /// To ensure sequence abort recovery. Stops Trigger Timeout Timer if it's ever started.
        /// </summary>
        public static void StopTriggerTimeoutTimer()
        {
            // Clears & disables Tim1 event
            // Stops Tim1 (in case it's ongoing for some reason)
            var regCommon = mMasterModule.CommonReg;
            ((Reg32Enumerable)regCommon.InterruptMaskClr).Write(mMasterModule.ActiveDriver, (int)StatusBitType.Timer1);
            StartTimer(0);  // Stop

            // Recover from possible sub-microsecond-width Tim1 event
            RecordingControl.Wait(500e-9);
            ((Reg32Enumerable)regCommon.Event).Write(mMasterModule.ActiveDriver, (int)StatusBitType.Timer1);
            RecordingControl.Wait(100e-9);
            ((Reg32Enumerable)regCommon.InterruptMaskSet).Write(mMasterModule.ActiveDriver, (int)StatusBitType.Timer1);
        }

        /// <summary>
        /// trigIndex -1 means no trigger. Otherwise, it indexes mCsParams.TrigEventBits. The
        /// alternate user bit, when defined, and the trigger's bit are cleared before waiting, so
        /// only an event that arrives afterwards ends the wait.
        /// </summary>
        public static void WaitForExternalTrigger(int trigIndex, int timeout)
        {
            if (trigIndex == -1)
            {
                return; // No-op
            }

            if (mCsParams.AltUserEventBit != -1)
            {
                mMasterModule.CoreEvents.ClearEvent(mCsParams.AltUserEventBit);
            }

            int bit = mCsParams.TrigEventBits[trigIndex];
            mMasterModule.CoreEvents.ClearEvent(bit);
            ICoreWaitObject obj = new CoreWaitObject(bit, true);
            RecordingControl.WaitForEvent(obj, timeout);
        }

        /// <summary>
        /// Waits on the user event bit with a timeout argument of 0; does nothing without a master.
        /// </summary>
        public static void WaitForSoftwareTrigger()
        {
            if (mMasterModule != null)
            {
                ICoreWaitObject obj = new CoreWaitObject(mCsParams.UserEventBit, true);
                RecordingControl.WaitForEvent(obj, 0);
            }
        }
        /// <summary>
        /// Clears the user event bit, and also the alternate bit when it is not -1.
        /// </summary>
        public static void ClearSoftwareTrigger()
        {
            if (mMasterModule != null)
            {
                mMasterModule.CoreEvents.ClearEvent(mCsParams.UserEventBit);
                if (mCsParams.AltUserEventBit != -1)
                {
                    mMasterModule.CoreEvents.ClearEvent(mCsParams.AltUserEventBit);
                }
            }
        }
        /// <summary>
        /// A null target means every registered module. Otherwise, only the module equal to target
        /// is affected. Each module's events are disabled, and the method then waits up to 100 for
        /// them to go idle.
        /// </summary>
        public static void DisableEvents(ICoreModule target = null)
        {
            mLogger.LogAppend(new LoggingEvent(LogLevel.Info, "--- Disabling events."));
            foreach (var module in mModules)
            {
                if (target == null || target == module)
                {
                    ICoreEvents events = module.CoreEvents;
                    if (events != null)
                    {
                        events.DisableAllEvents();
                        events.WaitForIdle(100);
                    }
                }
            }
        }
        /// <summary>
        /// Re-enables only the events each module has subscribed, for the same target selection as
        /// DisableEvents.
        /// </summary>
        public static void EnableEvents(ICoreModule target = null)
        {
            mLogger.LogAppend(new LoggingEvent(LogLevel.Info, "--- Enabling events."));
            foreach (var module in mModules)
            {
                if (target == null || target == module)
                {
                    ICoreEvents events = module.CoreEvents;
                    if (events != null)
                    {
                        events.EnableSubscribedEvents();
                    }
                }
            }
        }
        /// <summary>
        /// this is for immediate mode!
        /// </summary>
        /// <param name="sec"></param>
        public static void StartTimer(double sec)
        {
            // Does nothing when the master module is not a CommonModule.
            var module = mMasterModule as CommonModule;
            if (module != null)
            {
                module.StartTimer(sec);
            }
        }
        public static ICoreModule MasterModule
        {
            get { return mMasterModule; }
        }
        /// <summary>
        /// When mCsParams.PaddingNeeded is set, dummyData is recorded as the current step 256
        /// times; otherwise nothing is recorded.
        /// </summary>
        public static void AddNops(IRecordingControl control, int dummyData)
        {
            if (mCsParams.PaddingNeeded)
            {
                for (int i = 0; i < 256; i++)
                {
                    control.RecordCurrentStep(dummyData);
                }
            }
        }

        /// <summary>
        /// Resets all module and slave state; it must run before CreateSlaveDriver, SetValue or
        /// Play. Bar is set after mSessions so the immediate driver is built for PxiBar2, and
        /// rebuilt for a new master's sessions even when Bar is already 2.
        /// </summary>
        public static RecordingMasterDriver CreateMasterDriver(ICoreModule module, CsParams csParams)
        {
            mCsParams = csParams;
            mSlaveDrivers.Clear();
            mModules.Clear();
            mModules.Add(module);
            mMasterModule = module;
            mSessions = mMasterModule.RegDriver.Sessions;
            mBar = -1;
            Bar = 2;
            mMasterDriver = new ModifiedRecordingMasterDriver(mMasterModule.RegDriver, AddressSpace, csParams);
            return mMasterDriver;
        }
        /// <summary>
        /// Adding the module makes the dump and event helpers include it. Storing its drivers lets
        /// the decoders recognise forwarding writes to it, with earlier slaves matched first.
        /// </summary>
        public static IRecordingDriver CreateSlaveDriver(ICoreModule module, ISession[] sessions, IRegDriver[] drivers, IRecordingDriver masterRegDriver)
        {
            mModules.Add(module);
            var slaveDriver = new ModifiedRecordingSlaveDriver(module, sessions, drivers, masterRegDriver);
            mSlaveDrivers.Add(new SlaveDriver(slaveDriver, drivers));
            return slaveDriver;
        }

        #endregion

        #endregion
    }
}
