/*
 * Loads a press-monitoring file and keeps the result as state on one object. CaricaSingoloFile is
 * the entry point: it checks the extension and the first byte. A binary .qpr file goes through
 * AssignBufferJob, and a binary .prv file goes through AssignBufferPrv, which reads a curve
 * header, then the job block, then the curve blocks of each enabled phase. Any other first byte
 * sends the file through LeggiIniWinScope and CaricaFileWinScope6, which map INI sections to
 * per-station jobs, phases and curves, or to a backup configuration. Job, StationCount and
 * GetParameterList need a successful load first, and the text writers turn a job's parameters back
 * into "name = value" lines.
 */
using ParameterModel;
using PressDataModel;
using PressRightLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Globalization;

namespace CallaNo
{
    /// <summary>
    /// Holds everything read by the last call to CaricaSingoloFile; each load path replaces only
    /// the members it sets, so values from a previous load on the same instance can remain.
    /// </summary>
    public class PressRightFile
    {
        /// <summary>
        /// Informations found in file hearder
        /// </summary>
        public PressRightJobBinFileInfo FileInfo { get; private set; }

        /// <summary>
        /// Job assigned to a specific machine station
        /// </summary>
        private List<PressRightJob> stationJob;

        /// <summary>
        /// List of phases + scale x curve + scale y + curve only
        /// </summary>
        public List<PressRightCurveSingleChanel> Curves { get; private set; }

        // "normalize" data loaded from file
        public PressRightConfiguration ConfigurationFromBackupFile { get; private set; }
        /// <summary>
        /// Assigned at the very start of CaricaSingoloFile, before any validation, so it holds the
        /// requested name even when loading then throws.
        /// </summary>
        public string FileName { get; private set; }
        /// <summary>
        /// FileInfo is only assigned by AssignBufferJob, so this getter needs a binary file to have
        /// been loaded on this instance.
        /// </summary>
        public DateTime FileSavedDeviceDate { get { return FileInfo.FileDate; } }
        /// <summary>
        /// A binary load always yields one job; a text load yields NumeroStazioni jobs, or one when
        /// no station count is given.
        /// </summary>
        public int StationCount { get { return stationJob.Count; } }
        /// <summary>
        /// The first station's job; it throws if nothing has been loaded yet.
        /// </summary>
        public PressRightJob Job { get { return stationJob[0]; } }
        /// <summary>
        /// The station index is zero-based, so station 0 is the same job as Job.
        /// </summary>
        public PressRightJob JobOfMachine(int station) { return stationJob[station]; }
        /// <summary>
        /// salva il file binario come "lavoro di testo",
        /// permettendone la visualizzazione e riconversione
        /// da parte degli utenti
        /// </summary>
        /// <param name="fileName"></param>
        public void SalvaFileLavotoDiTestoXXX(string fileName, PressRightJob Job)
        {
            // Neither writer accepts a null job; it is rejected before any file is created.
            if (Job is null)
                throw new PressRightFileException(AlfaErrorType.InvalidData);
            // This variant writes only the job parameters under a [LAVORO] header, with no phases,
            // and it lets any exception from GetParameterValue propagate.
            List<string> stringaLinee = new List<string>();
            stringaLinee.Add("[LAVORO]");
            // leggo ogni singolo elemento e lo memorizzo come stringa
            foreach (var p in Job.Parameters)
            {
                string nome = p.Name;
                object o = Job.Parameters.GetParameterValue(p);
                stringaLinee.Add($"{nome} = {o}");
            }
            // WriteAllLines replaces any existing file, and Encoding.UTF8 writes a byte-order mark
            // at its start.
            File.WriteAllLines(fileName, stringaLinee, Encoding.UTF8);
        }

