/*
 * Holds the firmware's layout sizes and feature values together with the press's character table.
 * The constructor builds an encode map and a decode map once. EncodeString writes length-prefixed
 * text through them, DecodeString reads it back, and DecodeStringNullTerminated reads
 * zero-terminated text. Characters missing from the table become '?' in both directions.
 * EncodeCharacter also depends on Extensions, which must be set before text is encoded.
 */
using System;
using System.Collections.Generic;

namespace PressDataModel {
    public class PressRightFirmwareInfo
    {
        public int Release { get; set; }
        public int Protocol { get; set; }
        public int Extensions { get; set; }
        public bool ForElectricPress { get; set; }
        public bool NoKeyboard { get; set; }
        public int VioLoadCellChannels { get; set; }
        public int HmsType { get; set; }
        public int VioType { get; set; }
        public int JobsTableAddress { get; set; }
        public int UsersAddress { get; set; }
        public int ToolsLifeAddress { get; set; }
        public int TesterJobPrefixAddress { get; set; }
        public int MaxNumUsers { get; set; }
        public int MaxNumChannels { get; set; }
        public int DimJobHead { get; set; }
        public int DimPhase { get; set; }
        public int MeasuredDataSize { get; set; }
        public int DimPunto { get; set; }
        public int MaxNumOfPhases { get; set; }
        public int MaxNumCheckPoint { get; set; }
        public int DimCheckPoint { get; set; }
        public int MaxPuntiBordo { get; set; }
        public int MaxLenDeviceName { get; set; }
        public int MaxLenJobName { get; set; }
        public int MaxLenJobInfo { get; set; }
        public int MaxLenJobCode { get; set; }
        public int MaxNumJobCode { get; set; }
        public int OffsetJobCodes { get; set; }
        public int MaxLenPhaseName { get; set; }
        public int MaxLenToolName { get; set; }
        public int MaxLenEnableName { get; set; }
        public int MaxLenTestName { get; set; }
        public int MaxLenSetPointName { get; set; }
        public int MaxLenBoxName { get; set; }
        public int MaxLenTesterJobPrefix { get; set; }
        public int MaxLenPartNumber { get; set; }
        public int MaxLenOrderName { get; set; }
        public int MaxLenUserName { get; set; }


        /// <summary>
        /// Character to press byte, used by EncodeCharacter.
        /// </summary>
        Dictionary<Char, byte> encodeMap = new Dictionary<char, byte>();
        /// <summary>
        /// Press byte to character; codes below 32 are never added, so those bytes decode as '?'.
        /// </summary>
        Dictionary<byte, char> decodeMap = new Dictionary<byte, char>();


        public PressRightFirmwareInfo(bool conCirillico)
        {
            CreaMappaDeiCaratteri(conCirillico);

        }



        // tabella caratteri

        private void CreaMappaDeiCaratteri(bool conCirillico)
        {

            // Every code from 32 to 255 is first mapped to the same Latin-1 character. The
            // branches below override entries: a later AddMapping for the same byte wins in
            // decodeMap, while earlier character keys stay in encodeMap.
            for (char c = (char)32; c <= (char)255; c++)
                AddMapping(c, c);

            // In Cyrillic mode, bytes 128 to 159 decode to upper-case А to Я (0x0411 maps to 129),
            // and 160 to 191 decode to lower-case а to я; bytes 192 to 255 stay Latin-1.
            if (conCirillico)
            {
                for (char c = (char)32; c <= (char)126; c++)
                    AddMapping(c, c);

                // characters from 128 up are from 'A' cyrillic to 'YA' cyrillic


                for (char c = (char)0x0410; c <= (char)0x042F; c++) // A - Ya
                    AddMapping(c, c - 0x0410 + 128);

                // а (0x0430) goes to 160 and я (0x044F) to 191.
                for (char c = (char)0x0430 /* a */; c <= (char)0x044F /* ya */; c++) // a - ya
                    AddMapping(c, c - 0x0430 + 160);

                for (char c = 'À'; c <= (char)255; c++)
                {
                    AddMapping(c, c);
                }

                // These four overrides make bytes 91, 93, 123 and 125 decode as °, µ, Ё and ё,
                // while '[', ']', '{' and '}' still encode to those bytes through the first loop.
                AddMapping('°', 91);
                AddMapping('µ', 93);



                AddMapping('Ё', 123);
                AddMapping('ё', 125);
            }
            else  // west european , iso-8859-1
            {
                for (char c = (char)32; c <= (char)255; c++)
                    AddMapping(c, c);
            }

        }

