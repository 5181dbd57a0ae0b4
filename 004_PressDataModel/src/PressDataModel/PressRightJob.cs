/*
 * Describes one stored press job as named fields laid over a raw byte buffer, with the field
 * layout chosen by the controller firmware's extension level. The firmware-aware constructor
 * registers every field at its byte offset and sets the minimum buffer size. AssignBuffer then
 * binds one job's bytes to those fields and slices the bytes after the header into fixed-size
 * phase records. All property accessors read and write through the shared ParameterCollection.
 * Phase queries take 1-based phase numbers and report nothing for a job whose number is not
 * positive.
 */
using System;
using ParameterModel;
using System.Collections.Generic;

namespace PressDataModel
{
    public class PressRightJob : IJob
    {
        /// <summary>
        /// Prefix for job code parameter names; Get/SetCodiceLavoro append the 0-based index to it.
        /// </summary>
        public const string NomeBaseCodiceLavoro = "JobCode";

        #region backing fields
        /// <summary>
        /// Set only by the firmware-aware constructor; every offset, length and phase size used
        /// below comes from it.
        /// </summary>
        private PressRightFirmwareInfo FirmwareInfo;
        private ScaleInfo ScaleInfo; // non serve per 8.00, mi serve per ottenere il fattore trasformazione posizione pressa nel programma generale
        /// <summary>
        /// Filled by AssignBuffer with one entry per phase record in buffer order, so position i
        /// holds phase number i + 1.
        /// </summary>
        public List<PressRightPhase> PhaseList;
        #endregion