        /// <summary>
        /// salva il file binario come "lavoro di testo",
        /// permettendone la visualizzazione e riconversione
        /// da parte degli utenti
        /// </summary>
        /// <param name="fileName"></param>
        public void SalvaFileLavoroDiTesto(string fileName, PressRightJob Job)
        {
            if (Job is null)
                throw new PressRightFileException(AlfaErrorType.InvalidData);

            // Lines are collected in memory and written in one call at the end, so a failure
            // before that point leaves no partial file.
            List<string> stringaLinee = new List<string>();

            // The job parameters come first under [JOB], followed by one section for each phase.
            stringaLinee.Add("[JOB]");

            foreach (var p in Job.Parameters)
            {
                object valoreObj;

                // If one value cannot be read, the error text is written in its place, so the rest
                // of the export still completes.
                try
                {
                    valoreObj = Job.Parameters.GetParameterValue(p);
                }
                catch (Exception ex)
                {
                    valoreObj = "<errore: " + ex.Message + ">";
                }

                stringaLinee.Add(OutputString(p.Name, valoreObj));
            }

            for (int i = 0; i < Job.PhaseList.Count; i++)
            {
                var phase = Job.PhaseList[i];
                // Sections are numbered from the phase's list index, so the first phase is written
                // as [PHASE0].
                stringaLinee.Add($"[PHASE{i}]");
                foreach (var p in phase.Parameters)
                {
                    object valoreObj;

                    try
                    {
                        valoreObj = phase.Parameters.GetParameterValue(p);
                    }
                    catch (Exception ex)
                    {
                        valoreObj = "<errore: " + ex.Message + ">";
                    }

                    stringaLinee.Add(OutputString(p.Name, valoreObj));
                }
            }

            // The whole file is written at once and replaces any earlier content.
            File.WriteAllLines(fileName, stringaLinee, Encoding.UTF8);
        }

        /// <summary>
        /// Builds one "name = value" line. Booleans are written as 1 or 0, and dates use the fixed
        /// invariant pattern yyyyMMdd_HHmmss. Every other value uses its own ToString.
        /// </summary>
        private string OutputString(string name, object value)
        {
            string valore;

            if (value is bool boolean)
                valore = boolean ? "1" : "0";
            else if (value is DateTime dt)
                valore = dt.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            else
                valore = value.ToString();

            return name + " = " + valore;

        }

        public void CaricaSingoloFile(string fileName)
        {
            // FileName is set even when the checks below then reject the file.
            FileName = fileName;
            if (string.IsNullOrWhiteSpace(fileName))
                throw new PressRightFileException(AlfaErrorType.WrongFileName);

            string estensione;
            try
            {
                // Any exception from GetExtension is reported as a wrong file name, not passed to
                // the caller.
                estensione = Path.GetExtension(fileName);
            }
            catch
            {
                throw new PressRightFileException(AlfaErrorType.WrongFileName);
            }

            // A .prv file holds a job followed by curves, while a .qpr file holds only the job.
            // The comparison ignores case, so ".PRV" also matches.
            bool prenditutto = estensione.Equals(".prv", StringComparison.OrdinalIgnoreCase);
            bool soloConf = estensione.Equals(".qpr", StringComparison.OrdinalIgnoreCase);

            if (!File.Exists(fileName))
                throw new PressRightFileException(AlfaErrorType.FileNotFound);

            // A file that exists but has any other extension returns silently, and nothing is
            // loaded.
            if (!prenditutto && !soloConf)
                return;

            byte[] buffer;
            try
            {
                buffer = File.ReadAllBytes(fileName);
            }
            catch
            {
                throw new PressRightFileException(AlfaErrorType.ReadingError);
            }

            // An empty file cannot hold even the format byte.
            if (buffer.Length < 1)
                throw new PressRightFileException(AlfaErrorType.WrongFileStructure);
            int p = 0;
            // A first byte of 1 marks the binary layout, and the binary readers start at offset 1,
            // just after that byte.
            bool fileBinary = (buffer[p++] == 1);
            if (fileBinary)
            {
                int size;
                // The size returned by the readers is not used here; it matters only when
                // AssignBufferPrv chains to AssignBufferJob.
                if (soloConf)
                    AssignBufferJob(buffer, p, out size);
                if (prenditutto)
                    AssignBufferPrv(buffer, p, out size);
            }
            else
            {
                // try to load a file .ini created by WinScope
                CaricaFileWinScope6(fileName,true);
            }
        }

