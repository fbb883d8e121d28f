// Stand-in for the instrument maker's I/O layer (not available): a simulated PCIe device behind
// a session, and the register driver that reads and writes it.
using System;
using System.Collections.Generic;
using Keysight.ModularInstruments.Core.Register;

namespace Keysight.ModularInstruments.Common.IO
{
    /// <summary>PCIe base address registers.</summary>
    public enum AddressSpace
    {
        /// <summary>BAR 0.</summary>
        PxiBar0 = 11,
        /// <summary>BAR 1.</summary>
        PxiBar1 = 12,
        /// <summary>BAR 2.</summary>
        PxiBar2 = 13,
        /// <summary>BAR 3.</summary>
        PxiBar3 = 14,
        /// <summary>BAR 4.</summary>
        PxiBar4 = 15,
        /// <summary>BAR 5.</summary>
        PxiBar5 = 16,
    }

    /// <summary>
    /// A connection to a device: here the simulated device itself, holding one register file and
    /// one FIFO per address space, the analog levels of its nodes and the I/O timeout.
    /// </summary>
    public interface ISession
    {
        /// <summary>Reads a 32-bit register.</summary>
        int Read(AddressSpace space, int offset);

        /// <summary>
        /// Writes a 32-bit register; a write-one-to-clear register clears the bits written as 1,
        /// and a write into a FIFO window is appended to that space's FIFO.
        /// </summary>
        void Write(AddressSpace space, int offset, int value);

        /// <summary>Makes a register a status register whose bits are cleared by writing 1.</summary>
        void SetWriteOneToClear(AddressSpace space, int offset);

        /// <summary>Makes the space a FIFO window: every word written into it is appended to its FIFO.</summary>
        void SetFifoWindow(AddressSpace space);

        /// <summary>The words written to the FIFO of the space, oldest first.</summary>
        List<int> Fifo(AddressSpace space);

        /// <summary>Analog level of each named node, in volts or degrees Celsius.</summary>
        Dictionary<string, double> Levels { get; }

        /// <summary>I/O timeout in milliseconds.</summary>
        int Timeout { get; set; }
    }

    /// <summary>
    /// The simulated device.
    /// </summary>
    public class SimulatedSession : ISession
    {
        private readonly Dictionary<Tuple<AddressSpace, int>, int> mRegisters = new Dictionary<Tuple<AddressSpace, int>, int>();
        private readonly HashSet<Tuple<AddressSpace, int>> mWriteOneToClear = new HashSet<Tuple<AddressSpace, int>>();
        private readonly Dictionary<AddressSpace, List<int>> mFifos = new Dictionary<AddressSpace, List<int>>();
        private readonly HashSet<AddressSpace> mFifoWindows = new HashSet<AddressSpace>();
        private readonly Dictionary<string, double> mLevels = new Dictionary<string, double>();

        /// <inheritdoc/>
        public int Read(AddressSpace space, int offset)
        {
            lock (mRegisters)
            {
                int value;
                mRegisters.TryGetValue(Tuple.Create(space, offset), out value);
                return value;
            }
        }

        /// <inheritdoc/>
        public void Write(AddressSpace space, int offset, int value)
        {
            if (mFifoWindows.Contains(space))
            {
                List<int> fifo = Fifo(space);
                lock (fifo) fifo.Add(value);
                return;
            }
            var key = Tuple.Create(space, offset);
            lock (mRegisters)
            {
                mRegisters[key] = mWriteOneToClear.Contains(key) ? Read(space, offset) & ~value : value;
            }
        }

        /// <inheritdoc/>
        public void SetWriteOneToClear(AddressSpace space, int offset)
        {
            lock (mRegisters) mWriteOneToClear.Add(Tuple.Create(space, offset));
        }

        /// <inheritdoc/>
        public void SetFifoWindow(AddressSpace space)
        {
            mFifoWindows.Add(space);
        }

        /// <inheritdoc/>
        public List<int> Fifo(AddressSpace space)
        {
            lock (mFifos)
            {
                List<int> fifo;
                if (!mFifos.TryGetValue(space, out fifo))
                {
                    fifo = new List<int>();
                    mFifos[space] = fifo;
                }
                return fifo;
            }
        }

        /// <inheritdoc/>
        public Dictionary<string, double> Levels
        {
            get { return mLevels; }
        }

        /// <inheritdoc/>
        public int Timeout { get; set; }
    }
}

namespace Keysight.ModularInstruments.Core.Register
{
    using Keysight.ModularInstruments.Common.IO;

