/*
 * Builds Parameter objects for each supported machine data type by pairing a byte layout with a
 * decode lambda and an encode lambda. Those lambdas close over the address and layout arguments.
 * No factory keeps any state, and each lambda works on whatever buffer it is handed, so one
 * definition can be used against any number of buffers. Integers go through BitConverter or
 * explicit low-byte-first shifts, dates use one BCD byte per field, and strings are fixed-width
 * ASCII padded with zeros. The private helpers do the byte work and are reached only through those
 * lambdas.
 */
using System;
using System.Data.Common;
using System.Runtime.CompilerServices;

namespace ParameterModel
{
    /// <summary>
    /// Only UIntX checks its position against the buffer; for every other factory an address past
    /// the end shows up only as an exception when a lambda runs.
    /// </summary>
    public class ParameterTypes
    {
        /// <summary>
        /// Crea un parametro senza valore effettivo.
        /// Puoi usarlo come segnaposto (dummy) dove serve conformità all'interfaccia,
        /// ma non ha impatto sui dati nel buffer.
        /// </summary>
        public static Parameter Dummy(string name)
        {
            // Because the decoder returns null, the collection's numeric getters turn a read of
            // this parameter into 0, and GetDateTime turns it into its fixed fallback value.
            return new Parameter(
                name,
                bitCount: 0,
                address: 0,
                convertFromBuffer: (buffer) => null,          // ritorna sempre null
                convertToBuffer: (val, buffer) => { /* niente */ },
                firstBit: 0
            );
        }


        /// <summary>
        /// Crea un parametro booleano (1 bit) a partire dal buffer specificato.
        /// </summary>
        /// <param name="name">Nome del parametro.</param>
        /// <param name="address">Indirizzo Modbus base del buffer.</param>
        /// <param name="bitPosition">La posizione del bit (0..7) in cui è salvato il booleano.</param>
        /// <returns>Un oggetto Parameter che rappresenta il booleano.</returns>
        public static Parameter Boolean(string name, int address, int bitPosition)
        {
            // Uses the single byte at buffer[address]. bitPosition must be 0..7, because a larger
            // position falls outside that byte: reads then always give false and writes leave the
            // byte unchanged. The encoder unboxes with (bool), so the value must be a boxed bool.
            return new Parameter(
                name,
                bitCount: 1,
                address: address,
                convertFromBuffer: (buffer) => ConvertBufferToBoolean(buffer, address, bitPosition),
                convertToBuffer: (val, buffer) => ConvertBooleanToBuffer((bool)val, buffer, address, bitPosition),
                firstBit: bitPosition
            );
        }

        /// <summary>
        /// Funzione di conversione da byte[] a booleano.
        /// </summary>
        private static bool ConvertBufferToBoolean(byte[] buffer, int address, int bitPosition)
        {
            // Example: byte 0x05 with bitPosition 2 masks with 0x04 and gives true; with
            // bitPosition 1 the mask 0x02 gives 0, so the result is false.
            return (buffer[address] & (1 << bitPosition)) != 0;
        }

        /// <summary>
        /// Funzione di conversione da booleano a byte[].
        /// </summary>
        private static void ConvertBooleanToBuffer(bool val, byte[] buffer, int address, int bitPosition)
        {
            // Read-modify-write keeps the other seven bits, which may belong to other parameters
            // sharing this address. Example: 0x05 with bit 1 set becomes 0x07, and 0x07 with bit 0
            // cleared becomes 0x06.
            if (val)
            {
                // Set the specific bit
                buffer[address] = (byte)(buffer[address] | (1 << bitPosition));
            }
            else
            {
                // Clear the specific bit
                buffer[address] = (byte)(buffer[address] & ~(1 << bitPosition));
            }
        }


        /// <summary>
        /// Crea un parametro di tipo byte (8 bit senza segno) a partire dal buffer specificato.
        /// </summary>
        /// <param name="name">Nome del parametro.</param>
        /// <param name="address">Indirizzo Modbus base del buffer.</param>
        /// <returns>Un oggetto Parameter di tipo byte.</returns>
        public static Parameter UInt8(string name, int address)
        {
            // Convert.ToByte accepts any convertible value in 0..255, such as an int or a numeric
            // string, and throws OverflowException outside that range. The 16- and 32-bit encoders
            // instead require the exact boxed type.
            return new Parameter(
                name,
                bitCount: 8,
                address: address,
                convertFromBuffer: (buffer) => buffer[address],
                convertToBuffer: (val, buffer) => buffer[address] = Convert.ToByte(val),
                firstBit: 0
            );
        }

