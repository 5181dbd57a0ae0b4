/*
 * Exercises the press data library on sample files placed next to the test binaries: binary .prv
 * and .qpr job files, text exports, a backup configuration, and a configuration built in memory
 * from a byte buffer. Load reads one file into a new PressRightFile through CaricaSingoloFile. The
 * tests then check the job, phases, curves and parameter lists it exposes. They also check that
 * values set by current name, legacy name or typed property read back the same. The last tests
 * cover error codes for bad input, the string codec, and ParameterCollection in its buffer mode
 * and its dictionary mode.
 */
using System.Globalization;
using CallaNo;
using ParameterModel;
using PressDataModel;
using PressRightLib;

namespace AutoCopy.Tests;

public class PressDataModelTests
{
    // sample.prv: mkprv.py --device Press7 --order ORD-42 --part P-123 --user Anna --jobname JOB1
    //   --date 2026-03-15T10:20:30 --job 5 --points 0:0,1.5:10,3.25:25.5,4.25:-2
    // sample.qpr: mkprv.py --device Press8 --jobname QJOB --date 2025-12-01T08:05:00 --job 2 --phases 3 --phase 2
    static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", "pressdatamodel", name);

    /// <summary>
    /// A new PressRightFile per call keeps loaded state from leaking between tests; load failures
    /// surface as PressRightFileException.
    /// </summary>
    static PressRightFile Load(string name)
    {
        var file = new PressRightFile();
        file.CaricaSingoloFile(Data(name));
        return file;
    }

    /// <summary>
    /// Builds a configuration from a zeroed 1200-byte buffer with fixed firmware layout values, the
    /// scale bytes and the device name, and requires AssignBuffer to accept it. The buffer is
    /// returned as well, so a test can see parameter writes land in those same bytes.
    /// </summary>
    static (PressRightConfiguration, byte[]) DeviceConfiguration()
    {
        var fw = new PressRightFirmwareInfo(false) { Extensions = 84, MaxLenDeviceName = 20, UsersAddress = 600, MaxNumUsers = 1, ToolsLifeAddress = 1100 };
        var buffer = new byte[1200];
        buffer[58] = 1; buffer[59] = 2;   // force: 1 decimal, Newton
        buffer[64] = 2; buffer[65] = 1;   // position: 2 decimals, micrometers
        fw.EncodeString("Press9", buffer, 106, 20);
        var cfg = new PressRightConfiguration(fw);
        Assert.True(cfg.AssignBuffer(buffer));
        return (cfg, buffer);
    }

    /// <summary>
    /// Each row gives the phase count and the index of the phase expected to be named and set up.
    /// The .prv sample holds one curve; the .qpr holds none.
    /// </summary>
    [Theory]
    [InlineData("sample.prv", "Press7", "JOB1", "2026-03-15T10:20:30", 2, 1)]
    [InlineData("sample.qpr", "Press8", "QJOB", "2025-12-01T08:05:00", 3, 2)]
    public void BinaryFile_LoadsJobAndPhases(string name, string device, string jobName, string date, int phases, int enabled)
    {
        var file = Load(name);

        Assert.Equal(device, file.Job.DeviceName);
        Assert.Equal(jobName, file.Job.JobName);
        Assert.Equal(DateTime.Parse(date), file.FileSavedDeviceDate);
        Assert.Equal(phases, file.Job.PhaseCount);
        Assert.Equal($"Phase{enabled}", file.Job.GetFase(enabled).PhaseName);
        Assert.Equal(20, file.Job.GetFase(enabled).StopForce);
        // Curves may be null for the .qpr, which counts as zero.
        Assert.Equal(name.EndsWith(".prv") ? 1 : 0, file.Curves?.Count ?? 0);

        // Feeding the job its own buffer back under its own number must succeed and keep the phase
        // count.
        Assert.True(file.Job.AssignBuffer(file.Job.Number, file.Job.Parameters.GetBuffer()));
        Assert.Equal(phases, file.Job.PhaseCount);
    }

    [Fact]
    public void BinaryPrv_LoadsCurvePartNumberOrderAndPoints()
    {
        // Single also asserts that the sample holds exactly one curve.
        var curve = Assert.Single(Load("sample.prv").Curves);

        Assert.Equal("P-123", curve.MultiChannel.PartNumber);
        Assert.Equal("ORD-42", curve.MultiChannel.OrderName);
        Assert.Equal(1000, curve.MultiChannel.Frequenza);
        // Points format as "(x,y)"; the expected values are the points the sample was made with,
        // including a negative force.
        Assert.Equal(new[] { "(0,0)", "(1.5,10)", "(3.25,25.5)", "(4.25,-2)" },
            Enumerable.Range(0, curve.Size).Select(i => curve.GetPoint(i).ToString()));
    }

