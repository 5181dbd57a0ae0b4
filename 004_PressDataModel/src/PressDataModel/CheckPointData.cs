/*
 * Holds one quality checkpoint as a type code plus up to four numeric values, and converts it
 * between two binary layouts and a comma-separated text form. The CheckPointParamV1 and
 * CheckPointParamV2 factories build parameter definitions. Their read and write delegates capture
 * an address and two scale factors, so each definition decodes and encodes one fixed slot of a
 * shared byte buffer. In the V2 layout the type byte comes first and four 16-bit words follow it,
 * while in V1 three 16-bit words come first and the type byte sits at offset 6. ToString and
 * FromString form a matching text pair, and FromParameterValue accepts either an instance or that
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PressDataModel
{
    /// <summary>
    /// Represents a CheckPointData structure.
    /// </summary>
    public class CheckPointData
    {
        /// <summary>
        /// The type of checkpoint.
        /// </summary>
        public CheckPointType Type { get; private set; }
        /// <summary>
        /// The first value (interpreted according to the type).
        /// </summary>
        public double ValA { get; set; }
        /// <summary>
        /// The second value (interpreted according to the type).
        /// </summary>
        public double ValB { get; set; }
        /// <summary>
        /// The third value (interpreted according to the type).
        /// </summary>
        public double ValC { get; set; }
        /// <summary>
        /// The fourth value (interpreted according to the type).
        /// </summary>
        public double ValD { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckPointData"/> class.
        /// </summary>
        /// <param name="type">The checkpoint type.</param>
        /// <param name="valA">The first value (interpreted according to the type).</param>
        /// <param name="valB">The second value (interpreted according to the type).</param>
        /// <param name="valC">The third value (interpreted according to the type).</param>
        /// <param name="valD">The fourth value (interpreted according to the type).</param>
        public CheckPointData(CheckPointType type, double valA, double valB, double valC, double valD)
        {
            // Type has a private setter, so this constructor is the only place it is assigned; the
            // four values stay writable afterwards.
            this.Type = type;
            this.ValA = valA;
            this.ValB = valB;
            this.ValC = valC;
            this.ValD = valD;
        }

        /// <summary>
        /// Defines a checkpoint parameter (array V1 version).
        /// Only the first name is used.
        /// </summary>
        /// <param name="names">Array of checkpoint names.</param>
        /// <param name="address">Starting address.</param>
        /// <param name="scaleX">X scaling factor.</param>
        /// <param name="scaleY">Y scaling factor.</param>
        /// <returns>A new checkpoint parameter definition.</returns>
        public static ParameterModel.Parameter CheckPointParamV1(string[] names, int address, double scaleX, double scaleY)
        {
            // Forwards names[0] to the single-name overload, so an empty array throws
            // IndexOutOfRangeException and a null array throws NullReferenceException before any
            // definition is built.
            return CheckPointParamV1(names[0], address, scaleX, scaleY);
        }

        /// <summary>
        /// Defines a checkpoint parameter (single element V1 version).
        /// </summary>
        /// <param name="name">Checkpoint name.</param>
        /// <param name="address">Starting address.</param>
        /// <param name="scaleX">X scaling factor.</param>
        /// <param name="scaleY">Y scaling factor.</param>
        /// <returns>A new checkpoint parameter definition.</returns>
        public static ParameterModel.Parameter CheckPointParamV1(string name, int address, double scaleX, double scaleY)
        {
            // The read delegate decodes the V1 slot at address. The write delegate casts its value
            // to CheckPointData, so handing it any other type throws InvalidCastException. Because
            // the lambdas capture address, scaleX and scaleY, each definition keeps converting the
            // same slot with the same scaling for as long as it exists.
            return new ParameterModel.Parameter(name, 16, address,
                (buffer) => ConvertBufferToCheckPointV1(buffer, address, scaleX, scaleY),
                (val, buffer) => ConvertCheckPointToBufferV1((CheckPointData)val, buffer, address, scaleX, scaleY), 0);
        }

        /// <summary>
        /// Defines a checkpoint parameter (array V2 version).
        /// Only the first name is used.
        /// </summary>
        /// <param name="names">Array of checkpoint names.</param>
        /// <param name="address">Starting address.</param>
        /// <param name="scaleX">X scaling factor.</param>
        /// <param name="scaleY">Y scaling factor.</param>
        /// <returns>A new checkpoint parameter definition.</returns>
        public static ParameterModel.Parameter CheckPointParamV2(string[] names, int address, double scaleX, double scaleY)
        {
            // Like the V1 array overload, only names[0] is used, so the array must hold at least
            // one element.
            return CheckPointParamV2(names[0], address, scaleX, scaleY);
        }

        /// <summary>
        /// Defines a checkpoint parameter (single element V2 version).
        /// </summary>
        /// <param name="name">Checkpoint name.</param>
        /// <param name="address">Starting address.</param>
        /// <param name="scaleX">X scaling factor.</param>
        /// <param name="scaleY">Y scaling factor.</param>
        /// <returns>A new checkpoint parameter definition.</returns>
        public static ParameterModel.Parameter CheckPointParamV2(string name, int address, double scaleX, double scaleY)
        {
            // Same wiring as CheckPointParamV1, but it points at the V2 converters, whose slot
            // begins with the type byte instead of ending with it.
            return new ParameterModel.Parameter(name, 16, address, 
                (buffer) => ConvertBufferToCheckPointV2(buffer, address, scaleX, scaleY), 
                (val, buffer) => ConvertCheckPointToBufferV2((CheckPointData)val, buffer, address, scaleX, scaleY), 0);
        }


        #region Conversion - Version 2


        /// <summary>
        /// Reads a V2 slot. The byte at address is the type code, and each value is an unsigned
        /// 16-bit word at address+1, +3, +5 or +7, in BitConverter byte order, divided by scaleX or
        /// scaleY depending on the type. For example, a CP_SPEED slot whose first word holds 1234,
        /// read with scaleX 100, yields ValA 12.34.
        /// </summary>
        private static CheckPointData ConvertBufferToCheckPointV2(byte[] buffer, int address, double scaleX, double scaleY)
        {
            int cpOffset = address;
            // The cast never fails: every byte value becomes an enum value, and codes without a
            // case below fall to the default branch.
            CheckPointType cpType = (CheckPointType)buffer[cpOffset];
            double val1 = 0;
            double val2 = 0;
            double val3 = 0;
            double val4 = 0;        // Usato solo per STOP

            // The type decides both how many words are read and which scale divides each one;
            // words it does not read leave their value at 0.
            switch (cpType)
            {
                case CheckPointType.CP_SPEED:
                    val1 = BitConverter.ToUInt16(buffer, cpOffset + 1) / scaleX;
                    val2 = BitConverter.ToUInt16(buffer, cpOffset + 3) / scaleX;
                    break;
                case CheckPointType.CP_PICCO:
                    val1 = BitConverter.ToUInt16(buffer, cpOffset + 1) / scaleY;
                    val2 = BitConverter.ToUInt16(buffer, cpOffset + 3) / scaleX;
                    val3 = BitConverter.ToUInt16(buffer, cpOffset + 5) / scaleX;
                    break;
                case CheckPointData.CheckPointType.CP_PENDEN:
                    val1 = BitConverter.ToUInt16(buffer, cpOffset + 1) / scaleX;
                    val2 = BitConverter.ToUInt16(buffer, cpOffset + 3) / scaleX;
                    val3 = BitConverter.ToUInt16(buffer, cpOffset + 5) / scaleY;
                    break;
                case CheckPointData.CheckPointType.CP_FORZA:
                    val1 = BitConverter.ToUInt16(buffer, cpOffset + 1) / scaleX;
                    val2 = BitConverter.ToUInt16(buffer, cpOffset + 3) / scaleY;
                    val3 = BitConverter.ToUInt16(buffer, cpOffset + 5) / scaleY;
                    break;
                case CheckPointData.CheckPointType.CP_QUOTA:
                    val1 = BitConverter.ToUInt16(buffer, cpOffset + 1) / scaleY;
                    val2 = BitConverter.ToUInt16(buffer, cpOffset + 3) / scaleX;
                    val3 = BitConverter.ToUInt16(buffer, cpOffset + 5) / scaleX;
                    break;
                // CP_STOP reads all four words, so for this type the buffer must reach address+8.
                case CheckPointData.CheckPointType.CP_STOP:
                    val1 = BitConverter.ToUInt16(buffer, cpOffset + 1) / scaleY;
                    val2 = BitConverter.ToUInt16(buffer, cpOffset + 3) / scaleX;
                    val3 = BitConverter.ToUInt16(buffer, cpOffset + 5) / scaleX;
                    val4 = BitConverter.ToUInt16(buffer, cpOffset + 7) / scaleX;
                    break;
                // CP_NONUSATO, CP_NOFORZA and any code above 7 end here and come back as
                // CP_NONUSATO with all values 0, so the original code byte is not kept.
                default:
                    cpType = CheckPointData.CheckPointType.CP_NONUSATO;
                    break;
            }

            return new CheckPointData(cpType, val1, val2, val3, val4);
        }

        /// <summary>
        /// Writes a V2 slot starting at address: the type byte, then each value multiplied by its
        /// scale and truncated to UInt16. Example: ValA 12.345 with scaleX 100 gives 1234.5, which
        /// is stored as 1234 and reads back as 12.34.
        /// </summary>
        private static void ConvertCheckPointToBufferV2(
            CheckPointData data, byte[] buffer, int address, double scaleX, double scaleY)
        {
            buffer[address] = (byte)data.Type;
            // The loop clears up to address+8, so every type needs nine bytes from address, or
            // IndexOutOfRangeException is thrown. Clearing first also makes any word a type does
            // not write read back as 0, so a CP_NONUSATO slot ends up as nine zero bytes.
            for (int i = 1; i < 9; i++)
                buffer[address + i] = 0;

            // Types with no case here, such as CP_NOFORZA, keep only their type byte followed by
            // eight zero bytes.
            switch (data.Type)
            {
                case CheckPointData.CheckPointType.CP_NONUSATO:
                    break;

                // CP_SPEED writes only the first two words, both scaled by scaleX; the third word
                // keeps the zero from the clearing loop.
                case CheckPointData.CheckPointType.CP_SPEED:
                    BitConverter.GetBytes((UInt16)(data.ValA * scaleX)).CopyTo(buffer, address + 1);
                    BitConverter.GetBytes((UInt16)(data.ValB * scaleX)).CopyTo(buffer, address + 3);
                    break;

                case CheckPointData.CheckPointType.CP_PICCO:
                    BitConverter.GetBytes((UInt16)(data.ValA * scaleY)).CopyTo(buffer, address + 1);
                    BitConverter.GetBytes((UInt16)(data.ValB * scaleX)).CopyTo(buffer, address + 3);
                    BitConverter.GetBytes((UInt16)(data.ValC * scaleX)).CopyTo(buffer, address + 5);
                    break;

                case CheckPointData.CheckPointType.CP_PENDEN:
                    BitConverter.GetBytes((UInt16)(data.ValA * scaleX)).CopyTo(buffer, address + 1);
                    BitConverter.GetBytes((UInt16)(data.ValB * scaleX)).CopyTo(buffer, address + 3);
                    BitConverter.GetBytes((UInt16)(data.ValC * scaleY)).CopyTo(buffer, address + 5);
                    break;

                case CheckPointData.CheckPointType.CP_FORZA:
                    BitConverter.GetBytes((UInt16)(data.ValA * scaleX)).CopyTo(buffer, address + 1);
                    BitConverter.GetBytes((UInt16)(data.ValB * scaleY)).CopyTo(buffer, address + 3);
                    BitConverter.GetBytes((UInt16)(data.ValC * scaleY)).CopyTo(buffer, address + 5);
                    break;

                case CheckPointData.CheckPointType.CP_QUOTA:
                    BitConverter.GetBytes((UInt16)(data.ValA * scaleY)).CopyTo(buffer, address + 1);
                    BitConverter.GetBytes((UInt16)(data.ValB * scaleX)).CopyTo(buffer, address + 3);
                    BitConverter.GetBytes((UInt16)(data.ValC * scaleX)).CopyTo(buffer, address + 5);
                    break;

                // Only CP_STOP writes the fourth word, at address+7.
                case CheckPointData.CheckPointType.CP_STOP:
                    BitConverter.GetBytes((UInt16)(data.ValA * scaleY)).CopyTo(buffer, address + 1);
                    BitConverter.GetBytes((UInt16)(data.ValB * scaleX)).CopyTo(buffer, address + 3);
                    BitConverter.GetBytes((UInt16)(data.ValC * scaleX)).CopyTo(buffer, address + 5);
                    BitConverter.GetBytes((UInt16)(data.ValD * scaleX)).CopyTo(buffer, address + 7);
                    break;
            }
        }
        #endregion
        #region Conversion - Version 1
        /// <summary>
        /// Reads a V1 slot: three unsigned 16-bit words at address, address+2 and address+4, then
        /// the type byte at address+6, seven bytes in all. This layout has no fourth word, so ValD
        /// is always 0 here.
        /// </summary>
        private static CheckPointData ConvertBufferToCheckPointV1(byte[] buffer, int address, double scaleX, double scaleY)
        {
            int cpOffset = address;
            // The type is taken from the end of the slot before any word is read, because it
            // decides which words are read and how each is scaled.
            CheckPointType cpType = (CheckPointType)buffer[cpOffset + 6];
            double val1 = 0;
            double val2 = 0;
            double val3 = 0;
            double val4 = 0;        // Usato solo per STOP
            switch (cpType)
            {
                case CheckPointData.CheckPointType.CP_NONUSATO:
                    cpType = CheckPointData.CheckPointType.CP_NONUSATO;
                    break;

                case CheckPointData.CheckPointType.CP_SPEED:
                    val1 = BitConverter.ToUInt16(buffer, cpOffset + 0) / scaleX;
                    val2 = BitConverter.ToUInt16(buffer, cpOffset + 2) / scaleX;
                     break;

                // In this layout CP_PICCO reads only two words, both divided by scaleX, so its
                // ValC stays 0.
                case CheckPointData.CheckPointType.CP_PICCO:
                    val1 = BitConverter.ToUInt16(buffer, cpOffset + 0) / scaleX;
                    val2 = BitConverter.ToUInt16(buffer, cpOffset + 2) / scaleX;
                    break;

                case CheckPointData.CheckPointType.CP_PENDEN:
                    val1 = BitConverter.ToUInt16(buffer, cpOffset + 0) / scaleX;
                    val2 = BitConverter.ToUInt16(buffer, cpOffset + 2) / scaleX;
                    val3 = BitConverter.ToUInt16(buffer, cpOffset + 4) / scaleY;
                    break;

                case CheckPointData.CheckPointType.CP_FORZA:
                    val1 = BitConverter.ToUInt16(buffer, cpOffset + 0) / scaleX;
                    val2 = BitConverter.ToUInt16(buffer, cpOffset + 2) / scaleY;
                    val3 = BitConverter.ToUInt16(buffer, cpOffset + 4) / scaleY;
                    break;

                case CheckPointData.CheckPointType.CP_QUOTA:
                    val1 = BitConverter.ToUInt16(buffer, cpOffset + 0) / scaleY;
                    val2 = BitConverter.ToUInt16(buffer, cpOffset + 2) / scaleX;
                    val3 = BitConverter.ToUInt16(buffer, cpOffset + 4) / scaleX;
                    break;
                // CP_STOP, CP_NOFORZA and unknown codes have no case in this layout and come back
                // as CP_NONUSATO with zero values.
                default:
                    cpType = CheckPointData.CheckPointType.CP_NONUSATO;
                    break;
            }

            return new CheckPointData(cpType, val1, val2, val3, val4);
        }

        /// <summary>
        /// Writes a V1 slot: scaled values truncated to UInt16 go into the first six bytes and the
        /// type byte goes to address+6, so seven bytes from address must exist.
        /// </summary>
        private static void ConvertCheckPointToBufferV1(
            CheckPointData data, byte[] buffer, int address, double scaleX, double scaleY)
        {

            // The six value bytes are cleared first so that words a type does not use read back as
            // 0; the type byte needs no clearing because it is always written at the end.
            buffer[address + 0] = 0;
            buffer[address + 1] = 0;
            buffer[address + 2] = 0;
            buffer[address + 3] = 0;
            buffer[address + 4] = 0;
            buffer[address + 5] = 0;

            // CP_STOP and CP_NOFORZA have no case here, so for them the six value bytes stay zero
            // and only the type byte is written.
            switch (data.Type)
            {
                case CheckPointData.CheckPointType.CP_NONUSATO:
                    break;

                case CheckPointData.CheckPointType.CP_SPEED:
                case CheckPointData.CheckPointType.CP_PICCO:
                    BitConverter.GetBytes((UInt16)(data.ValA * scaleX)).CopyTo(buffer, address + 0);
                    BitConverter.GetBytes((UInt16)(data.ValB * scaleX)).CopyTo(buffer, address + 2);
                    break;

                case CheckPointData.CheckPointType.CP_PENDEN:
                    BitConverter.GetBytes((UInt16)(data.ValA * scaleX)).CopyTo(buffer, address + 0);
                    BitConverter.GetBytes((UInt16)(data.ValB * scaleX)).CopyTo(buffer, address + 2);
                    BitConverter.GetBytes((UInt16)(data.ValC * scaleY)).CopyTo(buffer, address + 4);
                    break;

                case CheckPointData.CheckPointType.CP_FORZA:
                    BitConverter.GetBytes((UInt16)(data.ValA * scaleX)).CopyTo(buffer, address + 0);
                    BitConverter.GetBytes((UInt16)(data.ValB * scaleY)).CopyTo(buffer, address + 2);
                    BitConverter.GetBytes((UInt16)(data.ValC * scaleY)).CopyTo(buffer, address + 4);
                    break;

                case CheckPointData.CheckPointType.CP_QUOTA:
                    BitConverter.GetBytes((UInt16)(data.ValA * scaleY)).CopyTo(buffer, address + 0);
                    BitConverter.GetBytes((UInt16)(data.ValB * scaleX)).CopyTo(buffer, address + 2);
                    BitConverter.GetBytes((UInt16)(data.ValC * scaleX)).CopyTo(buffer, address + 4);
                    break;
            }

            // Written last and unconditionally, so every type, even one with no branch above,
            // still has its code stored.
            buffer[address + 6] = (byte)data.Type;
        }

        #endregion

        /// <summary>
        /// Converts the checkpoint to its string representation.
        /// </summary>
        /// <returns>A string representation of the checkpoint.</returns>
        public override string ToString()
        {
            // Local formatter that uses the invariant culture, a dot decimal separator, at most
            // four decimals and no trailing zeros. For example, 12.5 gives '12.5' and 3.14159
            // gives '3.1416', so the text drops precision beyond four decimals.
            string F(double d) => d.ToString("0.####", CultureInfo.InvariantCulture);

            // The leading number is the enum code, and the number of values after it is exactly
            // what FromString requires for that type, so the output parses back to the same type.
            // For example, CP_FORZA with 1.5, 20 and 30 becomes '4,1.5,20,30'.
            switch (Type)
            {
                case CheckPointType.CP_NONUSATO:
                    return "0";
                case CheckPointType.CP_SPEED:
                    return $"1,{F(ValA)},{F(ValB)}";
                case CheckPointType.CP_PICCO:
                    return $"2,{F(ValA)},{F(ValB)},{F(ValC)}";
                case CheckPointType.CP_PENDEN:
                    return $"3,{F(ValA)},{F(ValB)},{F(ValC)},{F(ValD)}";
                case CheckPointType.CP_FORZA:
                    return $"4,{F(ValA)},{F(ValB)},{F(ValC)}";
                case CheckPointType.CP_QUOTA:
                    return $"5,{F(ValA)},{F(ValB)},{F(ValC)}";
                case CheckPointType.CP_STOP:
                    return $"6,{F(ValA)},{F(ValB)},{F(ValC)},{F(ValD)}";
                // CP_NOFORZA has no text form, so it throws here just like any out-of-range code.
                default:
                    throw new InvalidOperationException("Unknown CheckPointType");
            }
        }
        /// <summary>
        /// Converts a parameter value (string or CheckPointData) to a CheckPointData instance.
        /// </summary>
        /// <param name="value">The parameter value, expected as a string or an existing CheckPointData instance.</param>
        /// <returns>The corresponding <see cref="CheckPointData"/> object.</returns>
        /// <exception cref="InvalidCastException">Thrown if the value cannot be converted.</exception>
        public static CheckPointData FromParameterValue(object value)
        {
            // An existing instance is returned as the same reference, not a copy, so changes to
            // the result affect the caller's object.
            if (value is CheckPointData cp)
                return cp;

            if (value is string s)
                return FromString(s);

            // Any other type, and null, reach this throw; for null the type name in the message is
            // empty.
            throw new InvalidCastException(
                $"Cannot convert value of type {value?.GetType().Name} to CheckPointData.");
        }

        /// <summary>
        /// Converts a string description into a <see cref="CheckPointData"/> instance.
        /// The string must respect the following format:
        ///   [type], [value], [value], ...
        /// Where [type] corresponds to the respective numeric code of CheckPointType
        /// followed by a fixed number of parameters (example: type 4 -> 3 params).
        /// </summary>
        /// <param name="s">The input string.</param>
        /// <returns>A <see cref="CheckPointData"/> instance corresponding to the string.</returns>
        /// <exception cref="ArgumentException">Thrown if the string is null or empty.</exception>
        /// <exception cref="FormatException">Thrown if the string is invalid.</exception>
        public static CheckPointData FromString(string s)
        {
            // Empty, null and whitespace-only input throws ArgumentException rather than
            // FormatException.
            if (string.IsNullOrWhiteSpace(s))
                throw new ArgumentException("Input string is null or empty.");

            // Splits on commas only, and each token is trimmed below, so spaces around values are
            // accepted, as in '4, 1.5, 20, 30'.
            var parts = s.Split(',');
            if (parts.Length < 1)
                throw new FormatException("Input string is invalid.");

            // The code is parsed with int.Parse in the current culture, and a non-numeric code
            // throws FormatException. Any integer can be cast to the enum; codes without a case
            // below reach the default branch.
            int typeCode = int.Parse(parts[0].Trim());
            var cpType = (CheckPointData.CheckPointType)typeCode;

            double val1 = 0, val2 = 0, val3 = 0, val4 = 0;

            switch (cpType)
            {
                // Code 0 checks no count, so both '0' and '0,5' give CP_NONUSATO with all values
                // 0.
                case CheckPointData.CheckPointType.CP_NONUSATO:
                    break;

                // Each typed case demands an exact number of parts, the code plus its values, and
                // more or fewer throws FormatException. Values are parsed with the invariant
                // culture, so the decimal separator must be a dot.
                case CheckPointData.CheckPointType.CP_SPEED:
                    if (parts.Length != 3)
                        throw new FormatException("CP_SPEED requires 2 values.");
                    val1 = double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture);
                    val2 = double.Parse(parts[2].Trim(), CultureInfo.InvariantCulture);
                    break;

                case CheckPointData.CheckPointType.CP_PICCO:
                    if (parts.Length != 4)
                        throw new FormatException("CP_PICCO requires 3 values.");
                    val1 = double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture);
                    val2 = double.Parse(parts[2].Trim(), CultureInfo.InvariantCulture);
                    val3 = double.Parse(parts[3].Trim(), CultureInfo.InvariantCulture);
                    break;

                // CP_PENDEN and CP_STOP both take four values, and they are the only types that
                // fill ValD from text.
                case CheckPointData.CheckPointType.CP_PENDEN:
                case CheckPointData.CheckPointType.CP_STOP:
                    if (parts.Length != 5)
                        throw new FormatException($"{cpType} requires 4 values.");
                    val1 = double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture);
                    val2 = double.Parse(parts[2].Trim(), CultureInfo.InvariantCulture);
                    val3 = double.Parse(parts[3].Trim(), CultureInfo.InvariantCulture);
                    val4 = double.Parse(parts[4].Trim(), CultureInfo.InvariantCulture);
                    break;

                case CheckPointData.CheckPointType.CP_FORZA:
                case CheckPointData.CheckPointType.CP_QUOTA:
                    if (parts.Length != 4)
                        throw new FormatException($"{cpType} requires 3 values.");
                    val1 = double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture);
                    val2 = double.Parse(parts[2].Trim(), CultureInfo.InvariantCulture);
                    val3 = double.Parse(parts[3].Trim(), CultureInfo.InvariantCulture);
                    break;

                // CP_NOFORZA, code 7, is rejected here in the same way as an unknown code.
                default:
                    throw new InvalidOperationException("Unknown CheckPointType");
            }

            return new CheckPointData(cpType, val1, val2, val3, val4);
        }

        /// <summary>
        /// Checkpoint types.
        /// </summary>
        public enum CheckPointType
        {
            /// <summary>
            /// Each code is both the byte stored in the binary slots and the leading number of the
            /// text form.
            /// </summary>
            CP_NONUSATO = 0,
            CP_SPEED = 1,
            CP_PICCO = 2,
            CP_PENDEN = 3,
            CP_FORZA = 4,
            CP_QUOTA = 5,
            CP_STOP = 6,
            /// <summary>
            /// No converter has a branch for CP_NOFORZA: both decoders turn it into CP_NONUSATO,
            /// and ToString and FromString throw for it.
            /// </summary>
            CP_NOFORZA = 7,
        }

    }
}