        /// <summary>
        /// Crea un parametro di tipo UInt16 (senza segno) a partire dal buffer specificato.
        /// </summary>
        public static Parameter UInt16(string name, int address)
        {
            return new Parameter(
                name,
                bitCount: 16,
                address: address,
                convertFromBuffer: (buffer) => BitConverter.ToUInt16(buffer, address),
                convertToBuffer: (val, buffer) =>
                {
                    // (ushort) here is an unboxing conversion, so val must be a boxed ushort
                    // exactly; a boxed int such as 5 throws InvalidCastException.
                    byte[] bytes = BitConverter.GetBytes((ushort)val);
                    // Exactly two bytes starting at address are overwritten; neighbouring bytes
                    // keep their values.
                    bytes.CopyTo(buffer, address);
                },
                firstBit: 0
            );
        }

        /// <summary>
        /// Crea un parametro di tipo Int16 (con segno) a partire dal buffer specificato.
        /// </summary>
        public static Parameter Int16(string name, int address)
        {
            return new Parameter(
                name,
                bitCount: 16,
                address: address,
                convertFromBuffer: (buffer) => BitConverter.ToInt16(buffer, address),
                convertToBuffer: (val, buffer) =>
                {
                    // val must be a boxed short; negative values are stored in two's complement,
                    // so -2 becomes the bytes 0xFE 0xFF on a little-endian machine.
                    byte[] bytes = BitConverter.GetBytes((short)val);
                    bytes.CopyTo(buffer, address);
                },
                firstBit: 0
            );
        }

        /// <summary>
        /// Crea un parametro di tipo Int16 (con segno) applicando una scala di divisione/moltiplicazione.
        /// </summary>
        /// <param name="name">Nome del parametro.</param>
        /// <param name="address">Indirizzo Modbus base del buffer.</param>
        /// <param name="scale">La scala da applicare (es. 10.0 per avere un decimale).</param>
        /// <returns>Un oggetto Parameter di tipo Int16 scalato.</returns>
        public static Parameter Int16Scaled(string name, int address, double scale)
        {
            // Stores a real number as a 16-bit integer multiplied by scale. Example with scale 10:
            // raw 235 reads as 23.5, and writing 23.5 stores 235. Writing 23.47 gives 234.7, which
            // the cast truncates toward zero to 234.
            return new Parameter(
                name,
                bitCount: 16,
                address: address,
                convertFromBuffer: (buffer) =>
                {
                    short raw = BitConverter.ToInt16(buffer, address);
                    // A short divided by a double is computed in double arithmetic, so the boxed
                    // result is a double.
                    return raw / scale;
                },
                convertToBuffer: (val, buffer) =>
                {
                    // reverse: val * scale
                    short raw = (short)((double)val * scale);
                    // The value above was taken with (double)val, an unboxing cast, so val must be
                    // a boxed double; an int or decimal throws InvalidCastException.
                    byte[] bytes = BitConverter.GetBytes(raw);
                    bytes.CopyTo(buffer, address);
                },
                firstBit: 0
            );
        }

        /// <summary>
        /// Crea un parametro di tipo UInt16 (senza segno) applicando una scala di divisione/moltiplicazione.
        /// </summary>
        public static Parameter UInt16Scaled(string name, int address, double scale)
        {
            // Same scaling as Int16Scaled but unsigned: raw 0..65535, so with scale 100 the
            // readable range is 0 to 655.35.
            return new Parameter(
                name,
                bitCount: 16,
                address: address,
                convertFromBuffer: (buffer) =>
                {
                    ushort raw = BitConverter.ToUInt16(buffer, address);
                    return raw / scale;
                },
                convertToBuffer: (val, buffer) =>
                {
                    // With scale 100, writing 1.239 gives 123.9, which is stored as 123 and reads
                    // back as 1.23.
                    ushort raw = (ushort)((double)val * scale);
                    byte[] bytes = BitConverter.GetBytes(raw);
                    bytes.CopyTo(buffer, address);
                },
                firstBit: 0
            );
        }

