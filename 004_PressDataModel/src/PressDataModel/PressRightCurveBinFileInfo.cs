/*
 * Parses the header of a curve file from a byte buffer. A single cursor walks through
 * variable-length fields whose presence depends on a format code in the first byte. A valid code
 * yields the job name, serial number, enabled-phase mask, and per-phase repetition and
 * channel-mask arrays, and Size records how many bytes were consumed so that a caller can continue
 * after the header. An unrecognised code leaves Size at 0 and the other properties at their
 * defaults. A PressRightFirmwareInfo built from the same first byte decodes the null-terminated
 * strings.
 */
using System;

namespace PressDataModel
{
    public class PressRightCurveBinFileInfo
    {

        public int Size
        {
            get;
            internal set;
        }

        public string JobName
        {
            get;
            internal set;
        }

        public string SerialNumber
        {
            get;
            internal set;
        }

        public int FaseSingola
        {
            get;
            internal set;
        }

        public UInt16 maskFasiAbilitate
        {
            get;
            internal set;
        }
        public int[] PhaseRepetitionsCount
        {
            get;
            private set;
        }

        public int[] PhaseChannelsMask
        {
            get;
            private set;
        }

        public int MaxLenPartNumber
        {
            get;
            private set;
        }

        public int MaxLenOrderName
        {
            get;
            private set;
        }

        public int MaxLenUserName
        {
            get;
            private set;
        }
        public PressRightCurveBinFileInfo(byte[] buffer, int start)
        {
            int curveArrayDimension = 1;
            Size = 0;

            int i = start;

            int tipo = buffer[i++];
            // The low six bits are the format code and bit 6 marks an electric press; code 20 is
            // read as format 11.
            int dimTipo = tipo & 0x3F;
            if (dimTipo == 20)
                dimTipo = 11;
            // Only formats 7, 9, 11 and 12 are parsed. Any other code returns with Size 0 and with
            // JobName, SerialNumber and both arrays null, so callers can test Size to detect a
            // rejected header.
            if (dimTipo != 7 && dimTipo != 9 && dimTipo != 11 && dimTipo != 12)
                return; // Not a valid type
            // The phase is the high nibble of the second byte, so it ranges from 0 to 15.
            FaseSingola = buffer[i++] >> 4;
            if (FaseSingola > 0)
                curveArrayDimension = 2;
            bool elettrica = (tipo & 0x40) != 0;
            PressRightFirmwareInfo basicInfo = new PressRightFirmwareInfo(elettrica);
            basicInfo.Protocol = buffer[i++];
            basicInfo.Extensions = buffer[i++];

            // Each string is stored as a length byte, that many bytes, and one terminator, hence
            // the extra 1 when advancing: a length of 8 moves the cursor 1 + 8 + 1 = 10 bytes.
            int lengthName = buffer[i++];
            JobName = basicInfo.DecodeStringNullTerminated(buffer, i, lengthName);
            i += lengthName + 1;

            int lengthDeviceName = buffer[i++];
            String deviceName = basicInfo.DecodeStringNullTerminated(buffer, i, lengthDeviceName);
            i += lengthDeviceName + 1;

            i += 2; // Dimensione job

            // Formats 11 and 12 carry two extra length bytes; for format 11 the second one is read
            // but then replaced with 0x1C.
            if( dimTipo >= 11)
            {
                MaxLenOrderName = buffer[i++];
                MaxLenUserName = buffer[i++];
                if (dimTipo < 12)
                    MaxLenUserName = 0x1C;
            }

            // The serial number occupies a fixed width, so the cursor advances by that width plus
            // the terminator whatever the actual length of the text.
            MaxLenPartNumber = buffer[i++];
            SerialNumber = basicInfo.DecodeStringNullTerminated(buffer, i, MaxLenPartNumber);
            if (SerialNumber != "")
                curveArrayDimension = 2;
            i += MaxLenPartNumber + 1;
            int MaxNumOfPhases = buffer[i++];

            int NumPhases = 0;
            // Format 12 stores the enabled-phase mask as a 16-bit word and older formats store it
            // as one byte; in both cases the phase count follows the mask.
            if (dimTipo >= 12)
            {
                maskFasiAbilitate = System.BitConverter.ToUInt16(buffer, i);
                i += 2;
                NumPhases = buffer[i++];
                // Bits at or above NumPhases are cleared: a mask of 0x00FF with 5 phases becomes
                // 0x001F, and with 0 phases the mask becomes 0.
                maskFasiAbilitate &= (ushort)((1 << NumPhases) - 1);
            }
            else
            {
                maskFasiAbilitate = buffer[i++];
                NumPhases = buffer[i++];
                maskFasiAbilitate &= (ushort)((1 << NumPhases) - 1);
            }
            PhaseRepetitionsCount = new int[NumPhases];
            PhaseChannelsMask = new int[NumPhases];
            // Each phase has one repetition byte, followed by a channel-mask byte from format 9
            // onwards; format 7 has no mask byte, so every phase gets mask 1.
            for (int j = 0; j < NumPhases; j++)
            {
                PhaseRepetitionsCount[j] = buffer[i++];
                if (dimTipo >= 9)
                    PhaseChannelsMask[j] = buffer[i++];
                else
                    PhaseChannelsMask[j] = 1;
            }
            // Size runs from start to the cursor, so it counts every byte the header walk
            // consumed.
            Size = i - start;
        }

        /// <summary>
        /// Legge le informazioni di intestazione della singola fase della curva da un buffer.
        /// </summary>
        /// <param name="buffer">Buffer di origine.</param>
        /// <param name="start">Posizione di inizio da cui leggere.</param>
        public void LeggiInfoFaseCurva(byte[] buffer, int start)
        {
            InfoSingolaCurva intestazione = new InfoSingolaCurva();
            intestazione.phaseNumber = buffer[start];
            intestazione.repetitionsCount = buffer[start + 1];
            intestazione.DimCurveHead = System.BitConverter.ToUInt16(buffer, start + 2);
            intestazione.numMaxCanaliOn = buffer[start + 4];
            intestazione.freqAcquire = System.BitConverter.ToUInt16(buffer, start + 5);
            intestazione.timeAcquire = System.BitConverter.ToUInt16(buffer, start + 7);
            intestazione.size = 1 + 1 + 2 + 1 + 2 + 2;
        }

    }
}
