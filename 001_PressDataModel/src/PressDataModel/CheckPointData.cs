/*
 * Represents one check-point setting of the press controller and converts it between three forms:
 * two fixed binary layouts in device memory, and a comma-separated text. CheckPointParamV1 and
 * CheckPointParamV2 build a Parameter bound to a byte address. Its read and write delegates call
 * the matching private converter with that address and the two scale factors captured in the
 * closure. Each converter switches on the check-point type to decide which of ValA..ValD are
 * stored and which scale applies to each. Raw values are unsigned 16-bit words in BitConverter's
 * host byte order. ToString and FromString form the text pair, and FromParameterValue accepts
 * either an existing object or that text.
 */
using ParameterModel;
using System;
using System.Globalization;

namespace PressDataModel
{
    /// <summary>
    /// Holds a type code and up to four numeric values whose meaning depends on the type; values a
    /// type does not use stay 0 after decoding or parsing.
    /// </summary>
    public class CheckPointData
    {
        /// <summary>
        /// The numeric values are the codes stored in device memory and written first in the text
        /// form, so renumbering a member changes both the binary and the text encoding.
        /// </summary>
        public enum CheckPointType
        {
            /// <summary>
            /// Also the result of decoding any code that no converter branch recognises.
            /// </summary>
            CP_NONUSATO = 0,
            CP_SPEED = 1,           // Speed Change        [ValA=position] [ValB=Target speed] 
            CP_PICCO = 2,           // Force Peak          [ValA=position] [ValB=Force]
            CP_PENDEN = 3,          // Sign of the Derivate[ValA=position] [ValB=Force] [ValC=Derivate][ValD=Time]
            CP_FORZA = 4,           // Force Range         [ValA=position] [ValB=Force value to control][ValC=Force Band to check]
            CP_QUOTA = 5,           // Position Range      [ValA=position] [ValB=Position value to check][ValC=Position Band to check]
            CP_STOP = 6,            // Forced Pause        [ValA=position] [ValB=Force][ValC=Position][ValD=Pause Time]
            /// <summary>
            /// No converter or text branch handles this code: both decoders turn it into
            /// CP_NONUSATO, while ToString and FromString throw InvalidOperationException for it.
            /// </summary>
            CP_NOFORZA = 7          // Forced Pause        NON USATO e NON SUPPORTATO SU PRESSRIGHTDRV
        }

        /// <summary>
        /// Set only by the constructor, so a check point's kind is fixed once created while its
        /// values stay editable.
        /// </summary>
        public CheckPointType Type { get; private set; }
        /// <summary>
        /// In device memory each value is multiplied by scaleX or scaleY and truncated to a whole
        /// 16-bit unit, so a decoded value carries at most the precision of one raw unit divided by
        /// its scale.
        /// </summary>
        public double ValA { get; set; }
        public double ValB { get; set; }
        public double ValC { get; set; }
        public double ValD { get; set; }

        public CheckPointData(CheckPointType type, double valA, double valB, double valC, double valD)
        {
            Type = type;
            ValA = valA;
            ValB = valB;
            ValC = valC;
            ValD = valD;
        }

        /// <summary>
        /// Uses only the first element of names; an empty array throws IndexOutOfRangeException.
        /// </summary>
        public static Parameter CheckPointParamV1(string[] names, int address, double scaleX, double scaleY)
        {
            return CheckPointParamV1(names[0], address, scaleX, scaleY);
        }

        /// <summary>
        /// Binds a parameter at address using the V1 layout: reading decodes from buffer[address]
        /// onward, and writing encodes the value held by the parameter. The write delegate casts
        /// that value directly, so anything other than a CheckPointData throws
        /// InvalidCastException.
        /// </summary>
        public static Parameter CheckPointParamV1(string name, int address, double scaleX, double scaleY)
        {
            return new Parameter(
                name,
                16,
                address,
                delegate (byte[] buffer) { return ConvertBufferToCheckPointV1(buffer, address,scaleX,scaleY); },
                delegate (object val, byte[] buffer) { ConvertCheckPointToBufferV1((CheckPointData)val, buffer, address, scaleX, scaleY); }
            );
        }