        /// <summary>
        /// Maps the INI sections to jobs, phases and curves. Section names are numbered per station
        /// (LAVORO1, FASE3L2, ...) when a station count is found, and unnumbered otherwise. A file
        /// whose INFO section has a Source key but no NumeroStazioni is treated as a backup
        /// configuration instead.
        /// </summary>
        private void CaricaFileWinScope6(string fileName, bool machinesAllowed = true)
        {
            string sectionName;
            string s;

            bool isBackup = false;

            // Zero means the unnumbered single-station layout. Any positive count switches every
            // section lookup to numbered names.
            int numberOfStations = 0;

            List<IniSection> ini = LeggiIniWinScope(fileName);

            IniSection oldstyle_INFO = TrovaSezioneConNome(ini, "MACCHINA");
            if (oldstyle_INFO != null)
            {
                // If the key is missing, s is null, TryParse fails, and the count stays unchanged.
                oldstyle_INFO.Parameters.TryGetValue("NumeroStazioni", out s);
                if (int.TryParse(s, out int n))
                {
                    numberOfStations = n;
                }
            }

            IniSection INFO = TrovaSezioneConNome(ini, "INFO");
            if (INFO != null)
            {
                // An old-style Nome value becomes PartNumber only when no PartNumber is present.
                // Nome itself is always removed.
                if (INFO.Parameters.TryGetValue("Nome", out s))
                {
                    // in older version Nome was the part number name
                    if (!INFO.Parameters.ContainsKey("PartNumber"))
                    {
                        INFO.Parameters["PartNumber"] = s;
                    }
                    INFO.Parameters.Remove("Nome");
                }
                // A count in INFO overrides one from MACCHINA. The backup check runs only when
                // INFO has no count.
                if (INFO.Parameters.TryGetValue("NumeroStazioni", out s))
                {
                    if (int.TryParse(s, out int n))
                    {
                        numberOfStations = n;
                    }
                }
                else if (INFO.Parameters.TryGetValue("Source", out s))
                {
                    isBackup = true;
                }
            }

            if (!isBackup)
            {
                stationJob = new List<PressRightJob>();
                Curves = null;
                int station = 0;
                // A do-while loop, so it runs once even with no station count. With
                // NumeroStazioni=2 it reads LAVORO1 and OPZIONI1 for station 0, then LAVORO2 and
                // OPZIONI2 for station 1.
                do
                {
                    if (numberOfStations > 0)
                        sectionName = $"LAVORO{station + 1}";
                    else
                        sectionName = "LAVORO";
                    IniSection section = TrovaSezioneConNome(ini, sectionName);

                    if (numberOfStations > 0)
                        sectionName = $"OPZIONI{station + 1}";
                    else
                        sectionName = "OPZIONI";
                    IniSection oldstyle_OPTIONS = TrovaSezioneConNome(ini, sectionName);
                    // The options section is merged into the job section. If only the options
                    // exist, an empty section is created to hold them.
                    if (oldstyle_OPTIONS != null)
                    {
                        if (section == null)
                            section = new IniSection();
                        section.AddSection(oldstyle_OPTIONS);
                    }

                    // GENERALI is read only in the unnumbered layout.
                    if (numberOfStations == 0)
                    {
                        IniSection OPTIONS = TrovaSezioneConNome(ini, "GENERALI");
                        if (OPTIONS != null)
                        {
                            if (section == null)
                                section = new IniSection();
                            section.AddSection(OPTIONS);
                        }
                    }


                    PressRightJob job;
                    // The job is built from the merged section when one exists. Otherwise it uses
                    // the INFO parameters, or an empty set when there is no INFO either.
                    if (section != null)
                    {
                        section.Name = "MAIN";
                        job = new PressRightJob(section.Parameters);
                    }
                    else
                    {
                        if (INFO != null)
                        {
                            job = new PressRightJob(INFO.Parameters);
                        }
                        else
                            job = new PressRightJob(new Dictionary<string, string>());
                    }

                    // Up to 16 phases are read (FASE1 to FASE16, or FASE1L1 and so on per
                    // station). A missing phase section is skipped, and the zero-based index i is
                    // passed to the phase.
                    for (int i = 0; i < 16; i++)
                    {
                        if (numberOfStations > 0)
                            sectionName = $"FASE{i + 1}L{station + 1}";
                        else
                            sectionName = $"FASE{i + 1}";
                        IniSection sectionOfThePhase = TrovaSezioneConNome(ini, sectionName);

                        if (sectionOfThePhase != null)
                        {
                            sectionOfThePhase.Name = $"PHASE{i + 1}";
                            // The phase type value 1 is stored as 0, and every other value stays
                            // unchanged; for example TipoFase=1 becomes 0, while 2 stays 2.
                            if (sectionOfThePhase.Parameters.TryGetValue("TipoFase", out s) && int.TryParse(s, out int n))
                            {
                                if (n == 1) n = 0; // da 1 a 0
                                sectionOfThePhase.Parameters["TipoFase"] = n.ToString();
                            }

                            if (numberOfStations > 0)
                                sectionName = $"FASCIA{i + 1}L{station + 1}";
                            else
                                sectionName = $"FASCIA{i + 1}";
                            // The phase's limit band section uses the same numbering as the phase
                            // and is merged into the phase's parameters.
                            IniSection limitSection = TrovaSezioneConNome(ini, sectionName);
                            sectionOfThePhase.AddSection(limitSection);

                            if (job == null)
                            {
                                if (INFO != null)
                                {
                                    job = new PressRightJob(INFO.Parameters);
                                }
                                else
                                    job = new PressRightJob(new Dictionary<string, string>());
                            }
                            job.PhaseList.Add(new PressRightPhase(sectionOfThePhase.Parameters, job, i));
                        }
                    }

                    stationJob.Add(job);

                    station++;
                }
                while (numberOfStations != 0 && station < numberOfStations);

                // Curve sections are not tied to a station. Each one is merged with the INFO
                // parameters.
                int curveIndex = 0;
                // Reads CURVA1, CURVA2 and so on, stopping at the first missing number, so a gap
                // hides any later curves.
                while (true)
                {
                    sectionName = $"CURVA{curveIndex + 1}";
                    IniSection sectionOfTheCurve = TrovaSezioneConNome(ini, sectionName);
                    if (sectionOfTheCurve == null)
                        break;

                    sectionOfTheCurve.Name = $"CURVE{curveIndex + 1}";

                    // news 2020.01.23 there can be wrong values on this parameter (==1)
                    if (sectionOfTheCurve.Parameters.TryGetValue("TipoFase", out s) && int.TryParse(s, out int n))
                    {
                        if (n == 1) n = 0; // da 1 a 0
                        sectionOfTheCurve.Parameters["TipoFase"] = n.ToString();
                    }
                    // news 2022.04.06

                    // repeat is one-based (repeat 10 time = 10)
                    // openalfapress is zeor-based (repeat=9 = repeat 10 time)
                    if (sectionOfTheCurve.Parameters.TryGetValue("Ripetizione", out s) && int.TryParse(s, out int r))
                    {
                        // Ripetizione counts repetitions from one, while Repetition counts from
                        // zero: Ripetizione=10 is stored as Repetition=9. The original key is left
                        // in place.
                        r--;
                        sectionOfTheCurve.Parameters["Repetition"] = r.ToString();
                    }

                    // Curves, cleared above, is created only when a curve section exists, so it
                    // stays null for a text file without curves.
                    if (this.Curves == null) this.Curves = new List<PressRightCurveSingleChanel>();
                    sectionOfTheCurve.AddSection(INFO);
                    // A curve from a text file always maps to channel 0 of its own multi-channel
                    // curve.
                    int channel = 0; // 0 based
                    Curves.Add(new PressRightCurveSingleChanel(new PressRightCurve(sectionOfTheCurve.Parameters), channel));


                    // read points of the scale
                    var singleCurve = Curves[Curves.Count - 1];
                    // set curve caracteristics as found in section
                    int count = sectionOfTheCurve.CurvaX.Count;
                    // The X and Y lists are filled together in LeggiIniWinScope, so they have the
                    // same length.
                    singleCurve.InitArrayPunti(count);
                    for (int i = 0; i < count; i++)
                    {
                        singleCurve.NuovoPunto(i, sectionOfTheCurve.CurvaX[i], sectionOfTheCurve.CurvaY[i]);
                    }

                    curveIndex++;
                }



            }
            else
            {
                // Only the configuration is loaded on this path; stationJob and Curves are left as
                // they were.
                ConfigurationFromBackupFile = new PressRightConfiguration(INFO.Parameters);
            }
        }
        // ===================================
        // READ INI SECTION
        // ===================================

