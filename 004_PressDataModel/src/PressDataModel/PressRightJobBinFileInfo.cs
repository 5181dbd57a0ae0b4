/*
 * Parses the header of a job file from a byte buffer with one advancing cursor. It fills a
 * PressRightFirmwareInfo with firmware and layout sizes, and a ScaleInfo with the decimals and
 * units for position, force and a supplementary channel. Which fields exist depends on the format
 * code in the first byte and on the Extensions byte. Size gives the bytes consumed, or stays 0
 * when the format is rejected.
 */
using System;
namespace PressDataModel
{
	public class PressRightJobBinFileInfo
	{
		public int Size
		{
			get;
			internal set;
		}

		public string DeviceName
		{
			get;
			internal set;
		}

		public DateTime FileDate
		{
			get;
			internal set;
		}

		public PressRightFirmwareInfo basicInfo
		{
			get;
			internal set;
		}

		public ScaleInfo scaleInfo
		{
			get;
			internal set;
		}


		public PressRightJobBinFileInfo(byte[] buffer, int start)
		{
			Size = 0;
			int i = start;

			int tipo = buffer[i++];
			// The low six bits are the format, bit 6 selects an electric PressRightFirmwareInfo
			// and bit 7 sets ForElectricPress; code 20 is treated as format 8.
			int dimTipo = tipo & 0x3F;
			if (dimTipo == 20)
				dimTipo = 8;
			// A rejected format returns with Size 0 and with basicInfo, scaleInfo and DeviceName
			// null.
			if (dimTipo != 7 && dimTipo != 8 && dimTipo != 9)
				return;

			bool elettrica = (tipo & 0x40) != 0;
			basicInfo = new PressRightFirmwareInfo(elettrica);
			basicInfo.ForElectricPress = (tipo & 0x80) != 0;
			basicInfo.Protocol = buffer[i++];
			basicInfo.Extensions = buffer[i++];
			if (basicInfo.Extensions >= 79)
				basicInfo.MaxLenPhaseName = 15;
			else
				basicInfo.MaxLenPhaseName = 10;

			if (dimTipo >= 8) // Date e ora
			{
				int yy = DecodeBCD(buffer[i++]);
				int MM = DecodeBCD(buffer[i++]);
				int dd = DecodeBCD(buffer[i++]);
				int HH = DecodeBCD(buffer[i++]);
				int mm = DecodeBCD(buffer[i++]);
				int ss = DecodeBCD(buffer[i++]);

				// Two-digit years are offset by 2000; format 7 has no date bytes, so FileDate
				// keeps its default value.
				if (yy < 100) yy += 2000;

				try
				{
					FileDate = new DateTime(yy, MM, dd, HH, mm, ss);
				}
				catch
				{
					// An impossible combination, such as month 13 or day 31 in a 30-day month,
					// makes the DateTime constructor throw, and the header then receives this
					// fixed date instead of failing.
					FileDate = new DateTime(2000, 1, 1);
				}
			}

			int DecimaliPosizione = buffer[i++];
			int unità = buffer[i++];
			int DecimaliForza = buffer[i++];
			int unitàForza = buffer[i++];
			int DecimaliSuppl = buffer[i++];

			scaleInfo = new ScaleInfo();
			// From Extensions 84 onwards, the position and force unit bytes go through the general
			// UnitFromId table; older firmware uses separate position and force tables.
			if (basicInfo.Extensions >= 84)
			{
				scaleInfo.DecimaliQuota = buffer[i++];
				scaleInfo.UnitPosition = PressRightFundamentals.UnitFromId(buffer[i++]);
				scaleInfo.DecimaliForza = buffer[i++];
				scaleInfo.umForza = PressRightFundamentals.UnitFromId(buffer[i++]);
			}
			else
			{
				scaleInfo.DecimaliQuota = buffer[i++];
				scaleInfo.UnitPosition = PressRightFundamentals.PositionUnitFromId(buffer[i++]);
				scaleInfo.DecimaliForza = buffer[i++];
				scaleInfo.umForza = PressRightFundamentals.ForceUnitFromId(buffer[i++]);
			}
			scaleInfo.DecimaliSuppl = buffer[i++];
			scaleInfo.umSuppl = PressRightFundamentals.UnitFromId(buffer[i++]);

			int DecimaliVel = buffer[i++];

			basicInfo.MaxLenDeviceName = buffer[i++];
			DeviceName = basicInfo.DecodeStringNullTerminated(buffer, i, basicInfo.MaxLenDeviceName);
			i += basicInfo.MaxLenDeviceName + 1;

			basicInfo.DimJobHead = System.BitConverter.ToUInt16(buffer, i);
			i += 2;

			basicInfo.MaxNumOfPhases = buffer[i++];
			basicInfo.DimPhase = System.BitConverter.ToUInt16(buffer, i);
			i += 2;

			basicInfo.MaxLenJobCode = buffer[i++];
			basicInfo.MaxLenJobName = buffer[i++];
			basicInfo.MaxNumJobCode = buffer[i++];

			// Starts at 53 and grows by a length byte plus MaxLenJobName from Extensions 75, then
			// by a length byte plus MaxLenJobInfo from 83. For example, MaxLenJobName 20 at
			// Extensions 75 gives 53 + 21 = 74.
			int OffsetCodiciJob = 53;
			if (basicInfo.Extensions >= 75)
				OffsetCodiciJob += 1 + basicInfo.MaxLenJobName;
			if (basicInfo.Extensions >= 83)
				OffsetCodiciJob += 1 + basicInfo.MaxLenJobInfo;

			basicInfo.OffsetJobCodes = OffsetCodiciJob;

			// Checkpoint slots are 9 bytes from Extensions 76 and 7 bytes before it, the same
			// sizes as the V2 and V1 CheckPointData slots.
			basicInfo.MaxNumCheckPoint = 5;
			if (basicInfo.Extensions >= 76)
				basicInfo.DimCheckPoint = 9;
			else
				basicInfo.DimCheckPoint = 7;

			Size = i - start;
		}

		private static int DecodeBCD(byte b)
		{
			// Each nibble is one decimal digit, so 0x59 gives 5 * 10 + 9 = 59. Nibbles above 9 are
			// not rejected, so 0x1A gives 10 + 10 = 20.
			return (b & 0x0F) + ((b >> 4) & 0x0F) * 10;
		}

	}
}