        /// <summary>
        /// Same as the V1 overload but with the V2 layout, where the type byte comes first instead
        /// of last.
        /// </summary>
        public static Parameter CheckPointParamV2(string[] names, int address, double scaleX, double scaleY)
        {
            return CheckPointParamV2(names[0], address, scaleX, scaleY);
        }

        public static Parameter CheckPointParamV2(string name, int address, double scaleX, double scaleY)
        {
            return new Parameter(
                name,
                16,
                address,
                delegate (byte[] buffer) { return ConvertBufferToCheckPointV2(buffer, address, scaleX, scaleY); },
                delegate (object val, byte[] buffer) { ConvertCheckPointToBufferV2((CheckPointData)val, buffer, address, scaleX, scaleY); }
            );
        }

        /// <summary>
        /// Decodes the V2 layout: byte 0 is the type code, followed by up to four 16-bit words at
        /// offsets 1, 3, 5 and 7, each divided by a scale to give an engineering value. For
        /// example, with scaleX 100 a CP_SPEED word of 1250 at offsets 1..2 yields ValA 12.5.
        /// Values the type does not use stay 0.
        /// </summary>
        private static CheckPointData ConvertBufferToCheckPointV2(byte[] buffer, int address, double scaleX, double scaleY)
        {
            // A byte outside the enum still casts without error; the default branch then maps it
            // to CP_NONUSATO.
            CheckPointType type = (CheckPointType)buffer[address];
            double valA = 0, valB = 0, valC = 0, valD = 0;
            switch(type)
            {
                case CheckPointType.CP_SPEED:
                    //B0 -> type (0 -> 1)   B1..B2 -> Position B3..B4 -> speed
                    valA = BitConverter.ToUInt16(buffer, address + 1) / scaleX;
                    valB = BitConverter.ToUInt16(buffer, address + 3) / scaleX;
                    break;
                case CheckPointType.CP_PICCO:
                    //B0 -> type (it's already applied 0 -> 1)    B1..B2 -> Position B3..B4 -> Z B5..B6 -> force
                    valA = BitConverter.ToUInt16(buffer, address + 1) / scaleY;
                    valB = BitConverter.ToUInt16(buffer, address + 3) / scaleX;
                    valC = BitConverter.ToUInt16(buffer, address + 5) / scaleX;
                    break;
                case CheckPointType.CP_PENDEN:
                    //B0 -> type (it's already applied 0 -> 4)B1..B2 -> position B3..B4 -> force B5..B6 -> force derivative
                    valA = BitConverter.ToUInt16(buffer, address + 1) / scaleX;
                    valB = BitConverter.ToUInt16(buffer, address + 3) / scaleX;
                    valC = BitConverter.ToUInt16(buffer, address + 5) / scaleY;
                    break;
                case CheckPointType.CP_FORZA:
                    //B0 -> type (0 -> 5)  B1..B2 -> position B3..B4 -> force B5..B6 -> force
                    valA = BitConverter.ToUInt16(buffer, address + 1) / scaleX;
                    valB = BitConverter.ToUInt16(buffer, address + 3) / scaleY;
                    valC = BitConverter.ToUInt16(buffer, address + 5) / scaleY;
                    break;
                case CheckPointType.CP_QUOTA:
                    //B0 -> tipo (0 -> 6)  B1..B2 -> position B3..B4 -> Z B5..B6 -> Z
                    valA = BitConverter.ToUInt16(buffer, address + 1) / scaleY;
                    valB = BitConverter.ToUInt16(buffer, address + 3) / scaleX;
                    valC = BitConverter.ToUInt16(buffer, address + 5) / scaleX;
                    break;
                // The longest record reads up to offset 8, so buffer must hold at least address +
                // 9 bytes for this type.
                case CheckPointType.CP_STOP:
                    //B0 -> tipo (0 -> 7)  B1..B2 -> position B3..B4 -> Force B5..B6 -> Z B7..B8 -> pause time
                    valA = BitConverter.ToUInt16(buffer, address + 1) / scaleY;
                    valB = BitConverter.ToUInt16(buffer, address + 3) / scaleX;
                    valC = BitConverter.ToUInt16(buffer, address + 5) / scaleX;
                    valD = BitConverter.ToUInt16(buffer, address + 7) / scaleX;
                    break;
                // Also reached by CP_NONUSATO and CP_NOFORZA, so both decode as CP_NONUSATO with
                // all values 0.
                default:
                    type = CheckPointType.CP_NONUSATO;
                    break;
            }
            return new CheckPointData(type, valA, valB, valC, valD);
        }