        public static IniSection TrovaSezioneConNome(List<IniSection> lista, string nome)
        {
            // Section names are compared in upper case invariant form, so the match ignores case.
            // The first match in file order wins, and null means no section has that name.
            string nomeUpper = nome.ToUpperInvariant();
            foreach (var sez in lista)
            {
                if (sez.Name.ToUpperInvariant() == nomeUpper)
                    return sez;
            }

            return null;
        }

        public static KeyValuePair<string, string>? TrovaParametro(IniSection sezione, string nomeParametro)
        {
            // Returns the whole key/value pair, matched ignoring case. It returns null when the
            // section, its parameter set or the key is missing.
            if (sezione == null || sezione.Parameters == null)
                return null;

            string nomeUpper = nomeParametro.ToUpperInvariant();
            foreach (var kvp in sezione.Parameters)
            {
                if (kvp.Key.ToUpperInvariant() == nomeUpper)
                    return kvp;
            }

            return null;
        }

        public static string TrovaValoreParametro(IniSection sezione, string nomeParametro)
        {
            // The same lookup as TrovaParametro, but it returns only the value. A null result does
            // not tell a missing key apart from a missing section.
            if (sezione == null || sezione.Parameters == null )
                return null;

            string nomeUpper = nomeParametro.ToUpperInvariant();
            foreach (var kvp in sezione.Parameters)
            {
                if (kvp.Key.ToUpperInvariant() == nomeUpper)
                    return kvp.Value;
            }

            return null;
        }