    /// <summary>
    /// Reads and writes the registers, arrays and FIFOs of one PCIe endpoint.
    /// </summary>
    public interface IRegDriver
    {
        /// <summary>The sessions of the endpoint.</summary>
        ISession[] Sessions { get; }
        /// <summary>The default address space.</summary>
        AddressSpace AddressSpace { get; }
        /// <summary>Peer-forwarding address of the endpoint.</summary>
        int InternalBAR { get; }
        /// <summary>Reads a register of the default space.</summary>
        int RegRead(int barOffset);
        /// <summary>Reads a register.</summary>
        int RegRead(AddressSpace space, int barOffset);
        /// <summary>Reads a 64-bit register of the default space.</summary>
        long RegRead64(int barOffset);
        /// <summary>Reads a 64-bit register.</summary>
        long RegRead64(AddressSpace space, int barOffset);
        /// <summary>Writes a register of the default space.</summary>
        void RegWrite(int barOffset, int value);
        /// <summary>Writes a 64-bit register of the default space.</summary>
        void RegWrite(int barOffset, long value);
        /// <summary>Writes a register.</summary>
        void RegWrite(AddressSpace space, int barOffset, int value);
        /// <summary>Writes a 64-bit register.</summary>
        void RegWrite(AddressSpace space, int barOffset, long value);
        /// <summary>Writes words at consecutive offsets of the default space.</summary>
        void ArrayWrite(int barOffset, int[] data32, int length);
        /// <summary>Writes words at consecutive offsets.</summary>
        void ArrayWrite(AddressSpace bar, int barOffset, int[] data32, int length);
        /// <summary>Appends words to the FIFO of the space.</summary>
        void FifoWrite(AddressSpace bar, int[] data);
        /// <summary>Reads the registers into their cached values.</summary>
        void RegRefresh(IRegister[] regArray);
        /// <summary>Reads registers startIndex to endIndex into their cached values.</summary>
        void RegRefresh(IRegister[] regArray, int startIndex, int endIndex);
        /// <summary>Sets the I/O timeout in milliseconds.</summary>
        void VisaTimeOut(AddressSpace bar, int timeout);
        /// <summary>Restores the default I/O timeout.</summary>
        void VisaTimeOutDefault(AddressSpace bar);
    }

    /// <summary>
    /// The platform register driver over the simulated device of the first session.
    /// </summary>
    public class PCIeRegDriver : IRegDriver
    {
        /// <summary>The I/O timeout that VisaTimeOutDefault restores, in milliseconds.</summary>
        public const int DefaultTimeout = 2000;

        private readonly ISession mDevice;

        /// <summary>Creates the driver for the space of the sessions' device.</summary>
        public PCIeRegDriver(ISession[] sessions, AddressSpace space)
        {
            Sessions = sessions;
            AddressSpace = space;
            mDevice = sessions[0];
        }

        /// <inheritdoc/>
        public ISession[] Sessions { get; private set; }
        /// <inheritdoc/>
        public AddressSpace AddressSpace { get; private set; }
        /// <inheritdoc/>
        public int InternalBAR { get; set; }