        #region job parameters
        /// <summary>
        /// Each property below is a thin view over Parameters keyed by its field name, and the
        /// getter type follows the registered field width: for example, a 3-byte UInt24 field such
        /// as ToolCyclesUsed is read through GetInt32.
        /// </summary>
        public ushort JobSelectIndex        { get => Parameters.GetUInt16("JobSelectIndex");    set => Parameters.SetValue("JobSelectIndex", value); }
        public ushort JobOwnerID            { get => Parameters.GetUInt16("JobOwnerID");        set => Parameters.SetValue("JobOwnerID", value); }
        public ushort SaveCurveEvery        { get => Parameters.GetUInt16("SaveCurveEvery");    set => Parameters.SetValue("SaveCurveEvery", value); }
        public bool Selftest_OFF            { get => Parameters.GetBoolean("Selftest_OFF");     set => Parameters.SetValue("Selftest_OFF", value); }
        public bool Selftest_NO_TEST1       { get => Parameters.GetBoolean("Selftest_NO_TEST1"); set => Parameters.SetValue("Selftest_NO_TEST1", value); }
        public bool Selftest_NO_TEST2       { get => Parameters.GetBoolean("Selftest_NO_TEST2"); set => Parameters.SetValue("Selftest_NO_TEST2", value); }
        public bool Selftest_NO_TEST3       { get => Parameters.GetBoolean("Selftest_NO_TEST3"); set => Parameters.SetValue("Selftest_NO_TEST3", value); }
        public bool Selftest_TEST1_MANUAL   { get => Parameters.GetBoolean("Selftest_TEST1_MANUAL"); set => Parameters.SetValue("Selftest_TEST1_MANUAL", value); }
        public ushort CycleTime             { get => Parameters.GetUInt16("CycleTime"); set => Parameters.SetValue("CycleTime", value); }
        public byte SerialNumberTrimStart   { get => Parameters.GetUInt8("SerialNumberTrimStart"); set => Parameters.SetValue("SerialNumberTrimStart", value); }
        public byte SerialNumberTrimLength  { get => Parameters.GetUInt8("SerialNumberTrimLength"); set => Parameters.SetValue("SerialNumberTrimLength", value); }
        public int ToolCyclesUsed           { get => Parameters.GetInt32("ToolCyclesUsed"); set => Parameters.SetValue("ToolCyclesUsed", (uint)value); }
        public ushort EnabledPhases         { get => Parameters.GetUInt16("EnabledPhases"); set => Parameters.SetValue("EnabledPhases", value); }
        public byte SelfTestJobNum          { get => Parameters.GetUInt8("SelfTestJobNum"); set => Parameters.SetValue("SelfTestJobNum", value); }
        public ushort SpecialRejectCount    { get => Parameters.GetUInt16("SpecialRejectCount"); set => Parameters.SetValue("SpecialRejectCount", value); }
        public int GoodPieceCount           { get => Parameters.GetInt32("GoodPieceCount"); set => Parameters.SetValue("GoodPieceCount", (uint)value); }
        public ushort RejectCount           { get => Parameters.GetUInt16("RejectCount"); set => Parameters.SetValue("RejectCount", value); }
        public DateTime LastModified        { get => Parameters.GetDateTime("LastModified"); set => Parameters.SetValue("LastModified", value); }
        public ushort MaxRejectCount        { get => Parameters.GetUInt16("MaxRejectCount"); set => Parameters.SetValue("MaxRejectCount", value); }
        public bool JobOptionAskPatch       { get => Parameters.GetBoolean("JobOptionAskPatch"); set => Parameters.SetValue("JobOptionAskPatch", value); }
        public bool JobOptionAskPartCode    { get => Parameters.GetBoolean("JobOptionAskPartCode"); set => Parameters.SetValue("JobOptionAskPartCode", value); }
        public bool JobOptionSaveGood       { get => Parameters.GetBoolean("JobOptionSaveGood"); set => Parameters.SetValue("JobOptionSaveGood", value); }
        public bool JobOptionSaveRejected   { get => Parameters.GetBoolean("JobOptionSaveRejected"); set => Parameters.SetValue("JobOptionSaveRejected", value); }
        public bool JobOptionNoRedBasket    { get => Parameters.GetBoolean("JobOptionNoRedBasket"); set => Parameters.SetValue("JobOptionNoRedBasket", value); }
        public bool JobOptionNoGreenBasket  { get => Parameters.GetBoolean("JobOptionNoGreenBasket"); set => Parameters.SetValue("JobOptionNoGreenBasket", value); }
        public ushort SaveCurveCounter      { get => Parameters.GetUInt16("SaveCurveCounter"); set => Parameters.SetValue("SaveCurveCounter", value); }
        public ushort JobRevision => Parameters.GetUInt16("JobRevision");
        public byte MaxKoPercent => Parameters.GetUInt8("MaxKoPercent");
        public byte TimerFase => Parameters.GetUInt8("TimerFase");
        public bool JobOptionConfirmReject  { get => Parameters.GetBoolean("JobOptionConfirmReject"); set => Parameters.SetValue("JobOptionConfirmReject", value); }
        public bool JobOptionAskOperator    { get => Parameters.GetBoolean("JobOptionAskOperator"); set => Parameters.SetValue("JobOptionAskOperator", value); }
        public bool JobOptionIgnoreComputer { get => Parameters.GetBoolean("JobOptionIgnoreComputer"); set => Parameters.SetValue("JobOptionIgnoreComputer", value); }
        public bool JobOptionTestCycle      { get => Parameters.GetBoolean("JobOptionTestCycle"); set => Parameters.SetValue("JobOptionTestCycle", value); }
        public bool JobOptionSpecialJob     { get => Parameters.GetBoolean("JobOptionSpecialJob"); set => Parameters.SetValue("JobOptionSpecialJob", value); }
        public int MaxGoodCount => Parameters.GetInt32("MaxGoodCount");
        public byte JobTool1 => Parameters.GetUInt8("JobTool1");
        public byte JobTool2 => Parameters.GetUInt8("JobTool2");
        public byte JobTool3 => Parameters.GetUInt8("JobTool3");
        public int ToolCycleLimit => Parameters.GetInt32("ToolCycleLimit");
        public string JobName               { get => Parameters.GetString("JobName"); set => Parameters.SetValue("JobName", value); }
        public string Informations          { get => Parameters.GetString("Informations"); set => Parameters.SetValue("Informations", value); }
        public ushort offsetIDutenteXX => Parameters.GetUInt16("offsetIDutenteXX");