        /// <summary>
        /// Encodes the V2 layout: writes the type code to byte 0, clears bytes 1..8, then writes
        /// each used value multiplied by its scale and cast to ushort. The cast drops the fraction;
        /// for example, ValA 12.345 with scaleX 100 is stored as 1234 and reads back as 12.34.
        /// </summary>
        private static void ConvertCheckPointToBufferV2(CheckPointData data, byte[] buffer, int address, double scaleX, double scaleY)
        {
            buffer[address] = (byte)data.Type;
            // Clearing all eight data bytes, not just those this type writes, keeps leftovers of a
            // previously stored type out of the record.
            for(int i = 1; i < 9; i++)
            {
                buffer[address + i] = 0;
            }
            // CP_NONUSATO and CP_NOFORZA match no case, so they are stored as the bare type byte
            // followed by zeros.
            switch (data.Type)
            {
                case CheckPointType.CP_SPEED:
                    //B0 -> type (0 -> 1)   B1..B2 -> Position B3..B4 -> speed
                    BitConverter.GetBytes((ushort)(data.ValA * scaleX)).CopyTo(buffer, address + 1);
                    BitConverter.GetBytes((ushort)(data.ValB * scaleX)).CopyTo(buffer, address + 3);

                    break;
                case CheckPointType.CP_PICCO:
                    //B0 -> type (it's already applied 0 -> 1)    B1..B2 -> Position B3..B4 -> Z B5..B6 -> force
                    BitConverter.GetBytes((ushort)(data.ValA * scaleY)).CopyTo(buffer, address + 1);
                    BitConverter.GetBytes((ushort)(data.ValB * scaleX)).CopyTo(buffer, address + 3);
                    BitConverter.GetBytes((ushort)(data.ValC * scaleX)).CopyTo(buffer, address + 5);
                    break;
                case CheckPointType.CP_PENDEN:
                    //B0 -> type (it's already applied 0 -> 4)B1..B2 -> position B3..B4 -> force B5..B6 -> force derivative
                    BitConverter.GetBytes((ushort)(data.ValA * scaleX)).CopyTo(buffer, address + 1);
                    BitConverter.GetBytes((ushort)(data.ValB * scaleX)).CopyTo(buffer, address + 3);
                    BitConverter.GetBytes((ushort)(data.ValC * scaleY)).CopyTo(buffer, address + 5);
                    break;
                case CheckPointType.CP_FORZA:
                    //B0 -> tipo (0 -> 5)  B1..B2 -> position B3..B4 -> force B5..B6 -> force
                    BitConverter.GetBytes((ushort)(data.ValA * scaleX)).CopyTo(buffer, address + 1);
                    BitConverter.GetBytes((ushort)(data.ValB * scaleY)).CopyTo(buffer, address + 3);
                    BitConverter.GetBytes((ushort)(data.ValC * scaleY)).CopyTo(buffer, address + 5);
                    break;
                case CheckPointType.CP_QUOTA:
                    //B0 -> tipo (0 -> 6)  B1..B2 -> position B3..B4 -> Z B5..B6 -> Z
                    BitConverter.GetBytes((ushort)(data.ValA * scaleY)).CopyTo(buffer, address + 1);
                    BitConverter.GetBytes((ushort)(data.ValB * scaleX)).CopyTo(buffer, address + 3);
                    BitConverter.GetBytes((ushort)(data.ValC * scaleX)).CopyTo(buffer, address + 5);
                    break;
                case CheckPointType.CP_STOP:
                    //B0 -> tipo (0 -> 7)  B1..B2 -> position B3..B4 -> Force B5..B6 -> Z B7..B8 -> pause time
                    BitConverter.GetBytes((ushort)(data.ValA * scaleY)).CopyTo(buffer, address + 1);
                    BitConverter.GetBytes((ushort)(data.ValB * scaleX)).CopyTo(buffer, address + 3);
                    BitConverter.GetBytes((ushort)(data.ValC * scaleX)).CopyTo(buffer, address + 5);
                    BitConverter.GetBytes((ushort)(data.ValD * scaleX)).CopyTo(buffer, address + 7);
                    break;
            }
        }

