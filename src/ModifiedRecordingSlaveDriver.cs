using System.Runtime.InteropServices;

using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Event;
using Keysight.ModularInstruments.Core.EventReg;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Recording;
using Keysight.ModularInstruments.Core.Utility;

using Keysight.ModularInstruments.Common.IO;
using System.Collections.Generic;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    /// <summary>
    /// Slave-side recording driver. In Immediate mode it writes straight to the FIFO, forwarding
    /// through the module's peer BAR. In recording mode it can redirect a single call to a
    /// different BAR, looked up from the AddressSpace given.
    /// </summary>
    [ComVisible(true)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class ModifiedRecordingSlaveDriver : RecordingSlaveDriver
    {
        /// <summary>
        /// Maps each AddressSpace of the supplied drivers to its internal BAR. Dictionary.Add
        /// throws if two drivers share the same AddressSpace.
        /// </summary>
        private readonly Dictionary<AddressSpace,int> mBarAddrs = new Dictionary<AddressSpace, int>();
        private readonly IRegDriver mDefaultDriver;
        private const int INVALID_BAR_ADDR = -1;
        /// <summary>
        /// Holds INVALID_BAR_ADDR except while an AddressSpace overload is running. Those overloads
        /// set it just before calling the base class and reset it just after.
        /// </summary>
        private int mAltPeerForwardedModulesBAR = INVALID_BAR_ADDR;  // used to covert any SGT bar[n] pairs to Keysight.ModularInstruments.Core

        internal readonly ICoreModule mModule;

        public ModifiedRecordingSlaveDriver(ICoreModule module, ISession[] sessions, IRegDriver[] drivers, IRecordingDriver masterRegDriver)
            : base(sessions, drivers[0].AddressSpace, drivers[0].InternalBAR, 2, masterRegDriver)
        {
            mBarAddrs.Clear();
            foreach (var d in drivers)
                mBarAddrs.Add(d.AddressSpace, d.InternalBAR); 

            mModule = module;
            mDefaultDriver = module.RegDriver;
        }
      
        // are we in CS mode or using the vanilla Keysight.ModularInstruments.Core code.
        private bool IsImmediate
        {
            get { return ControlStreamSupport.Mode == ControlStreamSupport.ModeEnum.Immediate; }
        }

        private AddressSpace Bar
        {
            get { return ControlStreamSupport.AddressSpace; }
        }
 
        private IRegDriver ImmDriver
        {
            get { return ControlStreamSupport.ImmediateRegDriver; }
        }

        #region private methods
        private int ModifyAddress(int barOffset)
        {
            // Forwarding target, in order of priority: a simulated module uses its UniqueId;
            // otherwise the temporary alternate BAR if one is set; otherwise the module's own
            // peer-forwarded BAR.
            int ipPeerForwardedModulesBAR = ((IInstrument)mModule).IsSimulated 
                                      ? ((IInstrument)mModule).UniqueId
                                      : mAltPeerForwardedModulesBAR == INVALID_BAR_ADDR 
                                            ? mPeerForwardedModulesBAR 
                                            : mAltPeerForwardedModulesBAR;
            ControlStreamSupport.EnableForwarding(ipPeerForwardedModulesBAR, false, ((IInstrument)mModule).ModelNumber);
            // Bit 17 marks the write as forwarded to a slave. The word address below it is limited
            // to 17 bits, for example 0x1000 gives (1 << 17) | 0x400.
            return (1 << 17) | ((barOffset >> 2) & 0x1FFFF);
        } 
        #endregion

        #region RegWrite
        /// <summary>
        /// Write a 64-bit value to the specified address.
        /// 
        /// </summary>
        /// <param name="barOffset">bar + offset register address</param>
        /// <param name="value">implicit 64-bit register value</param>
        public override void RegWrite(int barOffset, long value)
        {
            if (IsImmediate)
            {
                RegWrite(barOffset, (int)value);
                RegWrite(barOffset + 4, (int)(value >> 32));
            }
            else base.RegWrite(barOffset, value);
        }

        /// <summary>
        /// Writes a 32-bit value onto the instrument
        /// </summary>
        /// <param name="barOffset">Bar Offset</param>
        /// <param name="value">value to write</param>
        public override void RegWrite(int barOffset, int value)
        {
            if (IsImmediate)
            {
                int address = ModifyAddress(barOffset);
                // Slave writes are logged with action 1 and stall 0. Unlike the master, no stall
                // bits are added to the address.
                ControlStreamSupport.AddLogEntry(barOffset, 1, 0, address, value);
                int[] data = new int[2] { address, value };
                ImmDriver.FifoWrite(Bar, data);  // note: we don't use addrspace.CS here because we did useImmediateRegDriver
                RecordingBuffer.AppendData(data[0]);
                RecordingBuffer.AppendData(data[1]);
            }
            else base.RegWrite(barOffset, value);
        }

        public override void RegWrite(AddressSpace space, int barOffset, int value)
        {
            if(IsImmediate)
            {
                // In Immediate mode the space argument is ignored, so the write always goes
                // through this module's default forwarding.
                RegWrite(barOffset, value);
            }
            else
            {
                int altBarAddr;
                if (mBarAddrs.TryGetValue(space, out altBarAddr))
                {
                    // The alternate BAR is reset even when the base call throws.
                    mAltPeerForwardedModulesBAR = altBarAddr;
                    try
                    {
                        base.RegWrite(space, barOffset, value);
                    }
                    finally
                    {
                        mAltPeerForwardedModulesBAR = INVALID_BAR_ADDR;
                    }
                }
                else
                {
                    // In recording mode a space not in mBarAddrs is rejected. It is not silently
                    // written to the default bar.
                    throw new InternalApplicationException("Wrong bar is specified in RegWrite: " + space);
                }
            }
        }

        /// <summary>
        /// Write a 64-bit register in the FCTB
        /// </summary>
        /// <param name="space">Address space</param>
        /// <param name="barOffset">Offset in FCTB</param>
        /// <param name="value">64-bit value to write to the register</param>
        public override void RegWrite(AddressSpace space, int barOffset, long value)
        {
            if(IsImmediate) 
            {
                // Each half goes back into the AddressSpace int overload, which in Immediate mode
                // ignores the space argument.
                RegWrite(space, barOffset, (int)value);
                RegWrite(space, barOffset + 4, (int)(value >> 32));
            }
            else 
            {
                int altBarAddr;
                if (mBarAddrs.TryGetValue(space, out altBarAddr))
                {
                    mAltPeerForwardedModulesBAR = altBarAddr;
                    try
                    {
                        base.RegWrite(space, barOffset, value);
                    }
                    finally
                    {
                        mAltPeerForwardedModulesBAR = INVALID_BAR_ADDR;
                    }
                }
                else
                {
                    throw new InternalApplicationException("Wrong bar is specified in RegWrite: " + space);
                }
            }
        }
        #endregion

        public override void ArrayWrite(AddressSpace bar, int barOffset, int[] data32, int length)
        {
            if ( IsImmediate) 
                throw new InternalApplicationException("ArrayWrite not implemented.");
            else 
            {
                int altBarAddr;
                if (mBarAddrs.TryGetValue(bar, out altBarAddr))
                {
                    mAltPeerForwardedModulesBAR = altBarAddr;
                    try
                    {
                        base.ArrayWrite(bar, barOffset, data32, length);
                    }
                    finally
                    {
                        mAltPeerForwardedModulesBAR = INVALID_BAR_ADDR;
                    }
                }
                else
                {
                    throw new InternalApplicationException("Wrong bar is specified in RegWrite: " + bar);
                }
            }
        }

        public override void ArrayWrite(AddressSpace bar, int barOffset, int[] data32, int length, int offset)
        {
            if (IsImmediate) 
                throw new InternalApplicationException("ArrayWrite not implemented.");
            else
            {
                int altBarAddr;
                if (mBarAddrs.TryGetValue(bar, out altBarAddr))
                {
                    mAltPeerForwardedModulesBAR = altBarAddr;
                    try
                    {
                        base.ArrayWrite(bar, barOffset, data32, length, offset);
                    }
                    finally
                    {
                        mAltPeerForwardedModulesBAR = INVALID_BAR_ADDR;
                    }
                }
                else
                {
                    throw new InternalApplicationException("Wrong bar is specified in RegWrite: " + bar);
                }
            }
        }

        public override void ArrayWrite(int barOffset, int[] data32)
        {
            if (IsImmediate) 
                throw new InternalApplicationException("ArrayWrite not implemented.");
            else 
                base.ArrayWrite(barOffset, data32);
        }

        public override void ArrayWrite(int barOffset, int[] data32, int length, int offset)
        {
            if (IsImmediate) 
                throw new InternalApplicationException("ArrayWrite not implemented.");
            else 
                base.ArrayWrite(barOffset, data32, length, offset);
        }

        public override void ArrayWrite(int barOffset, int[] data32, int length)
        {
            if (IsImmediate) mDefaultDriver.ArrayWrite(barOffset, data32, length);
            else
            {
                // The shared Resource mutex is held while forwarding is enabled and every pair is
                // appended, so no other writer can interleave with this array. The finally block
                // releases it even on failure.
                Resource.WaitOne();
                try
                {
                    EnablePeerForwarding();
                    // Each word is recorded as its own address/data pair at consecutive 4-byte
                    // offsets. For example, barOffset 0x100 with 3 words gives 0x100, 0x104,
                    // 0x108.
                    for (int i = 0; i < length; i++)
                        RecordingBuffer.AppendAddressAndData(barOffset + i * 4, data32[i]);
                }
                finally
                {
                    Resource.ReleaseMutex();
                }
            }
        }

        public override void ArrayRead(AddressSpace bar, int barOffset, ref byte[] data8, int startIndex, int numBytes)
        {
            if (IsImmediate) 
                throw new InternalApplicationException(" ArrayRead not implemented.");
            else 
                base.ArrayRead(bar, barOffset, ref data8, startIndex, numBytes);
        }

        #region RegRead
        public override void ArrayRead(int barOffset, ref int[] data32, int startIndex, int num32BitWords)
        {
            if(IsImmediate) 
                throw new InternalApplicationException(" ArrayRead not implemented.");
            else 
                base.ArrayRead(barOffset, ref data32, startIndex, num32BitWords);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="barOffset">barOffset from the base address of the default bar as defined by the PCI configuration</param>
        /// <param name="num32BitWords">the number of 32-bit elements to read into the returned array starting at zero</param>
        public override int[] ArrayRead32(int barOffset, int num32BitWords)
        {
            if (IsImmediate) 
                throw new InternalApplicationException(" ArrayRead32 not implemented.");
            else 
                return base.ArrayRead32(barOffset, num32BitWords);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="bar">Redundant legacy of the old M9500 driver. The bar the register lives in</param>
        /// <param name="barOffset">barOffset from the base address of the specified bar as defined by the PCI configuration</param>
        /// <param name="num32BitWords">the number of 32-bit elements to read into the returned array starting at zero</param>
        public override int[] ArrayRead32(AddressSpace bar, int barOffset, int num32BitWords)
        {
            if (IsImmediate) 
                throw new InternalApplicationException(" ArrayRead32 not implemented.");
            else 
                return base.ArrayRead32(bar, barOffset, num32BitWords);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="barOffset">barOffset from the base address of the default bar as defined by the PCI configuration</param>
        /// <param name="numBytes">number of bytes to read starting to return starting from zero</param>
        public override byte[] ArrayRead8(int barOffset, int numBytes)
        {
            if (IsImmediate) 
                throw new InternalApplicationException(" ArrayRead8 not implemented.");
            else 
                return base.ArrayRead8(barOffset, numBytes);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="bar">Redundant legacy of the old M9500 driver. The bar the register lives in</param>
        /// <param name="barOffset">barOffset from the base address of the specified bar as defined by the PCI configuration</param>
        /// <param name="numBytes">number of bytes to read starting to return starting from zero</param>
        public override byte[] ArrayRead8(AddressSpace bar, int barOffset, int numBytes)
        {
            if (IsImmediate) 
                throw new InternalApplicationException(" ArrayRead8 not implemented.");
            else 
                return base.ArrayRead8(bar, barOffset, numBytes);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="bar">The bar that the register lives in</param>
        /// <param name="barOffset">barOffset from the base address of the specified bar as defined by the PCI configuration</param>
        /// <param name="length">The number of 32 bit variables to read from the FIFO</param>
        /// <param name="data">The 32-bit width FIFO data that was read from the module</param>
        public override void ReadFifo(AddressSpace bar, int barOffset, int length, int[] data)
        {
            if (IsImmediate) 
                throw new InternalApplicationException(" ReadFifo not implemented.");
            else 
                base.ReadFifo(bar, barOffset, length, data);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="bar">The bar that the register lives in</param>
        /// <param name="barOffset">barOffset from the base address of the specified bar as defined by the PCI configuration</param>
        /// <param name="length">The number of 32 bit variables to read from the FIFO</param>
        /// <param name="data">The 32-bit width FIFO data that was read from the module</param>
        /// <param name="offset">offset into the data array to start returning data</param>
        public override void ReadFifo(AddressSpace bar, int barOffset, int length, int[] data, int offset)
        {
            if (IsImmediate) 
                throw new InternalApplicationException(" ReadFifo not implemented.");
            else 
                base.ReadFifo(bar, barOffset, length, data, offset);
        }

        /// <summary>
        /// Read from any register in the supplied BAR space
        /// </summary>
        /// <param name="barOffset">The byte offset from the base address of the specified BAR $address</param>
        /// <returns>A 32 bit value returned by the read</returns>
        public override int RegRead(int barOffset)
        {
            if (IsImmediate) return mDefaultDriver.RegRead(barOffset);
            return base.RegRead(barOffset);
        }

        /// <summary>
        /// Returns a 64-bit value from any register in the supplied BAR space
        /// </summary>
        /// <param name="barOffset">The byte offset from the base address of the 64bit register to be read</param>
        /// <returns>A 64 bit value returned by the read</returns>
        public override long RegRead64(int barOffset)
        {
            if (IsImmediate) return mDefaultDriver.RegRead64(barOffset);
            return base.RegRead64(barOffset);
        }

        /// <summary>
        /// Read from any register in the supplied BAR space
        /// </summary>
        /// <param name="barOffset">The byte offset from the base address of the specified BAR address.</param>
        /// <param name="space">The BAR Space that barOffset refers to</param>
        /// <returns>A 32 bit value returned by the read</returns>
        public override int RegRead(AddressSpace space, int barOffset)
        {
            if (IsImmediate) return mDefaultDriver.RegRead(space, barOffset);
            return base.RegRead(space, barOffset);
        }

        public override long RegRead64(AddressSpace space, int barOffset)
        {
            if (IsImmediate) return mDefaultDriver.RegRead64(space, barOffset);
            return base.RegRead64(space, barOffset);
        }

        public override void ReadFifo(AddressSpace bar, int barOffset, int length, byte[] data, int offset)
        {
            if (IsImmediate) 
                throw new InternalApplicationException(" ReadFifo not implemented.");
            else 
                base.ReadFifo(bar, barOffset, length, data, offset);
        }
        #endregion

        public override void RegRefresh(IRegister[] regArray)
        {
            if (IsImmediate) mDefaultDriver.RegRefresh(regArray);
            else             base.RegRefresh(regArray);
        }

        public override void RegRefresh(IRegister[] regArray, int startIndex, int endIndex)
        {
            if (IsImmediate) mDefaultDriver.RegRefresh(regArray, startIndex, endIndex);
            else             base.RegRefresh(regArray, startIndex, endIndex);           
        }

        public override void ArrayWrite(int barOffset, byte[] data8)
        {
            if (IsImmediate) 
                throw new InternalApplicationException(" ArrayWrite not implemented.");
            else 
                base.ArrayWrite(barOffset, data8);
        }

        public override void ArrayWrite(int barOffset, byte[] data8, int startByte, int numBytes)
        {
            if (IsImmediate) 
                throw new InternalApplicationException(" ArrayWrite not implemented.");
            else 
                base.ArrayWrite(barOffset, data8, startByte, numBytes);
        }

        public override void ArrayWrite(AddressSpace bar, int barOffset, byte[] data8, int startByte, int numBytes)
        {
            if (IsImmediate) 
                throw new InternalApplicationException(" ArrayWrite not implemented.");
            else
            {
                int altBarAddr;
                if (mBarAddrs.TryGetValue(bar, out altBarAddr))
                {
                    mAltPeerForwardedModulesBAR = altBarAddr;
                    try
                    {
                        base.ArrayWrite(bar, barOffset, data8, startByte, numBytes);
                    }
                    finally
                    {
                        mAltPeerForwardedModulesBAR = INVALID_BAR_ADDR;
                    }
                }
                else
                {
                    throw new InternalApplicationException("Wrong bar is specified in RegWrite: " + bar);
                }
            }
        }

        public override void EnablePeerForwarding()
        {
            // A simulated module ignores the alternate BAR and uses the internal BAR mapped from
            // its model number.
            int barx = mAltPeerForwardedModulesBAR == INVALID_BAR_ADDR ? mPeerForwardedModulesBAR : mAltPeerForwardedModulesBAR;
            if (((IInstrument)mModule).IsSimulated)
                barx = ControlStreamSupport.ModelNumberToInternalBar(((IInstrument)mModule).ModelNumber);
            // 2 matches the value this class passes to the base constructor.
            RecordingBuffer.EnablePeerForwarding(barx, 2);
        }

        /// <summary>
        /// Overridden with no body, so no AddressSpace is ever rejected here. The write overloads
        /// check spaces against mBarAddrs on their own.
        /// </summary>
        protected override void Validate(AddressSpace space)
        {
            // Do nothing for now...
        }
    }
}