        /// <summary>
        /// Rejects codes outside 32 to 255 with an ArgumentException, so every entry fits in one
        /// byte and the cast to byte keeps the value.
        /// </summary>
        void AddMapping(Char c, int b)
        {
            if (b < 32 || b > 255)
            {
                throw new ArgumentException("Code " + b + " for the character " + c + " is not allowed.");
            }
            encodeMap[c] = (byte)b;
            decodeMap[(byte)b] = c;
        }

        /// <summary>
        /// Writes a length byte at start followed by one byte per character, cutting text longer
        /// than lenmax. For "AB" with lenmax 10, buffer[start] is 2 and the next two bytes hold the
        /// codes. Bytes after the last character are left as they were.
        /// </summary>
        public void EncodeString(string text, byte[] buffer, int start, int lenmax)
        {
            if (buffer == null || text == null || start < 0 || start >= buffer.Length || lenmax <= 0)
            {
                throw new ArgumentException("Invalid parameters.");
            }

            int len = text.Length;
            if (len > lenmax)
            {
                len = lenmax;
            }
            // The length byte plus the characters must fit, so start + len + 1 may equal
            // buffer.Length but not exceed it.
            if (start + len + 1 > buffer.Length)
            {
                throw new ArgumentException("The buffer is too small to contain the encoded string.");
            }

            buffer[start] = (byte)len;
            for (int i = 0; i < len; i++)
            {
                buffer[start + 1 + i] = this.EncodeCharacter(text[i]);
            }
        }

        /// <summary>
        /// Tab and newline pass through as their control codes, though the map only holds codes
        /// from 32 up.
        /// </summary>
        public byte EncodeCharacter(char c)
        {
            if (c == '\t')
            {
                return (byte)c;
            }

            if (c == '\n')
            {
                return (byte)c;
            }

            // Below Extensions 81, '<' and '>' get codes 91 and 93 before the table is looked up.
            if (this.Extensions < 81) // press FW up to 2.80.
            {
                if (c == '<')
                {
                    return 91; // Character 91 On Old press were '<'
                }

                if (c == '>')
                {
                    return 93; // Character 93 On Old press were '>'
                }
            }


            // For modern fw
            byte result;
            if (this.encodeMap.TryGetValue(c, out result))
            {
                return result;
            }
            else
            {
                return (byte)'?';
            }
        }

        public Char DecodeCharacter(byte b)
        {
            Char result;
            if (this.decodeMap.TryGetValue(b, out result))
            {
                return result;
            }
            else
            {
                return '?';
            }
        }

        /// <summary>
        /// Counts bytes up to the first zero, lenmax or the end of the buffer, whichever comes
        /// first, then decodes that many; there is no length prefix. A null, empty or out-of-range
        /// input, or a lenmax of 0 or less, gives an empty string.
        /// </summary>
        public string DecodeStringNullTerminated(byte[] buffer, int start, int lenmax)
        {
            if (buffer == null || buffer.Length == 0 || start < 0 || start >= buffer.Length)
            {
                return string.Empty;
            }


            int lunghezza = 0;

            for (int i = 0; i < lenmax && (start + i) < buffer.Length; i++)
            {
                if (buffer[start + i] == 0)
                {
                    break; // stop at null terminated char
                }

                lunghezza++;
            }

            Char[] stringbuffer = new Char[lunghezza];

            for (int i = 0; i < lunghezza; i++)
            {
                stringbuffer[i] = this.DecodeCharacter(buffer[start + i]);
            }

            return new String(stringbuffer);
        }

        /// <summary>
        /// Reads a one-byte length at start and decodes that many following bytes, limited to
        /// lenmax and to the end of the buffer. A length byte of 5 with lenmax 3 returns three
        /// characters.
        /// </summary>
        public string DecodeString(byte[] buffer, int start, int lenmax)
        {
            if (buffer == null || buffer.Length == 0 || start < 0 || start >= buffer.Length)
            {
                return string.Empty;
            }

            int len = buffer[start++];
            if (len > lenmax)
            {
                len = lenmax;
            }
            if (start + len > buffer.Length)
            {
                len = buffer.Length - start;
            }


            Char[] stringbuffer = new Char[len];

            for (int i = 0; i < len; i++)
            {
                stringbuffer[i] = this.DecodeCharacter(buffer[i + start]);
            }

            return new String(stringbuffer);
        }

        /// <summary>
        /// True only when Extensions is greater than 99999.
        /// </summary>
        public bool SupportsCurveFifo
        {
            get
            {
                return this.Extensions > 99999;
            }
        }

    }
}