        /// <summary>
        /// Crea un parametro byte (8 bit senza segno) applicando una scala di divisione/moltiplicazione.
        /// </summary>
        public static Parameter UInt8Scaled(string name, int address, double scale)
        {
            // One unsigned byte, scaled like the 16-bit variants: with scale 2, raw 0..255 covers
            // 0 to 127.5 in steps of 0.5.
            return new Parameter(
                name,
                bitCount: 8,
                address: address,
                convertFromBuffer: (buffer) =>
                {
                    byte raw = buffer[address];
                    return raw / scale;
                },
                convertToBuffer: (val, buffer) =>
                {
                    // Example with scale 2: writing 7.3 gives 14.6, which is truncated to 14 and
                    // reads back as 7.
                    byte raw = (byte)((double)val * scale);
                    buffer[address] = raw;
                },
                firstBit: 0
            );
        }


        /// <summary>
        /// Crea un parametro di tipo UInt32 (senza segno) a partire dal buffer specificato.
        /// </summary>
        public static Parameter UInt32(string name, int address)
        {
            // Four bytes from address in BitConverter's order. The encoder's (uint) cast requires
            // a boxed uint, so a boxed int throws InvalidCastException.
            return new Parameter(
                name,
                bitCount: 32,
                address: address,
                convertFromBuffer: (buffer) => BitConverter.ToUInt32(buffer, address),
                convertToBuffer: (val, buffer) =>
                {
                    byte[] bytes = BitConverter.GetBytes((uint)val);
                    bytes.CopyTo(buffer, address);
                },
                firstBit: 0
            );
        }

        /// <summary>
        /// Six consecutive packed-BCD bytes hold seconds, minutes, hours, day, month and a
        /// two-digit year, hence 48 bits. Only years 2000..2099 round-trip, because the decoder
        /// adds 2000 and the encoder keeps Year % 100.
        /// </summary>
        public static Parameter DateTime6(string name, int address)
        {
            return new Parameter(
                name,
                48,
                address,
                convertFromBuffer: (buffer) =>
                {
                    // buffer[address..address+5] contengono i dati

                    int sec = BcdToInt(buffer[address + 0]);
                    int min = BcdToInt(buffer[address + 1]);
                    int hour = BcdToInt(buffer[address + 2]);
                    int day = BcdToInt(buffer[address + 3]);
                    int month = BcdToInt(buffer[address + 4]);
                    // Esempio: l'anno potrebbe essere "19" => 2019, "24" => 2024, ecc. (dipende dal tuo PLC)
                    int year = 2000 + BcdToInt(buffer[address + 5]);
                    // A month byte of 0 is read as 1; a day byte of 0 still fails in the
                    // constructor below.
                    if (month == 0) month = 1;

                    // Any out-of-range field, such as hour 25 or day 31 in a 30-day month, makes
                    // the constructor throw. The catch turns that into DateTime.MinValue, so
                    // readers must test for MinValue rather than catch an exception.
                    try
                    {
                        return new DateTime(year, month, day, hour, min, sec);
                    }
                    catch
                    {
                        return DateTime.MinValue;
                    }
                },
                convertToBuffer: (val, buffer) =>
                {
                    // Only a boxed DateTime is encoded. Any other value, including null, returns
                    // without writing and leaves the six bytes as they were.
                    if (val is DateTime dt)
                    {
                        buffer[address] = IntToBcd(dt.Second);
                        buffer[address + 1] = IntToBcd(dt.Minute);
                        buffer[address + 2] = IntToBcd(dt.Hour);
                        buffer[address + 3] = IntToBcd(dt.Day);
                        buffer[address + 4] = IntToBcd(dt.Month);
                        // sottrai 2000 se hai impostato year base=2000
                        buffer[address + 5] = IntToBcd(dt.Year % 100);
                    }
                }
            );
        }

        /// <summary>
        /// Each nibble is one decimal digit: 0x59 gives 5*10 + 9 = 59. Nibbles above 9 are not
        /// rejected, so the DateTime constructor may refuse the resulting number.
        /// </summary>
        private static int BcdToInt(byte bcd)
        {
            // Estrae le due estremità del byte:
            int highNibble = (bcd >> 4) & 0x0F; // ultimi 4 bit
            int lowNibble = bcd & 0x0F;        // primi 4 bit
            return highNibble * 10 + lowNibble;
        }

