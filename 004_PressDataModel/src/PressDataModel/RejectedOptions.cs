/*
 * Models four on/off rejection options that each live as one bit in four consecutive 3-byte
 * little-endian fields of a parameter buffer. The class converts them to and from that buffer, and
 * to and from a comma-separated text of 0s and 1s. RejectedOptionsParam binds a name, byte address
 * and bit position into a Parameter whose getter and setter close over those values. Every read
 * and write therefore touches bytes address through address+11, and changes only the chosen bit of
 * each field. ToString and FromString are inverses for the four-value text format.
 */
using System;

namespace PressDataModel
{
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

        public override string ToString()
        {
            // Default string format: "0, 1, 0, 0"
            return $"{(ImmediateStop ? 1 : 0)}, {(NoReturn ? 1 : 0)}, {(AskPassword ? 1 : 0)}, {(Special ? 1 : 0)}";
        }

        // Static method to create a Parameter for RejectedOptions
        public static ParameterModel.Parameter RejectedOptionsParam(string name, int address, int bitPosition)
        {
            // The getter and setter capture address and bitPosition, so this Parameter always
            // reads and writes the same bit. The setter casts val to RejectedOptions, so any other
            // type throws InvalidCastException.
            return new ParameterModel.Parameter(
                name: name,
                bitCount: 16,
                address: address,
                convertFromBuffer: buffer => ConvertBufferToRejectedOptions(buffer, address, bitPosition),
                convertToBuffer: (val, buffer) => ConvertRejectedOptionsToBuffer((RejectedOptions)val, buffer, address, bitPosition),
                firstBit: bitPosition
            );
        }

        // Helper method to convert buffer data into RejectedOptions with bit position
        private static RejectedOptions ConvertBufferToRejectedOptions(byte[] buffer, int address, int bitPosition)
        {
            // Calculate bit mask for the specific bit position
            int bitMask = (1 << bitPosition);

            // Read the 4 fields (each is 3 bytes)
            uint field1 = (uint)(buffer[address + 0] | buffer[address + 1] << 8 | buffer[address + 2] << 16);
            // Field n starts at address + 3*(n-1) and is read low byte first. For example, bytes
            // 04 00 00 at address give field1 = 4. The buffer must hold at least address+12 bytes
            // or indexing throws.
            uint field2 = (uint)(buffer[address + 3] | buffer[address + 4] << 8 | buffer[address + 5] << 16);
            uint field3 = (uint)(buffer[address + 6] | buffer[address + 7] << 8 | buffer[address + 8] << 16);
            uint field4 = (uint)(buffer[address + 9] | buffer[address + 10] << 8 | buffer[address + 11] << 16);

            // Check if the specific bit is set in each field
            bool immediateStop = (field1 & bitMask) != 0;
            // bitPosition must be 0 to 23 to fall inside a 3-byte field. With bitPosition 2 the
            // mask is 4, so field1 = 4 makes ImmediateStop true and field1 = 3 makes it false.
            bool noReturn = (field2 & bitMask) != 0;
            bool askPassword = (field3 & bitMask) != 0;
            bool special = (field4 & bitMask) != 0;

            return new RejectedOptions(immediateStop, noReturn, askPassword, special);
        }

        // Helper method to convert RejectedOptions into buffer data at specific bit position
        private static void ConvertRejectedOptionsToBuffer(RejectedOptions opts, byte[] buffer, int address, int bitPosition)
        {
            // Calculate bit mask for the specific bit position
            int bitMask = (1 << bitPosition);

            // Read current field values
            uint field1 = (uint)(buffer[address + 0] | buffer[address + 1] << 8 | buffer[address + 2] << 16);
            // The current values are read first so that the other bits of each field keep their
            // values and only the masked bit changes.
            uint field2 = (uint)(buffer[address + 3] | buffer[address + 4] << 8 | buffer[address + 5] << 16);
            uint field3 = (uint)(buffer[address + 6] | buffer[address + 7] << 8 | buffer[address + 8] << 16);
            uint field4 = (uint)(buffer[address + 9] | buffer[address + 10] << 8 | buffer[address + 11] << 16);

            // Set or clear the specific bit in each field
            if (opts.ImmediateStop)
                field1 |= (uint)bitMask; // Set the bit
            else
                field1 &= ~(uint)bitMask; // Clear the bit

            if (opts.NoReturn)
                field2 |= (uint)bitMask; // Set the bit
            else
                field2 &= ~(uint)bitMask; // Clear the bit

            if (opts.AskPassword)
                field3 |= (uint)bitMask; // Set the bit
            else
                field3 &= ~(uint)bitMask; // Clear the bit

            if (opts.Special)
                field4 |= (uint)bitMask; // Set the bit
            else
                field4 &= ~(uint)bitMask; // Clear the bit

            // Write the updated field values back to the buffer
            buffer[address + 0] = (byte)(field1 & 0xFF);
            // Each field is written back low byte first, exactly mirroring the layout used when
            // reading.
            buffer[address + 1] = (byte)((field1 >> 8) & 0xFF);
            buffer[address + 2] = (byte)((field1 >> 16) & 0xFF);

            buffer[address + 3] = (byte)(field2 & 0xFF);
            buffer[address + 4] = (byte)((field2 >> 8) & 0xFF);
            buffer[address + 5] = (byte)((field2 >> 16) & 0xFF);

            buffer[address + 6] = (byte)(field3 & 0xFF);
            buffer[address + 7] = (byte)((field3 >> 8) & 0xFF);
            buffer[address + 8] = (byte)((field3 >> 16) & 0xFF);

            buffer[address + 9] = (byte)(field4 & 0xFF);
            buffer[address + 10] = (byte)((field4 >> 8) & 0xFF);
            buffer[address + 11] = (byte)((field4 >> 16) & 0xFF);
        }
        // Method to convert a string into RejectedOptions
        // Expected input format: "0, 1, 0, 0"
        public static RejectedOptions FromString(string input)
        {
            // Null, empty or whitespace-only input is rejected with ArgumentException before Split
            // runs.
            if (string.IsNullOrWhiteSpace(input))
                throw new ArgumentException("Input string is null or empty.");

            // Split by commas (spaces are trimmed while parsing)
            string[] parts = input.Split(',');
            // Exactly four comma-separated parts are required. "0,1,0" throws, and so does
            // "0,1,0,0," because the trailing comma yields a fifth, empty part.
            if (parts.Length != 4)
                throw new FormatException("Input string must contain exactly four values.");

            // The positions follow the ToString order, so "0, 1, 0, 0" sets only NoReturn.
            bool immediateStop = ParseBool(parts[0]);
            bool noReturn = ParseBool(parts[1]);
            bool askPassword = ParseBool(parts[2]);
            bool special = ParseBool(parts[3]);

            return new RejectedOptions(immediateStop, noReturn, askPassword, special);
        }

        // Helper to parse a string boolean ("0" or "1")
        private static bool ParseBool(string value)
        {
            // Only the trimmed strings "1" and "0" are accepted. "true", "01" or an empty part, as
            // in "1,,0,0", throw FormatException.
            value = value.Trim();
            if (value == "1") return true;
            if (value == "0") return false;
            throw new FormatException($"Invalid boolean value: '{value}'. Expected '1' or '0'.");
        }
    }
}