        /// <summary>
        /// Decodes the V1 layout, where the type code sits after the data at byte 6 and the 16-bit
        /// words start at offsets 0, 2 and 4, so buffer needs at least address + 7 bytes. The code
        /// byte is cast straight to the enum, so V1 and V2 use the same numbering. ValD is never
        /// read here, and CP_STOP has no case, so it decodes as CP_NONUSATO like any unlisted code.
        /// </summary>
        private static CheckPointData ConvertBufferToCheckPointV1(byte[] buffer, int address ,double scaleX,double scaleY)
        {
            CheckPointType type = (CheckPointType)buffer[address + 6];
            double valA = 0, valB = 0, valC = 0, valD = 0;
            switch(type)
            {
                case CheckPointType.CP_NONUSATO:
                    type = CheckPointType.CP_NONUSATO;
                    break;
                case CheckPointType.CP_SPEED:
                    //B0..B1 -> position B2..B3 -> speed B4..B5 non usati B6 type (0:SPEED 1:PICCO 2:PD 3:FORZA 4:QUOTA)
                    valA = BitConverter.ToUInt16(buffer, address) / scaleX;
                    valB = BitConverter.ToUInt16(buffer, address + 2) / scaleX;
                    break;
                case CheckPointType.CP_PICCO:
                    valA = BitConverter.ToUInt16(buffer, address) / scaleX;
                    valB = BitConverter.ToUInt16(buffer, address + 2) / scaleX;
                    //B0..B1 -> position B2..B3 -> Force value B4..B5 non usati B6 type (0:SPEED 1:PICCO 2:PD 3:FORZA 4:QUOTA)
                    break;
                case CheckPointType.CP_PENDEN:
                    //B0..B1 -> position B2..B3 -> Force Derivative Value B4..B5 Time in ms (converted in HEX from decimal) B6 type (0:SPEED 1:PICCO 2:PD 3:FORZA 4:QUOTA)
                    valA = BitConverter.ToUInt16(buffer, address) / scaleX;
                    valB = BitConverter.ToUInt16(buffer, address + 2) / scaleX;
                    valC = BitConverter.ToUInt16(buffer, address + 4) / scaleY;
                    break;
                case CheckPointType.CP_FORZA:
                    valA = BitConverter.ToUInt16(buffer, address) / scaleX;
                    valB = BitConverter.ToUInt16(buffer, address + 2) / scaleY;
                    valC = BitConverter.ToUInt16(buffer, address + 4) / scaleY;
                    //B0..B1 -> position B2..B3 -> Force Value B4..B5 Band to check B6 type (0:SPEED 1:PICCO 2:PD 3:FORZA 4:QUOTA)
                    break;
                case CheckPointType.CP_QUOTA:
                    valA = BitConverter.ToUInt16(buffer, address) / scaleY;
                    valB = BitConverter.ToUInt16(buffer, address + 2) / scaleX;
                    valC = BitConverter.ToUInt16(buffer, address + 4) / scaleX;
                    //B0..B1 -> position B2..B3 -> Position Value B4..B5 Band to check B6 type (0:SPEED 1:PICCO 2:PD 3:FORZA 4:QUOTA)
                    break;
                default:
                    type = CheckPointType.CP_NONUSATO;
                    break;
            }
            return new CheckPointData(type, valA, valB, valC, valD);
        }