        /// <summary>
        /// Inverse of BcdToInt for 0..99: 59 gives (5 &lt;&lt; 4) | 9 = 0x59. Every value the
        /// encoder passes in (second, minute, hour, day, month, Year % 100) lies in that range.
        /// </summary>
        private static byte IntToBcd(int val)
        {
            // val tra 0..99
            return (byte)(((val / 10) << 4) | (val % 10));
        }

        /// <summary>
        /// Crea un parametro di tipo Enum (assunto come byte, 8 bit).
        /// </summary>
        public static Parameter EnumParam<T>(string name, int address)
            where T : Enum
        {
            return new Parameter(
                name,
                bitCount: 8,
                address: address,
                convertFromBuffer: (buffer) => ConvertBufferToEnum<T>(buffer, address),
                convertToBuffer: (val, buffer) => ConvertEnumToBuffer<T>(val, buffer, address),
                firstBit: 0
            );
        }

        /// <summary>
        /// Funzione di conversione da byte[] a Enum.
        /// Se il valore letto non è definito nell'enum, restituisce il valore di default.
        /// </summary>
        private static T ConvertBufferToEnum<T>(byte[] buffer, int address)
            where T : Enum
        {
            int raw = buffer[address];
            // Enum.IsDefined receives the byte as a T, so any underlying type works. A byte that
            // matches no member returns default(T), the value 0, which looks the same as a real
            // member with value 0.
            if (!Enum.IsDefined(typeof(T), Enum.ToObject(typeof(T), raw)))
                return default(T);

            return (T)Enum.ToObject(typeof(T), raw);
        }

        /// <summary>
        /// Funzione di conversione da Enum a byte[].
        /// </summary>
        private static void ConvertEnumToBuffer<T>(object val, byte[] buffer, int address)
        {
            // Convert.ToByte reads the boxed enum through IConvertible. Any enum or number in
            // 0..255 is accepted, larger values throw OverflowException, and T is not checked.
            buffer[address] = Convert.ToByte(val);
        }

        /// <summary>
        /// Crea un parametro di tipo stringa ASCII a partire dal buffer specificato.
        /// </summary>
        /// <param name="names">Nome del parametro.</param>
        /// <param name="address">Indirizzo Modbus base del buffer.</param>
        /// <param name="maxLen">Lunghezza massima della stringa (numero di byte).</param>
        /// <returns>Un oggetto Parameter di tipo stringa (ASCII).</returns>
        public static Parameter String(string[] names, int address, int maxLen)
        {
            // Fixed-width field of maxLen bytes. The decoder removes only trailing zero bytes, and
            // the encoder clears the whole field before copying. Encoding.ASCII turns bytes above
            // 127 and non-ASCII characters into '?'. Example with maxLen 4: writing "AB" stores
            // 'A','B',0,0 and reads back "AB", while writing "ABCDEF" keeps only "ABCD". A null
            // string makes GetBytes throw ArgumentNullException.
            return new Parameter(
                names[0],
                bitCount: maxLen * 8,
                address: address,
                convertFromBuffer: (buffer) => ConvertBufferToString(buffer, address, maxLen),
                convertToBuffer: (val, buffer) => ConvertStringToBuffer((string)val, buffer, address, maxLen),
                firstBit: 0
            );
        }

        /// <summary>
        /// Funzione di conversione da byte[] a stringa ASCII.
        /// </summary>
        private static string ConvertBufferToString(byte[] buffer, int address, int maxLen)
        {
            // Legge fino a maxLen caratteri in ASCII e rimuove eventuali bytes nulli.
            var str = System.Text.Encoding.ASCII.GetString(buffer, address, maxLen);
            // trim sui caratteri di fine stringa (\0)
            return str.TrimEnd('\0');
        }

        /// <summary>
        /// Funzione di conversione da stringa a byte[] (ASCII).
        /// </summary>
        private static void ConvertStringToBuffer(string val, byte[] buffer, int address, int maxLen)
        {
            // Converte la stringa in bytes ASCII
            var bytes = System.Text.Encoding.ASCII.GetBytes(val);

            // Pulisce la zona interessata (per evitare residui di una stringa maggiore)
            Array.Clear(buffer, address, maxLen);

            // Copia solo i bytes che rientrano nel limite
            Array.Copy(bytes, 0, buffer, address, Math.Min(bytes.Length, maxLen));
        }