    [Theory]
    [InlineData("export_single.prv", 1)]
    [InlineData("export_multi.prv", 2)]
    public void TextExport_LoadsStationsPhasesAndCurves(string name, int stations)
    {
        // The binary sample is loaded first and the text export into the same object. Stations,
        // jobs and curves must then come from the export.
        var file = Load("sample.prv");
        file.CaricaSingoloFile(Data(name));

        Assert.Equal(stations, file.StationCount);
        for (int s = 0; s < stations; s++)
        {
            // Station s, counted from zero, holds job ST{s+1} with s+1 phases; in export_multi,
            // station 1 is ST2 with two phases.
            var job = file.JobOfMachine(s);
            Assert.Equal($"ST{s + 1}", job.JobName);
            Assert.Equal(s + 1, job.PhaseCount);
            Assert.Equal("Press", job.GetFase(1).PhaseName);
        }
        Assert.Equal(stations, file.Curves.Count);
        var curve = file.Curves[0];
        Assert.Equal("PN-TXT", curve.MultiChannel.PartNumber);
        Assert.Equal(3, curve.Size);
        Assert.Equal("(3,25.5)", curve.GetPoint(2).ToString());
    }

    [Fact]
    public void BackupConfiguration_LoadsValuesByLegacyNames()
    {
        var cfg = Load("backup.qpr").ConfigurationFromBackupFile;

        Assert.Equal("Line7", cfg.DeviceName);
        Assert.Equal(1, cfg.Parameters.GetUInt8("DecimalsForce"));
        Assert.Equal(123456u, cfg.Parameters.GetUInt32("CycleCounter"));
        Assert.Equal((10, 1000), (cfg.ScaleInfo.ScaleForce, cfg.ScaleInfo.ScalePosition));
    }