        /// <summary>
        /// Encodes the V1 layout: clears the six data bytes, writes the words the type uses with
        /// the same scale-and-truncate rule as the V2 writer, and stores the type code last at byte
        /// 6. ValD is never stored, and CP_STOP is written as its type code with zero data.
        /// </summary>
        private static void ConvertCheckPointToBufferV1(CheckPointData data, byte[] buffer, int address,double scaleX,double scaleY)
        {
            buffer[address] = 0;
            buffer[address + 1] = 0;
            buffer[address + 2] = 0;
            buffer[address + 3] = 0;
            buffer[address + 4] = 0;
            buffer[address + 5] = 0;

            switch (data.Type)
            {
                case CheckPointType.CP_SPEED:
                    //B0..B1 -> position B2..B3 -> speed B4..B5 non usati B6 type (0:SPEED 1:PICCO 2:PD 3:FORZA 4:QUOTA)
                    BitConverter.GetBytes((ushort)(data.ValA*scaleX)).CopyTo(buffer, address);
                    BitConverter.GetBytes((ushort)(data.ValB * scaleX)).CopyTo(buffer, address + 2);
                    break;
                case CheckPointType.CP_PICCO:
                    //B0..B1 -> position B2..B3 -> Force value B4..B5 non usati B6 type (0:SPEED 1:PICCO 2:PD 3:FORZA 4:QUOTA)
                    BitConverter.GetBytes((ushort)(data.ValA * scaleX)).CopyTo(buffer, address);
                    BitConverter.GetBytes((ushort)(data.ValB * scaleX)).CopyTo(buffer, address + 2);
                    break;
                case CheckPointType.CP_PENDEN:
                    //B0..B1 -> position B2..B3 -> Force Derivative Value B4..B5 Time in ms (converted in HEX from decimal) B6 type (0:SPEED 1:PICCO 2:PD 3:FORZA 4:QUOTA)
                    BitConverter.GetBytes((ushort)(data.ValA * scaleX)).CopyTo(buffer, address);
                    BitConverter.GetBytes((ushort)(data.ValB * scaleX)).CopyTo(buffer, address + 2);
                    BitConverter.GetBytes((ushort)(data.ValC * scaleY)).CopyTo(buffer, address + 4);
                    break;
                case CheckPointType.CP_FORZA:
                    //B0..B1 -> position B2..B3 -> Force Value B4..B5 Band to check B6 type (0:SPEED 1:PICCO 2:PD 3:FORZA 4:QUOTA)
                    BitConverter.GetBytes((ushort)(data.ValA * scaleX)).CopyTo(buffer, address);
                    BitConverter.GetBytes((ushort)(data.ValB * scaleY)).CopyTo(buffer, address + 2);
                    BitConverter.GetBytes((ushort)(data.ValC * scaleY)).CopyTo(buffer, address + 4);
                    break;
                case CheckPointType.CP_QUOTA:
                    //B0..B1 -> position B2..B3 -> Position Value B4..B5 Band to check B6 type (0:SPEED 1:PICCO 2:PD 3:FORZA 4:QUOTA)
                    BitConverter.GetBytes((ushort)(data.ValA * scaleY)).CopyTo(buffer, address);
                    BitConverter.GetBytes((ushort)(data.ValB * scaleX)).CopyTo(buffer, address + 2);
                    BitConverter.GetBytes((ushort)(data.ValC * scaleX)).CopyTo(buffer, address + 4);
                    break;
            }
            // Written after the switch, so every type gets its code even when no case handles its
            // values.
            buffer[address + 6] = (byte)data.Type;
        }

        /// <summary>
        /// Produces the text that FromString reads back: the type code, then the values this type
        /// uses, joined by commas. The invariant culture keeps the decimal separator a dot, so it
        /// never clashes with the comma delimiter. The pattern keeps at most four decimals and
        /// drops trailing zeros, so CP_SPEED with ValA 12.5 and ValB 3 gives "1,12.5,3".
        /// </summary>
        public override string ToString()
        {
            // Helper to format double with up to 4 decimals and invariant culture
            string F(double d) => d.ToString("0.####", CultureInfo.InvariantCulture);

            switch (Type)
            {
                // Unused check points emit only the code, which FromString accepts back as
                // CP_NONUSATO.
                case CheckPointType.CP_NONUSATO:
                    return "0";
                case CheckPointType.CP_SPEED:
                    return $"1,{F(ValA)},{F(ValB)}"; // position, speed
                case CheckPointType.CP_PICCO:
                    return $"2,{F(ValA)},{F(ValB)},{F(ValC)}";
                case CheckPointType.CP_PENDEN:
                    return $"3,{F(ValA)},{F(ValB)},{F(ValC)},{F(ValD)}";
                case CheckPointType.CP_FORZA:
                    return $"4,{F(ValA)},{F(ValB)},{F(ValC)}"; // position, force, forceBand
                case CheckPointType.CP_QUOTA:
                    return $"5,{F(ValA)},{F(ValB)},{F(ValC)}"; // position, targetPosition, positionBand
                case CheckPointType.CP_STOP:
                    return $"6,{F(ValA)},{F(ValB)},{F(ValC)},{F(ValD)}"; // position, force, targetPosition, timeToWait
                default:
                    // Reached by CP_NOFORZA and by codes outside the enum.
                    throw new InvalidOperationException("Unknown CheckPointType");
            }
        }