        /// <summary>
        /// Uses the 0-based index as the key's number, so index 0 reads "JobCode0".
        /// </summary>
        public string GetCodiceLavoro(int index)
        {
            return this.Parameters.GetString(NomeBaseCodiceLavoro + index.ToString());
        }

        /// <summary>
        /// Uses the same key mapping as GetCodiceLavoro, so index 2 writes "JobCode2".
        /// </summary>
        public void SetCodiceLavoro(int index, string val)
        {
            this.Parameters.SetValue(NomeBaseCodiceLavoro + index.ToString(), val);
        }

        public ParameterCollection Parameters { get; }

        #endregion
        /// <summary>
        /// Job number given to AssignBuffer, or the JobSelectIndex of a text section; a positive
        /// value is what marks the job as valid, and InvalidateJob resets it to 0.
        /// </summary>
        public int Number { get; private set; }

        #region constructors

        /// <summary>
        /// Builds a job from a section of saved name/value strings; no firmware or scale info is
        /// stored and no phases are created. The job takes its number from JobSelectIndex (or
        /// JobNumber) in the section.
        /// </summary>
        public PressRightJob( Dictionary<string, string> valoriSezione ) {
              
            PhaseList = new List<PressRightPhase>();
            // Passes the table of older names for each current parameter name, such as Nome and
            // NomeLavoro for JobName.
            this.Parameters = new ParameterCollection(valoriSezione, this.CreaListaVecchiNomi());
            this.Number = this.JobSelectIndex;
        }

