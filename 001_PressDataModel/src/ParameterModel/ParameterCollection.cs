/*
 * Keeps an ordered list of Parameter definitions and serves their values from one of two sources:
 * a byte buffer attached with AssignBuffer, or a string dictionary given to the text constructor.
 * Every read and write checks whether _buffer is null to pick the mode, so attaching or clearing
 * the buffer switches behaviour without rebuilding anything. Requested names pass through a
 * canonical-to-legacy alias map and are then matched case-insensitively against Parameter.Name.
 * The typed getters all go through GetParameterValue, so they convert strings in text mode and
 * decoder results in buffer mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ParameterModel
{
    /// <summary>
    /// Raccolta “universale” di Parameter.
    /// Questa non è più una lista di Tag fissi, ma una collezione
    /// di Parameter con i relativi metodi di conversione.
    /// </summary>
    public class ParameterCollection : IEnumerable<Parameter>
    {
        /// <summary>
        /// Add and AddRange do not reject duplicate names, and every lookup returns the first
        /// case-insensitive match.
        /// </summary>
        private readonly List<Parameter> _parameters = new List<Parameter>();

        // Buffer da associare all'istanza
        private byte[] _buffer;

        // Dictionary text
        private Dictionary<string, string> _text;

        /// <summary>
        /// Mappa: nome canonico  ➜  lista di alias/legacy storici.
        /// Se null o senza entry, il comportamento non cambia.
        /// </summary>
        private Dictionary<string, string[]> legacyNames;

        /// <summary>
        /// Quante posizioni (byte) richiede come minimo il buffer
        /// affinché possa funzionare “correttamente”.
        /// </summary>
        public int BufferMinSize { get; set; }


        // Delegati per la conversione da buffer a stringa e viceversa
        // stringhe variabili
        public delegate string BufferToStringConverter(byte[] buffer, int address, int maxLen);
        public delegate void StringToBufferConverter(string val, byte[] buffer, int address, int maxLen);

        // I propri delegati per le conversioni da buffer a stringa e viceversa
        protected BufferToStringConverter ConvertBufferToStringDelegate;
        /// <summary>
        /// Set only by the buffer constructor. After the text constructor they are null, and a
        /// CustomString parameter then throws NullReferenceException when read or written.
        /// </summary>
        protected StringToBufferConverter ConvertStringToBufferDelegate;



        /// <summary>
        /// Costruttore dedicato quando lavoriamo con Dictionary&lt;string,string&gt;
        /// invece che con un buffer+convertitori.
        /// </summary>
        public ParameterCollection(Dictionary<string, string> collection, Dictionary<string, string[]> legacyNames)
        {
            // The dictionary is kept by reference, so SetValue writes straight into the caller's
            // dictionary. The alias map's own comparer decides whether canonical keys match
            // case-insensitively; AddAliases picks OrdinalIgnoreCase only when it has to create
            // the map.
            this.legacyNames = legacyNames;
            _text = collection;
        }
        public ParameterCollection( ParameterCollection.BufferToStringConverter ConvertBufferToStringDelegate, ParameterCollection.StringToBufferConverter ConvertStringToBufferDelegate, Dictionary<string, string[]> legacyNames=null)
        {
            // No buffer yet: until AssignBuffer gets a non-null array, reads run in text mode with
            // no dictionary and return null, and SetValue throws InvalidOperationException.
            this.legacyNames = legacyNames;
            this.ConvertBufferToStringDelegate = ConvertBufferToStringDelegate;
            this.ConvertStringToBufferDelegate = ConvertStringToBufferDelegate;
        }

        /// <summary>
        /// Merges aliases into the canonical name's list and returns true only when the stored list
        /// changed. Blank aliases and ones equal to the canonical name are dropped, and duplicates
        /// collapse case-insensitively. Example: existing [Vel] plus "vel", "Speed", "Rate" for
        /// canonical Speed gives [Vel, Rate] and true; repeating with "RATE" returns false.
        /// </summary>
        public bool AddAliases(string canonical, params string[] aliases)
        {
            // Basic validation
            if (string.IsNullOrWhiteSpace(canonical) || aliases == null || aliases.Length == 0)
                return false;

            // Make sure the dictionary is instantiated.
            if (legacyNames == null)
            {
                legacyNames = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            }

            // Gather any existing alias array for this canonical.
            if (!legacyNames.TryGetValue(canonical, out var existing))
            {
                // With no earlier entry the comparison below is skipped, so even a call whose
                // aliases were all filtered out stores an empty array and returns true.
                existing = new string[0];
            }

            // Merge, but *case-insensitively* to avoid duplicates.
            var set = new HashSet<string>(existing, StringComparer.OrdinalIgnoreCase);
            foreach (var a in aliases)
            {
                if (!string.IsNullOrWhiteSpace(a) 
                    && !string.Equals(a, canonical, StringComparison.OrdinalIgnoreCase))
                {
                    set.Add(a);
                }
            }

            // Skip the update if nothing actually changed.
            if (legacyNames.TryGetValue(canonical, out var prevArray))
            {
                // The set was seeded from the old array and can only grow, so an equal count plus
                // every old alias present means nothing changed.
                bool identical = set.Count == prevArray.Length;
                if (identical)
                {
                    foreach (var a in prevArray)
                        if (!set.Contains(a)) { identical = false; break; }
                }

                if (identical)
                {
                    return false;                  // ← nothing to update
                }
            }

            // Store back as an array.
            var newArray = new string[set.Count];
            set.CopyTo(newArray);
            // The array follows HashSet enumeration order, which is not guaranteed to be insertion
            // order; CanonicalAndAliases tries aliases in this order.
            legacyNames[canonical] = newArray;
            return true;
        }



        /// <summary>
        /// A helper to retrieve the canonical name, given either canonical or legacy.
        /// </summary>
        private string ResolveCanonicalName(string requested)
        {
            // An exact canonical key wins first. Otherwise the result is the first canonical, in
            // the map's enumeration order, whose list holds the name case-insensitively, so an
            // alias listed under two canonicals resolves to whichever comes first. Unknown names
            // come back unchanged.
            if (string.IsNullOrWhiteSpace(requested) || legacyNames == null) 
                return requested;

            // 1) if it's literally a key in legacyNames => "requested" is a NEW canonical name
            if (legacyNames.ContainsKey(requested))
                return requested;

            // 2) else, scan for any arrays that contain "requested" as an old/legacy name
            foreach (var kvp in legacyNames)
            {
                var aliases = kvp.Value;
                if (aliases == null) continue;

                if (aliases.Any(a => string.Equals(a, requested, StringComparison.OrdinalIgnoreCase)))
                    return kvp.Key; // we found that requested is an old alias for kvp.Key
            }

            // if not found anywhere, just return the same string (maybe the param doesn't exist)
            return requested;
        }



        // iteratore: canonical first, then aliases
        private IEnumerable<string> CanonicalAndAliases(string requested)
        {
            // Text-mode reads use this so that a value saved under an old key is found when asked
            // for by the new name, and a value saved under the new key is found when asked for by
            // an alias.
            string canonical = ResolveCanonicalName(requested);
            yield return canonical;

            if (legacyNames != null && legacyNames.TryGetValue(canonical, out var aliases) && aliases != null)
            {
                foreach (var a in aliases)
                    yield return a;
            }
        }



        /// <summary>
        /// Trova (in modo case-insensitive) il Parameter con il nome specificato.
        /// Se non lo trova, restituisce null.
        /// </summary>
        private Parameter FindParameter(string name)
        {
            // A direct match on the name comes before alias resolution, so a Parameter whose Name
            // is itself an alias is found under that name even if the map points the alias
            // elsewhere.
            if (string.IsNullOrWhiteSpace(name)) 
                return null;

            // Prova prima con un match direttissimo
            var directMatch = _parameters
                .FirstOrDefault(par => string.Equals(par.Name, name, StringComparison.OrdinalIgnoreCase));
            if (directMatch != null)
                return directMatch;

            // Se vuoi permettere cambi di nome usando un dizionario di alias
            // incrocia con 'ResolveCanonicalName' e riprova
            var canonical = ResolveCanonicalName(name);
            return _parameters
                .FirstOrDefault(par => string.Equals(par.Name, canonical, StringComparison.OrdinalIgnoreCase));
        


    }


    /// <summary>
    /// Permette di recuperare un Parameter tramite indice numerico.
    /// </summary>
    public Parameter this[int index]
        {
            get => _parameters[index];
        }

        /// <summary>
        /// Permette di recuperare un Parameter tramite il suo nome (case-insensitive).
        /// </summary>
        public Parameter this[string name]
        {
            get
            {
                // Unlike FindParameter, this resolves the alias before matching, and a missing
                // name throws KeyNotFoundException instead of returning null.
                string canonical = ResolveCanonicalName(name);
                var param = _parameters.FirstOrDefault(
                    par => string.Equals(par.Name, canonical, StringComparison.OrdinalIgnoreCase)
                );
                if (param != null)
                    return param;

                throw new KeyNotFoundException($"Parametro '{name}' non trovato.");
            }

        }

        /// <summary>
        /// Permette di aggiungere un Parameter alla collezione.
        /// </summary>
        public void Add(Parameter parameter)
        {
            _parameters.Add(parameter);
        }

        /// <summary>
        /// Permette di aggiungere più Parameter alla collezione.
        /// </summary>
        public void AddRange(IEnumerable<Parameter> parameters)
        {
            _parameters.AddRange(parameters);
        }

        /// <summary>
        /// Restituisce il numero di Parameter presenti in collezione.
        /// </summary>
        public int Count => _parameters.Count;



        /// <summary>
        /// Lazy iterator, so values are computed as the caller enumerates. A decoder exception
        /// becomes an error string in place of the value, so one bad parameter does not stop the
        /// listing.
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> GetAllParameterValues()
        {
            if (_buffer != null)
            {
                // --- 1) BUFFER mode ---
                foreach (var p in _parameters)
                {
                    // Evita di lanciare l'eccezione all’esterno
                    object val;
                    try
                    {
                        // The lookup is by name, so with duplicate names every entry reports the
                        // first parameter's value.
                        val = GetParameterValue(p);
                    }
                    catch (Exception ex)
                    {
                        val = "<errore: " + ex.Message + ">";
                    }
                    yield return new KeyValuePair<string, object>(p.Name, val);
                }
            }
            else
            {
                // --- 2) DICTIONARY mode ---

                // variabili di utilità se vogliamo segnare i parametri già inseriti
                var alreadyAdded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // Se hai comunque una Parameter list o un “elenco standard” tu lo processi PRIMA
                // (così garantisci l’output di questi)
                foreach (var p in _parameters)
                {
                    object val;
                    try
                    {
                        // In text mode this returns the dictionary string for the name or one of
                        // its aliases, or null when none is present; the Parameter's decoder is
                        // not used.
                        val = GetParameterValue(p);
                    }
                    catch (Exception ex)
                    {
                        val = "<errore: " + ex.Message + ">";
                    }
                    // Only the parameter's own name is recorded, so a dictionary entry stored
                    // under one of its aliases is listed again under that alias key below.
                    alreadyAdded.Add(p.Name);
                    yield return new KeyValuePair<string, object>(p.Name, val);
                }

                // Ora iteri su TUTTE le chiavi nel dictionary, ma restituisci solo quelle *non* già processate
                if (_text == null)
                    yield break;

                // The remaining dictionary keys follow in the dictionary's enumeration order, with
                // their raw string values.
                foreach (var kvp in _text)
                {
                    // Salta la chiave se è già stata restituita dal "Parameter"
                    if (alreadyAdded.Contains(kvp.Key))
                        continue;

                    yield return new KeyValuePair<string, object>(kvp.Key, kvp.Value);
                }

            }
        }

        // -------------------------
        // _IEnumerable<Parameter> implementation
        // -------------------------
        public IEnumerator<Parameter> GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Assegna un nuovo buffer all’istanza.
        /// Restituisce true se la dimensione è >= BufferMinSize, false altrimenti.
        /// </summary>
        public bool AssignBuffer(byte[] buffer)
        {
            // The buffer is stored before it is validated. A null buffer switches back to text
            // mode, and a short one stays attached in buffer mode even though false is returned.
            // With BufferMinSize left at 0, any non-null array passes.
            _buffer = buffer;

            if (_buffer == null) return false;
            if (_buffer.Length < BufferMinSize) return false;

            return true;
        }


        /// <summary>
        /// Restituisce il riferimento al buffer assegnato.
        /// </summary>
        public byte[] GetBuffer()
        {
            return _buffer;
        }

        /// <summary>
        /// Restituisce l’address (indirizzo Modbus) di un parametro data la sua stringa identificativa (case-insensitive).
        /// </summary>
        /// <param name="paramName">Nome del parametro (es. "QuantityPack")</param>
        /// <returns>Indirizzo associato</returns>
        /// <exception cref="KeyNotFoundException">Se il parametro non esiste</exception>
        public int GetAddress(string paramName)
        {
            string canonical = ResolveCanonicalName(paramName);
            var param = _parameters.FirstOrDefault(
                par => string.Equals(par.Name, canonical, StringComparison.OrdinalIgnoreCase)
            );
            if (param == null)
                throw new KeyNotFoundException($"Parametro '{paramName}' non trovato nella lista.");

            return param.Address;
        }


        /// <summary>
        /// Legge un valore UInt16 (litle-endian) dall’indirizzo specificato del buffer assegnato.
        /// </summary>
        public ushort GetUInt16AtAddress(int address)
        {
            if (_buffer == null)
                throw new InvalidOperationException("Buffer non assegnato.");

            // address + 1 must also fall inside the buffer: with Length 10, address 8 is accepted
            // and 9 is rejected.
            if (address < 0 || address + 1 >= _buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(address), "Indirizzo fuori dal range del buffer.");

            // Assumiamo little-endian
            return BitConverter.ToUInt16(_buffer, address);
        }

        /// <summary>
        /// Scrive un valore UInt16 (little-endian) all’indirizzo specificato del buffer assegnato.
        /// </summary>
        public void SetUInt16AtAddress(int address, ushort value)
        {
            if (_buffer == null)
                throw new InvalidOperationException("Buffer non assegnato.");

            if (address < 0 || address + 1 >= _buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(address), "Indirizzo fuori dal range del buffer.");

            // Converte in 2 byte little-endian
            byte[] bytes = BitConverter.GetBytes(value);
            _buffer[address] = bytes[0];
            _buffer[address + 1] = bytes[1];
        }

        /// <summary>
        /// Crea un parametro stringa che usa i convertitori passati al costruttore.
        /// </summary>
        public Parameter CustomString(string[] names, int address, int maxLen)
        {
            return CustomString(names[0], address, maxLen);
        }

        /// <summary>
        /// Crea un parametro stringa che usa i convertitori passati al costruttore.
        /// </summary>
        public Parameter CustomString(string name, int address, int maxLen)
        {
            // The lambdas capture this collection and read the delegate fields each time they run,
            // so the Parameter stays tied to this instance even if added to another collection.
            return new Parameter(
                name,
                bitCount: maxLen * 8,
                address: address,
                convertFromBuffer: (buffer) => ConvertBufferToStringDelegate(buffer, address, maxLen),
                convertToBuffer: (val, buffer) => ConvertStringToBufferDelegate((string)val, buffer, address, maxLen),
                firstBit: 0
            );
        }

        /// <summary>
        /// Restituisce un parametro in base al nome, convertendo il contenuto 
        /// del buffer nel tipo .NET definito dal Parameter (int, double, byte[], ecc.).
        /// </summary>
        /// <param name="paramName">Nome logico del parametro (es. "MinTemperature")</param>
        /// <returns>Il valore convertito dal buffer</returns>
        /// <exception cref="KeyNotFoundException">Se il parametro non esiste</exception>

        public object GetParameterValue(string paramName)
        {
            // MODALITÀ "TESTO" (Dictionary<string, string>)
            if (_buffer == null)
            {
                // Testo
                foreach (string lookupKey in CanonicalAndAliases(paramName))
                {
                    // Tries the canonical key first, then each alias in stored order. The first
                    // key present wins, and its string is returned unparsed for the typed getters
                    // to convert.
                    if (_text != null && _text.TryGetValue(lookupKey, out string value))
                    {
                        return value; //string                        
                    }
                }
                // A missing key returns null rather than throwing, unlike buffer mode; the numeric
                // getters turn that null into 0.
                return null;
            }

            // MODALITÀ "BUFFER"
            // Trova il parametro in questione
            var param = FindParameter(paramName);
            if (param == null)
                throw new KeyNotFoundException($"Parametro '{paramName}' non trovato.");

            // Altrimenti, usa la logica di conversion del "Parameter":
            return param.ConvertFromBuffer(_buffer);
        }

        /// <summary>
        /// Overload più comodo: se hai già il riferimento a un Parameter.
        /// </summary>
        public object GetParameterValue(Parameter param)
        {
            if (param == null)
                throw new ArgumentNullException(nameof(param));

            // The name is looked up again instead of using param directly. A Parameter not in this
            // collection, or shadowed by an earlier one with the same name, is therefore not the
            // one decoded.
            return GetParameterValue(param.Name);
        }


        /// <summary>
        /// Imposta il valore di un parametro nel buffer, convertendo l’oggetto .NET
        /// in byte[] tramite il lambda definito in ParameterTypes.
        /// </summary>
        public void SetValue(string paramName, object value)
        {
            // Buffer mode wins whenever a buffer is attached, even if a dictionary was also given.
            if (_buffer != null)
            {
                var param = FindParameter(paramName);
                if (param == null)
                    throw new KeyNotFoundException($"Parametro '{paramName}' non trovato.");

                param.ConvertToBuffer(value, _buffer);
            }
            else if (_text != null)
            {
                // Stored under the canonical key with Convert.ToString in the invariant culture, a
                // date as yyyyMMdd_HHmmss, the forms the getters read back; null becomes an empty
                // string. An older entry under an alias remains, but reads try the canonical key
                // first, so the new value is returned.
                var canonical = ResolveCanonicalName(paramName);
                // converte valore in stringa e memorizza/aggiorna
                _text[canonical] = value is DateTime date
                    ? date.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture)
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            else
            {
                throw new InvalidOperationException("Nessuna sorgente dati disponibile (né buffer né dizionario).");
            }
        }



        // --------------------------------------------------------------
        //             METODI “SEMPLICI” GENERICI (OPZIONALE)
        // --------------------------------------------------------------
        /// <summary>
        /// Restituisce un boolean 
        /// </summary>

        // Standard numerical types
        public bool   GetBoolean(string paramName) => Convert.ToByte(GetParameterValue(paramName)) != 0;   
        /// <summary>
        /// In text mode these Convert calls parse the stored string with the current culture, so
        /// "12" gives 12 and "abc" throws FormatException. In buffer mode they convert the
        /// decoder's result and throw OverflowException when it does not fit.
        /// </summary>
        public byte   GetUInt8(string paramName) => Convert.ToByte(GetParameterValue(paramName));   
        public ushort GetUInt16(string paramName) => Convert.ToUInt16(GetParameterValue(paramName));   
        public uint   GetUInt32(string paramName) => Convert.ToUInt32(GetParameterValue(paramName));   
        public short  GetInt16(string paramName) => Convert.ToInt16(GetParameterValue(paramName));   
        public int    GetInt32(string paramName) => Convert.ToInt32(GetParameterValue(paramName));      
        /// <summary>
        /// A plain cast: null passes through, and any non-string decoder result throws
        /// InvalidCastException.
        /// </summary>
        public string GetString(string paramName) => (string)GetParameterValue(paramName);

        // Scaled value return as double
        public double GetScaledValue(string paramName) => Convert.ToDouble(GetParameterValue(paramName), CultureInfo.InvariantCulture);

        // Custom
        public T GetEnum<T>(string paramName) where T : Enum => GetParameterValue(paramName) switch { string text => (T)Enum.Parse(typeof(T), text), var raw => (T)raw };

        // The "DateTimeFlatString" is not a PLCReadable.
        public DateTime GetDateTime(string paramName)
        {
            // Buffer-mode DateTime6 values come through unchanged. Text must match yyyyMMdd_HHmmss
            // exactly or FormatException is thrown, and a missing value maps to the fixed fallback
            // below.
            object rawVal = GetParameterValue(paramName);
            if (rawVal is DateTime dt)
            {
                return dt;
            }
            else if (rawVal is string s)
            {
                // Format: "yyyyMMdd_HHmmss" (questo è il FORMATO PERSONALIZZATO)
                if (DateTime.TryParseExact(s, "yyyyMMdd_HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDateTime))
                {
                    return parsedDateTime;
                }
                else
                {
                    throw new FormatException($"String '{s}' is not in the expected format 'yyyyMMdd_HHmmss'.");
                }
            }
            else if (rawVal == null)
            {
                return new DateTime(2000, 1, 1);
            }
            else
            {
                // Qualsiasi altro tipo è errore
                throw new InvalidCastException($"Cannot convert value of type {rawVal?.GetType()} to DateTime.");
            }
        }


        // --------------------------------------------------------------
        //             METODI “GENERICI” PER CUSTOM TIPI
        // --------------------------------------------------------------


        public T Get<T>(string paramName)
        {
            object val = GetParameterValue(paramName);
            // An unboxing cast, so T must match the stored type exactly: Get<int> on a UInt16
            // parameter's boxed ushort throws InvalidCastException. In text mode the value is a
            // string, so a numeric T throws.
            return (T)val;
        }




    }
}