    [Fact]
    public void SaveJobAsText_WritesJobAndPhaseSections()
    {
        var file = Load("sample.prv");
        // A Guid in "N" format gives a unique temp name; the finally deletes it even when an
        // assertion fails.
        string path = Path.Combine(Path.GetTempPath(), $"job-{Guid.NewGuid():N}.txt");
        try
        {
            file.SalvaFileLavoroDiTesto(path, file.Job);
            var lines = File.ReadAllLines(path);

            Assert.Equal("[JOB]", lines[0]);
            Assert.Contains("JobName = JOB1", lines);
            // LastModified holds the file's saved device time as digits, with an underscore
            // between the date and the time.
            Assert.Contains("LastModified = 20260315_102030", lines);
            // Phase sections are numbered from PHASE0, two of them for this job.
            Assert.Equal(new[] { "[PHASE0]", "[PHASE1]" }, lines.Where(l => l.StartsWith("[PHASE")));
            Assert.Contains("PhaseName = Phase1", lines);
            Assert.Contains("PeakForceMax = 50", lines);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ParameterList_ListsJobPhasesAndCurve()
    {
        // GetParameterList yields "Name = value" lines, plus a "Phase n: name" header for each
        // phase.
        var list = Load("sample.prv").GetParameterList();

        Assert.Contains("DeviceName = Press7", list);
        Assert.Contains("JobSelectIndex = 5", list);
        Assert.Contains("Phase 1: Phase1", list);
        Assert.Contains("PeakForceMin = 10", list);
        Assert.Contains("PartNumber = P-123", list);
        Assert.Contains("OrderName = ORD-42", list);
    }

    [Fact]
    public void Parameters_GetAndSetByNameAndLegacyName()
    {
        var job = Load("sample.prv").Job;
        var phase = job.GetFase(1);

        Assert.Equal(5, job.Parameters.GetUInt16("JobNumber"));
        // NomeLavoro and JobName reach the same parameter, as do QuotaArresto and StopPosition.
        // ForzaMin reads back the scaled 10 that the list test shows as PeakForceMin.
        job.Parameters.SetValue("NomeLavoro", "RENAMED");
        Assert.Equal("RENAMED", job.Parameters.GetString("JobName"));
        Assert.Equal(10, phase.Parameters.GetScaledValue("ForzaMin"));
        phase.Parameters.SetValue("QuotaArresto", 12.5);
        Assert.Equal(12.5, phase.StopPosition);
    }

    [Fact]
    public void TypedProperties_RoundTripThroughTheirRegistration()
    {
        var job = Load("sample.prv").Job;
        var phase = job.GetFase(1);

        // 70000 is above 65535, so this reads back only if the tool cycle count is held in more
        // than 16 bits.
        job.ToolCyclesUsed = 70000;
        job.GoodPieceCount = 123456;
        phase.StartDelay = 1.5;
        phase.StopDelay = 2.5;
        phase.AuxiliaryStopValue = 12;
        phase.AuxiliaryLimitMin = 3;
        phase.AuxiliaryLimitMax = 40;
        phase.XAxisMax = 12.5;
        phase.YAxisMax = 45.5;
        phase.ToolWeight = 3.5;
        phase.ForceFeedbackGain = 1.25;

        Assert.Equal((70000, 123456), (job.ToolCyclesUsed, job.GoodPieceCount));
        // Each typed property must return the exact value set, fractional ones such as 1.25
        // included.
        Assert.Equal(new[] { 1.5, 2.5, 12, 3, 40, 12.5, 45.5, 3.5, 1.25 },
            new[] { phase.StartDelay, phase.StopDelay, phase.AuxiliaryStopValue, phase.AuxiliaryLimitMin, phase.AuxiliaryLimitMax,
                    phase.XAxisMax, phase.YAxisMax, phase.ToolWeight, phase.ForceFeedbackGain });
    }

    [Theory]
    [InlineData("4, 1.5, 20, 30", "4,1.5,20,30")]
    [InlineData("2, 1.5, 20, 30", "2,1.5,20,30")]
    [InlineData("6, 1.5, 20, 30, 4", "6,1.5,20,30,4")]
    public void CheckPointAndRejectOptions_RoundTripTextForms(string text, string expected)
    {
        var phase = Load("sample.prv").Job.GetFase(1);

        // CheckPoint1 is read back through GetCheckPoint(0), so the index is zero-based.
        // Check-point text comes back without spaces, while rejected options come back with ", "
        // between values.
        phase.CheckPoint1 = CheckPointData.FromString(text);
        phase.OptionsRejectedForceHigh = RejectedOptions.FromString("1,0,0,1");

        Assert.Equal(expected, phase.GetCheckPoint(0).ToString());
        Assert.Equal("1, 0, 0, 1", phase.OptionsRejectedForceHigh.ToString());
    }

    [Fact]
    public void DeviceConfiguration_AssignBufferSetsScaleInfoAndDeviceName()
    {
        var (cfg, _) = DeviceConfiguration();

        Assert.Equal(100, cfg.ScaleInfo.ScaleForce);
        Assert.Equal(1000, cfg.ScaleInfo.ScalePosition);
        Assert.Equal("Press9", cfg.DeviceName);
    }

    /// <summary>
    /// A blank name gives WrongFileName, a missing file gives FileNotFound, and the first 200 bytes
    /// of the sample give WrongFileStructure.
    /// </summary>
    [Theory]
    [InlineData(" ", AlfaErrorType.WrongFileName)]
    [InlineData("missing.prv", AlfaErrorType.FileNotFound)]
    [InlineData("truncated.prv", AlfaErrorType.WrongFileStructure)]
    public void Load_ReportsErrorCode(string name, AlfaErrorType expected)
    {
        string dir = Path.Combine(Path.GetTempPath(), $"prv-{Guid.NewGuid():N}");
        Directory.CreateDirectory(dir);
        try
        {
            File.WriteAllBytes(Path.Combine(dir, "truncated.prv"), File.ReadAllBytes(Data("sample.prv"))[..200]);
            // A whitespace name is passed on unchanged; combining it with the folder would make it
            // a directory path instead.
            string path = string.IsNullOrWhiteSpace(name) ? name : Path.Combine(dir, name);

            var ex = Assert.Throws<PressRightFileException>(() => new PressRightFile().CaricaSingoloFile(path));
            Assert.Equal(expected, ex.ErrorCode);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void JobCodes_UseZeroBasedIndex()
    {
        var job = Load("sample.prv").Job;

        // Index 0 writes the parameter named Codice1, so the index is zero-based while the names
        // count from 1.
        job.SetCodiceLavoro(0, "A-1");
        job.SetCodiceLavoro(2, "C-3");

        Assert.Equal("A-1", job.Parameters.GetString("Codice1"));
        Assert.Equal("C-3", job.GetCodiceLavoro(2));
    }

    [Fact]
    public void SelfTestJob_Byte46HasItsOwnName()
    {
        var file = Load("sample.prv");

        // Setting SelfTestJob by name writes byte 46 of the job buffer, and the parameter list
        // shows it once, under SelfTestJobNum.
        file.Job.Parameters.SetValue("SelfTestJob", (byte)7);

        Assert.Equal(7, file.Job.Parameters.GetBuffer()[46]);
        Assert.Single(file.GetParameterList(), l => l.StartsWith("SelfTestJobNum ="));
    }

    [Theory]
    [InlineData("sample.prv", 5, 1)]
    [InlineData("export_single.prv", 3, 3)]
    public void LoadedJob_IsValidAndAnswersPhaseQueries(string name, int number, int repetitions)
    {
        // Row two is job 3, whose phase 1 is repeated three times. Setting ChannelsOff to 1 turns
        // off channel 1 of phase 1 and leaves channel 2 on.
        var job = Load(name).Job;

        Assert.Equal(number, job.Number);
        Assert.True(job.PhaseEnabled(1));
        Assert.False(job.PhaseEnabled(2));
        Assert.Equal(repetitions, job.PhaseRepetitionCount(1));
        Assert.True(job.ChannelEnabled(1, 1));

        job.GetFase(1).ChannelsOff = 1;
        Assert.False(job.ChannelEnabled(1, 1));
        Assert.True(job.ChannelEnabled(1, 2));
    }

    [Fact]
    public void BackupConfiguration_RestoresRenamedAndTrimmedNamesToDevice()
    {
        var backup = Load("backup.qpr").ConfigurationFromBackupFile;
        var (cfg, buffer) = DeviceConfiguration();

        // Values are copied from the backup by name into the device configuration. Byte 64, set to
        // 2 in DeviceConfiguration, becomes 3, which shows the writes go straight into the
        // caller's buffer.
        cfg.Parameters.SetValue("DecimalsPosition", backup.Parameters.GetUInt8("DecimalsPosition"));
        foreach (var name in new[] { "InvertPositions", "AutoSavingEnabledByDefault", "RetryPhase" })
            cfg.Parameters.SetValue(name, backup.Parameters.GetBoolean(name));

        Assert.Equal(3, buffer[64]);
        Assert.Equal(0b0100_1000, buffer[101]);
        Assert.Equal(0b0000_0100, buffer[244]);
    }

    [Fact]
    public void StringBuffer_RoundTripsCodePage1252()
    {
        var buffer = new byte[8];

        // The first byte holds the length 2, then € is 0x80 in code page 1252, then '5'.
        PressRightFundamentals.WriteStringToBuffer("€5", buffer, 0, 6);

        Assert.Equal(new byte[] { 2, 0x80, (byte)'5' }, buffer[..3]);
        Assert.Equal("€5", PressRightFundamentals.DecodeStringFromBuffer(buffer, 0, 6));
    }

    enum Mode : byte { Off, On }

    [Fact]
    public void Parameters_ReadBackEnumsDatesAndDecimalsInBothModes()
    {
        // A collection built with no dictionary reads declared parameters from a byte buffer; the
        // one-byte buffer [1] reads as Mode.On.
        var binary = new ParameterCollection(null, null) { ParameterTypes.EnumParam<Mode>("Mode", 0) };
        binary.AssignBuffer([1]);
        Assert.Equal(Mode.On, binary.GetEnum<Mode>("Mode"));

        var culture = CultureInfo.CurrentCulture;
        // Italian culture writes 1.5 as "1,5", so the dictionary-mode round trip of the decimal
        // and the date would catch a mismatch between writing and reading. The finally restores
        // the culture.
        CultureInfo.CurrentCulture = new CultureInfo("it-IT");
        try
        {
            // A dictionary-backed collection accepts names that were never declared, here an enum,
            // a decimal and a date.
            var text = new ParameterCollection(new Dictionary<string, string>(), null);
            text.SetValue("Mode", Mode.On);
            text.SetValue("Weight", 1.5);
            text.SetValue("Saved", new DateTime(2026, 3, 15, 10, 20, 30));

            Assert.Equal(Mode.On, text.GetEnum<Mode>("Mode"));
            Assert.Equal(1.5, text.GetScaledValue("Weight"));
            Assert.Equal(new DateTime(2026, 3, 15, 10, 20, 30), text.GetDateTime("Saved"));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