        /// <summary>
        /// The .prv layout is a curve header at start, one byte, the job block, and then one curve
        /// block for each enabled phase. For example, with start=1, a 100-byte header and a
        /// 500-byte job block, the job starts at 102 and the first curve block at 602.
        /// </summary>
        private void AssignBufferPrv(byte[] buffer, int start, out int size1)
        {
            PressRightCurveBinFileInfo info = new PressRightCurveBinFileInfo(buffer, start);
            size1 = start + info.Size;

            if (info.Size < 1)
                throw new PressRightFileException(AlfaErrorType.WrongFileStructure);

            // This checks that the byte where the job block starts exists before the job header is
            // parsed.
            CheckBufferRange(buffer, (long)size1 + 1, 1);
            AssignBufferJob(buffer, size1 + 1, out int size2);
            // move shared data max sizet from curve to job file
            FileInfo.basicInfo.MaxLenOrderName = info.MaxLenOrderName;
            FileInfo.basicInfo.MaxLenPartNumber = info.MaxLenPartNumber;
            FileInfo.basicInfo.MaxLenUserName = info.MaxLenUserName;

            Curves = new List<PressRightCurveSingleChanel>();
            // Adds the separator byte and the job block's total size, so size1 now points at the
            // first curve block.
            size1 += size2 + 1;
            int phase;
            // A nonzero FaseSingola marks a single-phase curve file that starts at that phase;
            // otherwise every phase from 1 is scanned. A negative value is rejected below.
            if (info.FaseSingola != 0)
                phase = info.FaseSingola;
            else
                phase = 1;
            if (phase < 1)
                throw new PressRightFileException(AlfaErrorType.WrongFileStructure);
            do
            {
                // Subtraction binds tighter than the shift, so phase 3 tests bit 2 (value 4). A
                // disabled phase has no block in the file and uses no bytes.
                if ((info.maskFasiAbilitate & (1 << phase - 1)) != 0)
                {
                    // loads first toole shared for all channels in the phase
                    int start2 = size1;
                    CheckBufferRange(buffer, start2, 1);
                    CurveBasicInfo cbi = new CurveBasicInfo(FileInfo.basicInfo, buffer, start2);
                    PressRightCurve multi = new PressRightCurve(FileInfo.basicInfo, FileInfo.scaleInfo, cbi);
                    CheckBufferRange(buffer, (long)start2 + cbi.size, 0);
                    // The data size is worked out from the bytes after the block header, and is
                    // then checked against the buffer before it is copied.
                    int size = multi.CalcolateBufferSize(buffer, start2 + cbi.size);
                    CheckBufferRange(buffer, (long)start2 + cbi.size, size);
                    // Moves past this block's header and data to the next enabled phase.
                    size1 += cbi.size + size;

                    byte[] newbuffer = new byte[size];
                    Array.Copy(buffer, start2 + cbi.size, newbuffer, 0, size);
                    multi.AssignBuffer(newbuffer);

                    // duplica questo puntatore per tutti i canali attivi a seconda
                    // della maschera di canali abilitati
                    for (int i = 0; i < cbi.numMaxCanaliOn; i++)
                    {
                        if ((info.PhaseChannelsMask[phase - 1] & (1 << i)) != 0)
                        {
                            PressRightCurveSingleChanel cur = new PressRightCurveSingleChanel(multi, i);
                            Curves.Add(cur);
                        }
                    }
                }
                // A single-phase file holds one block, so the scan stops after the first pass.
                if (info.FaseSingola > 0)    // se singola esco il file e' una curva
                    break;
                phase++;
            }
            while (phase <= FileInfo.basicInfo.MaxNumOfPhases);
        }