        public PressRightJob(PressRightFirmwareInfo firmwareInfo, ScaleInfo scaleInfo, string deviceName)
        {
            this.PhaseList = new List<PressRightPhase>();
            this.FirmwareInfo = firmwareInfo;
            this.ScaleInfo = scaleInfo;
            // String fields are decoded and encoded with the firmware's own converters, so text
            // handling follows the controller version.
            this.Parameters = new ParameterCollection(
                new ParameterCollection.BufferToStringConverter(this.FirmwareInfo.DecodeString),
                new ParameterCollection.StringToBufferConverter(this.FirmwareInfo.EncodeString), this.CreaListaVecchiNomi());
            // Added as a constant rather than at a buffer offset, so the device name comes from
            // the caller and not from the job bytes.
            this.Parameters.Add(ParameterTypes.Const("DeviceName", deviceName));

            // At extension level 75 or higher, bytes 0 to 13 hold indices, counters and self-test
            // flags; below that level, the same region starts with the job name instead.
            if (this.FirmwareInfo.Extensions >= 75)
            {
                this.Parameters.Add(ParameterTypes.UInt16("JobSelectIndex", 0));                // jobSelectIndexL 4200
                this.Parameters.Add(ParameterTypes.UInt16("JobOwnerID", 2));                    // jobOwnerIDL     4202
                this.Parameters.Add(ParameterTypes.UInt16("SaveCurveEvery", 4));                // saveCurveEveryL 4204
                // The five self-test flags share byte 6, one bit each from bit 0 to bit 4.
                this.Parameters.Add(ParameterTypes.Boolean("Selftest_OFF", 6, 0));              // jobOption1      4206
                this.Parameters.Add(ParameterTypes.Boolean("Selftest_NO_TEST1", 6, 1));         // jobOption1      4206
                this.Parameters.Add(ParameterTypes.Boolean("Selftest_NO_TEST2", 6, 2));         // jobOption1      4206
                this.Parameters.Add(ParameterTypes.Boolean("Selftest_NO_TEST3", 6, 3));         // jobOption1      4206
                this.Parameters.Add(ParameterTypes.Boolean("Selftest_TEST1_MANUAL", 6, 4));     // jobOption1      4206
                this.Parameters.Add(ParameterTypes.UInt16("CycleTime", 7));                     // cycleTimeL      4207
                this.Parameters.Add(ParameterTypes.UInt8("SerialNumberTrimStart", 9));          // SerialNumberTrimStart 4209
                this.Parameters.Add(ParameterTypes.UInt8("SerialNumberTrimLength", 10));        // SerialNumberTrimLength 4210
                // Takes three bytes, 11 to 13, which is why the next field starts at 14.
                this.Parameters.Add(ParameterTypes.UInt24("ToolCyclesUsed", 11));               // ToolCyclesUsedL 4211
            }
            else
            {
                // Older firmware keeps the job name at offset 0, with length MaxLenJobName.
                this.Parameters.Add(this.Parameters.CustomString("JobName", 0, this.FirmwareInfo.MaxLenJobName)); //  CodiceProgrammaL 4200
            }

            // From level 82 the enabled-phase count widens to two bytes at 14 and 15, and the
            // self-test job number becomes the constant 0; byte 16 then holds the last phase index
            // read by CalcolateMaxNumOfPhases.
            if (this.FirmwareInfo.Extensions >= 82)
            {
                this.Parameters.Add(ParameterTypes.UInt16("EnabledPhases", 14));                // NumOpMontAbilitateL 4214
                this.Parameters.Add(ParameterTypes.Const("SelfTestJobNum", 0));                 // SelfTestNumProgramL 4215 valore costante 0
            }
            else
            {
                this.Parameters.Add(ParameterTypes.UInt8("EnabledPhases", 14));                 // NumOpMontAbilitateL 4214
                this.Parameters.Add(ParameterTypes.UInt8("SelfTestJobNum", 15));                // SelfTestNumProgramL 4215
            }
            this.Parameters.Add(ParameterTypes.UInt16("SpecialRejectCount", 17));               // NSpecialRejectL 4217
            // GoodPieceCount spans bytes 19 to 21, so RejectCount follows at 22.
            this.Parameters.Add(ParameterTypes.UInt24("GoodPieceCount", 19));                   // TotPieceOkL 4219
            this.Parameters.Add(ParameterTypes.UInt16("RejectCount", 22));                      // NumeroKL 4222
            // The timestamp takes six bytes, 24 to 29, ahead of MaxRejectCount at 30.
            this.Parameters.Add(ParameterTypes.DateTime6("LastModified", 24));                  // DataLavoroL 4224
            this.Parameters.Add(ParameterTypes.UInt16("MaxRejectCount", 30));                   // KoMaxL 4230
            // Bits 0, 1 and 4 to 7 of byte 32 map to separate options; bits 2 and 3 are not mapped
            // here.
            this.Parameters.Add(ParameterTypes.Boolean("JobOptionAskPatch", 32, 0));            // bit0 di UseMask  4232
            this.Parameters.Add(ParameterTypes.Boolean("JobOptionAskPartCode", 32, 1));         // bit1 di UseMask  4232
            this.Parameters.Add(ParameterTypes.Boolean("JobOptionSaveGood", 32, 4));            // bit4 di UseMask  4232
            this.Parameters.Add(ParameterTypes.Boolean("JobOptionSaveRejected", 32, 5));        // bit5 di UseMask  4232
            this.Parameters.Add(ParameterTypes.Boolean("JobOptionNoRedBasket", 32, 6));         // bit6 di UseMask  4232
            this.Parameters.Add(ParameterTypes.Boolean("JobOptionNoGreenBasket", 32, 7));       // bit7 di UseMask  4232
            this.Parameters.Add(ParameterTypes.UInt16("SaveCurveCounter", 33));                 // CicliDaSalvareL  4233
            this.Parameters.Add(ParameterTypes.UInt16("JobRevision", 36));                      // RevisioneL       4236
            this.Parameters.Add(ParameterTypes.UInt8("MaxKoPercent", 38));                      // MaxKoPercentualeL 4238
            this.Parameters.Add(ParameterTypes.UInt8("TimerFase", 39));                         // TimeOutL          4239
            // Byte 42 holds bits 0 to 3 and bit 7 as separate options; bits 4 to 6 are not mapped.
            this.Parameters.Add(ParameterTypes.Boolean("JobOptionConfirmReject", 42, 0));       // bit0 di AskK     4242
            this.Parameters.Add(ParameterTypes.Boolean("JobOptionAskOperator", 42, 1));         // bit1 di AskK     4242
            this.Parameters.Add(ParameterTypes.Boolean("JobOptionIgnoreComputer", 42, 2));      // bit2 di AskK     4242
            this.Parameters.Add(ParameterTypes.Boolean("JobOptionTestCycle", 42, 3));           // bit3 di AskK     4242
            this.Parameters.Add(ParameterTypes.Boolean("JobOptionSpecialJob", 42, 7));          // bit7 di JobSecondaryOptions      4242
            this.Parameters.Add(ParameterTypes.UInt24("MaxGoodCount", 43));                     // KoMaxL           4243
            this.Parameters.Add(ParameterTypes.UInt8("SelfTestJob", 46));                       // SelfTestJobL     4246
            this.Parameters.Add(ParameterTypes.UInt8("JobTool1", 47));                          // JobTool1L        4247
            this.Parameters.Add(ParameterTypes.UInt8("JobTool2", 48));                          // JobTool2L        4248
            this.Parameters.Add(ParameterTypes.UInt8("JobTool3", 49));                          // JobTool3L        4249
            this.Parameters.Add(ParameterTypes.UInt24("ToolCycleLimit", 50));                   // ToolCyclesLimitL 4250
            if (this.FirmwareInfo.Extensions >= 75)
            {
                // At level 75 or higher the job name moves to offset 53, after the fixed fields.
                this.Parameters.Add(this.Parameters.CustomString(this.PNames("JobName"), 53, this.FirmwareInfo.MaxLenJobName));
            }
            if (this.FirmwareInfo.Extensions >= 83)
            {
                // The information text starts one byte after the end of the job name: with
                // MaxLenJobName 20 it starts at 53 + 20 + 1 = 74.
                int offset = 53 + this.FirmwareInfo.MaxLenJobName + 1;
                this.Parameters.Add(this.Parameters.CustomString(this.PNames("Informations"), offset, this.FirmwareInfo.MaxLenJobInfo));
            }
            // Each job code takes MaxLenJobCode bytes plus one, under two names: JobCode with the
            // loop index, and Codice with the index plus one. With OffsetJobCodes 100 and
            // MaxLenJobCode 15, code i = 2 starts at 100 + 16 * 2 = 132.
            int maxNumJobCode = this.FirmwareInfo.MaxNumJobCode;
            for (int i = 0; i < maxNumJobCode; i++)
            {
                string n = NomeBaseCodiceLavoro + i.ToString();
                string o = "Codice" + (i + 1).ToString();
                this.Parameters.Add(this.Parameters.CustomString(
                    new string[] { n, o }, this.FirmwareInfo.OffsetJobCodes + (this.FirmwareInfo.MaxLenJobCode + 1) * i, this.FirmwareInfo.MaxLenJobCode));
            }

            // offsetIDutenteXX segue i codici lavoro
            int offsetIDutenteXX = this.FirmwareInfo.OffsetJobCodes + (this.FirmwareInfo.MaxLenJobCode + 1) * this.FirmwareInfo.MaxNumJobCode;
            // Continuing the example with 10 codes, this field sits at 100 + 16 * 10 = 260.
            this.Parameters.Add(ParameterTypes.UInt16("offsetIDutenteXX", offsetIDutenteXX));

            // The minimum buffer size is that offset plus 14 bytes, which gives 274 in the
            // example.
            int headerSize = offsetIDutenteXX + 1 + 13;
            this.Parameters.BufferMinSize = headerSize;
        }
        /// <summary>
        /// From level 82, byte 16 of the job holds the last phase index, so a stored 4 gives 5
        /// phases and 0 gives 1; older firmware uses the fixed MaxNumOfPhases. The buffer must
        /// reach start + 16, or indexing throws.
        /// </summary>
        public int CalcolateMaxNumOfPhases(byte[] buffer, int start = 0)
        {
            if (this.FirmwareInfo.Extensions >= 82)
            {
                return buffer[start + 16] + 1;
            }
            return this.FirmwareInfo.MaxNumOfPhases;
        }
        /// <summary>
        /// Total job size is the header plus one fixed-size record per phase: DimJobHead 300,
        /// DimPhase 100 and 5 phases give 800 bytes.
        /// </summary>
        public int CalcolateBufferSize(byte[] buffer, int start)
        {
            int maxNumOfPhases = this.CalcolateMaxNumOfPhases(buffer, start);
            return this.FirmwareInfo.DimJobHead + this.FirmwareInfo.DimPhase * maxNumOfPhases;
        }
        #endregion

