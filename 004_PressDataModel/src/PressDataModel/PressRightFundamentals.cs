/*
 * Static helpers that read and write length-prefixed strings with standard encodings instead of
 * the firmware character table, and that turn the press's numeric unit codes into Fundamental.Unit
 * values. The position, force and general code lists are separate numberings, so the same id can
 * mean different units in each.
 */
using static PressDataModel.Fundamental;
using System.Runtime.CompilerServices;
using System.Text;

namespace PressDataModel
{
    public static class PressRightFundamentals
    {
        // .NET offers code page 1252 only once the code-pages provider is registered.
        static PressRightFundamentals() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        /// <summary>
        /// Takes the length from the byte at start, limited to lenmax, and decodes code page 1252,
        /// as WriteStringToBuffer encodes. The buffer's end is not checked, so a length that runs
        /// past it makes GetString throw ArgumentOutOfRangeException.
        /// </summary>
        public static string DecodeStringFromBuffer(byte[] buffer, int start, int lenmax)
        {
            int len = buffer[start];
            if (len > lenmax)
            {
                len = lenmax;
            }
            return Encoding.GetEncoding(1252).GetString(buffer, start + 1, len);
        }

        /// <summary>
        /// Encodes with code page 1252, made available by the static constructor, keeps at
        /// most lenmax bytes and writes the length byte first. The buffer must hold start + len + 1
        /// bytes, or the writes throw IndexOutOfRangeException.
        /// </summary>
        public static void WriteStringToBuffer(string text, byte[] buffer, int start, int lenmax)
        {
            var temp = System.Text.Encoding.GetEncoding(1252).GetBytes(text);
            int len = temp.Length;

            if (len > lenmax)
            {
                len = lenmax;
            }

            buffer[start] = (byte)len;

            for (int i = 0; i < len; i++)
            {
                buffer[start + i + 1] = temp[i];
            }
        }

        /// <summary>
        /// Unknown ids fall back to millimeters, as 0 does.
        /// </summary>
        public static Fundamental.Unit PositionUnitFromId(int id)
        {
            // There are two possible units at the momment.
            switch (id)
            {
                case 0:
                    return Fundamental.Unit.millimeters;
                case 1:
                    return Fundamental.Unit.micrometers;
                default:
                    return Fundamental.Unit.millimeters;
            }
        }

        /// <summary>
        /// Any id outside 0 to 4 falls back to decaNewton; id 1 is kilonewton here but Newton in
        /// UnitFromId.
        /// </summary>
        public static Fundamental.Unit ForceUnitFromId(int id)
        {
            // There are five possible units at the momment.
            switch (id)
            {
                case 0:
                    return Fundamental.Unit.decaNewton;
                case 1:
                    return Fundamental.Unit.chiloNewton;
                case 2:
                    return Fundamental.Unit.Newton;
                case 3:
                    return Fundamental.Unit.libbre;
                case 4:
                    return Fundamental.Unit.chilogrammi;
                default:
                    return Fundamental.Unit.decaNewton;
            }
        }

        /// <summary>
        /// General unit table for ids 0 to 33; 0 and any id outside the table, including negatives,
        /// return none.
        /// </summary>
        public static Fundamental.Unit UnitFromId(int id)
        {
            switch (id)
            {
                case 0:
                    return Fundamental.Unit.none;
                case 1:
                    return Fundamental.Unit.Newton;
                case 2:
                    return Fundamental.Unit.decaNewton;
                case 3:
                    return Fundamental.Unit.chiloNewton;
                case 4:
                    return Fundamental.Unit.libbre;
                case 5:
                    return Fundamental.Unit.meters;
                case 6:
                    return Fundamental.Unit.millimeters;
                case 7:
                    return Fundamental.Unit.micrometers;
                case 8:
                    return Fundamental.Unit.inch;
                case 9:
                    return Fundamental.Unit.celsius;
                case 10:
                    return Fundamental.Unit.fahrenheit;
                case 11:
                    return Fundamental.Unit.bar;
                case 12:
                    return Fundamental.Unit.seconds;
                case 13:
                    return Fundamental.Unit.watt;
                case 14:
                    return Fundamental.Unit.volt;
                case 15:
                    return Fundamental.Unit.millivolt;
                case 16:
                    return Fundamental.Unit.ampere;
                case 17:
                    return Fundamental.Unit.microampere;
                case 18:
                    return Fundamental.Unit.milliampere;
                case 19:
                    return Fundamental.Unit.ohm;
                case 20:
                    return Fundamental.Unit.once;
                case 21:
                    return Fundamental.Unit.chilogrammi;
                case 22:
                    return Fundamental.Unit.tonns;
                case 23:
                    return Fundamental.Unit.yd;
                case 24:
                    return Fundamental.Unit.feet;
                case 25:
                    return Fundamental.Unit.liters;
                case 26:
                    return Fundamental.Unit.gal;
                case 27:
                    return Fundamental.Unit.metrisec;
                case 28:
                    return Fundamental.Unit.inchesPerSecond;
                case 29:
                    return Fundamental.Unit.pa;
                case 30:
                    return Fundamental.Unit.cv;
                case 31:
                    return Fundamental.Unit.gradi;
                case 32:
                    return Fundamental.Unit.rad;
                case 33:
                    return Fundamental.Unit.percentuale;
            }

            return Fundamental.Unit.none;
        }
    }
}
