/*
 * Parses fixed-layout binary recording headers into plain objects, with every type advancing one
 * shared offset through the same byte array so nested types read in sequence. RFM_SR_INFO is the
 * top-level record: it reads event entries, counters, 500 per-file entries, begin and end times, a
 * FLOAT10 time base and trace header data in a fixed order, so a change to any field's size or
 * position shifts every later read. FLOAT10 values convert to float by powers of ten, and
 * SIGNED_TIME turns a seconds count into a DateTime. PrismRecordingUtils holds shared display
 * constants, a bit test and the split-recording setting.
 */
using System;
using System.Runtime.CompilerServices;

using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.SubsystemControl.Utils;
using Selmetra.TORRAFEN.AppSettings;

// ReSharper disable ForCanBeConvertedToForeach
// ReSharper disable LoopCanBeConvertedToQuery

namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording.DataTypes
{
	#region Recording Info
	/// <summary>
	/// Header of one channel's recording. The arrays are preallocated to the entry counts the
	/// binary layout holds, and LoadFromBytes fills them in place.
	/// </summary>
	public class RFM_SR_INFO
	{
		public RFM_EVENT_TYPE[] eveLoc = new RFM_EVENT_TYPE[64];
		public uint eveNum;
		public uint eveSumNum;
		public ushort actRcFileNum;
		public ushort[] pack1 = new ushort[3];
		public ulong totalSamNum;
		public RCFILE[] rcFile = new RCFILE[500];
		public SIGNED_TIME beginTime = new SIGNED_TIME();
		public SIGNED_TIME endTime = new SIGNED_TIME();
		public ushort overSampleFactor;
		public FLOAT10 timeBaseAllIn1 = new FLOAT10();
		public int calZero;
		public int realZero;
		public DOB_TRACE_DATA_OBJECT dobHead = new DOB_TRACE_DATA_OBJECT();
		public DOB_TR_UINT16_PAIR[] dobHeadData = new DOB_TR_UINT16_PAIR[10];
		public char[] ver = new char[20];
		public string verStr;

		public void LoadFromBytes(byte[] input, ref int offset)
		{
			// All 64 event slots are read whatever eveNum says, because the layout stores the full
			// table; the 500 file slots below work the same way, and callers use only the first
			// actRcFileNum of them.
			for(int i = 0; i < 64; i++)
			{
				eveLoc[i] = new RFM_EVENT_TYPE();
				eveLoc[i].LoadFromBytes(input,ref offset);
			}
			BinaryUtils.Read(input, ref offset, out eveNum);
			BinaryUtils.Read(input, ref offset, out eveSumNum);
			BinaryUtils.Read(input, ref offset, out actRcFileNum);
			for(int i = 0; i < 3; i++)
			{
				BinaryUtils.Read(input, ref offset, out pack1[i]);
			}
			BinaryUtils.Read(input, ref offset, out totalSamNum);
			for (int i = 0; i < 500; i++)
			{
				rcFile[i] = new RCFILE();
				rcFile[i].LoadFromBytes(input, ref offset);
			}
			beginTime.LoadFromBytes(input, ref offset);
			endTime.LoadFromBytes(input, ref offset);
			BinaryUtils.Read(input, ref offset, out overSampleFactor);
			// Skips two bytes between overSampleFactor and the FLOAT10 time base; without this
			// every later field would be read two bytes early.
			offset += 2;
			timeBaseAllIn1.LoadFromBytes(input, ref offset);
			BinaryUtils.Read(input, ref offset, out calZero);
			BinaryUtils.Read(input, ref offset, out realZero);
			dobHead.LoadFromBytes(input, ref offset);
			for(int i = 0; i < 10; i++)
			{
				dobHeadData[i] = new DOB_TR_UINT16_PAIR();
				dobHeadData[i].LoadFromBytes(input,ref offset);
			}
			// Fills the fixed 20-char buffer and keeps only the text before the first NUL, so
			// "1.2\0\0" becomes "1.2"; Split always returns at least one element, so verStr is set
			// in every case.
			BinaryUtils.ReadArray(input, ref offset, ref ver);
			verStr = new string(ver);
			string[] vers = verStr.Split(new char[]{'\0'});
			if(vers.Length > 0)
			{
				verStr = vers[0];
			}
		}

		/// <summary>
		/// When beginTime's year is before 2016, replaces it with the year from the callback, which
		/// is invoked only in that case. The new end year is the new begin year plus endTime's year
		/// minus the old begin year: begin 2000, end 2001 and callback 2023 give an end year of
		/// 2024. If end still falls before begin, it moves forward one year at a time until it does
		/// not.
		/// </summary>
		public void FixFirmwareYearBug(Func<int> getCorrectBegYear)
		{
			const int maxBugYear = 2016;

			int begYearBug = beginTime.time.Year;
			if(begYearBug < maxBugYear)
			{
				int begEndDiffYears = endTime.time.Year;

				int begYear = getCorrectBegYear.Invoke();

				beginTime.time = beginTime.time.ChangeYear(begYear);
				endTime.time = endTime.time.ChangeYear(begYear + begEndDiffYears - begYearBug);

				while (endTime.time < beginTime.time)
				{
					endTime.time = endTime.time.AddYears(1);
				}
			}
		}
	}
	#endregion

	#region Utils

	public static class PrismRecordingUtils
	{
		public const int PrismDivisionsX = 12;
		public const int PrismDivisionsY = 10;
		public const int PrismMeterRecordingDivisionsX = 8;
		public const int PrismMeterRecordingDivisionsY = 10;
		public const UInt16 SCOPENEGATIVEOVERLOAD = 0x0000;
		public const UInt16 SCOPEPOSITIVEOVERLOAD = 0x0fff;
		/// <summary>
		/// Tests one bit of a byte, where bit 0 is the least significant: for 0x04, GetBit(2) is
		/// true and GetBit(1) is false.
		/// </summary>
		public static bool GetBit(this byte b, int bitNumber)
		{
			return (b & (1 << bitNumber)) != 0;
		}

		public enum LoadingResult {LR_OK, LR_INVALID, LR_NEEDSPLIT, LR_MAXENABLEDSIZEREACHED};

		/// <summary>
		/// Reads the split-recording value from the application registry entries on every call.
		/// </summary>
		public static int SplitRecordingFiles()
		{
			return RegistryEntries.GetSplitRecording;
		}

		private static readonly AppRegistryEntries RegistryEntries = Selmetra.TORRAFEN.AppSettings.AppSettings.AppRegistryEntries;
	}

	#endregion

	public class FLOAT10
	{
		public UInt16 underflow;
		public UInt16 overflow;
		public UInt16 normalised;
		public sbyte exponent;
		public Int32 mantissa;

		/// <summary>
		/// Reads 8 bytes: a pad byte, the signed exponent, two pad bytes and the 32-bit mantissa.
		/// The three flags are not in the data and are set to zero, so after a load ToFloat always
		/// takes its conversion branch.
		/// </summary>
		public void LoadFromBytes(byte[] input, ref int offset)
		{
			byte pad80Bit;

			BinaryUtils.Read(input, ref offset, out pad80Bit);
			BinaryUtils.Read(input, ref offset, out exponent);
			this.underflow = 0;
			this.overflow = this.normalised = this.underflow;

			ushort pad1;
			BinaryUtils.Read(input, ref offset, out pad1);
			BinaryUtils.Read(input, ref offset, out mantissa);
		}
		/// <summary>
		/// Multiplies the mantissa by ten to the power of the exponent, built by repeated
		/// multiplication. Exponent 2 gives 10*10 = 100, so mantissa 15 yields 1500; exponent -2
		/// gives 0.1*0.1; exponent 0 keeps 1. Returns NaN when any flag is non-zero.
		/// </summary>
		public float ToFloat()
		{
			float res = float.NaN;
			if(this.underflow == 0 && this.overflow == 0 && this.normalised == 0)
			{
				float pwr = 1.0f;
				int exp = this.exponent;
				if(this.exponent >= 1)
				{
					pwr = 10.0f;
					for(; exp > 1; exp--)
					{
						pwr *= 10.0f;
					}
				}
				else if (exp <= -1)
				{
					pwr = 0.1f;
					for (; exp < -1; exp++)
					{
						pwr *= 0.1f;
					}
				}
				res = this.mantissa * pwr;
			}
			return res;
		}
	}
	public class SIGNED_TIME
	{
		int seconds;
		int milliseconds;
		int microseconds;
		byte negative;
		public DateTime time;
		/// <summary>
		/// Reads seconds, milliseconds, microseconds and a sign byte, then skips three bytes, for
		/// 16 bytes in all. time is built only from the whole seconds after the Unix epoch; the
		/// other parts are stored but not applied.
		/// </summary>
		public void LoadFromBytes(byte[] input, ref int offset)
		{
			BinaryUtils.Read(input, ref offset, out seconds);
			BinaryUtils.Read(input, ref offset, out milliseconds);
			BinaryUtils.Read(input, ref offset, out microseconds);
			BinaryUtils.Read(input, ref offset, out negative);
			time = new DateTime(1970, 1, 1).AddSeconds(seconds);
			offset += 3;
		}
	}
	public class DOB_VALUE
	{
		public FLOAT10 value = new FLOAT10();
		public byte status;
		/// <summary>
		/// Reads a FLOAT10 and a status byte, then skips one byte, for 10 bytes in all.
		/// </summary>
		public void LoadFromBytes(byte[] input, ref int offset)
		{
			this.value.LoadFromBytes(input, ref offset);
			BinaryUtils.Read(input, ref offset, out status);
			offset++;
		}
	}
	public class DOB_VALUE_WITH_TIME_STAMP
	{
		private FLOAT10 value = new FLOAT10();
		private byte status;
		public SIGNED_TIME timeStamp = new SIGNED_TIME();
		/// <summary>
		/// Reads a FLOAT10 and a status byte, skips three bytes, then reads a 16-byte SIGNED_TIME.
		/// </summary>
		public void LoadFromBytes(byte[] input, ref int offset)
		{
			this.value.LoadFromBytes(input, ref offset);
			BinaryUtils.Read(input, ref offset, out status);
			offset += 3;
			this.timeStamp.LoadFromBytes(input, ref offset);
		}
	}

	public class DOB_TR_UINT16_PAIR
	{
		public UInt16 MinSample;
		public UInt16 MaxSample;
		/// <summary>
		/// Returns false and leaves offset unchanged when fewer than 4 bytes remain; otherwise
		/// reads two 16-bit values and advances by 4.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool LoadFromBytes(byte[] input, ref int offset)
		{
			if (offset + 4 > input.Length)
			{
				return false;
			}
			BinaryUtils.Read(input, ref offset, out MinSample);
			BinaryUtils.Read(input, ref offset, out MaxSample);
			return true;
		}
	}

	public class RFM_IF_TYPE
	{
		private char[] fileName = new char[100];
		public string fn;
		int fd;
		/// <summary>
		/// Reads a 100-char name buffer, keeps the text before the first NUL as fn, then reads the
		/// int fd.
		/// </summary>
		public void LoadFromBytes(byte[] input, ref int offset)
		{
			BinaryUtils.ReadArray(input, ref offset, ref this.fileName);
			fn = new string(fileName);
			string[] str = this.fn.Split(new char[]{'\0'});
			if(str.Length > 0)
			{
				this.fn = str[0];
			}
			BinaryUtils.Read(input, ref offset, out fd);
		}
	}
}