        #region private

        /// <summary>
        /// Wraps one name as an array for the CustomString overload that takes name lists, the same
        /// form the job codes use with two names.
        /// </summary>
        private string[] PNames(string name)
        {
            return new[] { name };
        }

        /// <summary>
        /// Builds a case-insensitive map from each current parameter name to its older names. The
        /// loop covers job codes 0 to 9 only, mapping JobCode0 to Codice1 and so on.
        /// </summary>
        private Dictionary<string, string[]> CreaListaVecchiNomi()
        {
            var el = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            el["JobName"] = new string[] { "Nome", "NomeLavoro" };
            el["DeviceName"] = new string[] { "NomeDevice", "NomeStazione" };
            el["JobSelectIndex"] = new string[] { "JobNumber" };
            el["LastModified"] = new string[] { "DataModifica" };
            el["JobOptionSaveGood"] = new string[] { "SaveSdOkPieces" };
            el["JobOptionSaveRejected"] = new string[] { "SaveSdNokPieces" };
            el["JobOptionNoRedBasket"] = new string[] { "ExcludeKoBasket" };
            el["JobOptionNoGreenBasket"] = new string[] { "ExcludeOkBasket" };
            el["JobOptionConfirmReject"] = new string[] { "ConfirmNokPieces" };
            for (int i = 0; i < 10; i++)
            {
                string n = NomeBaseCodiceLavoro + i.ToString();
                string o = "Codice" + (i + 1).ToString();
                el[n] = new string[] { o };
            }
            return el;
        }
        #endregion


