/*
 * Reads press-controller files into jobs, a configuration and per-channel curves, and writes a job
 * and its phases back out as "name = value" text. CaricaSingoloFile is the entry point: it checks
 * the name and extension, reads the bytes and dispatches on the first byte. It goes either to the
 * binary parsers AssignBufferPrv and AssignBufferJob, or to CaricaFileWinScope6, which parses an
 * INI-like export through LeggiIniWinScope and finds sections with TrovaSezioneConNome. The
 * parsers fill shared fields (FileInfo, Configuration, stationJob, Curves), so Job, StationCount
 * and JobOfMachine need a load that built stationJob first. Errors surface as
 * PressRightFileException carrying an AlfaErrorType.
 */
using ParameterModel;
using PressDataModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CallaNo
{
    /// <summary>
    /// Holds the result of loading; each load replaces only the members it assigns, so for example
    /// a .qpr load leaves Curves as an earlier load left them.
    /// </summary>
    public class PressRightFile
    {
        /// <summary>
        /// Assigned only by AssignBufferPrv: true when the header names a single phase (FaseSingola
        /// greater than zero).
        /// </summary>
        public bool SinglePhase;
        
        /// <summary>
        /// Binary header parsed by AssignBufferJob; text loads never assign it.
        /// </summary>
        public PressRightInfo FileInfo { get; private set; }
        public PressRightInfo PressRightInfo => FileInfo;
        /// <summary>
        /// For .prv files, one entry per enabled channel of each enabled phase; for text exports,
        /// one entry per CURVAn section, always on channel 0.
        /// </summary>
        public List<PressRightCurveSingleChanel> Curves { get; private set; }


        /// <summary>
        /// One job per station: binary loads create exactly one, text loads create one per station
        /// count and at least one. It stays null until such a load runs, and reading StationCount
        /// or Job before then throws.
        /// </summary>
        List<PressRightJob> stationJob;


        /// <summary>
        /// Built from firmware and scale info for binary files, or from the INFO parameters when a
        /// text file is a configuration export.
        /// </summary>
        public PressRightLib.PressRightConfiguration Configuration { get; private set; }

        /// <summary>
        /// Assigned before any validation, so it keeps the requested name even when the load then
        /// throws.
        /// </summary>
        public string FileName { get; private set; }
        public int StationCount => stationJob.Count;
        /// <summary>
        /// Station 0, the only job a binary file produces.
        /// </summary>
        public PressRightJob Job => stationJob[0];


        /// <summary>
        /// The station is a zero-based index into stationJob; a value outside 0..StationCount-1
        /// makes the list throw ArgumentOutOfRangeException.
        /// </summary>
        public PressRightJob JobOfMachine(int station)
        {
            return stationJob[station];
        }

        /// <summary>
        /// Writes only the job-level parameters under [LAVORO], each using its default ToString.
        /// Unlike SalvaFileLavoroDiTesto it writes no phase sections, does not format booleans or
        /// dates, and lets a failing parameter read propagate.
        /// </summary>
        public void SalvaFileLavotoDiTestoXXX(String fileName, PressRightJob Job)
        {
            if (Job == null) throw new PressRightFileException(AlfaErrorType.InvalidData);

            List<string> lines = new List<string>();
            lines.Add("[LAVORO]");

            foreach (Parameter p in Job.Parameters)
            {
                string name = p.Name;
                object value = Job.Parameters.GetParameterValue(p);
                lines.Add($"{name} = {value}");
            }

            // WriteAllLines replaces any existing file.
            System.IO.File.WriteAllLines(fileName, lines, Encoding.UTF8);
        }

        /// <summary>
        /// Writes a [JOB] section, then one section per phase numbered from 0 by list position; the
        /// third phase, for example, is written as [PHASE2]. Both levels go through OutputString,
        /// so booleans and dates come out in the same format.
        /// </summary>
        public void SalvaFileLavoroDiTesto(String fileName, PressRightJob Job)
        {
            if (Job == null) throw new PressRightFileException(AlfaErrorType.InvalidData);

            List<string> lines = new List<string>();
            lines.Add("[JOB]");

            foreach (Parameter p in Job.Parameters)
            {

                object value;
                // If a value cannot be read, the line carries the exception message in place of
                // the value, so one bad parameter does not stop the export.
                try
                {
                    value = Job.Parameters.GetParameterValue(p);
                }
                catch (Exception ex)
                {
                    value = "<errore: " + ex.Message + ">";
                }

                lines.Add(OutputString(p.Name, value));
            }

            for (int i = 0; i < Job.PhaseList.Count; i++)
            {
                var ph = Job.PhaseList[i];

                lines.Add($"[PHASE{i}]");

                foreach (Parameter p in ph.Parameters)
                {

                    object value;
                    try
                    {
                        value = ph.Parameters.GetParameterValue(p);
                    }
                    catch (Exception ex)
                    {
                        value = "<errore: " + ex.Message + ">";
                    }

                    lines.Add(OutputString(p.Name, value));
                }
            }

            System.IO.File.WriteAllLines(fileName, lines, Encoding.UTF8);
        }

        /// <summary>
        /// Booleans become 1 or 0 and DateTime values become yyyyMMdd_HHmmss in the invariant
        /// culture. Anything else uses its own ToString, so numbers follow the current culture.
        /// </summary>
        private string OutputString(string name, object? value)
        {
            string sValue;
            if (value is bool)
                sValue = (bool)value ? "1" : "0";
            else if (value is DateTime)
                sValue = ((DateTime)value).ToString("yyyyMMdd_HHmmss",
                    CultureInfo.InvariantCulture);
            else
                sValue = value.ToString();
            return name + " = " + sValue;    
        }

        /// <summary>
        /// Validation runs in order: an empty name, then an extension that cannot be extracted,
        /// then a missing file. A file with any extension other than .prv or .qpr (compared
        /// ignoring case) returns silently after the existence check, and nothing is loaded.
        /// </summary>
        public void CaricaSingoloFile(String fileName)
        {
            FileName = fileName;
            if (String.IsNullOrWhiteSpace(fileName))
                throw new PressRightFileException(AlfaErrorType.WrongFileName);

            string ext;
            try
            {
                // Any exception raised while extracting the extension is reported as
                // WrongFileName.
                ext = Path.GetExtension(fileName);
            }
            catch
            {
                throw new PressRightFileException(AlfaErrorType.WrongFileName);
            }

            bool prenditutto = ext.Equals(".prv", StringComparison.OrdinalIgnoreCase);
            bool soloConf = ext.Equals(".qpr", StringComparison.OrdinalIgnoreCase);

            if (!File.Exists(fileName))
                throw new PressRightFileException(AlfaErrorType.FileNotFound);

            if (!prenditutto && !soloConf)
                return;

            byte[] buffer;
            try
            {
                // Any read failure (access, sharing, I/O) becomes ReadingError, and the original
                // exception is not kept.
                buffer = File.ReadAllBytes(fileName);
            }
            catch
            {
                throw new PressRightFileException(AlfaErrorType.ReadingError);
            }

            // An empty file has no version byte, so it is rejected before offset 0 is read.
            if (buffer.Length < 1)
                throw new PressRightFileException(AlfaErrorType.WrongFileStructure);


            // Byte 0 is the format version, so the binary parsers start at offset 1.
            int istart = 0;

            // File Version

            int fileVersion = buffer[istart++];

            // Version 1 goes to the binary parsers: .qpr holds only header and job, while .prv
            // adds its own header and curves. Any other first byte makes the file be reread as a
            // text export. A file beginning with '[', for example, has first byte 91 and takes
            // that path.
            if (fileVersion == 1)
            {
                // Job & basic info
                int size;
                if (soloConf)
                    AssignBufferJob(buffer, istart, out size);
                if (prenditutto)
                    AssignBufferPrv(buffer, istart, out size);
            }
            else
            {
                // old windscope files
                CaricaFileWinScope6(fileName);
            }

        }


        /// <summary>
        /// Turns a text export into jobs and curves, or into a configuration when INFO marks it as
        /// one. Section names gain a station suffix only when a station count is given.
        /// </summary>
        void CaricaFileWinScope6(String fileName, bool machinesAllowed = true)
        {
            string sectionName;
            String s;

            // leggo Punti Curva da file ini

            bool isConfiguration = false;

            // Stays 0 when no valid NumeroStazioni is found, and 0 selects the unsuffixed
            // single-station section names.
            int stations = 0;
            List<IniSection> ini = LeggiIniWinScope(fileName);

            IniSection? mac = TrovaSezioneConNome(ini, "MACCHINA");
            if (mac != null)
            {
                mac.Parameters.TryGetValue("NumeroStazioni", out s);
                if (Int32.TryParse(s, out int n))
                {
                    stations = n;
                }
            }

            // In INFO, Nome is renamed to PartNumber unless PartNumber already exists, and a
            // NumeroStazioni here overrides the one from MACCHINA. Only when INFO has no station
            // count does the presence of Source mark the file as a configuration export.
            IniSection? INFO = TrovaSezioneConNome(ini, "INFO");
            if (INFO != null)
            {
                if (INFO.Parameters.TryGetValue("Nome", out s))
                {
                    if (!INFO.Parameters.ContainsKey("PartNumber"))
                        INFO.Parameters["PartNumber"] = s;
                    INFO.Parameters.Remove("Nome");
                }
                if (INFO.Parameters.TryGetValue("NumeroStazioni", out s))
                {
                    if (Int32.TryParse(s, out int n))
                    {
                        stations = n;
                    }
                }
                else if (INFO.Parameters.TryGetValue("Source", out s))
                {
                    isConfiguration = true;
                }
            }

            if (!isConfiguration)
            {

                stationJob = new List<PressRightJob>();
                Curves = null;

                int iStation = 0;
                // A do-while, so a file with no station count still yields one job. With 2
                // stations it reads LAVORO1, OPZIONI1, FASE1L1 and so on, then LAVORO2, OPZIONI2,
                // FASE1L2.
                do
                {
                    if (stations > 0)
                        sectionName = $"LAVORO{ iStation + 1 }";
                    else
                        sectionName = $"LAVORO";

                    IniSection? section = TrovaSezioneConNome(ini, sectionName);

                    if (stations > 0)
                        sectionName = $"OPZIONI{ iStation + 1 }";
                    else
                        sectionName = $"OPZIONI";
                    IniSection? opzioni1 = TrovaSezioneConNome(ini, sectionName);
                    // Options are merged into the job section, and an empty section is created if
                    // the job section is missing; GENERALI is merged the same way, but only in
                    // single-station files.
                    if (opzioni1 != null)
                    {
                        if (section == null)
                            section = new IniSection();
                        section.AddSection(opzioni1);
                    }

                    if (stations == 0)
                    {
                        IniSection? generali = TrovaSezioneConNome(ini, "GENERALI");
                        if (generali != null)
                        {
                            if (section == null)
                                section = new IniSection();
                            section.AddSection(generali);
                        }
                    }

                    // Job parameters come from the merged section if there is one, otherwise from
                    // INFO, otherwise from an empty dictionary.
                    PressRightJob? job;
                    if (section != null)
                    {
                        section.Name = "MAIN";
                        job = new PressRightJob(section.Parameters);
                    }
                    else if (INFO != null)
                        job = new PressRightJob(INFO.Parameters);
                    else
                        job = new PressRightJob(new Dictionary<String, String>());


                    // Phases 1 to 16 are probed by name, and missing ones are skipped; the
                    // zero-based j goes to the phase, so FASE3L2 becomes phase index 2 of the job
                    // at list index 1.
                    for (int j = 0; j < 16; j++)
                    {

                        if (stations > 0)
                            sectionName = $"FASE{ j + 1 }L{ iStation + 1 }";
                        else
                            sectionName = $"FASE{j + 1}";
                        IniSection? fase = TrovaSezioneConNome(ini, sectionName);
                        if (fase != null)
                        {
                            fase.Name = $"PHASE{j + 1}";
                            if (fase.Parameters.TryGetValue("TipoFase", out s))
                                if (Int32.TryParse(s, out int np))
                                {
                                    // A phase type of 1 is stored as 0; every other parsed value
                                    // is written back unchanged.
                                    if (np == 1)
                                        np = 0;
                                    fase.Parameters["TipoFase"] = np.ToString();
                                }

                            if (stations > 0)
                                sectionName = $"FASCIA{ j + 1 }L{ iStation + 1 }";
                            else
                                sectionName = $"FASCIA{j + 1}";

                            // The limit band with the same phase and station numbers is merged
                            // into the phase parameters.
                            IniSection? fascia = TrovaSezioneConNome(ini, sectionName);
                            fase.AddSection(fascia);

                            if (job == null)
                            {
                                if (INFO != null)
                                    job = new PressRightJob(INFO.Parameters);
                                else
                                    job = new PressRightJob(new Dictionary<String, String>());
                            }

                            job.PhaseList.Add(new PressRightPhase(fase.Parameters, job, j));
                        }
                    }

                    stationJob.Add(job);
                    iStation++;

                } while (stations != 0 && iStation < stations);


                // Curves are read as CURVA1, CURVA2 and so on, stopping at the first missing
                // number, so a gap hides every later curve. The INFO section is merged into each
                // one.
                int curveIndex = 0;
                for (; ; curveIndex++)
                {
                    IniSection? curva;
                    sectionName = $"CURVA{curveIndex + 1}";

                    curva = TrovaSezioneConNome(ini, sectionName);
                    if (curva == null)
                        break;

                    curva.Name = $"CURVE{curveIndex + 1}";
                    if (curva.Parameters.TryGetValue("TipoFase", out s))
                        if (Int32.TryParse(s, out int np))
                        {
                            if (np == 1)
                                np = 0;
                            curva.Parameters["TipoFase"] = np.ToString();
                        }
                    // Ripetizione is copied to a zero-based Repetition key, so Ripetizione=3
                    // becomes Repetition=2; the original key stays.
                    if (curva.Parameters.TryGetValue("Ripetizione", out s))
                        if (Int32.TryParse(s, out int nr))
                        {
                            nr -= 1;
                            curva.Parameters["Repetition"] = nr.ToString();
                        }
                    if (Curves == null)
                        Curves = new List<PressRightCurveSingleChanel>();

                    curva.AddSection(INFO);

                    // CurvaX and CurvaY are filled in pairs by LeggiIniWinScope, so indexing
                    // CurvaY up to the count of CurvaX stays in range.
                    int canale = 0;
                    Curves.Add(new PressRightCurveSingleChanel(new PressRightCurve(curva.Parameters), canale));
                    var newCurve = Curves[Curves.Count - 1];
                    int count = curva.CurvaX.Count;

                    newCurve.InitArrayPunti(count);

                    for (int ip = 0; ip < count; ip++)
                    {
                        newCurve.NuovoPunto(ip, curva.CurvaX[ip], curva.CurvaY[ip]);
                    }
                }
            }
            else
            {
                // A configuration export sets only Configuration; stationJob and Curves keep
                // whatever they held before.
                Configuration = new PressRightLib.PressRightConfiguration(INFO.Parameters);
            }





        }


        /// <summary>
        /// Compares names in upper-invariant form, so the match ignores case; the first matching
        /// section wins, and null is returned when none matches.
        /// </summary>
        public static IniSection? TrovaSezioneConNome(List<IniSection> lista, string nome)
        {
            string target = nome.ToUpperInvariant();
            foreach (IniSection sezione in lista)
            {
                if (sezione.Name.ToUpperInvariant() == target)
                    return sezione;
            }
            return null;
        }

        /// <summary>
        /// Returns the first entry whose key matches ignoring case. It returns null when the
        /// section, its dictionary, or a match is missing.
        /// </summary>
        public static KeyValuePair<string, string>? TrovaParametro(IniSection sezione, string nomeParametro) { 
            if (sezione == null || sezione.Parameters == null) return null;

            string target = nomeParametro.ToUpperInvariant();
            foreach (var kv in sezione.Parameters)
            {
                if (kv.Key.ToUpperInvariant() == target)
                    return kv;
            }   
            return null;
        }

            /// <summary>
            /// Same lookup as TrovaParametro, but returns only the value.
            /// </summary>
            public static string? TrovaValoreParametro(IniSection sezione, string nomeParametro)
        {
            if (sezione == null || sezione.Parameters == null) return null;

            string target = nomeParametro.ToUpperInvariant();
            foreach (var kv in sezione.Parameters)
            {
                if (kv.Key.ToUpperInvariant() == target)
                    return kv.Value;
            }
            return null;
        }
        /// <summary>
        /// Layout after the version byte: the .prv header, one skipped byte, the job block (its
        /// header plus job data), one more skipped byte, then a curve block for each enabled phase.
        /// Example: starting at 1 with a 20-byte header, size1 is 21 and the job is read at 22. If
        /// the job block takes 500 bytes, size1 becomes 522, where the first curve begins.
        /// </summary>
        void AssignBufferPrv(byte[] buffer, int start, out int size1)
        {
            PressRightCurveBinFileInfo info = new PressRightCurveBinFileInfo(buffer, start);
            size1 = start + info.Size;

            if (info.Size < 1)
                throw new PressRightFileException(AlfaErrorType.WrongFileStructure);

            SinglePhase = info.FaseSingola > 0;


            AssignBufferJob(buffer, size1 + 1, out int size2);

            // These length limits from the .prv header overwrite the values AssignBufferJob placed
            // in basicInfo, so this step must follow that call.
            FileInfo.basicInfo.MaxLenOrderName = info.MaxLenOrderName;
            FileInfo.basicInfo.MaxLenPartNumber = info.MaxLenPartNumber;
            FileInfo.basicInfo.MaxLenUserName = info.MaxLenUserName;

            // dati curve

            Curves = new List<PressRightCurveSingleChanel>();

            size1 += size2 + 1;

            // A positive FaseSingola reads only that one-based phase once; otherwise phases 1 to
            // MaxNumOfPhases are scanned. Bit iFase-1 of maskFasiAbilitate enables a phase, and
            // disabled phases take no bytes, so with mask 0b101 the curves of phases 1 and 3 lie
            // back to back.
            int iFase = info.FaseSingola;
            if (iFase == 0) iFase = 1;
            do
            {
                if ((info.maskFasiAbilitate & (1 << (iFase - 1))) != 0)
                {

                    int istart = size1;

                    // Each curve block is a CurveBasicInfo header followed by data whose length
                    // CalcolateBufferSize reads from the buffer. Only that data range is checked
                    // and copied into its own array, and size1 advances past both parts.
                    CurveBasicInfo CurveBasicInfo = new CurveBasicInfo(FileInfo.basicInfo, buffer, istart);
                    PressRightCurve Curve = new PressRightCurve(FileInfo.basicInfo, FileInfo.scaleInfo, CurveBasicInfo);

                    int size3 = Curve.CalcolateBufferSize(buffer, istart + CurveBasicInfo.size);

                    VerificaIntervallo(buffer, (long)istart + CurveBasicInfo.size, size3);

                    size1 += CurveBasicInfo.size + size3;

                    byte[] buffer3 = new byte[size3];
                    Array.Copy(buffer, istart + CurveBasicInfo.size, buffer3, 0, size3);

                    Curve.AssignBuffer(buffer3);

                    // For each channel below numMaxCanaliOn whose bit is set in the phase's
                    // channel mask, one entry is added, and all of them share the same
                    // PressRightCurve. A mask of 0b110, for example, adds channels 1 and 2.
                    for (int iCh = 0; iCh < CurveBasicInfo.numMaxCanaliOn; iCh++)
                    {
                        if ((info.PhaseChannelsMask[iFase - 1] & (1 << iCh)) != 0)
                        {
                            PressRightCurveSingleChanel SingleCurve = new PressRightCurveSingleChanel(Curve, iCh);
                            Curves.Add(SingleCurve);
                        }
                    }

                }

                if (info.FaseSingola > 0)
                    break;

                iFase++;

            } while (iFase <= FileInfo.basicInfo.MaxNumOfPhases);

        }

        /// <summary>
        /// Parses the info header at start, builds Configuration from it, then reads the job block
        /// that follows. The out size is the header size plus the job size, so callers can step
        /// past both.
        /// </summary>
        void AssignBufferJob(byte[] buffer, int start, out int size) {

            FileInfo = new PressRightInfo(buffer, start);

            size = 0;

            PressRightFirmwareInfo basicFwInfo = FileInfo.basicInfo;

            ScaleInfo scaleInfo = FileInfo.scaleInfo;

            Configuration = new PressRightLib.PressRightConfiguration(basicFwInfo, scaleInfo);

            if (FileInfo.Size < 1)
                throw new PressRightFileException(AlfaErrorType.WrongFileStructure);


            // At least 300 bytes must follow the header, otherwise WrongFileStructure is thrown
            // even if the job block itself is shorter.
            int len = 300;
            VerificaIntervallo(buffer, (long)start + FileInfo.Size, len);
            byte[] buffer2 = new byte[len];
            Array.Copy(buffer, start + FileInfo.Size, buffer2, 0, len);

            // Any earlier station list is replaced by a single job, which Job then refers to.
            stationJob = new List<PressRightJob>();
            stationJob.Add(new PressRightJob(basicFwInfo, FileInfo.scaleInfo, FileInfo.DeviceName));

            int size2 = Job.CalcolateBufferSize(buffer, start + FileInfo.Size);

            VerificaIntervallo(buffer, (long)start + FileInfo.Size, size2);

            byte[] buffer3 = new byte[size2];
            Array.Copy(buffer, start + FileInfo.Size, buffer3, 0, size2);

            Job.AssignBuffer(0, buffer3);

            size = FileInfo.Size + size2;

        }

        /// <summary>
        /// Works in long and compares count against Length minus offset, so large values cannot
        /// overflow. Example: with a 100-byte buffer, offset 90 and count 20 fail because 20 is
        /// more than 10.
        /// </summary>
        private static void VerificaIntervallo(byte[] buffer, long offset, long count)
        {
            if (offset < 0 || count < 0 || offset > buffer.Length || count > buffer.Length - offset)
                throw new PressRightFileException(AlfaErrorType.WrongFileStructure);
        }

        /// <summary>
        /// Keys seen before the first [header] go into a leading unnamed section. Lines are
        /// trimmed, and blank lines or lines starting with ';' are skipped.
        /// </summary>
        private static List<IniSection> LeggiIniWinScope(string fileName) { 
            
            List<IniSection> sezioni = new List<IniSection>();
            IniSection corrente = new IniSection();
            sezioni.Add(corrente);

            bool leggoPuntiInf = false, leggoPuntiSup = false, leggoPuntiSingoli = false;
            int puntiDaLeggere = 0;

            var righe = File.ReadAllLines(fileName);

            foreach (var raw in righe)
            {
                var riga = raw.Trim();

                if (riga == "" || riga.StartsWith(";"))
                    continue;

                // SEZIONE
                if (riga.StartsWith("[") && riga.EndsWith("]"))
                {
                    // The name is everything between the brackets, taken as written.
                    string nomeSezione = riga.Substring(1, riga.Length - 2);

                    corrente = new IniSection();
                    corrente.Name = nomeSezione;
                    sezioni.Add(corrente);

                    // reset stato per nuova sezione
                    leggoPuntiInf = false;
                    leggoPuntiSup = false;
                    leggoPuntiSingoli = false;
                    continue;
                }

                // RIGHE SUCESSIVE DOPO PARAMETRO PUNTI
                if (leggoPuntiInf || leggoPuntiSup || leggoPuntiSingoli)
                {
                    // After PuntiInf=N, PuntiSup=N or Punti=N, up to N following "x,y" lines are
                    // collected, using '.' as the decimal point. A non-pair line, or any line once
                    // N is reached, clears all three modes and is then parsed as a normal line, so
                    // it is not lost and at most one mode is active at a time.
                    if (puntiDaLeggere > 0)
                    {
                        var coppia = riga.Split(',');

                        if (coppia.Length == 2 &&
                            double.TryParse(coppia[0], NumberStyles.Float,
CultureInfo.InvariantCulture, out double x2) &&
                            double.TryParse(coppia[1], NumberStyles.Float,
CultureInfo.InvariantCulture, out double y2))
                        {
                            if (leggoPuntiInf)
                            {
                                corrente.PuntiInfX.Add(x2);
                                corrente.PuntiInfY.Add(y2);
                            }
                            if (leggoPuntiSup)
                            {
                                corrente.PuntiSupX.Add(x2);
                                corrente.PuntiSupY.Add(y2);
                            }
                            if (leggoPuntiSingoli)
                            {
                                corrente.CurvaX.Add(x2);
                                corrente.CurvaY.Add(y2);
                            }

                            puntiDaLeggere--;
                            continue;
                        }
                    }

                    // arrivati qui, la modalità NON è valida → esco
                    leggoPuntiInf = false;
                    leggoPuntiSup = false;
                    leggoPuntiSingoli = false;
                }

                // COPPIA CHIAVE=VALORE
                int posEq = riga.IndexOf('=');
                // Lines without '=' or beginning with it are ignored, and a repeated key in a
                // section overwrites the earlier value.
                if (posEq > 0)
                {
                    string chiave = riga.Substring(0, posEq).Trim();
                    string valore = riga.Substring(posEq + 1).Trim();

                    corrente.Parameters[chiave] = valore;

                    // The count key is kept as a parameter too. A non-numeric count leaves the
                    // point mode off and resets the remaining count to 0.
                    if (string.Equals(chiave, "PuntiInf", StringComparison.OrdinalIgnoreCase))
                    {
                        if (int.TryParse(valore, out puntiDaLeggere))
                            leggoPuntiInf = true;
                    }
                    else if (string.Equals(chiave, "PuntiSup", StringComparison.OrdinalIgnoreCase))
                    {
                        if (int.TryParse(valore, out puntiDaLeggere))
                            leggoPuntiSup = true;
                    }
                    else if (string.Equals(chiave, "Punti", StringComparison.OrdinalIgnoreCase))
                    {
                        if (int.TryParse(valore, out puntiDaLeggere))
                            leggoPuntiSingoli = true;
                    }
                }
            }

            return sezioni;
        }
    }

    /// <summary>
    /// ErrorCode carries the failure category; the single-argument constructor uses the enum name
    /// as the message.
    /// </summary>
    public class PressRightFileException : Exception
    {
        public AlfaErrorType ErrorCode { get; }

        public PressRightFileException(AlfaErrorType errorCode)
            : base(errorCode.ToString())
        {
            ErrorCode = errorCode;
        }

        public PressRightFileException(AlfaErrorType errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public PressRightFileException(AlfaErrorType errorCode, string message, Exception inner)
            : base(message, inner)
        {
            ErrorCode = errorCode;
        }
    }
}