        /// <summary>
        /// Crea un parametro di tipo UInt24 (senza segno, 24 bit) a partire dal buffer specificato.
        /// </summary>
        /// <param name="name">Nome del parametro.</param>
        /// <param name="address">Indirizzo Modbus base del buffer.</param>
        /// <returns>Un oggetto Parameter di tipo UInt24.</returns>
        public static Parameter UInt24(string name, int address)
        {
            // Three bytes, low byte first, combined with explicit shifts since BitConverter has no
            // 24-bit reader. Example: bytes 0x01 0x02 0x03 read as 0x030201, returned as a boxed
            // uint.
            return new Parameter(
                name,
                bitCount: 24,
                address: address,
                convertFromBuffer: (buffer) =>
                {
                    // Byte 0:  B0
                    // Byte 1:  B1
                    // Byte 2:  B2
                    // Calcolo: B0 + B1<<8 + B2<<16
                    uint val = buffer[address]
                             | ((uint)buffer[address + 1] << 8)
                             | ((uint)buffer[address + 2] << 16);
                    return val;
                },
                convertToBuffer: (val, buffer) =>
                {
                    // The unboxing cast requires a boxed uint. Only the low 24 bits are written:
                    // 0x01020304 stores 0x04 0x03 0x02, and the 0x01 is dropped.
                    uint intVal = (uint)val;
                    // Scriviamo 3 byte a partire da "address"
                    buffer[address] = (byte)(intVal & 0xFF);
                    buffer[address + 1] = (byte)((intVal >> 8) & 0xFF);
                    buffer[address + 2] = (byte)((intVal >> 16) & 0xFF);
                },
                firstBit: 0
            );
        }

        /// <summary>
        /// Crea un parametro di tipo UInt con numero di bit arbitrario (1-31) a partire dal buffer specificato.
        /// </summary>
        /// <param name="name">Nome del parametro.</param>
        /// <param name="address">Indirizzo Modbus base del buffer.</param>
        /// <param name="startBit">Primo bit (0-indexed) utilizzato nel buffer per questo parametro.</param>
        /// <param name="bits">Numero di bit del campo (da 1 a 31).</param>
        /// <returns>Un oggetto Parameter di tipo UIntX.</returns>
        public static Parameter UIntX(string name, int address, int startBit, int bits)
        {
            // Limits bits to 1..31 so that the int shift that builds the mask below stays within
            // range.
            if (bits < 1 || bits > 31)
                throw new ArgumentOutOfRangeException(nameof(bits));

            // startBit is split into a whole-byte step and a 0..7 offset. Example: address 10 with
            // startBit 13 gives byteIndex 11 and bitOffset 5.
            int byteIndex = address + (startBit / 8);   // il byte in cui iniziano i bit
            int bitOffset = startBit % 8;               // offset di bit dentro quel byte

            // Controllo di range: se bits supera quello che un byte a partire da bitOffset può contenere
            // dovremo leggere/scrivere su più byte consecutivi, ma per semplicità:
            // - Lanciamo un errore se end bit supera 32 bit (valore massimo di uint).
            if ((bitOffset + bits) > 32)
            {
                // The field must fit in the 32-bit window read from byteIndex. Offset 5 with 20
                // bits ends at 25 and is accepted; offset 7 with 30 bits ends at 37 and is
                // rejected when the parameter is built.
                throw new ArgumentOutOfRangeException(nameof(bits),
                    "Il campo supera il limite di 32 bit dalla posizione iniziale.");
            }

            // Has bits ones at the low end: 5 bits gives (1 << 5) - 1 = 0x1F, and 31 bits gives
            // 0x7FFFFFFF.
            uint bitMask = (uint)((1 << bits) - 1);

            return new Parameter(
                name,
                bitCount: bits,
                address: address,
                // GET: estrai bits => >> (bitOffset) e maschera
                convertFromBuffer: (buffer) =>
                {
                    // The check uses the buffer passed at call time, so only the first byte must
                    // exist; later bytes that are missing read as zero.
                    if (byteIndex < 0 || byteIndex >= buffer.Length)
                        throw new ArgumentOutOfRangeException(nameof(address));

                    // Legge fino a 4 byte per evitare out-of-range se siamo vicini alla fine
                    // e costruisce un uint "globale" di 32 bit
                    uint rawBlock = SafeReadUInt32(buffer, byteIndex);
                    // Sposta di bitOffset e maschera
                    uint shifted = (rawBlock >> bitOffset) & bitMask;
                    // Example: bytes 0xE0 0x03 form 0x03E0, and with bitOffset 5 and mask 0x1F,
                    // (0x03E0 >> 5) & 0x1F = 31, returned as a boxed uint.
                    return shifted;
                },
                // SET: scrivi bits => AND con ~mask, poi OR col valore shifted
                convertToBuffer: (val, buffer) =>
                {
                    // Read-modify-write over the same 4-byte window, so bits outside the field,
                    // including other parameters' bits, are written back unchanged.
                    // Convert.ToUInt32 accepts any convertible non-negative value, and bits above
                    // the field width are masked off: 40 into a 5-bit field stores 8.
                    if (byteIndex < 0 || byteIndex >= buffer.Length)
                        throw new ArgumentOutOfRangeException(nameof(address));

                    // Legge i 32 bit raccolti
                    uint rawBlock = SafeReadUInt32(buffer, byteIndex);

                    // Spegna i bit corrispondenti
                    uint cleared = rawBlock & ~(bitMask << bitOffset);

                    // Crea il valore da inserire, mascherato e shiftato
                    uint insert = (Convert.ToUInt32(val) & bitMask) << bitOffset;

                    // Combina
                    uint finalVal = cleared | insert;

                    // Riscrive gli stessi byte
                    // (Attenzione: dovresti gestire le endianness se il PLC usa big-endian.)
                    byte[] newBytes = BitConverter.GetBytes(finalVal);
                    // Copiamo solo i byte che ci servono (possono essere 2, 4, ecc.)
                    // per non sovrascrivere oltre la lunghezza del buffer
                    int lenToCopy = Math.Min(4, buffer.Length - byteIndex);
                    // Near the end of the buffer only the bytes that exist are written back,
                    // matching how SafeReadUInt32 treated missing ones as zero.
                    if (lenToCopy > 0)
                        Array.Copy(newBytes, 0, buffer, byteIndex, lenToCopy);
                },
                firstBit: startBit
            );
        }