        private void AssignBufferJob(byte[] buffer, int start, out int size)
        {
            // The header replaces FileInfo, and its basic and scale info are handed to the new
            // job.
            FileInfo = new PressRightJobBinFileInfo(buffer, start);
            size = 0;

            if (FileInfo.Size < 1)
                throw new PressRightFileException(AlfaErrorType.WrongFileStructure);

            int len = 300; // just read first part of file to get scale info
            byte[] newbuffer = new byte[len];

            // This range check requires at least 300 bytes after the header, whatever the job's
            // own size.
            CheckBufferRange(buffer, (long)start + FileInfo.Size, len);
            Array.Copy(buffer, start + FileInfo.Size, newbuffer, 0, len);
            // A binary file always holds a single job, which replaces any list from an earlier
            // load.
            stationJob = new List<PressRightJob>();
            stationJob.Add(new PressRightJob(FileInfo.basicInfo, FileInfo.scaleInfo, FileInfo.DeviceName));

            // The job works out its own data length from the bytes after the header, and that
            // length is checked before the copy.
            int size2 = Job.CalcolateBufferSize(buffer, start + FileInfo.Size);
            CheckBufferRange(buffer, (long)start + FileInfo.Size, size2);

            newbuffer = new byte[size2];

            Array.Copy(buffer, start + FileInfo.Size, newbuffer, 0, size2);
            Job.AssignBuffer(BitConverter.ToUInt16(newbuffer, 0), newbuffer); // JobSelectIndex, at 0, is the job number
            // The returned size counts header plus data from start, which is what lets
            // AssignBufferPrv find the next block.
            size = FileInfo.Size + size2;
        }

        private static void CheckBufferRange(byte[] buffer, long offset, long count)
        {
            // The sum is done in long, so a large offset plus count cannot overflow. With a
            // 1000-byte buffer, offset 990 and count 20 reach 1010 and are rejected, while count 0
            // allows offset to equal the length.
            if (offset < 0 || count < 0 || offset + count > buffer.Length)
                throw new PressRightFileException(AlfaErrorType.WrongFileStructure);
        }

        /// <summary>
        /// Collects the job parameters, then those of each curve entry. Channels that share one
        /// multi-channel curve each add that curve's list, so names can repeat.
        /// </summary>
        public List<string> GetParameterList()
        {
            List<string> ret = new List<string>();
            // parameters of job
            Job.AddParameterListTo(ret);
            if (Curves != null)
            {
                for (int i = 0; i < Curves.Count; i++)
                {
                    var curva = Curves[i].MultiChannel;
                    curva.AddParameterListTo(ret);
                }
            }
            return ret;
        }

