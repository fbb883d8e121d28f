/*
 * GenericMemoryBlock exposes a caller-supplied byte array as a memory block with 8, 16 and 32 bit
 * reads and writes. Each access is validated first, timed with mTimer, and writes are refused
 * while the write-protect flag is set. The enum has the single value ComputerMemory; any other
 * value reaches branches that throw PropertyNotSupportedException. PeripheralManagerEx extends the
 * core peripheral manager and forwards channel, temperature and averaging calls to the Max1031Api
 * it receives at construction.
 */
using Keysight.ModularInstruments.Core.Breckenridge.Max1031;
using Keysight.ModularInstruments.Core.Memory;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Peripherals;
using Keysight.ModularInstruments.Core.Utility;
using System;

namespace Keysight.ModularInstruments.M9xxxSupport.Peripherals
{
	public class GenericMemoryBlock : AbstractMemoryBlock
	{
		private readonly IModule mModule;
		/// <summary>
		/// This is the array passed to the constructor, not a copy, so writes change the caller's
		/// array and addresses index it directly.
		/// </summary>
		private readonly byte[] mMemory;
		/// <summary>
		/// Starts false, so writes are allowed until WriteProtectMode is set nonzero.
		/// </summary>
		private bool mMemoryWriteProtect;

		internal GenericMemoryBlock(
			string name,
			MemoryBlockTypes memoryBlockType,
			int sizeInBytes,
			IModule module,
			byte[] memory)
			: base(name, sizeInBytes)
		{
			MemoryBlockType = memoryBlockType;
			mModule = module;
			mMemory = memory;
			IsNonvolatile = false;
		}

		#region Properties

		public override int Status
		{
			get { return 0; }
		}

		public override int WriteProtectMode
		{
			get
			{
				// For ComputerMemory the mode reads 1 when the flag is set and 0 otherwise; other
				// block types defer to the base class.
				switch (MemoryBlockType)
				{
					case MemoryBlockTypes.ComputerMemory:
						return (mMemoryWriteProtect) ? 1 : 0;

					default:
						return base.WriteProtectMode;
				}
			}
			set
			{
				switch (MemoryBlockType)
				{
					case MemoryBlockTypes.ComputerMemory:
						// Any nonzero value turns protection on, so setting 2 reads back as 1.
						mMemoryWriteProtect = value != 0;
						break;

					default:
						base.WriteProtectMode = value;
						break;
				}
			}
		}

		#endregion

		#region Read Methods

		public override void Read8(long address, long numberOfBytes, ref byte[] data)
		{
			ValidateByteOperation(address, numberOfBytes);

			switch (MemoryBlockType)
			{
				case MemoryBlockTypes.ComputerMemory:
					// A null or too-short buffer is replaced, while a longer one is reused. For
					// example, reading 4 bytes into a 16-byte buffer leaves bytes 4 to 15 as they
					// were.
					if ((data == null) || (data.Length < numberOfBytes))
						data = new byte[numberOfBytes];
					mTimer.Start();
					Array.Copy(mMemory, address, data, 0, numberOfBytes);
					mTimer.Stop();
					return;

				default:
					throw new PropertyNotSupportedException(
						string.Format(
							"Read() is not supported for this memory block ('{0}').",
							MemoryBlockType));
			}
		}

		public override void Read16(long address, long numberOfShorts, ref short[] data)
		{
			ValidateShortOperation(address, numberOfShorts);

			switch (MemoryBlockType)
			{
				case MemoryBlockTypes.ComputerMemory:
					mTimer.Start();
					// Unlike Read8, the caller's buffer is always replaced by the converted array.
					// The address is a byte offset and the count is doubled to bytes, so reading 3
					// shorts takes 6 bytes.
					data = ConvertByteToInt16(mMemory, (int)address, (int)(2 * numberOfShorts));
					mTimer.Stop();
					return;

				default:
					throw new PropertyNotSupportedException(
						string.Format(
							"Read16() is not supported for this memory block ('{0}').",
							MemoryBlockType));
			}
		}

		public override void Read32(long address, long numberOfWords, ref int[] data)
		{
			ValidateWordOperation(address, numberOfWords);

			switch (MemoryBlockType)
			{
				case MemoryBlockTypes.ComputerMemory:
					mTimer.Start();
					// Same as Read16 with 4 bytes per word, so reading 2 words takes 8 bytes.
					data = ConvertByteToInt32(mMemory, (int)address, (int)(4 * numberOfWords));
					mTimer.Stop();
					return;

				default:
					throw new PropertyNotSupportedException(
						string.Format(
							"Read() is not supported for this memory block ('{0}').",
							MemoryBlockType));
			}
		}

