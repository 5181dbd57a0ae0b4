/*
 * Turns raw equipment bytes into typed values and back, with a text dictionary used in place of
 * the buffer when none is assigned. ParameterTypes factory methods each build a Parameter whose
 * read and write lambdas capture a fixed address, so the same Parameter works on any byte array
 * passed to it. ParameterCollection holds those parameters plus the current buffer and resolves
 * requested names through a table of canonical names and their aliases. AssignBuffer must be
 * called before any buffer-based read or write; until then reads and writes go to the text
 * dictionary, if one was given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ParameterModel
{
    /// <summary>
    /// Static factories; multi-byte integers go through BitConverter, so they use the machine's
    /// byte order, while UInt24 and UIntX always assemble bytes least significant first.
    /// </summary>
    public class ParameterTypes
    {
        /// <summary>
        /// Takes no space in the buffer: reads always give null and writes do nothing.
        /// </summary>
        public static Parameter Dummy(string name)
        {
            return new Parameter(
                name,
                bitCount: 0, // puoi mettere 0 o altro valore "placeholder"
                address: 0,
                convertFromBuffer: buffer => null,
                convertToBuffer: (val, buffer) => { }
            );
        }

        /// <summary>
        /// Reads and writes a single bit of the byte at address, leaving the other seven bits
        /// unchanged.
        /// </summary>
        public static Parameter Boolean(string name, int address, int bitPosition)
        {
            return new Parameter(
                name,
                bitCount: 1,  // boolean occupa 1 bit
                address: address, 
                convertFromBuffer: buffer => ConvertBufferToBoolean(buffer, address,bitPosition),
                convertToBuffer: (val, buffer) => ConvertBooleanToBuffer((bool)val, buffer, address,bitPosition),
                firstBit: bitPosition
            );
        }
        private static bool ConvertBufferToBoolean(byte[] buffer, int address, int bitPosition)
        {
            byte b = buffer[address];
            // Example: bitPosition 3 tests mask 0x08, so byte 0x0A gives true and byte 0x02 gives
            // false.
            return (b & (1 << bitPosition)) != 0;
        }
        private static void ConvertBooleanToBuffer(bool val, byte[] buffer, int address, int bitPosition)
        {
            // Setting ORs the mask in and clearing ANDs its complement in, so only the chosen bit
            // changes.
            if (val)
                buffer[address] |= (byte)(1 << bitPosition); 
            else
                buffer[address] &= (byte)~(1 << bitPosition);
        }
        public static Parameter UInt8(string name, int address)
        {
            return new Parameter(
                name,
                bitCount: 8,
                address: address,
                convertFromBuffer: buffer => buffer[address],
                convertToBuffer: (val, buffer) => { buffer[address] = Convert.ToByte(val); }
            );
        }

        /// <summary>
        /// The written value must be a boxed ushort, because (ushort)val is an unboxing cast and
        /// fails for an int or any other type.
        /// </summary>
        public static Parameter UInt16(string name, int address)
        {
            return new Parameter(
                name,
                bitCount: 16,
                address: address,
                convertFromBuffer: buffer => BitConverter.ToUInt16(buffer, address),
                convertToBuffer: (val, buffer) => BitConverter.GetBytes((ushort)val).CopyTo(buffer, address)
            );
        }

        /// <summary>
        /// As with UInt16, the written value must be a boxed short.
        /// </summary>
        public static Parameter Int16(string name, int address)
        {
            return new Parameter(
                name,
                bitCount: 16,
                address: address,
                convertFromBuffer: buffer => BitConverter.ToInt16(buffer, address),
                convertToBuffer: (val, buffer) => BitConverter.GetBytes((short)val).CopyTo(buffer, address)
            );
        }

        /// <summary>
        /// The buffer holds value times scale as a signed 16-bit integer; reads divide by scale and
        /// return a double.
        /// </summary>
        public static Parameter Int16Scaled(string name, int address, double scale)
        {
            return new Parameter(
                name,
                bitCount: 16,
                address: address,
                convertFromBuffer: buffer => BitConverter.ToInt16(buffer, address) / scale,
                convertToBuffer: (val, buffer) => {
                    // The value must be a boxed double, and the cast drops the fraction: with
                    // scale 10, writing 2.57 stores 25, which reads back as 2.5.
                    short shortVal = (short)((double)val * scale);
                    BitConverter.GetBytes(shortVal).CopyTo(buffer, address);
                }
            );
        }
        /// <summary>
        /// Same scheme as Int16Scaled but unsigned, so reads give 0 to 65535 divided by scale.
        /// </summary>
        public static Parameter UInt16Scaled(string name, int address, double scale)
        {
            return new Parameter(
                name,
                bitCount: 16,
                address: address,
                convertFromBuffer: buffer => BitConverter.ToUInt16(buffer,address) / scale,
                convertToBuffer: (val, buffer) => { ushort ushortVal = (ushort)((double)val * scale); BitConverter.GetBytes(ushortVal).CopyTo(buffer, address); }
            );
        }
        /// <summary>
        /// One byte holding value times scale; with scale 2, raw 201 reads as 100.5.
        /// </summary>
        public static Parameter UInt8Scaled(string name, int address, double scale)
        {
            return new Parameter(
                name,
                bitCount: 8,
                address: address,
                convertFromBuffer: buffer => buffer[address] / scale,
                convertToBuffer: (val, buffer) => { byte byteVal = (byte)((double)val * scale); buffer[address] = byteVal; }
            );
        }

        /// <summary>
        /// Four bytes; the written value must be a boxed uint.
        /// </summary>
        public static Parameter UInt32(string name, int address)
        {
            return new Parameter(
                name,
                bitCount: 32,
                address: address,
                convertFromBuffer: buffer => BitConverter.ToUInt32(buffer, address),
                convertToBuffer: (val, buffer) => BitConverter.GetBytes((uint)val).CopyTo(buffer, address)
            );
        }

        /// <summary>
        /// Six BCD bytes in the order second, minute, hour, day, month, two-digit year.
        /// </summary>
        public static Parameter DateTime6(string name, int address)
        {
            return new Parameter(
                name,
                bitCount: 6 * 8, // sei byte x 8 bit
                address: address,
                convertFromBuffer: buffer =>
                {
                    // Example: byte 0x59 decodes to 59 seconds.
                    int sec = BcdToInt(buffer[address + 0]);
                    int min = BcdToInt(buffer[address + 1]);
                    int hour = BcdToInt(buffer[address + 2]);
                    int day = BcdToInt(buffer[address + 3]);
                    int month = BcdToInt(buffer[address + 4]);
                    int yearTwoDigits = BcdToInt(buffer[address + 5]);

                    // Years always map into 2000 to 2099.
                    int year = 2000 + yearTwoDigits;
                    // A zero month becomes January, so a blank date field does not go straight to
                    // the fallback below.
                    if (month == 0) month = 1;
                    // Any other impossible combination, such as day 0 or hour 25, makes the
                    // constructor throw, and the read then returns DateTime.MinValue.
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
                    // Anything that is not a DateTime is ignored and the buffer stays unchanged.
                    if (!(val is DateTime dt)) return;
                    buffer[address + 0] = IntToBcd(dt.Second);
                    buffer[address + 1] = IntToBcd(dt.Minute);
                    buffer[address + 2] = IntToBcd(dt.Hour);
                    buffer[address + 3] = IntToBcd(dt.Day);
                    buffer[address + 4] = IntToBcd(dt.Month);
                    // Only the last two digits of the year are kept, so 2025 and 1925 both store
                    // 0x25.
                    buffer[address + 5] = IntToBcd(dt.Year % 100);
                }
            );
        }
        /// <summary>
        /// Each nibble is one decimal digit: 0x47 gives 4*10+7 = 47. A nibble above 9 is not
        /// rejected and gives a value out of the usual range.
        /// </summary>
        private static int BcdToInt(byte bcd)
        {
            int high = (bcd >> 4) & 0x0F;
            int low = (bcd) & 0x0F;
            return (high * 10) + low;
        }

        /// <summary>
        /// Inverse of BcdToInt for 0 to 99: 47 becomes (4&lt;&lt;4)+7 = 0x47.
        /// </summary>
        private static byte IntToBcd(int val)
        {
            return (byte)(((val / 10) << 4) + (val % 10));
        }

        /// <summary>
        /// One byte holding the enum's numeric value.
        /// </summary>
        public static Parameter EnumParam<T>(string name, int address) where T : Enum
        {
            return new Parameter(
                name,
                bitCount: 8,
                address: address,
                convertFromBuffer: buffer => ConvertBufferToEnum<T>(buffer, address),
                convertToBuffer: (val, buffer) => ConvertEnumToBuffer(val, buffer, address)
            );
        }

        private static T ConvertBufferToEnum<T>(byte[] buffer, int address) where T : Enum
        {
            int index = buffer[address];
            // A byte that matches no member of T reads as default(T) and does not throw.
            if (!Enum.IsDefined(typeof(T), Enum.ToObject(typeof(T), index)))
                return default(T);

            return (T)Enum.ToObject(typeof(T), index);
        }

        private static void ConvertEnumToBuffer(object val, byte[] buffer, int address)
        {
            buffer[address] = Convert.ToByte(val);
        }

        /// <summary>
        /// Only names[0] becomes the parameter name; the other entries are not used here.
        /// </summary>
        public static Parameter String(string[] names, int address, int maxLen)
        {
            return new Parameter(
                names[0],
                bitCount: maxLen * 8,
                address: address,
                convertFromBuffer: buffer => ConvertBufferToString(buffer, address, maxLen),
                convertToBuffer: (val, buffer) => ConvertStringToBuffer((string)val, buffer, address, maxLen)
            );
        }

        private static string ConvertBufferToString(byte[] buffer, int address, int maxLen)
        {
            // Reads exactly maxLen bytes as ASCII and trims trailing NUL padding, so "AB\0\0"
            // reads as "AB".
            return Encoding.ASCII.GetString(buffer, address, maxLen).TrimEnd('\0');
        }

        private static void ConvertStringToBuffer(string val, byte[] buffer, int address, int maxLen)
        {
            // Write clears the whole reserved span first, so a shorter string leaves no bytes of
            // the old one; text longer than maxLen is cut off.
            byte[] strBytes = Encoding.ASCII.GetBytes(val);
            Array.Clear(buffer, address, maxLen);                   // Pulisce i byte riservati
            Array.Copy(strBytes, 0, buffer, address, Math.Min(strBytes.Length, maxLen));  // Copia la stringa
        }

      

        /// <summary>
        /// Three bytes, least significant first: bytes 0x01 0x02 0x03 read as 0x030201.
        /// </summary>
        public static Parameter UInt24(string name, int address)
        {
            return new Parameter(
                name,
                bitCount: 24,
                address: address,
                convertFromBuffer: buffer =>
                {
                    // Legge 3 byte: LSB (meno significativo) -> MSB (più significativo)
                    uint val = (uint)(buffer[address + 0]
                                    | (buffer[address + 1] << 8)
                                    | (buffer[address + 2] << 16));
                    return val;
                },
                convertToBuffer: (val, buffer) =>
                {
                    // The value must be a boxed uint; its top byte is dropped when written.
                    uint uval = (uint)val;
                    buffer[address + 0] = (byte)(uval & 0xFF);
                    buffer[address + 1] = (byte)((uval >> 8) & 0xFF);
                    buffer[address + 2] = (byte)((uval >> 16) & 0xFF);
                }
            );
        }

        /// <summary>
        /// A bit field of 1 to 31 bits starting startBit bits after address, read through a 32-bit
        /// little-endian window.
        /// </summary>
        public static Parameter UIntX(string name, int address, int startBit, int bits)
        {
            // 32 bits is excluded because 1u << 32 would not build the all-ones mask.
            if (bits < 1 || bits > 31)
            {
                throw new ArgumentOutOfRangeException(nameof(bits));
            }

            // Calcolo indice di partenza
            int byteIndex = address + (startBit / 8);
            // Example: address 10, startBit 13, bits 5 gives byteIndex 11, bitOffset 5 and mask
            // 0x1F.
            int bitOffset = startBit % 8;

            // Controllo se la slice supera i 32 bit
            if (bitOffset + bits > 32)
            {
                // With bitOffset at most 7, this only trips for 26 or more bits, where the field
                // would spill past the four-byte window.
                throw new ArgumentOutOfRangeException(nameof(bits), "Il campo supera il limite di 32 bit dalla posizione iniziale.");
            }

            // Maschera per i 'bits'
            uint bitMask = (1u << bits) - 1u;

            // FirstBit stores startBit as given, measured from address, not from byteIndex.
            return new Parameter(
                name,
                bitCount: bits,
                address: address,

                convertFromBuffer: buffer =>
                {
                    // Only the first byte is bounds-checked; a window running off the end of the
                    // buffer is read as if the missing bytes were zero.
                    if (byteIndex < 0 || byteIndex >= buffer.Length)
                        throw new ArgumentOutOfRangeException(nameof(address));

                    // Legge 4 byte little-endian (o quanti ne restano nel buffer)
                    uint raw = SafeReadUInt32(buffer, byteIndex);

                    // Shifta
                    raw >>= bitOffset;

                    // Maschera
                    return raw & bitMask;
                },
                convertToBuffer: (val, buffer) =>
                {
                    if (byteIndex < 0 || byteIndex >= buffer.Length)
                        throw new ArgumentOutOfRangeException(nameof(address));

                    // Legge 4 byte little-endian
                    uint raw = SafeReadUInt32(buffer, byteIndex);

                    // Cancella la slice
                    uint clearMask = ~(bitMask << bitOffset);
                    // Clears just the field's bits in the window; in the example above, bits 5 to
                    // 9.
                    uint cleared = raw & clearMask;

                    // Inserisce 'val' nella slice
                    uint newVal = (Convert.ToUInt32(val) & bitMask) << bitOffset;
                    // Values wider than the field are masked, so writing 40 into a 5-bit field
                    // stores 40 & 31 = 8.
                    uint final = cleared | newVal;

                    // Scrive indietro 4 byte, o quanti ne restano nel buffer
                    var finalBytes = BitConverter.GetBytes(final);
                    // The unchanged bits of the window are written back too, but never past the
                    // end of the buffer.
                    int maxWrite = Math.Min(4, buffer.Length - byteIndex);
                    if (maxWrite > 0)
                    {
                        Array.Copy(finalBytes, 0, buffer, byteIndex, maxWrite);
                    }
                },
                firstBit: startBit
            );
        }
        /// <summary>
        /// Assembles up to four bytes least significant first, leaving the high bytes zero when
        /// fewer than four remain.
        /// </summary>
        private static uint SafeReadUInt32(byte[] buffer, int index)
        {
            uint result = 0;
            int max = Math.Min(4, buffer.Length - index);
            for (int i = 0; i < max; i++)
            {
                result |= ((uint)buffer[index + i]) << (8 * i);
            }
            return result;
        }
        /// <summary>
        /// Not tied to the buffer: reads always return the captured value and writes are ignored.
        /// </summary>
        public static Parameter Const(string name, object value)
        {
            return new Parameter(
                name,
                bitCount: 0,                // valore "fittizio"
                address: -1,                // non usato
                convertFromBuffer: _ => value,
                convertToBuffer: (_, __) => { /* non scrive nulla */ }
            );
        }
    }

    /// <summary>
    /// Holds a name, layout information and a pair of conversion functions; the functions, not
    /// Address or BitCount, decide which bytes are touched.
    /// </summary>
    public class Parameter
    {
        public string Name { get; }
        public int Address { get; }    // Indirizzo del parametro nel buffer
        public int BitCount { get; }
        /// <summary>
        /// Bit position used by Boolean and UIntX; zero for the other factories.
        /// </summary>
        public int FirstBit { get; }
        public Func<byte[], object> ConvertFromBuffer { get; }
        public Action<object, byte[]> ConvertToBuffer { get; }

        /// <summary>
        /// Stores the arguments as given with no checks, so the conversion functions may be null.
        /// </summary>
        public Parameter(
            string name,
            int bitCount,
            int address,
            Func<byte[], object> convertFromBuffer,
            Action<object, byte[]> convertToBuffer,
            int firstBit=0
            )
        {
            Name = name;
            Address = address;
            BitCount = bitCount;
            FirstBit = firstBit;
            ConvertFromBuffer = convertFromBuffer;
            ConvertToBuffer = convertToBuffer;
        }

        /// <summary>
        /// Esegue la conversione da buffer al valore.
        /// </summary>
        public object ReadValue(byte[] buffer)
        {
            return ConvertFromBuffer(buffer);
        }

        /// <summary>
        /// Esegue la conversione dal valore al buffer (sovrascrive il parametro).
        /// </summary>
        public void WriteValue(object value, byte[] buffer)
        {
            ConvertToBuffer(value, buffer);
        }
    }

    /// <summary>
    /// Parameters are kept in insertion order and lookups take the first case-insensitive name
    /// match, so duplicate names hide later entries.
    /// </summary>
    public class ParameterCollection : IEnumerable<Parameter>
    {
        /// <summary>
        /// Dimensione minima del buffer.
        /// </summary>
        public int BufferMinSize { get; set; }
        /// <summary>
        /// Lista interna dei parametri.
        /// </summary>
        private readonly List<Parameter> _parameters = new List<Parameter>();
        /// <summary>
        /// L'array di byte su cui agiscono i vari accessor.
        /// </summary>
        private byte[] _buffer;
        /// <summary>
        /// Text values by name, used only while no buffer is assigned; the second constructor
        /// leaves it null.
        /// </summary>
        private Dictionary<string, string> _text;
        /// <summary>
        /// Maps each canonical name to its older aliases; may be null, in which case names are used
        /// as given.
        /// </summary>
        private Dictionary<string, string[]> legacyNames;

        public ParameterCollection(Dictionary<string, string> collection, Dictionary<string, string[]> legacyNames)
        {   
            // Leaves the string delegates null, so CustomString parameters built on this instance
            // fail when read or written.
            this.legacyNames = legacyNames;
            _text = collection;
        }

        public delegate string BufferToStringConverter(byte[] buffer, int address, int maxLen);
        protected BufferToStringConverter ConvertBufferToStringDelegate;
        public delegate void StringToBufferConverter(string val, byte[] buffer, int address, int maxLen);
        protected StringToBufferConverter ConvertStringToBufferDelegate;
        public ParameterCollection(BufferToStringConverter ConvertBufferToStringDelegate, StringToBufferConverter ConvertStringToBufferDelegate, Dictionary<string, string[]> legacyNames = null)
        {
            this.legacyNames = legacyNames;
            // These fields are read each time a CustomString parameter converts, so replacing them
            // later changes how existing parameters behave.
            this.ConvertBufferToStringDelegate = ConvertBufferToStringDelegate;
            this.ConvertStringToBufferDelegate = ConvertStringToBufferDelegate;
        }

        /// <summary>
        /// Indicizzatore esistente.
        /// </summary>
        public Parameter this[int index]
        {
            get { return _parameters[index]; }
        }

        public Parameter this[string name]
        {
            get
            {
                // Looks up only by the canonical name, unlike FindParameter, which first tries the
                // name exactly as given.
                string canonical = ResolveCanonicalName(name);
                Parameter p = _parameters.FirstOrDefault(par =>
                    string.Equals(par.Name, canonical, StringComparison.OrdinalIgnoreCase));
                if (p != null) return p;
                throw new KeyNotFoundException($"Parametro '{name}' non trovato.");
            }
        }

        /// <summary>
        /// A name that is itself a key is returned as is; otherwise the first key whose alias list
        /// holds the name, compared case-insensitively, wins. Example: with {"Speed": ["Vel"]},
        /// "vel" resolves to "Speed" and "Other" stays "Other".
        /// </summary>
        private string ResolveCanonicalName(string requested)
        {
            if (string.IsNullOrWhiteSpace(requested) || legacyNames == null)
            {
                return requested;
            }

            // Whether this key test ignores case depends on the comparer the dictionary was built
            // with.
            if (legacyNames.ContainsKey(requested))
            {
                return requested;
            }

            foreach (var kvp in legacyNames)
            {
                var aliases = kvp.Value;
                if (aliases == null)
                    continue;

                if (aliases.Any(alias => string.Equals(alias, requested, StringComparison.OrdinalIgnoreCase)))
                {
                    return kvp.Key;
                }
            }

            return requested;
        }

        /// <summary>
        /// Yields the canonical name first, then each alias listed under it, so callers can try the
        /// current name before the older ones.
        /// </summary>
        private IEnumerable<string> CanonicalAndAliases(string requested)
        {
            var canonical = ResolveCanonicalName(requested);
            yield return canonical;

            if (legacyNames != null && legacyNames.TryGetValue(canonical, out var aliases) && aliases != null)
            {
                foreach (var alias in aliases)
                {
                    yield return alias;
                }
            }
        }

        /// <summary>
        /// An exact name match wins over alias resolution, so a parameter still registered under an
        /// old name is found directly.
        /// </summary>
        private Parameter FindParameter(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            var direct = _parameters.FirstOrDefault(par => string.Equals(par.Name, name, StringComparison.OrdinalIgnoreCase));
            if (direct != null)
            {
                return direct;
            }

            var canonical = ResolveCanonicalName(name);
            return _parameters.FirstOrDefault(par => string.Equals(par.Name, canonical, StringComparison.OrdinalIgnoreCase));
        }

        public void Add(Parameter parameter)
        {
            _parameters.Add(parameter);
        }

        public void AddRange(IEnumerable<Parameter> parameters)
        {
            _parameters.AddRange(parameters);
        }

        public int Count => _parameters.Count;

    /// <summary>
    /// Returns true only if the alias list for canonical actually changed.
    /// </summary>
    public bool AddAliases(string canonical, params string[] aliases)
    {
        if (string.IsNullOrWhiteSpace(canonical) || aliases == null || aliases.Length == 0)
        {
            return false;
        }

        if (legacyNames == null)
        {
            // A table created here ignores case in its keys.
            legacyNames = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        }

        if (!legacyNames.TryGetValue(canonical, out var currentAliases))
        {
            currentAliases = Array.Empty<string>();
        }

        // The set drops duplicates case-insensitively, so adding "vel" next to an existing "Vel"
        // adds nothing.
        var aliasSet = new HashSet<string>(currentAliases, StringComparer.OrdinalIgnoreCase);

        foreach (var alias in aliases)
        {
            if (string.IsNullOrWhiteSpace(alias))
            {
                continue;
            }

            // A name is never stored as an alias of itself.
            if (string.Equals(alias, canonical, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            aliasSet.Add(alias);
        }

        // If the merged set holds the same aliases as before, the table is left as it is and the
        // method returns false.
        if (legacyNames.TryGetValue(canonical, out var existing))
        {
            bool sameContent = aliasSet.Count == existing.Length;
            if (sameContent)
            {
                foreach (var existingAlias in existing)
                {
                    if (!aliasSet.Contains(existingAlias))
                    {
                        sameContent = false;
                        break;
                    }
                }
            }

            if (sameContent)
            {
                return false;
            }
        }

        var updatedAliases = new string[aliasSet.Count];
        aliasSet.CopyTo(updatedAliases);
        legacyNames[canonical] = updatedAliases;
        return true;
    }

        // Implementazione IEnumerable
        public IEnumerator<Parameter> GetEnumerator() => _parameters.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Crea l’associazione al buffer (copia o riferimento).
        /// </summary>
        public bool AssignBuffer(byte[] buffer)
        {
            // The buffer is kept even when the result is false; false means it is null or shorter
            // than BufferMinSize.
            _buffer = buffer;
            return ( _buffer == null || _buffer.Length < BufferMinSize )? false : true;
        }

        /// <summary>
        /// Restituisce un riferimento al buffer corrente.
        /// </summary>
        public byte[] GetBuffer()
        {
            // Returns the stored array itself, so changes made through it show up in later reads.
            return _buffer;
        }

        /// <summary>
        /// Ritorna l’indirizzo associato al parametro identificato da 'paramName'.
        /// </summary>
        public int GetAddress(string paramName)
        {
            // Uses the canonical name only, as the string indexer does.
            string canonical = ResolveCanonicalName(paramName);
            var param = _parameters.FirstOrDefault(p => string.Equals(p.Name, canonical, StringComparison.OrdinalIgnoreCase));
            if (param != null)
            {
                return param.Address;
            }
            else
            {
                throw new KeyNotFoundException($"Parametro '{paramName}' non trovato nella lista.");
            }
        }

        /// <summary>
        /// Legge un UInt16 direttamente da un certo indirizzo, con controlli di limite.
        /// </summary>
        public ushort GetUInt16AtAddress(int address)
        {
            if (_buffer == null)
                throw new InvalidOperationException("Buffer non assegnato.");

            // The check needs both address and address+1 inside the buffer; for a 10-byte buffer
            // the last valid address is 8.
            if (address < 0 || address + 1 >= _buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(address), "Indirizzo fuori dal range del buffer.");

            return BitConverter.ToUInt16(_buffer, address);
        }

        /// <summary>
        /// Scrive un UInt16 direttamente in un certo indirizzo, con controlli di limite.
        /// </summary>
        public void SetUInt16AtAddress(int address, ushort value)
        {
            if (_buffer == null)
                throw new InvalidOperationException("Buffer non assegnato.");

            if (address < 0 || address + 1 >= _buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(address), "Indirizzo fuori dal range del buffer.");

            // Only the two bytes at address and address+1 change.
            byte[] valBytes = BitConverter.GetBytes(value); // Little-endian di default
            _buffer[address] = valBytes[0];
            _buffer[address + 1] = valBytes[1];
        }

        /// <summary>
        /// Only the first name is used.
        /// </summary>
        public Parameter CustomString( string[] names,int address,int maxLen)
        {
            return CustomString(names[0], address, maxLen);
        }
        /// <summary>
        /// Crea un parametro STRING, usando callback modificabile dinamicamente.
        /// </summary>
        public Parameter CustomString(string name,int address,int maxLen)
        {
            // The lambdas call the collection's current delegates, not copies taken here.
            return new Parameter(
                name,
                bitCount: maxLen * 8,
                address: address,
                convertFromBuffer: buffer => this.ConvertBufferToStringDelegate(buffer, address, maxLen),
                convertToBuffer: (val, buffer) => this.ConvertStringToBufferDelegate((string)val, buffer, address, maxLen)
            );
        }

        /// <summary>
        /// Ottiene il valore del parametro dal buffer.
        /// </summary>
        public object GetParameterValue(string paramName)
        {
            // Without a buffer, values come from the text dictionary as strings, trying the
            // canonical name and then each alias; the result is null if none is found or no
            // dictionary exists.
            if (_buffer == null)
            {
                foreach (var candidate in CanonicalAndAliases(paramName))
                {
                    if (_text != null && _text.TryGetValue(candidate, out var textValue))
                    {
                        return textValue;
                    }
                }

                return null;
            }

            // With a buffer, a missing name throws instead of returning null.
            var param = FindParameter(paramName);
            if (param == null)
            {
                throw new KeyNotFoundException($"Parametro '{paramName}' non trovato.");
            }

            return param.ConvertFromBuffer(_buffer);
        }
        /// <summary>
        /// Looks the value up again by name, so it reads whichever parameter in this collection
        /// first matches that name.
        /// </summary>
        public object GetParameterValue(Parameter param)
        {
            if (param == null)
            {
                throw new ArgumentNullException(nameof(param));
            }

            return GetParameterValue(param.Name);
        }
        /// <summary>
        /// Writes to the buffer when one is assigned; otherwise stores the value as text under the
        /// canonical name, formatted with the invariant culture and a date as yyyyMMdd_HHmmss, the
        /// forms the getters read back.
        /// </summary>
        public void SetValue(string paramName, object value)
        {
            if (_buffer != null)
            {
                var param = FindParameter(paramName);
                if (param == null)
                {
                    throw new KeyNotFoundException($"Parametro '{paramName}' non trovato.");
                }

                param.ConvertToBuffer(value, _buffer);
                return;
            }

            // A new text key is created if the name was not present.
            if (_text != null)
            {
                var canonical = ResolveCanonicalName(paramName);
                _text[canonical] = value is DateTime date
                    ? date.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture)
                    : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                return;
            }

            throw new InvalidOperationException("Nessuna sorgente dati disponibile (né buffer né dizionario).");
        }

        /// <summary>
        /// Metodi di comodo per conversioni di tipo comune.
        /// </summary>
        public bool GetBoolean(string paramName)
        {
            // Works for a bool from the buffer and for numeric text such as "0" or "1" in text
            // mode.
            return Convert.ToByte(GetParameterValue(paramName)) != 0;
        }

        public byte GetUInt8(string paramName)
        {
            return Convert.ToByte(GetParameterValue(paramName));
        }
        public ushort GetUInt16(string paramName)
        {
            return Convert.ToUInt16(GetParameterValue(paramName));
        }
        public uint GetUInt32(string paramName)
        {
            return Convert.ToUInt32(GetParameterValue(paramName));
        }
        public short GetInt16(string paramName)
        {
            return Convert.ToInt16(GetParameterValue(paramName));
        }
        public int GetInt32(string paramName)
        {
            return Convert.ToInt32(GetParameterValue(paramName));
        }

        public string GetString(string paramName)
        {
            return (string)GetParameterValue(paramName);
        }

        /// <summary>
        /// The invariant culture matters in text mode, where "12.5" must parse the same way on any
        /// machine.
        /// </summary>
        public double GetScaledValue(string paramName)
        {
            object value = GetParameterValue(paramName);
            // Converte il valore a double utilizzando CultureInfo.InvariantCulture
            return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// A boxed T, as EnumParam produces, is cast; text, as the text mode stores it, is parsed
        /// as a member name or number.
        /// </summary>
        public T GetEnum<T>(string paramName) where T : Enum
        {
            var rawVal = GetParameterValue(paramName);
            return rawVal is string text ? (T)Enum.Parse(typeof(T), text) : (T)rawVal;
        }
        /// <summary>
        /// Accepts a DateTime from DateTime6 or text in the form yyyyMMdd_HHmmss, such as
        /// "20240131_235900".
        /// </summary>
        public DateTime GetDateTime(string paramName)
        {
            var val = GetParameterValue(paramName);

            // If the value is already a DateTime, return it directly
            if (val is DateTime dateTimeValue)
            {
                return dateTimeValue;
            }

            // Attempt to parse a string into a DateTime
            if (val is string str)
            {
                // Text in any other layout throws FormatException instead of being guessed.
                if (DateTime.TryParseExact(str, "yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsedDate))
                {
                    return parsedDate;
                }
                else
                {
                    throw new FormatException($"String '{str}' is not in the expected format 'yyyyMMdd_HHmmss'.");
                }
            }

            // Handle other types if necessary, or return a default date
            if (val == null)
            {
                // Null, which a missing text entry gives, becomes 1 January 2000 rather than an
                // exception.
                return new DateTime(2000, 1, 1);
            }

            throw new InvalidCastException($"Cannot convert value of type {val.GetType()} to DateTime.");
        }
        /// <summary>
        /// A direct cast, so T must match the boxed type exactly: a UInt16 parameter needs
        /// Get&lt;ushort&gt;, and Get&lt;int&gt; throws.
        /// </summary>
        public T Get<T>(string paramName)
        {
            return (T)GetParameterValue(paramName);
        }


        /// <summary>
        /// Aggiunge a 'output' la lista dei parametri con il loro valore attuale.
        /// 
        /// </summary>
        public void AddParameterListTo(List<string> output)
        {
            // Goes through every parameter in insertion order, one "name = value" line each.
            if (_buffer == null)
                throw new InvalidOperationException("Buffer non assegnato.");
            if (output == null)
                throw new ArgumentNullException(nameof(output));

            foreach (var param in _parameters)
            {
                string paramName = param.Name ?? "<unnamed>";
                object val;
                // A failing conversion becomes the listed value, so one bad parameter does not
                // stop the rest of the list.
                try
                {
                    // Converte il buffer in un valore
                    val = param.ConvertFromBuffer(_buffer);
                }
                catch (Exception ex)
                {
                    // Se c'è un problema di conversione, l'errore diventa il valore
                    val = $"<errore: {ex.Message}>";
                }
                output.Add($"{paramName} = {val}");
            }
        }
    }

}