        /// <summary>
        /// Legge fino a 4 byte dal buffer partendo dall'indice specificato e li restituisce come valore a 32 bit (little-endian).
        /// </summary>
        /// <param name="buffer">Buffer di input.</param>
        /// <param name="index">Indice del byte di partenza.</param>
        /// <returns>Valore a 32 bit.</returns>
        private static uint SafeReadUInt32(byte[] buffer, int index)
        {
            // Assembles up to four bytes, low byte first. Example: at index Length - 2 with bytes
            // 0x34 0x12 the result is 0x00001234.
            uint result = 0;
            // If index is at or past the end, this count is zero or negative, the loop never runs
            // and 0 is returned; the callers already reject that case.
            int availableBytes = Math.Min(4, buffer.Length - index);
            for (int i = 0; i < availableBytes; i++)
            {
                // Little Endian: B0 + B1<<8 + B2<<16 + B3<<24
                result |= (uint)buffer[index + i] << (8 * i);
            }
            return result;
        }


        /// <summary>
        /// Crea un parametro costante (hard‑coded) che ignora qualsiasi buffer.
        /// Ottimo per mostrare nel file .ini valori di sola lettura come
        /// parametri della macchina o campi firmware fissi.
        /// </summary>
        /// <param name="name">Nome logico del parametro (e chiave in .ini)</param>
        /// <param name="value">Valore costante da restituire</param>
        /// <returns>Un <see cref="Parameter"/> con address = ‑1 e bitCount = 0</returns>
        public static Parameter Const(string name, object value)
        {
            // Address -1 means the value lives nowhere in the buffer. Every read returns the
            // captured object itself, and writes, including SetValue through a collection, change
            // nothing.
            return new Parameter(
                name,
                bitCount: 0,                                 // occupa 0 bit nel buffer
                address: -1,                                 // flag «costante»
                convertFromBuffer: (_) => value,       // GET → sempre value
                convertToBuffer: (_, __) => { /* SET no‑op */ },
                firstBit: 0                                  // nessun bit riservato
            );
        }
    }

}