		#endregion

		#region Write methods

		public override void Write8(
			long address,
			long offset,
			long numberOfBytes,
			ref byte[] data)
		{
			ValidateByteOperation(address, offset, numberOfBytes, data);

			switch (MemoryBlockType)
			{
				case MemoryBlockTypes.ComputerMemory:
					// A protected block throws here, before any byte is copied.
					if (mMemoryWriteProtect)
						throw new OperationErrorException("Cannot write to memory.  WriteProtectMode!=0");
					mTimer.Start();
					Array.Copy(data, offset, mMemory, address, numberOfBytes);
					mTimer.Stop();
					return;

				default:
					throw new PropertyNotSupportedException(
						string.Format(
							"Write() is not supported for this memory block ('{0}').",
							MemoryBlockType));
			}
		}

		public override void Write16(
			long address,
			long offset,
			long numberOfShorts,
			ref short[] data)
		{
			ValidateShortOperation(address, offset, numberOfShorts, data);

			switch (MemoryBlockType)
			{
				case MemoryBlockTypes.ComputerMemory:
					if (mMemoryWriteProtect)
						throw new OperationErrorException("Cannot write to memory.  WriteProtectEnabled!=0");
					// The conversion covers elements 0 through offset+numberOfShorts, so the
					// source offset is doubled to find the same element in bytes. For example,
					// offset 2 with 3 shorts copies bytes 4 to 9 into mMemory starting at address.
					var dataCopy = ConvertInt16ToByte(data, (int)(offset + numberOfShorts));
					mTimer.Start();
					Array.Copy(dataCopy, 2 * offset, mMemory, address, 2 * numberOfShorts);
					mTimer.Stop();
					return;

				default:
					throw new PropertyNotSupportedException(
						string.Format(
							"Write16() is not supported for this memory block ('{0}').",
							MemoryBlockType));
			}
		}

		public override void Write32(
			long address,
			long offset,
			long numberOfWords,
			ref int[] data)
		{
			ValidateWordOperation(address, offset, numberOfWords, data);

			switch (MemoryBlockType)
			{
				case MemoryBlockTypes.ComputerMemory:
					if (mMemoryWriteProtect)
						throw new OperationErrorException("Cannot write to memory.  WriteProtectEnabled!=0");
					// Same layout as Write16 with 4 bytes per word, so offset 1 with 2 words
					// copies bytes 4 to 11.
					var dataCopy = ConvertInt32ToByte(data, (int)(offset + numberOfWords));
					mTimer.Start();
					Array.Copy(dataCopy, 4 * offset, mMemory, address, 4 * numberOfWords);
					mTimer.Stop();
					return;

				default:
					throw new PropertyNotSupportedException(
						string.Format(
							"Write() is not supported for this memory block ('{0}').",
							MemoryBlockType));
			}
		}

		#endregion

		/// <summary>
		/// Set once by the constructor, and it selects the branch each read and write takes.
		/// </summary>
		private MemoryBlockTypes MemoryBlockType { get; set; }

		public enum MemoryBlockTypes
		{
			ComputerMemory,
		}
	}

	public class PeripheralManagerEx : CorePeripheralManager, IPeripheralManagerEx
	{
		/// <summary>
		/// Every Maxim1031 member forwards to this instance, which the constructor supplies.
		/// </summary>
		readonly private Max1031Api mMax1031;

		#region Constructor

		internal PeripheralManagerEx(
			IPeripheralApi[] peripherals,
			IMemoryBlock[] memories,
			Max1031Api max1031)
			: base(peripherals, memories)
		{
			mMax1031 = max1031;
		}

		#endregion

		#region IPeripheralManagerEx Method Implementations

		/// <summary>
		/// Pin is passed unchanged to ReadVoltage.
		/// </summary>
		public double Maxim1031_ReadChannel(Int16 Pin)
		{
			return mMax1031.ReadVoltage(Pin);
		}

		public double Maxim1031_ReadTemperature()
		{
			return mMax1031.ReadTemperature();
		}

		public int Maxim1031_Averaging
		{
			get { return mMax1031.Averaging; }
			set { mMax1031.Averaging = value; }
		}

		#endregion
	}
}