        #region public interface
        /// <summary>
        /// Binds the buffer to the parameters first; if the collection rejects it, the method
        /// returns false and leaves Number and PhaseList untouched. Otherwise each phase record is
        /// copied into its own array from offset DimJobHead + DimPhase * i and wrapped with this
        /// job as its owner. The buffer must hold every phase counted by CalcolateMaxNumOfPhases,
        /// or Array.Copy throws. Passing jobNumber 0 loads the data but leaves the job reported as
        /// invalid. Phases from an earlier call are dropped first.
        /// </summary>
        public bool AssignBuffer(int jobNumber, byte[] jobBuffer)
        {
            if (!this.Parameters.AssignBuffer(jobBuffer))
            {
                return false;
            }
            this.Number = jobNumber;
            this.PhaseList.Clear();
            int phaseCount = this.CalcolateMaxNumOfPhases(jobBuffer, 0);
            for (int i = 0; i < phaseCount; i++)
            {
                byte[] phaseBuffer = new byte[this.FirmwareInfo.DimPhase];
                Array.Copy(jobBuffer, this.FirmwareInfo.DimJobHead + this.FirmwareInfo.DimPhase * i, phaseBuffer, 0, this.FirmwareInfo.DimPhase);
                PressRightPhase phase = new PressRightPhase(this.FirmwareInfo, this.ScaleInfo, this, i, phaseBuffer);
                this.PhaseList.Add(phase);
            }
            return true;
        }
        /// <summary>
        /// Clears only Number: parameters and phases stay loaded, but the phase queries below then
        /// return false or 0.
        /// </summary>
        public void InvalidateJob()
        {
            this.Number = 0;
        }
        public bool JobIsValid
        {
            get { return this.Number > 0; }
        }
        /// <summary>
        /// Takes a 1-based phase number; 0, negative numbers and numbers past the loaded count
        /// return null rather than throwing.
        /// </summary>
        public PressRightPhase GetFase(int nFase)
        {
            if (nFase > 0 && nFase <= this.PhaseList.Count)
            {
                return this.PhaseList[nFase - 1];
            }
            return null;
        }
        /// <summary>
        /// Checks validity before the phase number, so an invalid job returns false even for phase
        /// 0. A phase beyond PhaseList gives false because GetFase returns null.
        /// </summary>
        public bool PhaseEnabled(int phase)
        {
            if (!this.JobIsValid)
            {
                return false;
            }
            if (phase < 1)
            {
                throw new Exception("Wrong phase number");
            }
            return GetFase(phase)?.Enabled ?? false;
        }
        /// <summary>
        /// An enabled phase counts its repeats plus one, so NumberOfRepeats 2 gives 3; a disabled
        /// phase, a missing phase or an invalid job gives 0.
        /// </summary>
        public int PhaseRepetitionCount(int phase)
        {
            if (!this.JobIsValid)
            {
                return 0;
            }
            if (phase < 1)
            {
                throw new Exception("Wrong phase number");
            }
            var enabled = GetFase(phase)?.Enabled ?? false;
            return enabled ? (GetFase(phase)?.NumberOfRepeats + 1) ?? 0 : 0;
        }
        /// <summary>
        /// Checks the job, the phase and the channel in that order, and channel numbers start at 1;
        /// an invalid job returns false before any argument is checked.
        /// </summary>
        public bool ChannelEnabled(int phase, int channel)
        {
            if (!this.JobIsValid)
            {
                return false;
            }
            if (phase < 1)
            {
                throw new Exception("Wrong phase number");
            }
            if (channel < 1)
            {
                throw new Exception("Wrong chennel number");
            }
            if (this.PhaseEnabled(phase))
            {
                // A channel is enabled unless its bit is set in the phase's ChannelsOff mask.
                byte channelBit = (byte)(1 << channel - 1);
                byte channelsOn = (byte)~GetFase(phase).ChannelsOff;
                return (channelsOn & channelBit) != 0;
            }
            return false;
        }
        public string DeviceName
        {
            get
            {
                return this.Parameters.GetString("DeviceName");
            }
        }
        public int PhaseCount
        {
            get { return this.PhaseList.Count; }
        }
        /// <summary>
        /// Appends the job's own parameter list, then for each phase a heading line with its
        /// 1-based number followed by that phase's parameters. A null list throws before anything
        /// is added.
        /// </summary>
        public void AddParameterListTo(List<string> output)
        {
            if (output == null)
            {
                throw new ArgumentNullException("output");
            }
            this.Parameters.AddParameterListTo(output);
            for (int i = 0; i < this.PhaseList.Count; i++)
            {
                PressRightPhase item = this.PhaseList[i];
                output.Add(string.Format("Phase {0}: {1}", i + 1, item.PhaseName));
                item.AddParameterListTo(output);
            }
        }
        #endregion

        /// <summary>
        /// Offset of a 1-based phase's record within the job buffer: phase 3 with DimJobHead 300
        /// and DimPhase 100 starts at 300 + 100 * 2 = 500.
        /// </summary>
        private ushort PhaseAddressInJob(int phase)
        {
            if (phase < 1)
            {
                throw new Exception("Wrong phase number");
            }
            return (ushort)(this.FirmwareInfo.DimJobHead + this.FirmwareInfo.DimPhase * (phase - 1));
        }
        /// <summary>
        /// Updates the field and calls Parameters.SetValue only when the value differs, so an
        /// unchanged value makes no SetValue call.
        /// </summary>
        private void SetValue<T>(ref T backingField, T value, string paramName)
        {
            if (!EqualityComparer<T>.Default.Equals(backingField, value))
            {
                backingField = value;
                Parameters.SetValue(paramName, value);
            }
        }

        /// <summary>
        /// The index here is 0-based, unlike GetFase, and an out-of-range index throws from the
        /// list.
        /// </summary>
        public IPhase GetPhase(int index) { return PhaseList[index]; }
    }

}
