using System.Runtime.InteropServices;

using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Event;
using Keysight.ModularInstruments.Core.EventReg;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Recording;
using Keysight.ModularInstruments.Core.Utility;

using Keysight.ModularInstruments.Common.IO;
using System;
using System.Threading;



namespace Keysight.ModularInstruments.M9xxxSupport
{
    /// <summary>
    /// RecordingMasterDriver that can write to both Control Stream and the Platform directly based upon
    /// whether the instrument is in Immediate or CS mode.
    ///  </summary>
    [ComVisible(true)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class ModifiedRecordingMasterDriver : RecordingMasterDriver
    {
        /// <summary>
        /// Platform register driver passed in by the caller; in Immediate mode reads, timeouts and
        /// some array writes go to it directly instead of through the base recording path.
        /// </summary>
        private readonly IRegDriver mDefaultDriver;            // platform driver
        private readonly AddressSpace mBar;            // BarZeroAddress of control stream peer (used alot!)
        /// <summary>
        /// Maximum number of 32-bit words sent to the hardware FIFO in one chunk. A value of -1
        /// makes SendControlBuffer fall back to the base class transfer.
        /// </summary>
        private int mFifoSize;

        /// <summary>
        /// Reports how many words the hardware FIFO can take right now. WriteArray reads it before
        /// the first chunk and after every chunk.
        /// </summary>
        private IRegister mFifoStateReg;

        // Peer forwarding address used as Register offset when enabling peer forwarding
        private const int ARB_EMBEDDED_CONTROL_PEER_FORWARDING_ADDRESS = -1;

        #region Constructor
        /// <summary>
        /// Create the ControlStreamMasterRegisterDriver for non-Recording drivers
        /// </summary>
        /// <param name="regDriver">Driver(or driver selector) for the PCIe endpoint (endpoint associated with the CSE modules)</param>
        /// <param name="controlStreamBarAddress">BarZeroAddress of control stream peer (used alot!)</param>
        /// <param name="csp"> ControlStreamSupport.CsParams that represent all the registers used in Recording Drivers.</param>
        public ModifiedRecordingMasterDriver(
            IRegDriver regDriver,
            AddressSpace controlStreamBarAddress,
            CsParams csp)
            : base(regDriver.Sessions, 
                   regDriver,    // platform driver
                   controlStreamBarAddress, 
                   csp.CsResumeReg, 
                   csp.EventReg, 
                   csp.CsTimerReg, 
                   csp.CsStatusReg,   
                   csp.TimeoutTimerReg, 
                   csp.TimeoutMaskBit,  
                   csp.CsProgressReg, 
                   csp.CsFwrdAddrReg.Offset,
                   ARB_EMBEDDED_CONTROL_PEER_FORWARDING_ADDRESS)
        {
            // Kept alongside the copy given to the base class so that Immediate mode can bypass
            // the recording logic and call the platform driver directly.
            mDefaultDriver = regDriver;   
            mBar = controlStreamBarAddress;

            // Copied once at construction, so later changes to the CsParams instance do not affect
            // this driver.
            mFifoSize = csp.FifoSize;
            mFifoStateReg = csp.CsFifoStateReg;
        }
        #endregion

        #region CS support

        /// <summary>
        /// Overridden to enable streaming
        /// </summary>
        public override bool Record
        {
            get { return base.Record; }
            // The base flag is set before streaming is switched, so streaming always follows the
            // recording state, both when it is turned on and when it is turned off.
            set
            {
                base.Record = value;
                ControlStreamSupport.EnableStreaming(value);
            }
        }
        #endregion


        // are we in CS mode or using the vanilla Keysight.ModularInstruments.Core code.
        private bool IsImmediate
        {
            // Every override below branches on this, so the mode is read again on each call and
            // may change between two calls on the same driver.
            get { return ControlStreamSupport.Mode == ControlStreamSupport.ModeEnum.Immediate; }
        }

        private AddressSpace Bar
        {
            // Read from ControlStreamSupport on each access rather than from mBar, so Immediate
            // writes go to whatever address space that support currently selects.
            get {return ControlStreamSupport.AddressSpace; }
        }
 
        private IRegDriver ImmDriver
        {
            get { return ControlStreamSupport.ImmediateRegDriver; }
        }


        #region register driver methods
        /// <summary>
        /// Sets the timeout of the register driver
        /// </summary>
        /// <param name="timeout">timeout value in milliseconds. -1 sets the timeout to default value</param>
        public void SetTimeout(int timeout)
        {
            // Any other value, including 0 and negative values other than -1, is passed to the
            // platform driver as given.
            if( timeout == -1 )
                mDefaultDriver.VisaTimeOutDefault(mBar);
            else
                mDefaultDriver.VisaTimeOut(mBar, timeout);
        }

        /// <summary>
        /// Write an address and value without using control stream.
        /// </summary>
        /// <param name="addr">address to write</param>
        /// <param name="value">value to write</param>
        public void DirectWrite(int addr, int value)
        {
            // Outside Immediate mode the call does nothing: nothing is written, logged or
            // recorded.
            if( IsImmediate )
            {
                // The -1 entries mark this as a raw write with no register offset, action or stall
                // information; addr is used as given, with no shift or mask.
                ControlStreamSupport.AddLogEntry(-1, -1, -1, addr, value);
                int[] data = new int[2] { addr, value };
                ImmDriver.FifoWrite(Bar, data); // note: we don't use addrspace.CS here because we did useImmediateRegDriver
                // The same address/value pair sent to the FIFO is also appended to the recording
                // buffer, so the recorded stream matches what the hardware received.
                RecordingBuffer.AppendData(data[0]);
                RecordingBuffer.AppendData(data[1]);
            }
        }

        /// <summary>
        /// Modify the address which embeds the stall value and the peer forwarding.
        /// </summary>
        /// <param name="barOffset"></param>
        /// <returns></returns>
        private int ModifyAddress(int barOffset)
        {
            // Forwarding is set to the master's own forwarding address before every immediate
            // write, so a write that follows a slave write is not sent to the slave's peer.
            ControlStreamSupport.EnableForwarding(ARB_EMBEDDED_CONTROL_PEER_FORWARDING_ADDRESS, false, "");
            // The byte offset becomes a word address limited to 17 bits, for example 0x1000 >> 2 =
            // 0x400. Bits above the mask can only come from mStall.
            int addr = (barOffset>>2)& 0x1FFFF;
            if( mStall != 0 ) addr |= mStall;
            return addr;
        }
       
        /// <summary>
        /// Write a 64-bit value to the specified address.
        /// 
        /// </summary>
        /// <param name="barOffset">bar + offset register address</param>
        /// <param name="value">implicit 64-bit register value</param>
        public override void RegWrite(int barOffset, long value)
        {
            // In Immediate mode a 64-bit value is sent as two 32-bit writes: the low word at
            // barOffset, then the high word at barOffset + 4. Each one goes through the int
            // overload and is logged and recorded separately.
            if (IsImmediate)
            {
                RegWrite(barOffset, (int)value);
                RegWrite(barOffset + 4, (int)(value >> 32));
            }
            else base.RegWrite(barOffset, value);
        }

        /// <summary>
        /// Writes value to register using CS.
        /// 
        /// If not in CS, then use regular value.
        /// </summary>
        /// <param name="barOffset"></param>
        /// <param name="value"></param>
        public override void RegWrite(int barOffset, int value)
        {
            if (IsImmediate)
            {
                // The address is built before the log entry is added, because ModifyAddress also
                // resets forwarding.
                int address = ModifyAddress(barOffset);
                int action  = 0;
                // The log records the stall only as a flag (0 or 1). The full stall bits are
                // already folded into address.
                int stall   = mStall == 0 ? 0 : 1;
                ControlStreamSupport.AddLogEntry(barOffset, action, stall, address, value);
                int[] data = new int[2] { address, value };
                ImmDriver.FifoWrite(Bar, data);
                RecordingBuffer.AppendData(data[0]);
                RecordingBuffer.AppendData(data[1]);
            }
            else base.RegWrite(barOffset, value);
        }

        /// <summary>
        /// Write a register in the FCTB (not recorded to CS).
        /// </summary>
        /// <param name="space">Address space</param>
        /// <param name="barOffset">Offset in FCTB</param>
        /// <param name="value">Value to write to the register</param>
        public override void RegWrite(AddressSpace space, int barOffset, int value)
        {
            // In Immediate mode the space argument is ignored and the write is sent through this
            // class's default-bar overload.
            if (IsImmediate) RegWrite(barOffset,value);
            else base.RegWrite(space, barOffset, value);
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
                // The halves are written low word first, which matches the default-bar 64-bit
                // overload.
                RegWrite(space, barOffset, (int)value);
                RegWrite(space, barOffset + 4, (int)(value >> 32));
            }
            else base.RegWrite(space, barOffset, value);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="bar">The address space where the register resides</param>
        /// <param name="barOffset">The offset from the base address of the bar as defined by the PCI configuration</param>
        /// <param name="data32">Source array to write data to</param>
        /// <param name="length">Number of 32bit elements of the data[] array to be written</param>
        public override void ArrayWrite(AddressSpace bar, int barOffset, int[] data32, int length)
        {
            // Immediate mode supports only single register writes and the 3-argument int
            // ArrayWrite. Every other array and FIFO transfer in this class throws in that mode.
            if ( IsImmediate) 
                throw new InternalApplicationException("ArrayWrite not implemented.");
            else 
                base.ArrayWrite(bar, barOffset, data32, length);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="bar">The address space where the register resides</param>
        /// <param name="barOffset">The offset from the base address of the bar as defined by the PCI configuration</param>
        /// <param name="data32">Source array to write data to</param>
        /// <param name="length">Number of 32bit elements of the data[] array to be written</param>
        /// <param name="offset">offset into data32 array</param>
        public override void ArrayWrite(AddressSpace bar, int barOffset, int[] data32, int length, int offset)
        {
            if (IsImmediate) 
                throw new InternalApplicationException("ArrayWrite not implemented.");
            else 
                base.ArrayWrite(bar, barOffset, data32, length, offset);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="barOffset">barOffset from the base address of the default bar as defined by the PCI configuration</param>
        /// <param name="data32">Source array to write data to</param>
        public override void ArrayWrite(int barOffset, int[] data32)
        {
            if (IsImmediate) 
                throw new InternalApplicationException("ArrayWrite not implemented.");
            else 
                base.ArrayWrite(barOffset, data32);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="barOffset">barOffset from the base address of the default bar as defined by the PCI configuration</param>
        /// <param name="data32">Source array to write data to</param>
        /// <param name="length">Number of 32bit elements of the data[] array to be written</param>
        /// <param name="offset">offset in 4 bytes (integer) to be added to the register address between successive fifo write accesses</param>
        public override void ArrayWrite(int barOffset, int[] data32, int length, int offset)
        {
            if (IsImmediate) 
                throw new InternalApplicationException("ArrayWrite not implemented.");
            else 
                base.ArrayWrite(barOffset, data32, length, offset);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="barOffset">barOffset from the base address of the default bar as defined by the PCI configuration</param>
        /// <param name="data32">Source array to write data to</param>
        /// <param name="length">Number of 32bit elements of the data[] array to be written</param>
        public override void ArrayWrite(int barOffset, int[] data32, int length)
        {
            // In Immediate mode this goes straight to the platform driver, so the data is neither
            // logged nor appended to the recording buffer.
            if ( IsImmediate ) mDefaultDriver.ArrayWrite(barOffset, data32, length);
            else base.ArrayWrite(barOffset, data32, length);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="barOffset">barOffset from the base address of the default bar as defined by the PCI configuration</param>
        /// <param name="data8">8-bit data to return</param>
        /// <param name="startIndex">zero based index into array data8</param>
        /// <param name="numBytes">the number of bytes to read into data8 starting at (zero based) startIndex</param>
        public override void ArrayRead(int barOffset, ref byte[] data8, int startIndex, int numBytes)
        {
            if(IsImmediate) 
                throw new InternalApplicationException("ArrayRead not implemented.");
            else 
                base.ArrayRead(barOffset, ref data8, startIndex, numBytes);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="bar">the bar that the register lives in</param>
        /// <param name="barOffset">barOffset from the base address of the specified bar as defined by the PCI configuration</param>
        /// <param name="data8">8-bit data to return</param>
        /// <param name="startIndex">zero-based index into array data8</param>
        /// <param name="numBytes">the number of bytes to read into data8 starting at (zero based) startIndex</param>
        public override void ArrayRead(AddressSpace bar, int barOffset, ref byte[] data8, int startIndex, int numBytes)
        {
            if (IsImmediate) 
                throw new InternalApplicationException("ArrayRead not implemented.");
            else 
                base.ArrayRead(bar, barOffset, ref data8, startIndex, numBytes);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="barOffset">barOffset from the base address of the default bar as defined by the PCI configuration</param>
        /// <param name="data32">32-bit data to return</param>
        /// <param name="startIndex">zero-based index into array data32</param>
        /// <param name="num32BitWords">the number of 32-bit elements to read into data32 starting at (zero based) startIndex</param>
        public override void ArrayRead(int barOffset, ref int[] data32, int startIndex, int num32BitWords)
        {
            if (IsImmediate) 
                throw new InternalApplicationException("ArrayRead not implemented.");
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
                throw new InternalApplicationException("ArrayRead32 not implemented.");
            else 
                return base.ArrayRead32(barOffset, num32BitWords);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="bar">Redundant legacy of the old M9500 driver. The bar the register lives in</param>
        /// <param name="barOffset">barOffset from the base address of the default bar as defined by the PCI configuration</param>
        /// <param name="num32BitWords">the number of 32-bit elements to read into the returned array starting at zero</param>
        public override int[] ArrayRead32(AddressSpace bar, int barOffset, int num32BitWords)
        {
            if (IsImmediate) 
                throw new InternalApplicationException("ArrayRead32 not implemented.");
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
                throw new InternalApplicationException("ArrayRead8 not implemented.");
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
                throw new InternalApplicationException("ArrayRead8 not implemented.");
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
                throw new InternalApplicationException("ReadFifo not implemented.");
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
                throw new InternalApplicationException("ReadFifo not implemented.");
            else 
                base.ReadFifo(bar, barOffset, length, data, offset);
        }

        #region RegRead
        /// <summary>
        /// Read from any register in the supplied BAR space
        /// </summary>
        /// <param name="barOffset">The byte offset from the base address of the specified BAR $address</param>
        /// <returns>A 32 bit value returned by the read</returns>
        public override int RegRead(int barOffset)
        {
            // In Immediate mode reads always go to the platform driver and never to a recorded
            // stream.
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
            if (IsImmediate) 
                return mDefaultDriver.RegRead64(barOffset);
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
            if (IsImmediate) 
                return mDefaultDriver.RegRead(space, barOffset);
            return base.RegRead(space, barOffset);
        }

        /// <summary>
        /// Read from any 64-bit register in the supplied BAR space
        /// </summary>
        /// <param name="barOffset">The byte offset from the base address of the 64 bit register to be read</param>
        /// <param name="space">The BAR Space that barOffset refers to</param>
        /// <returns>A 64 bit value returned by the read</returns>
        public override long RegRead64(AddressSpace space, int barOffset)
        {
            if (IsImmediate) 
                return mDefaultDriver.RegRead64(space, barOffset);
            return base.RegRead64(space, barOffset);
        }

        #endregion

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="bar">The bar that the register lives in</param>
        /// <param name="barOffset">barOffset from the base address of the specified bar as defined by the PCI configuration</param>
        /// <param name="length">The number of 32 bit variables to read from the FIFO</param>
        /// <param name="data">The 32-bit width FIFO data that was read from the module</param>
        /// <param name="offset">offset into the data byte array to start returning data</param>
        public override void ReadFifo(AddressSpace bar, int barOffset, int length, byte[] data, int offset)
        {
            if (IsImmediate) 
                throw new InternalApplicationException("ReadFifo not implemented.");
            else 
                base.ReadFifo(bar, barOffset, length, data, offset);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="regArray"></param>
        public override void RegRefresh(IRegister[] regArray)
        {
            if ( IsImmediate) mDefaultDriver.RegRefresh(regArray);
            else              base.RegRefresh(regArray);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="regArray"></param>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        public override void RegRefresh(IRegister[] regArray, int startIndex, int endIndex)
        {
            if (IsImmediate) mDefaultDriver.RegRefresh(regArray, startIndex, endIndex);
            else             base.RegRefresh(regArray, startIndex, endIndex);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="barOffset"></param>
        /// <param name="data8"></param>
        public override void ArrayWrite(int barOffset, byte[] data8)
        {
            if (IsImmediate) 
                throw new InternalApplicationException("ArrayWrite not implemented.");
            else 
                base.ArrayWrite(barOffset, data8);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="barOffset"></param>
        /// <param name="data8"></param>
        /// <param name="startByte"></param>
        /// <param name="numBytes"></param>
        public override void ArrayWrite(int barOffset, byte[] data8, int startByte, int numBytes)
        {
            if (IsImmediate) 
                throw new InternalApplicationException("ArrayWrite not implemented.");
            else 
                base.ArrayWrite(barOffset, data8, startByte, numBytes);
        }

        /// <summary>
        /// Doesn't use CS addresses only the raw Bar address
        /// </summary>
        /// <param name="bar"></param>
        /// <param name="barOffset"></param>
        /// <param name="data8"></param>
        /// <param name="startByte"></param>
        /// <param name="numBytes"></param>
        public override void ArrayWrite(AddressSpace bar, int barOffset, byte[] data8, int startByte, int numBytes)
        {
            if (IsImmediate) 
                throw new InternalApplicationException("ArrayWrite not implemented.");
            else 
                base.ArrayWrite(bar, barOffset, data8, startByte, numBytes);
        }

        /// <param name="csb">recording buffer for control stream.</param>
        /// <param name="timeout">timeout in milliseconds</param>
        public override void SendControlBuffer(IRecordingBuffer csb, int timeout)
        {
            // A FIFO size of -1 means the base class's own transfer is used. Any other size uses
            // the chunked WriteArray path.
            if (mFifoSize == -1)
            {
                base.SendControlBuffer(csb, timeout);
            }
            else
            {
                // send the control stream via the Register Driver API
                mDefaultDriver.VisaTimeOut(mBar, timeout);
                // The longer timeout applies only for the length of the transfer. The finally
                // block restores the default timeout even if WriteArray throws.
                try
                {
                    WriteArray(csb.Buffer, csb.BufferIndex); // could throw
                }
                finally // if any exceptions thrown, reset timeout anyway
                {
                    mDefaultDriver.VisaTimeOutDefault(mBar);
                }
            }
        }

        /// <summary>
        /// Mimic chunking behavior of base class Keysight.ModularInstruments.Core.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="length"></param>
        public void WriteArray(int[] array, int length)
        {
            // The first chunk is limited to the room the FIFO reports now. The scratch buffer holds
            // the largest chunk, mFifoSize words.
            int fifoStateVal = mFifoStateReg.Read32();

            int[] data = new int[mFifoSize];
            int numWordsToWrite = fifoStateVal; // use all room left

            int index = 0;
            while ( length > index )
            {
                // Each chunk is limited three ways: by the room left in the FIFO, by the words
                // still to send, and by mFifoSize. For example, with 1000 words, room 600 and a
                // FIFO size of 512, the first chunk is 512 words.
                int numWords = Math.Min(numWordsToWrite, length - index);
                numWords = Math.Min(numWords, mFifoSize);
                // BlockCopy counts in bytes, so the word index and the word count are both
                // multiplied by 4.
                Buffer.BlockCopy(array, index*4, data, 0, numWords*4);                
                mDefaultDriver.ArrayWrite(mBar, 0, data, numWords);

                index += numWords;
                
                // After each chunk the loop spins, yielding the thread, until the state register
                // reports the whole FIFO, mFifoSize words, free. The next chunk size then comes
                // from that reading.
                while ((numWordsToWrite = mFifoStateReg.Read32()) < mFifoSize)
                {
                    Thread.Sleep(0);
                }
            }
        }
        #endregion
    }
}
