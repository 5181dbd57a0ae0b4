/*
 * Holds four reject-handling flags and converts them to and from a parameter buffer and a
 * comma-separated text form. RejectedOptionsParam builds a Parameter whose read and write
 * delegates call the private buffer converters with the same address and bit position. In the
 * buffer, each flag is one bit in its own three-byte little-endian field, and the four fields lie
 * back to back from address. ToString and FromString use the same flag order, so text round-trips.
 */
using System;

namespace PressDataModel
{
    using ParameterModel;
    using CallaNo;

    public class RejectedOptions
    {
        public bool ImmediateStop { get; set; }
        public bool NoReturn { get; set; }
        public bool AskPassword { get; set; }
        public bool Special { get; set; }

        public RejectedOptions(bool immediateStop, bool noReturn, bool askPassword, bool special)
        {
            ImmediateStop = immediateStop;
            NoReturn = noReturn;
            AskPassword = askPassword;
            Special = special;
        }

        /// <summary>
        /// Writes each flag as 1 or 0 in the order stop, no return, password, special, for example
        /// "1, 0, 0, 1".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}, {3}",
                ImmediateStop ? 1 : 0, NoReturn ? 1 : 0, AskPassword ? 1 : 0, Special ? 1 : 0);
        }

        /// <summary>
        /// Both delegates capture the same address and bitPosition, so reading and writing touch
        /// the same twelve bytes and the same bit.
        /// </summary>
        public static Parameter RejectedOptionsParam(string name, int address, int bitPosition)
        {
            return new Parameter(
                name, 16, address,
                buffer => ConvertBufferToRejectedOptions(buffer, address, bitPosition),
                (val, buffer) => ConvertRejectedOptionsToBuffer((RejectedOptions)val, buffer, address, bitPosition),
                bitPosition);
        }

        /// <summary>
        /// Reads each three-byte field low byte first and tests a single bit. Bytes address to
        /// address+11 must exist, or indexing throws. For example, with bitPosition 3 the mask is
        /// 8, and stop bytes 08 00 00 give stop24 = 8, so ImmediateStop is true.
        /// </summary>
        private static RejectedOptions ConvertBufferToRejectedOptions(byte[] buffer, int address, int bitPosition)
        {
            // Only bitPosition values 0 to 23 fall inside the 24 bits assembled from each field.
            int mask = 1 << bitPosition;

            int stop24 = buffer[address] | buffer[address + 1] << 8 | buffer[address + 2] << 16;
            uint return24 = buffer[address + 3] | (uint)(buffer[address + 4] << 8) | (uint)(buffer[address + 5] << 16);
            uint pass24 = buffer[address + 6] | (uint)(buffer[address + 7] << 8) | (uint)(buffer[address + 8] << 16);
            uint special24 = buffer[address + 9] | (uint)(buffer[address + 10] << 8) | (uint)(buffer[address + 11] << 16);

            bool immediateStop = ((uint)stop24 & mask) != 0;
            bool noReturn = (return24 & mask) != 0;
            bool askPassword = (pass24 & mask) != 0;
            bool special = (special24 & mask) != 0;

            return new RejectedOptions(immediateStop, noReturn, askPassword, special);
        }

        /// <summary>
        /// Does a read-modify-write on each field: it rebuilds the 24-bit value, sets or clears
        /// only the mask bit, and writes all three bytes back. All other bits in the buffer keep
        /// their values. For example, with bitPosition 2 and ImmediateStop false, stop bytes FF 00
        /// 00 become FB 00 00.
        /// </summary>
        private static void ConvertRejectedOptionsToBuffer(RejectedOptions opts, byte[] buffer, int address, int bitPosition)
        {
            int mask = 1 << bitPosition;

            // ImmediateStop: bytes [addr+0..+2]
            uint stop24 = (uint)(buffer[address] | (buffer[address + 1] << 8) | (buffer[address + 2] << 16));
            if (opts.ImmediateStop) stop24 |= (uint)mask; else stop24 &= (uint)~mask;
            buffer[address] = (byte)(stop24 & 0xFF);
            buffer[address + 1] = (byte)((stop24 >> 8) & 0xFF);
            buffer[address + 2] = (byte)((stop24 >> 16) & 0xFF);

            // NoReturn: bytes [addr+3..+5]
            uint return24 = (uint)(buffer[address + 3] | (buffer[address + 4] << 8) | (buffer[address + 5] << 16));
            if (opts.NoReturn) return24 |= (uint)mask; else return24 &= (uint)~mask;
            buffer[address + 3] = (byte)(return24 & 0xFF);
            buffer[address + 4] = (byte)((return24 >> 8) & 0xFF);
            buffer[address + 5] = (byte)((return24 >> 16) & 0xFF);

            // AskPassword: bytes [addr+6..+8]
            uint pass24 = (uint)(buffer[address + 6] | (buffer[address + 7] << 8) | (buffer[address + 8] << 16));
            if (opts.AskPassword) pass24 |= (uint)mask; else pass24 &= (uint)~mask;
            buffer[address + 6] = (byte)(pass24 & 0xFF);
            buffer[address + 7] = (byte)((pass24 >> 8) & 0xFF);
            buffer[address + 8] = (byte)((pass24 >> 16) & 0xFF);

            // Special: bytes [addr+9..+11]
            uint special24 = (uint)(buffer[address + 9] | (buffer[address + 10] << 8) | (buffer[address + 11] << 16));
            if (opts.Special) special24 |= (uint)mask; else special24 &= (uint)~mask;
            buffer[address + 9] = (byte)(special24 & 0xFF);
            buffer[address + 10] = (byte)((special24 >> 8) & 0xFF);
            buffer[address + 11] = (byte)((special24 >> 16) & 0xFF);
        }

        /// <summary>
        /// Expects exactly four comma-separated parts, each "1" or "0" after trimming. Null or
        /// blank input throws ArgumentException. A wrong part count or any other value throws
        /// FormatException.
        /// </summary>
        public static RejectedOptions FromString(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                throw new ArgumentException("Input string is null or empty.");

            string[] parts = input.Split(',');
            if (parts.Length != 4)
                throw new FormatException("Input string must contain exactly four values.");

            bool immediateStop = ParseBool(parts[0]);
            bool noReturn = ParseBool(parts[1]);
            bool askPassword = ParseBool(parts[2]);
            bool special = ParseBool(parts[3]);

            return new RejectedOptions(immediateStop, noReturn, askPassword, special);
        }

        private static bool ParseBool(string value)
        {
            // Trimming accepts the space that ToString writes after each comma.
            value = value.Trim();
            if (value == "1") return true;
            if (value == "0") return false;
            throw new FormatException("Invalid boolean value: '" + value + "'. Expected '1' or '0'.");
        }
    }
}