        /// <summary>
        /// Parses a text INI export into sections in file order. Lines before the first header go
        /// into an unnamed first section. A numeric Punti, PuntiInf or PuntiSup value makes that
        /// many following "x,y" lines into points instead of parameters.
        /// </summary>
        private static List<IniSection> LeggiIniWinScope(string fileName)
        {
            List<IniSection> sections = new List<IniSection>();

            // Sezione iniziale (non ha ancora un nome)
            IniSection currentSection = new IniSection();
            sections.Add(currentSection);

            bool readingPuntiInf = false;
            bool readingPuntiSup = false;
            bool readingPunti = false;
            int linecount = 0;

            var lines = File.ReadAllLines(fileName);
            foreach (var rawLine in lines)
            {
                string line = rawLine.Trim();
                // Blank lines and lines starting with a semicolon are ignored, and every line is
                // trimmed first.
                if (line == "" || line.StartsWith(";"))
                    continue;

                // A bracketed line starts a new section, even if it repeats an earlier name, and
                // ends the point blocks.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2);
                    currentSection = new IniSection();
                    currentSection.Name = name;
                    sections.Add(currentSection);
                    readingPuntiInf = false;
                    readingPuntiSup = false;
                    readingPunti = false;
                }
                else
                {
                    if (readingPuntiInf || readingPuntiSup || readingPunti)
                    {
                        // Each point line must be exactly two invariant-culture numbers separated
                        // by a comma, such as "0.5,12". A line like "0,5,12" splits into three
                        // parts, ends the block, and is then read as an ordinary line.
                        if (linecount > 0)
                        {
                            string[] parts = line.Split(',');
                            if (parts.Length == 2 &&
                                double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x) &&
                                double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y))
                            {
                                if (readingPuntiInf)
                                {
                                    currentSection.PuntiInfX.Add(x);
                                    currentSection.PuntiInfY.Add(y);
                                }
                                if (readingPuntiSup)
                                {
                                    currentSection.PuntiSupX.Add(x);
                                    currentSection.PuntiSupY.Add(y);
                                }
                                if (readingPunti)
                                {
                                    currentSection.CurvaX.Add(x);
                                    currentSection.CurvaY.Add(y);
                                }
                                linecount--;                             
                                continue;
                            }
                        }
                        // Once the count is used up, or a line does not parse, point reading stops
                        // and the line falls through to key=value parsing.
                        readingPuntiInf = false;
                        readingPuntiSup = false;
                        readingPunti = false;
                    }
                    var eqIndex = line.IndexOf('=');
                    // A line with no '=' or starting with '=' is dropped. A repeated key in the
                    // same section keeps its last value.
                    if (eqIndex > 0)
                    {
                        string key = line.Substring(0, eqIndex).Trim();
                        string value = line.Substring(eqIndex + 1).Trim();
                        currentSection.Parameters[key] = value;
                        // The point-count keys are matched ignoring case, and they are also stored
                        // as ordinary parameters. A non-numeric count starts no point block.
                        if (string.Equals(key, "PuntiInf", StringComparison.OrdinalIgnoreCase))
                        {
                            if (int.TryParse(value, out int val))
                            {
                                readingPuntiInf = true;
                                linecount = val;
                            }
                        }
                        else if (string.Equals(key, "PuntiSup", StringComparison.OrdinalIgnoreCase))
                        {
                            if (int.TryParse(value, out int val))
                            {
                                readingPuntiSup = true;
                                linecount = val;
                            }
                        }
                        else if (string.Equals(key, "Punti", StringComparison.OrdinalIgnoreCase))
                        {
                            if (int.TryParse(value, out int val))
                            {
                                readingPunti = true;
                                linecount = val;
                            }
                        }
                    }
                }
            }

            return sections;
        }
    }
    // =========================
    // CLASSE ECCEZIONE
    // =========================

    public class PressRightFileException : Exception
    {
        /// <summary>
        /// Says which kind of load failure occurred, so callers can branch on it without parsing
        /// the message.
        /// </summary>
        public AlfaErrorType ErrorCode { get; }

        /// <summary>
        /// With no message given, the message is the error code's enum name.
        /// </summary>
        public PressRightFileException(AlfaErrorType errorCode) : base(errorCode.ToString())
        {
            ErrorCode = errorCode;
        }

        public PressRightFileException(AlfaErrorType errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Keeps the underlying exception as the inner exception alongside the error code.
        /// </summary>
        public PressRightFileException(AlfaErrorType errorCode, string message, Exception inner)
            : base(message, inner)
        {
            ErrorCode = errorCode;
        }

    }

}
