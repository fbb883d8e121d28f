// Stand-in for the instrument maker's register model (not available): registers and bit fields
// bound to a register driver, and a device buffer.
using System;
using System.Collections.Generic;

namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>Access kind of a register; the flags in 0x30C mark registers that must not be read back.</summary>
    [Flags]
    public enum RegType
    {
        /// <summary>Read and write.</summary>
        ReadWrite = 0,
        /// <summary>Read only.</summary>
        ReadOnly = 1,
        /// <summary>Write only.</summary>
        WriteOnly = 4,
        /// <summary>Status bits cleared by writing 1.</summary>
        Event = 8,
        /// <summary>A FIFO port.</summary>
        Fifo = 0x100,
        /// <summary>A strobe: writing acts, reading has no meaning.</summary>
        Strobe = 0x200,
    }

    /// <summary>
    /// A register of a module.
    /// </summary>
    public interface IRegister
    {
        /// <summary>Byte offset in its address space.</summary>
        int Offset { get; }
        /// <summary>Name.</summary>
        string Name { get; }
        /// <summary>Name without an index suffix.</summary>
        string NameBase { get; }
        /// <summary>Size in bytes.</summary>
        int SizeInBytes { get; }
        /// <summary>Access kind.</summary>
        RegType RegType { get; }
        /// <summary>The driver the register is bound to.</summary>
        IRegDriver Driver { get; }
        /// <summary>The cached value.</summary>
        int Value32 { get; set; }
        /// <summary>True when the cached value has not been written yet.</summary>
        bool NeedApply { get; }
        /// <summary>Writes the value through the register's driver.</summary>
        void Write32(int value);
        /// <summary>Writes the value through the given driver.</summary>
        void Write32(IRegDriver driver, int value);
        /// <summary>Reads the device.</summary>
        int Read32();
        /// <summary>Reads the device into the cached value.</summary>
        void UpdateRegVal();
        /// <summary>Writes the cached value when it changed or when forced.</summary>
        void Apply(bool force);
    }

    /// <summary>
    /// A field of bits inside one register.
    /// </summary>
    public interface IBitField
    {
        /// <summary>Name.</summary>
        string Name { get; }
        /// <summary>The cached value.</summary>
        int Value { get; set; }
        /// <summary>Writes the cached value when it changed or when forced.</summary>
        void Apply(bool force);
        /// <summary>Read-modify-writes the field through the register's driver.</summary>
        void Write(int value);
        /// <summary>Read-modify-writes the field through the given driver.</summary>
        void Write(IRegDriver driver, int value);
        /// <summary>Reads the field's bits from the device.</summary>
        int Read();
    }

    /// <summary>
    /// A 32-bit register.
    /// </summary>
    public class Register : IRegister
    {
        private int mValue;

        /// <summary>Creates the register.</summary>
        public Register(string name, int offset, IRegDriver driver, RegType regType = RegType.ReadWrite)
        {
            Name = name;
            Offset = offset;
            Driver = driver;
            RegType = regType;
        }

        /// <inheritdoc/>
        public int Offset { get; private set; }
        /// <inheritdoc/>
        public string Name { get; private set; }
        /// <inheritdoc/>
        public string NameBase { get { return Name; } }
        /// <summary>Size in bytes: 4 unless set.</summary>
        public int SizeInBytes { get; set; } = 4;
        /// <inheritdoc/>
        public RegType RegType { get; private set; }
        /// <inheritdoc/>
        public IRegDriver Driver { get; private set; }
        /// <inheritdoc/>
        public bool NeedApply { get; private set; }

        /// <inheritdoc/>
        public int Value32
        {
            get { return mValue; }
            set
            {
                NeedApply |= mValue != value;
                mValue = value;
            }
        }

        /// <inheritdoc/>
        public void Write32(int value)
        {
            Write32(Driver, value);
        }

        /// <inheritdoc/>
        public void Write32(IRegDriver driver, int value)
        {
            mValue = value;
            NeedApply = false;
            driver.RegWrite(Offset, value);
        }

        /// <inheritdoc/>
        public int Read32()
        {
            UpdateRegVal();
            return mValue;
        }

        /// <inheritdoc/>
        public void UpdateRegVal()
        {
            mValue = Driver.RegRead(Offset);
            NeedApply = false;
        }

        /// <inheritdoc/>
        public void Apply(bool force)
        {
            if (force || NeedApply)
                Write32(mValue);
        }
    }

    /// <summary>
    /// A 32-bit register whose bit fields are named by an enum.
    /// </summary>
    public class Reg32Enumerable : Register
    {
        private readonly Dictionary<Enum, IBitField> mFields = new Dictionary<Enum, IBitField>();

        /// <summary>Creates the register.</summary>
        public Reg32Enumerable(string name, int offset, IRegDriver driver, RegType regType = RegType.ReadWrite)
            : base(name, offset, driver, regType)
        {
        }

        /// <summary>Defines a field of width bits starting at bit shift.</summary>
        public IBitField AddField(Enum id, int shift, int width)
        {
            var field = new BitField(this, id.ToString(), shift, width);
            mFields[id] = field;
            return field;
        }

        /// <summary>The field with that id.</summary>
        public IBitField Field(Enum id)
        {
            return mFields[id];
        }

        /// <summary>Writes the value through the given driver.</summary>
        public void Write(IRegDriver driver, int value)
        {
            Write32(driver, value);
        }
    }

    /// <summary>
    /// A field of bits inside a register.
    /// </summary>
    public class BitField : IBitField
    {
        private readonly IRegister mRegister;
        private readonly int mShift;
        private readonly int mMask;
        private int mValue;
        private bool mChanged;

        /// <summary>Creates the field of width bits starting at bit shift.</summary>
        public BitField(IRegister register, string name, int shift, int width)
        {
            mRegister = register;
            Name = name;
            mShift = shift;
            mMask = (int)((width >= 32 ? uint.MaxValue : (1u << width) - 1) << shift);
        }

        /// <inheritdoc/>
        public string Name { get; private set; }

        /// <inheritdoc/>
        public int Value
        {
            get { return mValue; }
            set
            {
                mChanged |= mValue != value;
                mValue = value;
            }
        }

        /// <inheritdoc/>
        public void Apply(bool force)
        {
            if (force || mChanged)
                Write(mValue);
        }

        /// <inheritdoc/>
        public void Write(int value)
        {
            Write(mRegister.Driver, value);
        }

        /// <inheritdoc/>
        public void Write(IRegDriver driver, int value)
        {
            int current = mRegister.Driver.RegRead(mRegister.Offset);
            mRegister.Write32(driver, (current & ~mMask) | ((value << mShift) & mMask));
            mValue = value;
            mChanged = false;
        }

        /// <inheritdoc/>
        public int Read()
        {
            mValue = (int)((uint)(mRegister.Read32() & mMask) >> mShift);
            mChanged = false;
            return mValue;
        }
    }

    /// <summary>
    /// A window of device memory that data is written into one 32-bit word at a time.
    /// </summary>
    public class Buffer32
    {
        private readonly IRegDriver mDriver;
        private readonly int mOffset;

        /// <summary>Creates the buffer at the offset of the driver's default space.</summary>
        public Buffer32(IRegDriver driver, int offset, int sizeInBytes)
        {
            mDriver = driver;
            mOffset = offset;
            SizeInBytes = sizeInBytes;
        }

        /// <summary>Size in bytes.</summary>
        public int SizeInBytes { get; private set; }

        /// <summary>Writes byteCount bytes of data from byteOffset into the buffer, from its start.</summary>
        public void Write(byte[] data, int byteOffset, int byteCount)
        {
            var words = new int[(byteCount + 3) / 4];
            Buffer.BlockCopy(data, byteOffset, words, 0, byteCount);
            mDriver.ArrayWrite(mOffset, words, words.Length);
        }
    }
}

namespace Keysight.ModularInstruments.Core.EventReg
{
    using Keysight.ModularInstruments.Core.Register;

    /// <summary>
    /// A status register: the device clears the bits that are written as 1.
    /// </summary>
    public class StatusRegister : Reg32Enumerable
    {
        /// <summary>Creates the register and makes it write-one-to-clear on the device.</summary>
        public StatusRegister(string name, int offset, IRegDriver driver)
            : base(name, offset, driver, RegType.Event)
        {
            driver.Sessions[0].SetWriteOneToClear(driver.AddressSpace, offset);
        }
    }
}