        /// <inheritdoc/>
        public virtual int RegRead(int barOffset) { return RegRead(AddressSpace, barOffset); }
        /// <inheritdoc/>
        public virtual int RegRead(AddressSpace space, int barOffset) { return mDevice.Read(space, barOffset); }
        /// <inheritdoc/>
        public virtual long RegRead64(int barOffset) { return RegRead64(AddressSpace, barOffset); }
        /// <inheritdoc/>
        public virtual long RegRead64(AddressSpace space, int barOffset)
        {
            return (uint)mDevice.Read(space, barOffset) | ((long)mDevice.Read(space, barOffset + 4) << 32);
        }
        /// <inheritdoc/>
        public virtual void RegWrite(int barOffset, int value) { mDevice.Write(AddressSpace, barOffset, value); }
        /// <inheritdoc/>
        public virtual void RegWrite(int barOffset, long value) { RegWrite(AddressSpace, barOffset, value); }
        /// <inheritdoc/>
        public virtual void RegWrite(AddressSpace space, int barOffset, int value) { mDevice.Write(space, barOffset, value); }
        /// <inheritdoc/>
        public virtual void RegWrite(AddressSpace space, int barOffset, long value)
        {
            mDevice.Write(space, barOffset, (int)value);
            mDevice.Write(space, barOffset + 4, (int)(value >> 32));
        }
        /// <summary>Writes words at consecutive offsets of the default space.</summary>
        public virtual void ArrayWrite(int barOffset, int[] data32) { ArrayWrite(AddressSpace, barOffset, data32, data32.Length, 0); }
        /// <inheritdoc/>
        public virtual void ArrayWrite(int barOffset, int[] data32, int length) { ArrayWrite(AddressSpace, barOffset, data32, length, 0); }
        /// <summary>Writes length words from data32[offset] at consecutive offsets of the default space.</summary>
        public virtual void ArrayWrite(int barOffset, int[] data32, int length, int offset) { ArrayWrite(AddressSpace, barOffset, data32, length, offset); }
        /// <inheritdoc/>
        public virtual void ArrayWrite(AddressSpace bar, int barOffset, int[] data32, int length) { ArrayWrite(bar, barOffset, data32, length, 0); }
        /// <summary>Writes length words from data32[offset] at consecutive offsets.</summary>
        public virtual void ArrayWrite(AddressSpace bar, int barOffset, int[] data32, int length, int offset)
        {
            for (int i = 0; i < length; i++)
                mDevice.Write(bar, barOffset + 4 * i, data32[offset + i]);
        }
        /// <summary>Writes bytes at consecutive offsets of the default space.</summary>
        public virtual void ArrayWrite(int barOffset, byte[] data8) { ArrayWrite(AddressSpace, barOffset, data8, 0, data8.Length); }
        /// <summary>Writes numBytes bytes from data8[startByte] at consecutive offsets of the default space.</summary>
        public virtual void ArrayWrite(int barOffset, byte[] data8, int startByte, int numBytes) { ArrayWrite(AddressSpace, barOffset, data8, startByte, numBytes); }
        /// <summary>Writes numBytes bytes (a whole number of words) from data8[startByte] at consecutive offsets.</summary>
        public virtual void ArrayWrite(AddressSpace bar, int barOffset, byte[] data8, int startByte, int numBytes)
        {
            for (int i = 0; i < numBytes / 4; i++)
                mDevice.Write(bar, barOffset + 4 * i, BitConverter.ToInt32(data8, startByte + 4 * i));
        }
        /// <summary>Reads numBytes bytes into data8[startIndex] from the default space.</summary>
        public virtual void ArrayRead(int barOffset, ref byte[] data8, int startIndex, int numBytes) { ArrayRead(AddressSpace, barOffset, ref data8, startIndex, numBytes); }
        /// <summary>Reads numBytes bytes into data8[startIndex].</summary>
        public virtual void ArrayRead(AddressSpace bar, int barOffset, ref byte[] data8, int startIndex, int numBytes)
        {
            Array.Copy(ArrayRead8(bar, barOffset, numBytes), 0, data8, startIndex, numBytes);
        }
        /// <summary>Reads words into data32[startIndex] from the default space.</summary>
        public virtual void ArrayRead(int barOffset, ref int[] data32, int startIndex, int num32BitWords)
        {
            Array.Copy(ArrayRead32(barOffset, num32BitWords), 0, data32, startIndex, num32BitWords);
        }
        /// <summary>Reads words from the default space.</summary>
        public virtual int[] ArrayRead32(int barOffset, int num32BitWords) { return ArrayRead32(AddressSpace, barOffset, num32BitWords); }
        /// <summary>Reads words.</summary>
        public virtual int[] ArrayRead32(AddressSpace bar, int barOffset, int num32BitWords)
        {
            var data = new int[num32BitWords];
            for (int i = 0; i < num32BitWords; i++)
                data[i] = mDevice.Read(bar, barOffset + 4 * i);
            return data;
        }
        /// <summary>Reads bytes from the default space.</summary>
        public virtual byte[] ArrayRead8(int barOffset, int numBytes) { return ArrayRead8(AddressSpace, barOffset, numBytes); }
        /// <summary>Reads bytes.</summary>
        public virtual byte[] ArrayRead8(AddressSpace bar, int barOffset, int numBytes)
        {
            var data = new byte[numBytes];
            for (int i = 0; i < numBytes; i++)
                data[i] = BitConverter.GetBytes(mDevice.Read(bar, barOffset + (i & ~3)))[i & 3];
            return data;
        }
        /// <summary>Reads the oldest length words of the FIFO of the space.</summary>
        public virtual void ReadFifo(AddressSpace bar, int barOffset, int length, int[] data) { ReadFifo(bar, barOffset, length, data, 0); }
        /// <summary>Reads the oldest length words of the FIFO of the space into data[offset].</summary>
        public virtual void ReadFifo(AddressSpace bar, int barOffset, int length, int[] data, int offset)
        {
            List<int> fifo = mDevice.Fifo(bar);
            lock (fifo)
            {
                fifo.CopyTo(0, data, offset, length);
                fifo.RemoveRange(0, length);
            }
        }
        /// <summary>Reads the oldest length words of the FIFO of the space as bytes into data[offset].</summary>
        public virtual void ReadFifo(AddressSpace bar, int barOffset, int length, byte[] data, int offset)
        {
            var words = new int[length];
            ReadFifo(bar, barOffset, length, words, 0);
            Buffer.BlockCopy(words, 0, data, offset, 4 * length);
        }
        /// <inheritdoc/>
        public virtual void FifoWrite(AddressSpace bar, int[] data)
        {
            List<int> fifo = mDevice.Fifo(bar);
            lock (fifo) fifo.AddRange(data);
        }
        /// <inheritdoc/>
        public virtual void RegRefresh(IRegister[] regArray) { RegRefresh(regArray, 0, regArray.Length - 1); }
        /// <inheritdoc/>
        public virtual void RegRefresh(IRegister[] regArray, int startIndex, int endIndex)
        {
            for (int i = startIndex; i <= endIndex; i++)
                regArray[i].UpdateRegVal();
        }
        /// <inheritdoc/>
        public void VisaTimeOut(AddressSpace bar, int timeout) { mDevice.Timeout = timeout; }
        /// <inheritdoc/>
        public void VisaTimeOutDefault(AddressSpace bar) { mDevice.Timeout = DefaultTimeout; }
    }
}