        /// <summary>
        /// Creates a CheckPointData from a parameter value.
        /// Accepts CheckPointData objects or strings in the same format as returned by ToString().
        /// </summary>
        public static CheckPointData FromParameterValue(object value)
        {
            // An existing object is returned as the same instance, so later edits affect the
            // caller's object too. Null matches neither pattern and lands in the default branch,
            // where the message shows an empty type name.
            switch (value)
            {
                case CheckPointData cp:
                    return cp;
                case string s:
                    return FromString(s);
                default:
                    throw new InvalidCastException($"Cannot convert value of type {value?.GetType().Name} to CheckPointData.");
            }
        }

        /// <summary>
        /// Creates a CheckPointData from a string in the same format as returned by ToString().
        /// </summary>
        public static CheckPointData FromString(string s)
        {
            // Rejects null, empty and all-blank input before splitting.
            if (string.IsNullOrWhiteSpace(s))
                throw new ArgumentException("Input string is null or empty.");

            var parts = s.Split(',');
            if (parts.Length < 1)
                throw new FormatException("Input string is invalid.");

            // First part is the checkpoint type
            var type = (CheckPointType)int.Parse(parts[0].Trim());

            double valA = 0, valB = 0, valC = 0, valD = 0;

            // The number of comma-separated parts must match the type exactly, counting the code.
            // For example, "4,10,250,5" gives four parts and yields CP_FORZA with ValA 10, ValB
            // 250 and ValC 5. The code is parsed with the current culture, but values use the
            // invariant culture, so "1,12.5,3" reads 12.5 on any machine.
            switch (type)
            {
                case CheckPointType.CP_SPEED: // 1,position,speed
                    if (parts.Length != 3)
                        throw new FormatException("CP_SPEED requires 2 values.");
                    valA = double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture);
                    valB = double.Parse(parts[2].Trim(), CultureInfo.InvariantCulture);
                    break;
                case CheckPointType.CP_PICCO:
                    if (parts.Length != 4)
                        throw new FormatException("CP_PICCO requires 3 values.");
                    valA = double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture);
                    valB = double.Parse(parts[2].Trim(), CultureInfo.InvariantCulture);
                    valC = double.Parse(parts[3].Trim(), CultureInfo.InvariantCulture);
                    break;
                case CheckPointType.CP_PENDEN:
                case CheckPointType.CP_STOP: // 6,position,force,position,timeToWait
                    if (parts.Length != 5)
                        throw new FormatException($"{type} requires 4 values.");
                    valA = double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture);
                    valB = double.Parse(parts[2].Trim(), CultureInfo.InvariantCulture);
                    valC = double.Parse(parts[3].Trim(), CultureInfo.InvariantCulture);
                    valD = double.Parse(parts[4].Trim(), CultureInfo.InvariantCulture);
                    break;
                case CheckPointType.CP_FORZA: // 4,position,force,forceBand
                case CheckPointType.CP_QUOTA: // 5,position,targetPosition,positionBand
                    if (parts.Length != 4)
                        throw new FormatException($"{type} requires 3 values.");
                    valA = double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture);
                    valB = double.Parse(parts[2].Trim(), CultureInfo.InvariantCulture);
                    valC = double.Parse(parts[3].Trim(), CultureInfo.InvariantCulture);
                    break;
                // Any fields after the leading "0" are ignored.
                case CheckPointType.CP_NONUSATO: // Not used
                    break;
                // Catches CP_NOFORZA and numbers outside the enum, the same codes ToString
                // refuses.
                default:
                    throw new InvalidOperationException("Unknown CheckPointType");
            }
            return new CheckPointData(type, valA, valB, valC, valD);
        }
    }

}
