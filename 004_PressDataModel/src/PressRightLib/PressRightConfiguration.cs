/*
 * Maps a press controller's settings buffer onto named, typed parameters and keeps the scale data
 * (decimals and units for position, force, low force and probe) that is derived from it. The
 * firmware-info constructor registers every parameter with its byte address and, for flags, its
 * bit. It picks the set from the firmware's extension level, protocol level and electric-press
 * flag, while the dictionary constructor loads values by name instead. Both constructors hand the
 * collection the case-insensitive table of former names built by CreaListaVecchiNomi. After the
 * firmware-info construction, AssignBuffer must receive the raw bytes before ScaleInfo reflects
 * them, while the dictionary constructor reads it from its values. DebugNuove
 * adds name-only Dummy entries to the same collection.
 */
using ParameterModel;
using PressDataModel;
using System;
using System.Collections.Generic;
using System.Reflection;
using static PressDataModel.Fundamental;

namespace PressRightLib
{
    /// <summary>
    /// Holds one ParameterCollection plus scale values. Every named setting lives in the
    /// collection. The typed properties either forward to it by name or hold scale values copied in
    /// by the constructor that takes a ScaleInfo.
    /// </summary>
    public class PressRightConfiguration
    {
        /// <summary>
        /// Prefixes for the sixteen input-type and sixteen output-type parameter names. The
        /// constructor appends 0 to 15 to register them, and CreaListaVecchiNomi appends the same
        /// indices when it maps the older TYPE_IN and TYPE_OUT names, so both places produce
        /// matching keys such as TypeIn0 and TypeOut15.
        /// </summary>
        public const string NomeBaseTipoInput = "TypeIn";
        public const string NomeBaseTipoOutput = "TypeOut";

        /// <summary>
        /// Reads and writes go through the collection under the literal name DeviceName. The value
        /// is whatever the collection currently holds for that key, whether it came from a
        /// dictionary or from the string at address 106 registered by the firmware constructor.
        /// </summary>
        public string DeviceName { get { return this.Parameters.GetString(nameof(DeviceName)); } set { this.Parameters.SetValue(nameof(DeviceName), value); } }
        /// <summary>
        /// Read as an unsigned 8-bit value and widened to int. The setter passes the int straight
        /// to SetValue, so the collection decides what happens to values above 255 or below zero.
        /// The firmware constructor registers this setting at address 54.
        /// </summary>
        public int MaskLoadCellsOff { get { return this.Parameters.GetUInt8(nameof(MaskLoadCellsOff)); } set { this.Parameters.SetValue(nameof(MaskLoadCellsOff), value); } }

        /// <summary>
        /// Replaced as a whole by the ScaleInfo constructor and by every successful AssignBuffer
        /// call, which rebuilds it from the buffer bytes.
        /// </summary>
        public ScaleInfo ScaleInfo { get; internal set; }

        /// <summary>
        /// These scale values live outside the collection. Only the constructor that takes a
        /// ScaleInfo copies values into them. AssignBuffer refreshes ScaleInfo but leaves these
        /// properties as they were.
        /// </summary>
        public int DecimalsPosition { get; internal set; }
        public Unit UnitPosition { get; internal set; }
        public int DecimalsForce { get; internal set; }
        public Unit UnitForce { get; internal set; }
        public int DecimalsLowForce { get; internal set; }
        public Unit UnitLowForce { get; internal set; }
        public int DecimalsProbe { get; internal set; }
        public Unit UnitProbe { get; internal set; }

        /// <summary>
        /// Set only by the firmware constructors; the dictionary constructor leaves it null.
        /// AssignBuffer and GetDeviceModel dereference it, so they need an instance that was built
        /// from firmware info.
        /// </summary>
        public PressRightFirmwareInfo FirmwareInfo { get; internal set; }
        /// <summary>
        /// The single store of all named settings. It has no setter, so every parameter, alias and
        /// Dummy entry is added to the instance that a constructor created.
        /// </summary>
        public ParameterCollection Parameters { get; }

        /// <summary>
        /// Builds the collection from string values that are already named, using the same alias
        /// table as the firmware path. It registers no addresses and leaves FirmwareInfo null.
        /// </summary>
        public PressRightConfiguration(Dictionary<string, string> valoriSezione)
        {
            this.Parameters = new ParameterCollection(valoriSezione, CreaListaVecchiNomi());

            // The scale comes from the named values, read as AssignBuffer reads the buffer.
            this.ScaleInfo = new ScaleInfo();
            this.ScaleInfo.DecimaliForza = this.Parameters.GetUInt8("DecimalsForce");
            this.ScaleInfo.DecimalsLowForce = this.Parameters.GetUInt8("DecimalsLowForce");
            this.ScaleInfo.DecimaliQuota = this.Parameters.GetUInt8("DecimalsPosition");
            this.ScaleInfo.DecimaliSuppl = this.Parameters.GetUInt8("DecimalsProbe");
            this.ScaleInfo.umForza = PressRightFundamentals.ForceUnitFromId(this.Parameters.GetUInt8("UnitForce"));
            this.ScaleInfo.UnitLowForce = PressRightFundamentals.ForceUnitFromId(this.Parameters.GetUInt8("UnitLowForce"));
            this.ScaleInfo.UnitPosition = PressRightFundamentals.PositionUnitFromId(this.Parameters.GetUInt8("UnitPosition"));
            this.ScaleInfo.umSuppl = PressRightFundamentals.UnitFromId(this.Parameters.GetUInt8("UnitProbe"));
        }

        /// <summary>
        /// Chains to the firmware constructor first, so the full parameter layout is registered
        /// before the given scale is applied. The scale's fields are then copied into the Decimals
        /// and Unit properties, so the properties and ScaleInfo start out equal.
        /// </summary>
        public PressRightConfiguration(PressRightFirmwareInfo basicInfo, ScaleInfo scaleInfo)
            : this(basicInfo)
        {
            this.ScaleInfo = scaleInfo;
            this.DecimalsForce = scaleInfo.DecimaliForza;
            this.DecimalsLowForce = scaleInfo.DecimalsLowForce;
            this.DecimalsPosition = scaleInfo.DecimaliQuota;
            this.DecimalsProbe = scaleInfo.DecimaliSuppl;
            this.UnitForce = scaleInfo.umForza;
            this.UnitLowForce = scaleInfo.UnitLowForce;
            this.UnitPosition = scaleInfo.UnitPosition;
            this.UnitProbe = scaleInfo.umSuppl;
        }

        /// <summary>
        /// Registers the complete address map for one firmware, with the set of parameters decided
        /// by basicInfo. Extensions gates later additions and removals, and Protocol gates the
        /// tester fields at the end. ForElectricPress chooses between differently named flags that
        /// share one bit. The address and length fields of basicInfo place the user records, the
        /// shared tool counters and the strings.
        /// </summary>
        public PressRightConfiguration(PressRightFirmwareInfo basicInfo)
        {
            // Must come before the Const entries below, because GetDeviceModel reads FirmwareInfo
            // rather than the basicInfo argument.
            this.FirmwareInfo = basicInfo;
            // The firmware's DecodeString and EncodeString methods are wrapped as the collection's
            // converters between buffer bytes and strings. The CustomString calls below are made
            // on this same collection instance rather than on ParameterTypes.
            this.Parameters = new ParameterCollection(new ParameterCollection.BufferToStringConverter(basicInfo.DecodeString), new ParameterCollection.StringToBufferConverter(basicInfo.EncodeString), CreaListaVecchiNomi());

            // Const entries carry fixed values taken from this program and from the firmware info,
            // and they are given no buffer address.
            this.Parameters.Add(ParameterTypes.Const("BackupOrigin", GetProgramVersion()));
            this.Parameters.Add(ParameterTypes.Const("DeviceModel", GetDeviceModel()));
            this.Parameters.Add(ParameterTypes.Const("FirmwareVersion", basicInfo.Release));
            this.Parameters.Add(ParameterTypes.Const("FirmwareProtocol", basicInfo.Protocol));
            this.Parameters.Add(ParameterTypes.Const("FirmwareExtensions", basicInfo.Extensions));

            // The device name starts at byte 106, and its length is bounded by the firmware's
            // MaxLenDeviceName, so the space it occupies depends on the firmware.
            this.Parameters.Add(this.Parameters.CustomString("DeviceName", 106, basicInfo.MaxLenDeviceName));

            #region settingsMask1
            // Hide mask spread over bytes 43 to 45, each flag given as a byte address plus a bit
            // number from 0 to 7. Bytes 43 and 44 use all eight bits; byte 45 uses bits 0 to 6.
            this.Parameters.Add(ParameterTypes.Boolean("Hide_RelativePositions", 43, 0));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_PhaseType", 43, 1));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_RestPosition", 43, 2));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_VerySlowOps", 43, 3));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_ExecuteImmediately", 43, 4));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_Repetitions", 43, 5));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_IgnoreEnabling", 43, 6));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_WorkStrokeRepetition", 43, 7));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_AskPieceCode", 44, 0));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_AskKOConfirmation", 44, 1));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_AutoVerification", 44, 2));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_OrderManagement", 44, 3));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_ObsoletePhaseTypes", 44, 4));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_ReleaseCurve", 44, 5));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_IgnoreBasket", 44, 6));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_OperatorManagement", 44, 7));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_PhaseManagement", 45, 0));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_TestPCCommunication", 45, 1));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_ToolWeight", 45, 2));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_FeedbackForce", 45, 3));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_Prestop", 45, 4));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_PieceCounter", 45, 5));
            this.Parameters.Add(ParameterTypes.Boolean("Hide_FromEnd", 45, 6));
            #endregion

            #region protectionMask1
            // Protection flags in bytes 48 and 49. In byte 49, bit 3 and bits 5 to 7 have no name
            // here, so no parameter in this class reads or writes them.
            this.Parameters.Add(ParameterTypes.Boolean("Protect_JobEditing", 48, 0));
            this.Parameters.Add(ParameterTypes.Boolean("Protect_Maintenance", 48, 1));
            this.Parameters.Add(ParameterTypes.Boolean("Protect_Configuration", 48, 2));
            this.Parameters.Add(ParameterTypes.Boolean("Protect_Unlock", 48, 3));
            this.Parameters.Add(ParameterTypes.Boolean("Protect_FunctionTest", 48, 4));
            this.Parameters.Add(ParameterTypes.Boolean("Protect_ToolChange", 48, 5));
            this.Parameters.Add(ParameterTypes.Boolean("Protect_PieceCounter", 48, 6));
            this.Parameters.Add(ParameterTypes.Boolean("Protect_JobSelection", 48, 7));
            this.Parameters.Add(ParameterTypes.Boolean("Protect_UserManagement", 49, 0));
            this.Parameters.Add(ParameterTypes.Boolean("Protect_AdvancedConfig", 49, 1));
            this.Parameters.Add(ParameterTypes.Boolean("Protect_ManualMovement", 49, 2));
            this.Parameters.Add(ParameterTypes.Boolean("Protect_PhaseSelection", 49, 4));
            #endregion

            // Multi-byte values occupy consecutive addresses. JobNumber is a UInt16 that takes 56
            // and 57, so the next field starts at 58; byte 55 has no name here.
            this.Parameters.Add(ParameterTypes.UInt8("FreqAcq", 52));
            this.Parameters.Add(ParameterTypes.UInt8("TimeStop", 53));
            this.Parameters.Add(ParameterTypes.UInt8("MaskLoadCellsOff", 54));
            this.Parameters.Add(ParameterTypes.UInt16("JobNumber", 56));
            this.Parameters.Add(ParameterTypes.UInt8("DecimalsForce", 58));
            this.Parameters.Add(ParameterTypes.UInt8("UnitForce", 59));
            this.Parameters.Add(ParameterTypes.UInt16("GainPosition", 60));
            this.Parameters.Add(ParameterTypes.UInt16("OffsetPosition", 62));
            this.Parameters.Add(ParameterTypes.UInt8("DecimalsPosition", 64));
            this.Parameters.Add(ParameterTypes.UInt8("UnitPosition", 65));
            this.Parameters.Add(ParameterTypes.UInt16("GainSuppl", 66));
            this.Parameters.Add(ParameterTypes.UInt16("OffsetSuppl", 68));
            this.Parameters.Add(ParameterTypes.UInt8("DecimalsProbe", 70));
            this.Parameters.Add(ParameterTypes.UInt8("UnitProbe", 71));
            // CycleCounter is 32-bit and fills bytes 72 to 75. Bytes 76 and 77 follow and are
            // named only when the extension level is 69 or above.
            this.Parameters.Add(ParameterTypes.UInt32("CycleCounter", 72));
            // The low-force scale exists only from extension level 69. AssignBuffer checks the
            // same level and otherwise copies the force scale, so the two places must use the same
            // threshold.
            if (basicInfo.Extensions >= 69)
            {
                this.Parameters.Add(ParameterTypes.UInt8("DecimalsLowForce", 76));
                this.Parameters.Add(ParameterTypes.UInt8("UnitLowForce", 77));
            }

            #region optionsRegister
            // The options register at byte 80 uses bits 0, 2 and 3. TrimPosition is a signed
            // 16-bit value starting at 81.
            this.Parameters.Add(ParameterTypes.Boolean("SetPoint2ForVacuum", 80, 0));
            this.Parameters.Add(ParameterTypes.Boolean("NoTestSaturationCellInt", 80, 2));
            this.Parameters.Add(ParameterTypes.Boolean("NoTestSaturationCellExt", 80, 3));
            this.Parameters.Add(ParameterTypes.Int16("TrimPosition", 81));
            // Each DAC has a one-byte mode, stored as DACMode, followed by a signed 16-bit gain.
            // DAC1 therefore uses bytes 86 to 88 and DAC2 uses bytes 93 to 95.
            this.Parameters.Add(ParameterTypes.EnumParam<DACMode>("DAC1Mode", 86));
            this.Parameters.Add(ParameterTypes.Int16Scaled("GainDAC1", 87, 1000));
            this.Parameters.Add(ParameterTypes.EnumParam<DACMode>("DAC2Mode", 93));
            this.Parameters.Add(ParameterTypes.Int16Scaled("GainDAC2", 94, 1000));
            #endregion

            #region secondOptionsRegisger
            // Second options register in bytes 100 and 101. In byte 101, bit 1 has no name here,
            // and bit 0 is named only for non-electric presses.
            this.Parameters.Add(ParameterTypes.Boolean("TurnOffRedOnReset", 100, 0));
            this.Parameters.Add(ParameterTypes.Boolean("EnablePotentiometer", 100, 1));
            // Bit 2 of byte 100 is registered under a different name depending on press type. Only
            // one of the two names exists in a given configuration, and a lookup of the other name
            // depends on how the collection treats unknown names.
            if (basicInfo.ForElectricPress)
            {
                this.Parameters.Add(ParameterTypes.Boolean("NoRepositionWithPhases", 100, 2));
            }
            else
            {
                this.Parameters.Add(ParameterTypes.Boolean("StartAcquisitionOnContact", 100, 2));
            }
            this.Parameters.Add(ParameterTypes.Boolean("DisableRejectReset", 100, 3));
            this.Parameters.Add(ParameterTypes.Boolean("ExternalStop", 100, 4));
            this.Parameters.Add(ParameterTypes.Boolean("TestSupervisorConnection", 100, 5));
            this.Parameters.Add(ParameterTypes.Boolean("TestPCCommunication", 100, 6));
            if (basicInfo.ForElectricPress)
            {
                this.Parameters.Add(ParameterTypes.Boolean("MoveToRestBeforeStart", 100, 7));
            }
            else
            {
                this.Parameters.Add(ParameterTypes.Boolean("PressTypeMOP", 100, 7));
            }

            // ManualPress is registered only when the press is not electric; on an electric press,
            // bit 0 of byte 101 has no name.
            if (!basicInfo.ForElectricPress)
            {
                this.Parameters.Add(ParameterTypes.Boolean("ManualPress", 101, 0));
            }
            this.Parameters.Add(ParameterTypes.Boolean("NoRejectWithoutForce", 101, 2));
            this.Parameters.Add(ParameterTypes.Boolean("AutoSavingEnabledByDefault", 101, 3));
            this.Parameters.Add(ParameterTypes.Boolean("ForceSetPoint", 101, 4));
            this.Parameters.Add(ParameterTypes.Boolean("SaveEachPhase", 101, 5));
            this.Parameters.Add(ParameterTypes.Boolean("InvertPositions", 101, 6));
            this.Parameters.Add(ParameterTypes.Boolean("UseRelativePosByDefault", 101, 7));
            this.Parameters.Add(ParameterTypes.Boolean("HideMeasuredValues", 103, 0));
            this.Parameters.Add(ParameterTypes.Boolean("OverlayCurves", 103, 1));
            this.Parameters.Add(ParameterTypes.Boolean("EnableLight", 103, 2));
            this.Parameters.Add(ParameterTypes.Boolean("ShowIOStatus", 103, 3));
            this.Parameters.Add(ParameterTypes.Boolean("JogRequiresPassword", 103, 6));
            this.Parameters.Add(ParameterTypes.Boolean("ReservedJobsEnabled", 103, 7));
            // From extension level 80, MaxSelectableJobs is no longer registered at byte 102. The
            // name still appears in the alias table and in DebugNuove.
            if (basicInfo.Extensions < 80)
            {
                this.Parameters.Add(ParameterTypes.UInt8("MaxSelectableJobs", 102));
            }
            this.Parameters.Add(ParameterTypes.UInt8("IndexStartOrderInCode", 122));
            this.Parameters.Add(ParameterTypes.UInt8("LengthNameOrderInCode", 123));
            this.Parameters.Add(ParameterTypes.UInt8("OptSetPoint1", 128));
            this.Parameters.Add(ParameterTypes.UInt8("OptSetPoint2", 129));
            this.Parameters.Add(ParameterTypes.UInt8("OptSetPoint3", 130));
            this.Parameters.Add(ParameterTypes.UInt8("OptSetPoint4", 131));
            // Fieldbus variables exist from extension level 67. There are twelve 16-bit inputs at
            // 132 to 155 and twelve 16-bit outputs at 156 to 179, each with an upper-case alias
            // built from the same index.
            if (basicInfo.Extensions >= 67)
            {
                for (int i = 1; i <= 12; i++)
                {
                    // The stride is two bytes per UInt16: i = 1 gives 132, and i = 12 gives 132 +
                    // 11 * 2 = 154. That value's two bytes end at 155, just before the first
                    // output at 156.
                    int indirizzo = 132 + (i - 1) * 2;
                    string nomeEstensioneIN = $"FieldbusVarIn{i}";
                    // Aliases for these loop-built names are added directly to the collection
                    // because CreaListaVecchiNomi has no entries for them. Each alias is
                    // registered just before the parameter it names.
                    this.Parameters.AddAliases(nomeEstensioneIN, new string[] { $"FIELDBUS_VAR_IN_{i}" });
                    this.Parameters.Add(ParameterTypes.UInt16(nomeEstensioneIN, indirizzo));
                }

                for (int i = 1; i <= 12; i++)
                {
                    // Outputs follow the same layout: i = 1 gives 156 and i = 12 gives 178.
                    int indirizzo = 156 + (i - 1) * 2;
                    string nomeEstensioneOUT = $"FieldbusVarOut{i}";
                    this.Parameters.AddAliases(nomeEstensioneOUT, new string[] { $"FIELDBUS_VAR_OUT_{i}" });
                    this.Parameters.Add(ParameterTypes.UInt16(nomeEstensioneOUT, indirizzo));
                }
            }
            #endregion

            // DelaySuppl sits at 202, and the UInt16 self-test interval occupies 205 and 206.
            // Bytes 203 and 204 have no name here.
            this.Parameters.Add(ParameterTypes.UInt8("DelaySuppl", 202));
            this.Parameters.Add(ParameterTypes.UInt16("SelfTestInterval", 205));

            // Six load cells, each with a 16-bit gain followed by a 16-bit offset, four bytes per
            // cell from 216. Cell n starts at 216 + (n - 1) * 4, so cell 6 starts at 236 and its
            // offset is at 238.
            this.Parameters.Add(ParameterTypes.UInt16("GainLoadCell1", 216));
            this.Parameters.Add(ParameterTypes.UInt16("OffsetLoadCell1", 218));

            this.Parameters.Add(ParameterTypes.UInt16("GainLoadCell2", 220));
            this.Parameters.Add(ParameterTypes.UInt16("OffsetLoadCell2", 222));

            this.Parameters.Add(ParameterTypes.UInt16("GainLoadCell3", 224));
            this.Parameters.Add(ParameterTypes.UInt16("OffsetLoadCell3", 226));

            this.Parameters.Add(ParameterTypes.UInt16("GainLoadCell4", 228));
            this.Parameters.Add(ParameterTypes.UInt16("OffsetLoadCell4", 230));

            this.Parameters.Add(ParameterTypes.UInt16("GainLoadCell5", 232));
            this.Parameters.Add(ParameterTypes.UInt16("OffsetLoadCell5", 234));

            this.Parameters.Add(ParameterTypes.UInt16("GainLoadCell6", 236));
            this.Parameters.Add(ParameterTypes.UInt16("OffsetLoadCell6", 238));

            #region optionsRegiser3
            // Job selection flags in byte 240, bits 0 to 6; bit 7 has no name here.
            this.Parameters.Add(ParameterTypes.Boolean("SelectJobByIndex", 240, 0));
            this.Parameters.Add(ParameterTypes.Boolean("IndexStartsAtZero", 240, 1));
            this.Parameters.Add(ParameterTypes.Boolean("SelectJobWithBarcode", 240, 2));
            this.Parameters.Add(ParameterTypes.Boolean("SelectJobWithToolA", 240, 3));
            this.Parameters.Add(ParameterTypes.Boolean("SelectJobWithToolB", 240, 4));
            this.Parameters.Add(ParameterTypes.Boolean("SelectJobWithToolC", 240, 5));
            this.Parameters.Add(ParameterTypes.Boolean("RequireJobCodeScan", 240, 6));
            #endregion

            this.Parameters.Add(ParameterTypes.UIntX("TimeFormat", 242, 0, 2));

            #region optionsRegiser4
            // Byte 244 uses bits 0, 1, 2, 4, 6 and 7; bits 3 and 5 have no name here.
            this.Parameters.Add(ParameterTypes.Boolean("NoAutoPhases", 244, 0));
            this.Parameters.Add(ParameterTypes.Boolean("IgnorePhaseKo", 244, 1));
            this.Parameters.Add(ParameterTypes.Boolean("RetryPhase", 244, 2));
            this.Parameters.Add(ParameterTypes.Boolean("InternalLoadCell1", 244, 4));
            this.Parameters.Add(ParameterTypes.Boolean("LowForceLoadCell", 244, 6));
            this.Parameters.Add(ParameterTypes.Boolean("AutoLoadCellSelection", 244, 7));
            #endregion

            #region SelfTestMask

            // The self-test flags at byte 245 use the static name fields declared further down
            // instead of literals, so other code can refer to the same names through those fields.
            // Bit 6 has no name, and bit 7 is named only from extension level 79.
            this.Parameters.Add(ParameterTypes.Boolean(SelfTestBlockOnOK, 245, 0));
            this.Parameters.Add(ParameterTypes.Boolean(SelfTestBlockOnKO, 245, 1));
            this.Parameters.Add(ParameterTypes.Boolean(SelfTestOnPowerUp, 245, 2));
            this.Parameters.Add(ParameterTypes.Boolean(SelfTestOnJobSelection, 245, 3));
            this.Parameters.Add(ParameterTypes.Boolean(SelfTestOnJobEdit, 245, 4));
            this.Parameters.Add(ParameterTypes.Boolean(SelfTestDisableBasket, 245, 5));
            if (basicInfo.Extensions >= 79)
            {
                this.Parameters.Add(ParameterTypes.Boolean(SelfTestDedicatedJob, 245, 7));
            }
            #endregion

            this.Parameters.Add(ParameterTypes.UInt8(SelfTestSamples, 246));

            // Deformation parameters exist from extension level 71: a byte at 249, a 16-bit value
            // at 250 and 251, and a byte at 269. SupplFilter at 270 is registered at every level.
            if (basicInfo.Extensions >= 71)
            {
                this.Parameters.Add(ParameterTypes.UInt8("DeformCoefLF", 249));
                this.Parameters.Add(ParameterTypes.UInt16("DeformTrigLF", 250));
                this.Parameters.Add(ParameterTypes.UInt8("DeformCoef", 269));
            }
            this.Parameters.Add(ParameterTypes.UInt8("SupplFilter", 270));

            // Both this block and the next depend on the same level-74 check. The touch
            // calibration limits are four 16-bit values covering 286 to 293.
            if (basicInfo.Extensions >= 74)
            {
                this.Parameters.Add(ParameterTypes.UInt8("FzeroDefault", 284));
            }

            if (basicInfo.Extensions >= 74)
            {
                this.Parameters.Add(ParameterTypes.UInt16("CalTouchXMin", 286));
                this.Parameters.Add(ParameterTypes.UInt16("CalTouchXMax", 288));
                this.Parameters.Add(ParameterTypes.UInt16("CalTouchYMin", 290));
                this.Parameters.Add(ParameterTypes.UInt16("CalTouchYMax", 292));
            }

            // Each 24-bit counter takes three bytes, so they sit at 302, 305, 308 and 311 and end
            // at 313, just before the first test name at 314.
            this.Parameters.Add(ParameterTypes.UInt24("ToolLife", 302));
            this.Parameters.Add(ParameterTypes.UInt24("MaintenanceLife", 305));
            this.Parameters.Add(ParameterTypes.UInt24("ToolCounter", 308));
            this.Parameters.Add(ParameterTypes.UInt24("MaintenanceCounter", 311));

            // Test names are fourteen bytes apart (314, 328, 342), but their length comes from
            // MaxLenTestName, so the firmware's limit and this stride must agree.
            this.Parameters.Add(this.Parameters.CustomString("NOMETEST1", 314, basicInfo.MaxLenTestName));
            this.Parameters.Add(this.Parameters.CustomString("NOMETEST2", 328, basicInfo.MaxLenTestName));
            this.Parameters.Add(this.Parameters.CustomString("NOMETEST3", 342, basicInfo.MaxLenTestName));

            // From extension level 76, the three enable names sit at 1024, 1045 and 1066,
            // twenty-one bytes apart. Below that level they use 356, 370 and 384, fourteen bytes
            // apart. Both branches register the same three names, so only the addresses differ.
            if (basicInfo.Extensions >= 76)
            {
                this.Parameters.Add(this.Parameters.CustomString("EnableName1", 1024, basicInfo.MaxLenEnableName));
                this.Parameters.Add(this.Parameters.CustomString("EnableName2", 1045, basicInfo.MaxLenEnableName));
                this.Parameters.Add(this.Parameters.CustomString("EnableName3", 1066, basicInfo.MaxLenEnableName));
            }
            else
            {
                this.Parameters.Add(this.Parameters.CustomString("EnableName1", 356, basicInfo.MaxLenEnableName));
                this.Parameters.Add(this.Parameters.CustomString("EnableName2", 370, basicInfo.MaxLenEnableName));
                this.Parameters.Add(this.Parameters.CustomString("EnableName3", 384, basicInfo.MaxLenEnableName));
            }

            // Set point names are fourteen bytes apart, from 384 to 426, and their length comes
            // from MaxLenSetPointName.
            this.Parameters.Add(this.Parameters.CustomString("SetPointName1", 384, basicInfo.MaxLenSetPointName));
            this.Parameters.Add(this.Parameters.CustomString("SetPointName2", 398, basicInfo.MaxLenSetPointName));
            this.Parameters.Add(this.Parameters.CustomString("SetPointName3", 412, basicInfo.MaxLenSetPointName));
            this.Parameters.Add(this.Parameters.CustomString("SetPointName4", 426, basicInfo.MaxLenSetPointName));


            // Sixteen one-byte input types sit at 448 to 463 and sixteen output types at 464 to
            // 479, named from the prefix constants. Their aliases come from the matching loops in
            // CreaListaVecchiNomi.
            for (int i = 0; i <= 15; i++)
            {
                this.Parameters.Add(ParameterTypes.UInt8($"{NomeBaseTipoInput}{i}", 448 + i));
            }
            for (int i = 0; i <= 15; i++)
            {
                this.Parameters.Add(ParameterTypes.UInt8($"{NomeBaseTipoOutput}{i}", 464 + i));
            }

            // NumUsers sits at the firmware-given UsersAddress, and the user records follow it.
            // The loop count comes from MaxNumUsers, not from the stored NumUsers, so every slot
            // is registered whether or not it is in use.
            this.Parameters.Add(ParameterTypes.UInt8("NumUsers", basicInfo.UsersAddress));
            for (int i = 0; i < basicInfo.MaxNumUsers; i++)
            {
                // Each user record is fifteen bytes: a 16-bit password at offset 0, a name at
                // offset 2 and 16-bit permissions at offset 13. For i = 0 the record starts at
                // UsersAddress + 1; for i = 1 it starts at UsersAddress + 16.
                int indirizzo = basicInfo.UsersAddress + 1 + i * 15;
                string nomeParametro;

                nomeParametro = $"UserPassword{i + 1}";
                // Each field gets a numbered legacy alias, so user 1 is also reachable as PWUT1,
                // NOMEUT1 and PERUT1.
                this.Parameters.AddAliases(nomeParametro, new string[] { $"PWUT{i + 1}" });
                this.Parameters.Add(ParameterTypes.UInt16(nomeParametro, indirizzo));

                nomeParametro = $"UserName{i + 1}";
                this.Parameters.AddAliases(nomeParametro, new string[] { $"NOMEUT{i + 1}" });
                // The name is registered with a length of 10, while the permissions begin eleven
                // bytes after the name's first byte.
                this.Parameters.Add(this.Parameters.CustomString(nomeParametro, indirizzo + 2, 10));

                nomeParametro = $"UserPermissions{i + 1}";
                this.Parameters.AddAliases(nomeParametro, new string[] { $"PERUT{i + 1}" });
                this.Parameters.Add(ParameterTypes.UInt16(nomeParametro, indirizzo + 2 + 11));
            }

            #region optionsRegiserMotor
            // Motor option flags in byte 511, bits 1 to 6, registered for both press types.
            this.Parameters.Add(ParameterTypes.Boolean("HorizontalMounting", 511, 1));
            this.Parameters.Add(ParameterTypes.Boolean("InvertJogDirection", 511, 2));
            this.Parameters.Add(ParameterTypes.Boolean("NoThermalSensor", 511, 3));
            this.Parameters.Add(ParameterTypes.Boolean("EncoderDivisor91", 511, 4));
            this.Parameters.Add(ParameterTypes.Boolean("EncoderDivisor189", 511, 5));
            this.Parameters.Add(ParameterTypes.Boolean("EncoderDivisor32", 511, 6));
            #endregion

            #region mask_option_st
            // Flags in byte 208. Bit 3 has a different name for each press type, and bit 6 has no
            // name here.
            this.Parameters.Add(ParameterTypes.Boolean("HoldBrake", 208, 0));
            this.Parameters.Add(ParameterTypes.Boolean("SwapCharFieldbus", 208, 1));
            this.Parameters.Add(ParameterTypes.Boolean("SwapWordFieldbus", 208, 2));
            if (basicInfo.ForElectricPress)
            {
                this.Parameters.Add(ParameterTypes.Boolean("ManualReturn", 208, 3));
            }
            else
            {
                this.Parameters.Add(ParameterTypes.Boolean("NoWaitForReturn", 208, 3));
            }
            this.Parameters.Add(ParameterTypes.Boolean("AutoReset", 208, 4));
            this.Parameters.Add(ParameterTypes.Boolean("UseEncoder", 208, 5));
            this.Parameters.Add(ParameterTypes.Boolean("ResetUnlocksPiece", 208, 7));
            #endregion

            // Motor data is registered only for electric presses. The entries are not listed in
            // ascending address order, because each one carries its own address.
            if (basicInfo.ForElectricPress)
            {
                #region MotorData
                this.Parameters.Add(ParameterTypes.UInt16("MaintenancePosition", 496));
                this.Parameters.Add(ParameterTypes.UInt16("MaxSpeed", 498));
                this.Parameters.Add(ParameterTypes.UInt16("MaxForce", 504));
                this.Parameters.Add(ParameterTypes.UInt16("MaxStroke", 502));
                this.Parameters.Add(ParameterTypes.UInt8("MaxCurrent", 510));
                this.Parameters.Add(ParameterTypes.UInt8("AutoAcceleration", 484));
                this.Parameters.Add(ParameterTypes.UInt8("AutoDeceleration", 485));
                this.Parameters.Add(ParameterTypes.UInt8("TouchForceThreshold", 488));
                this.Parameters.Add(ParameterTypes.UInt8("TouchSpeed", 489));
                this.Parameters.Add(ParameterTypes.UInt8("ForceFeedbackGain", 508));
                this.Parameters.Add(ParameterTypes.UInt8("PositionFeedbackGain", 509));
                this.Parameters.Add(ParameterTypes.UInt16("JogFastSpeed", 492));
                this.Parameters.Add(ParameterTypes.UInt16("JogSlowSpeed", 494));
                this.Parameters.Add(ParameterTypes.UInt16("CollisionDetectionForce", 506));
                #endregion
            }
            // Tool names are eleven bytes apart (819, 830, 841), with their length taken from
            // MaxLenToolName.
            this.Parameters.Add(ParameterTypes.UInt16("ToolsConfiguration", 192));
            this.Parameters.Add(this.Parameters.CustomString("ToolAName", 819, basicInfo.MaxLenToolName));
            this.Parameters.Add(this.Parameters.CustomString("ToolBName", 830, basicInfo.MaxLenToolName));
            this.Parameters.Add(this.Parameters.CustomString("ToolCName", 841, basicInfo.MaxLenToolName));

            // Box names exist from extension level 74. They are fifteen bytes apart, from 881 to
            // 986, with their length taken from MaxLenBoxName.
            if (basicInfo.Extensions >= 74)
            {
                this.Parameters.Add(this.Parameters.CustomString("Box1Name", 881, basicInfo.MaxLenBoxName));
                this.Parameters.Add(this.Parameters.CustomString("Box2Name", 896, basicInfo.MaxLenBoxName));
                this.Parameters.Add(this.Parameters.CustomString("Box3Name", 911, basicInfo.MaxLenBoxName));
                this.Parameters.Add(this.Parameters.CustomString("Box4Name", 926, basicInfo.MaxLenBoxName));
                this.Parameters.Add(this.Parameters.CustomString("Box5Name", 941, basicInfo.MaxLenBoxName));
                this.Parameters.Add(this.Parameters.CustomString("Box6Name", 956, basicInfo.MaxLenBoxName));
                this.Parameters.Add(this.Parameters.CustomString("Box7Name", 971, basicInfo.MaxLenBoxName));
                this.Parameters.Add(this.Parameters.CustomString("Box8Name", 986, basicInfo.MaxLenBoxName));
            }

            #region AcquisitionSetup
            // Acquisition setup flags in byte 201, bits 2, 3 and 7.
            this.Parameters.Add(ParameterTypes.Boolean("SupplAnalog", 201, 2));
            this.Parameters.Add(ParameterTypes.Boolean("SupplRetractable", 201, 3));
            this.Parameters.Add(ParameterTypes.Boolean("AdcForJoystickOrPressure", 201, 7));
            #endregion

            // Twelve shared tools, each a pair of 24-bit counters taking six bytes: used cycles
            // first, then the limit three bytes later. For i = 0 the pair sits at ToolsLifeAddress
            // and +3; for i = 11 it sits at +66 and +69, ending at +71.
            for (int i = 0; i < 12; i++)
            {
                int indirizzo = basicInfo.ToolsLifeAddress + i * 6;
                this.Parameters.Add(ParameterTypes.UInt24($"SharedToolCyclesUsed{i + 1}", indirizzo));
                this.Parameters.Add(ParameterTypes.UInt24($"SharedToolCycleLimit{i + 1}", indirizzo + 3));
            }

            // The first byte after the twelfth tool pair is ToolsLifeAddress + 72. This becomes
            // the minimum buffer size unless the protocol branch below replaces it.
            int indirizzoFinaleStandard = basicInfo.ToolsLifeAddress + 12 * 6;
            // From protocol level 43, two more strings are added, and the minimum size becomes
            // 1760 + 31 = 1791. TesterJobPrefix is placed at an address and length taken from the
            // firmware info.
            if (this.FirmwareInfo.Protocol >= 43)
            {
                this.Parameters.Add(this.Parameters.CustomString("TesterJobPrefix", basicInfo.TesterJobPrefixAddress, basicInfo.MaxLenTesterJobPrefix));
                this.Parameters.Add(this.Parameters.CustomString("SpecialPhaseOutputName", 1760, 31));
                indirizzoFinaleStandard = 1760 + 31;
            }

            // Set last, after the protocol check has decided the end address.
            this.Parameters.BufferMinSize = indirizzoFinaleStandard;
        }

        /// <summary>
        /// Adds name-only Dummy entries, which carry no address, to the collection built by a
        /// constructor. Some of these names are also live parameters or legacy aliases, for example
        /// MaxSelectableJobs and opstU_REAZGO, so how they interact is decided by
        /// ParameterCollection.Add. The method changes only Parameters and returns nothing.
        /// </summary>
        public void DebugNuove(bool ignoraBreakPoint = false)
        {
            this.Parameters.Add(ParameterTypes.Dummy("Source"));
            this.Parameters.Add(ParameterTypes.Dummy("TipoFile"));
            this.Parameters.Add(ParameterTypes.Dummy("NOMEMACCHINA"));
            this.Parameters.Add(ParameterTypes.Dummy("Data"));
            this.Parameters.Add(ParameterTypes.Dummy("Device"));
            this.Parameters.Add(ParameterTypes.Dummy("PressaElettrica"));
            this.Parameters.Add(ParameterTypes.Dummy("Versione"));


            this.Parameters.Add(ParameterTypes.Dummy("Protocollo"));


            this.Parameters.Add(ParameterTypes.Dummy("Estensioni"));
            this.Parameters.Add(ParameterTypes.Dummy("OPZIONISTR_L"));
            this.Parameters.Add(ParameterTypes.Dummy("OPZIONISTR_H"));
            this.Parameters.Add(ParameterTypes.Dummy("MaxSelectableJobs"));
            this.Parameters.Add(ParameterTypes.Dummy("Nomi"));
            this.Parameters.Add(ParameterTypes.Dummy("Lavori"));
            this.Parameters.Add(ParameterTypes.Dummy("NumeroMisure"));
            this.Parameters.Add(ParameterTypes.Dummy("ProtectedZone"));
            this.Parameters.Add(ParameterTypes.Dummy("TIMERACQ"));
            this.Parameters.Add(ParameterTypes.Dummy("DAC1_OPTIONS"));
            this.Parameters.Add(ParameterTypes.Dummy("DAC1_GAIN"));
            this.Parameters.Add(ParameterTypes.Dummy("DAC1_DECIMALS"));
            this.Parameters.Add(ParameterTypes.Dummy("DAC1_UNIT"));
            this.Parameters.Add(ParameterTypes.Dummy("DAC1_LIMIT"));
            this.Parameters.Add(ParameterTypes.Dummy("DAC2_OPTIONS"));
            this.Parameters.Add(ParameterTypes.Dummy("DAC2_GAIN"));
            this.Parameters.Add(ParameterTypes.Dummy("DAC2_DECIMALS"));
            this.Parameters.Add(ParameterTypes.Dummy("DAC2_UNIT"));
            this.Parameters.Add(ParameterTypes.Dummy("DAC2_LIMIT"));
            this.Parameters.Add(ParameterTypes.Dummy("NUMFASI"));
            this.Parameters.Add(ParameterTypes.Dummy("PWSBL"));
            this.Parameters.Add(ParameterTypes.Dummy("PRESETLUNGHEZZA"));
            this.Parameters.Add(ParameterTypes.Dummy("INDIRIZZO485"));
            this.Parameters.Add(ParameterTypes.Dummy("AV_OPTIONS_V2"));
            this.Parameters.Add(ParameterTypes.Dummy("AV_DAY"));
            this.Parameters.Add(ParameterTypes.Dummy("AUTOV_TIME1M"));
            this.Parameters.Add(ParameterTypes.Dummy("AUTOV_TIME1H"));
            this.Parameters.Add(ParameterTypes.Dummy("AUTOV_TIME2M"));
            this.Parameters.Add(ParameterTypes.Dummy("AUTOV_TIME2H"));
            this.Parameters.Add(ParameterTypes.Dummy("AUTOV_TIME3M"));
            this.Parameters.Add(ParameterTypes.Dummy("AUTOV_TIME3H"));
            this.Parameters.Add(ParameterTypes.Dummy("AUTOV_TIME4M"));
            this.Parameters.Add(ParameterTypes.Dummy("AUTOV_TIME4H"));
            this.Parameters.Add(ParameterTypes.Dummy("AUTOV_TIME5M"));
            this.Parameters.Add(ParameterTypes.Dummy("AUTOV_TIME5H"));
            this.Parameters.Add(ParameterTypes.Dummy("AUTOV_TIME6M"));
            this.Parameters.Add(ParameterTypes.Dummy("AUTOV_TIME6H"));
            this.Parameters.Add(ParameterTypes.Dummy("AV_MONTHS"));
            this.Parameters.Add(ParameterTypes.Dummy("CLASSESCARTOBIT0"));
            this.Parameters.Add(ParameterTypes.Dummy("CLASSESCARTOBIT1"));
            this.Parameters.Add(ParameterTypes.Dummy("PWHW"));
            this.Parameters.Add(ParameterTypes.Dummy("NOMEHW"));
            this.Parameters.Add(ParameterTypes.Dummy("opstL_CESTOUNO"));
            this.Parameters.Add(ParameterTypes.Dummy("opstL_CONPROT"));
            this.Parameters.Add(ParameterTypes.Dummy("opstL_FASTZEROL"));
            this.Parameters.Add(ParameterTypes.Dummy("opstL_CESTOSPECIAL"));
            this.Parameters.Add(ParameterTypes.Dummy("opstL_FASTZEROL"));
            this.Parameters.Add(ParameterTypes.Dummy("opstH_UTENTI"));
            this.Parameters.Add(ParameterTypes.Dummy("opstH_SETPOINT"));
            this.Parameters.Add(ParameterTypes.Dummy("opstH_DUEROSSI"));
            this.Parameters.Add(ParameterTypes.Dummy("opstH_CESTOETALON"));
            this.Parameters.Add(ParameterTypes.Dummy("opstU_TIENIFRENO"));
            this.Parameters.Add(ParameterTypes.Dummy("opstU_SETPOINTFORZA"));
            this.Parameters.Add(ParameterTypes.Dummy("opz_RESET_UNLOCK"));
            this.Parameters.Add(ParameterTypes.Dummy("opz_EXTRALAVUNCOLPO"));
            this.Parameters.Add(ParameterTypes.Dummy("opstU_CONGELAMENTO"));
            this.Parameters.Add(ParameterTypes.Dummy("opstU_IGNORA_TDC"));
            this.Parameters.Add(ParameterTypes.Dummy("opstU_EVSBLOCCO"));
            this.Parameters.Add(ParameterTypes.Dummy("opstU_SETPOINTRELATIVI"));
            this.Parameters.Add(ParameterTypes.Dummy("opzst_CLASSECOMUNE"));
            this.Parameters.Add(ParameterTypes.Dummy("opzmot_MODBUS"));
            this.Parameters.Add(ParameterTypes.Dummy("NUMLAVSEL"));
            this.Parameters.Add(ParameterTypes.Dummy("opstL_MOP"));
            this.Parameters.Add(ParameterTypes.Dummy("opstL_PREMANU"));
            this.Parameters.Add(ParameterTypes.Dummy("opstU_REAZGO"));
            this.Parameters.Add(ParameterTypes.Dummy("opzmot_NOCYLCHIP"));
            this.Parameters.Add(ParameterTypes.Dummy("opst_BAIONETTA"));
            this.Parameters.Add(ParameterTypes.Dummy("opst_MIGLIORARIS"));
            this.Parameters.Add(ParameterTypes.Dummy("opst_CODBARPEZZO"));
            this.Parameters.Add(ParameterTypes.Dummy("opst_EXTERN_RETURN"));
            this.Parameters.Add(ParameterTypes.Dummy("opst_AUTO_RESTART_SAFETY"));
            this.Parameters.Add(ParameterTypes.Dummy("opLFC_CODBAR_LAV"));
            this.Parameters.Add(ParameterTypes.Dummy("opzLFC_BARCODEJOB_ALWAYS"));
            this.Parameters.Add(ParameterTypes.Dummy("oplaSELLAVEXT"));
            this.Parameters.Add(ParameterTypes.Dummy("oplaSELFASEINT"));
            this.Parameters.Add(ParameterTypes.Dummy("oplaFASEOUTPUT"));
            this.Parameters.Add(ParameterTypes.Dummy("oplaFASEMANU"));
            this.Parameters.Add(ParameterTypes.Dummy("oplaFASENOPW"));
            this.Parameters.Add(ParameterTypes.Dummy("ophoSP2forVACUUM"));
            this.Parameters.Add(ParameterTypes.Dummy("opfaCELLEDIVERSE"));

            this.Parameters.Add(ParameterTypes.Dummy("ophide_USER_MANAGEMENT"));
            this.Parameters.Add(ParameterTypes.Dummy("optPE_GEARDENOM5"));

            this.Parameters.Add(ParameterTypes.Dummy("HOST_NAME"));
            this.Parameters.Add(ParameterTypes.Dummy("USER_NAME"));
            this.Parameters.Add(ParameterTypes.Dummy("FTP_PASS"));

            this.Parameters.Add(ParameterTypes.Dummy("UDPFLEX_TYPE"));
            this.Parameters.Add(ParameterTypes.Dummy("UDPFLEX_IP"));
            this.Parameters.Add(ParameterTypes.Dummy("UDPFLEX_PORT"));
            this.Parameters.Add(ParameterTypes.Dummy("UDPFLEX_MSG"));

            this.Parameters.Add(ParameterTypes.Dummy("LAVORESTERNO"));
            this.Parameters.Add(ParameterTypes.Dummy("sesuABILITA"));
            this.Parameters.Add(ParameterTypes.Dummy("sesuSEGNO"));
            this.Parameters.Add(ParameterTypes.Dummy("sesuCONUSCITA"));
            this.Parameters.Add(ParameterTypes.Dummy("sesuCALIBRA"));
            this.Parameters.Add(ParameterTypes.Dummy("sesuNOTESTAV"));

            this.Parameters.Add(ParameterTypes.Dummy("ophide_GESTIONEFASI"));
            this.Parameters.Add(ParameterTypes.Dummy("TOTALECELLE"));
            this.Parameters.Add(ParameterTypes.Dummy("PWLAV"));
            this.Parameters.Add(ParameterTypes.Dummy("DEFAULTNOMEFASE1"));
            this.Parameters.Add(ParameterTypes.Dummy("DEFAULTNOMEFASE2"));
            this.Parameters.Add(ParameterTypes.Dummy("DEFAULTNOMEFASE3"));
            this.Parameters.Add(ParameterTypes.Dummy("DEFAULTNOMEFASE4"));
            this.Parameters.Add(ParameterTypes.Dummy("CAMPOALTO1"));
            this.Parameters.Add(ParameterTypes.Dummy("CAMPOALTO2"));
            this.Parameters.Add(ParameterTypes.Dummy("CAMPOALTO3"));
            this.Parameters.Add(ParameterTypes.Dummy("FUNTASTORAPIDO2"));
            this.Parameters.Add(ParameterTypes.Dummy("FUNTASTORAPIDO3"));
            this.Parameters.Add(ParameterTypes.Dummy("AV_OPZIONI"));
            this.Parameters.Add(ParameterTypes.Dummy("NOMECHKPNTOUT1"));
            this.Parameters.Add(ParameterTypes.Dummy("NOMECHKPNTOUT2"));
            this.Parameters.Add(ParameterTypes.Dummy("NOMECHKPNTOUT3"));
            this.Parameters.Add(ParameterTypes.Dummy("opstH_LSCOMM"));
            this.Parameters.Add(ParameterTypes.Dummy("opst_RETURN_BY_INUT"));
            this.Parameters.Add(ParameterTypes.Dummy("sesuAV_MANU"));
            this.Parameters.Add(ParameterTypes.Dummy("sesuAV_AUTO"));

            this.Parameters.Add(ParameterTypes.Dummy("oplaRIPETIFASE"));
            this.Parameters.Add(ParameterTypes.Dummy("oplaSELLAVINT"));
            this.Parameters.Add(ParameterTypes.Dummy("ophide_TRAZIONE"));

            this.Parameters.Add(ParameterTypes.Dummy("ophide_ENTRAMBIARRESTI"));

            this.Parameters.Add(ParameterTypes.Dummy("ophide_RIPETITORE"));
            this.Parameters.Add(ParameterTypes.Dummy("ophide_NOAVPRESSA"));
            this.Parameters.Add(ParameterTypes.Dummy("ophide_NOAVTEST"));

            this.Parameters.Add(ParameterTypes.Dummy("optPE_GEARDENOM"));
            this.Parameters.Add(ParameterTypes.Dummy("PRESCALERACQ"));
            this.Parameters.Add(ParameterTypes.Dummy("OPZIONISTR_U"));
            this.Parameters.Add(ParameterTypes.Dummy("OPZIONISTR_W"));
            this.Parameters.Add(ParameterTypes.Dummy("DEF_COEFA"));
            this.Parameters.Add(ParameterTypes.Dummy("DEF_COEFB"));
            this.Parameters.Add(ParameterTypes.Dummy("FINESTRAMISURE"));

            // The flag decides only whether this single entry is added; every other entry in the
            // method is added regardless of it.
            if (!ignoraBreakPoint)
            {
                this.Parameters.Add(ParameterTypes.Dummy("oplaFASENOPW"));
            }

            this.Parameters.Add(ParameterTypes.Dummy("MASKSPECIAL1"));
            this.Parameters.Add(ParameterTypes.Dummy("MASKSPECIAL2"));
            this.Parameters.Add(ParameterTypes.Dummy("MASKSPECIAL3"));
            this.Parameters.Add(ParameterTypes.Dummy("MASKSPECIAL4"));
            this.Parameters.Add(ParameterTypes.Dummy("FINMISURA_L"));
            this.Parameters.Add(ParameterTypes.Dummy("FINMISURA_H"));
            this.Parameters.Add(ParameterTypes.Dummy("FUNZ_ANA1"));
            this.Parameters.Add(ParameterTypes.Dummy("FUNZ_ANA2"));
            this.Parameters.Add(ParameterTypes.Dummy("NOMEUSCITA1"));
            this.Parameters.Add(ParameterTypes.Dummy("COEF_DEFO_A"));
            this.Parameters.Add(ParameterTypes.Dummy("COEF_DEFO_B"));
            this.Parameters.Add(ParameterTypes.Dummy("opzmot_ENCO13"));
            this.Parameters.Add(ParameterTypes.Dummy("NOMECHKPNTOUT3"));
            this.Parameters.Add(ParameterTypes.Dummy("opzst_PWSCELTALAVORO"));

            this.Parameters.Add(ParameterTypes.Dummy("opst_TRAZIONE"));
            this.Parameters.Add(ParameterTypes.Dummy("DAC_F_MAX"));
            this.Parameters.Add(ParameterTypes.Dummy("DAC_Q_ZERO"));
            this.Parameters.Add(ParameterTypes.Dummy("DAC_Q_MAX"));
            this.Parameters.Add(ParameterTypes.Dummy("CYL_FAVV"));
            this.Parameters.Add(ParameterTypes.Dummy("CYL_FLAV"));
            this.Parameters.Add(ParameterTypes.Dummy("CYL_QLAV"));
            this.Parameters.Add(ParameterTypes.Dummy("JOB_NAME"));
            this.Parameters.Add(ParameterTypes.Dummy("ophide_AUTORITORNO"));
            this.Parameters.Add(ParameterTypes.Dummy("NOMEUT1"));

            this.Parameters.Add(ParameterTypes.Dummy("optPE_STEPS"));
            this.Parameters.Add(ParameterTypes.Dummy("optPE_JOG_ACCEL"));
            this.Parameters.Add(ParameterTypes.Dummy("optPE_JOG_DECEL"));
            this.Parameters.Add(ParameterTypes.Dummy("optPE_FAST_SPEED"));
            this.Parameters.Add(ParameterTypes.Dummy("optPE_WORK_SPEED"));


            this.Parameters.Add(ParameterTypes.Dummy("NOMESETPOINT"));
            this.Parameters.Add(ParameterTypes.Dummy("NOMESUPPLEMENTARE"));
            this.Parameters.Add(ParameterTypes.Dummy("PASSWORDLAVORI"));
            this.Parameters.Add(ParameterTypes.Dummy("PASSWORDHARDWARE"));
            this.Parameters.Add(ParameterTypes.Dummy("PREFERENZEL"));
            this.Parameters.Add(ParameterTypes.Dummy("PASSWORDSBLOCCO"));
            this.Parameters.Add(ParameterTypes.Dummy("SETUPMISURASUPPL"));
            this.Parameters.Add(ParameterTypes.Dummy("OPZIONIFASI"));
            this.Parameters.Add(ParameterTypes.Dummy("FILTROFORZA"));
            this.Parameters.Add(ParameterTypes.Dummy("NUMEROFASI"));
            this.Parameters.Add(ParameterTypes.Dummy("DEFORMAZIONE_A"));
            this.Parameters.Add(ParameterTypes.Dummy("DEFORMAZIONE_B"));
            this.Parameters.Add(ParameterTypes.Dummy("oplaMULTIFASCIA"));
            this.Parameters.Add(ParameterTypes.Dummy("TIMEOUT"));
            this.Parameters.Add(ParameterTypes.Dummy("JOBSELECTED"));


            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_STATUS_1"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_STATUS_2"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_STATUS_3"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_STATUS_4"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_STATUS_5"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_STATUS_6"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_STATUS_7"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_STATUS_8"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_STATUS_9"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_STATUS_10"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_STATUS_11"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_STATUS_12"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_CONTROL_1"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_CONTROL_2"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_CONTROL_3"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_CONTROL_4"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_CONTROL_5"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_CONTROL_6"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_CONTROL_7"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_CONTROL_8"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_CONTROL_9"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_CONTROL_10"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_CONTROL_11"));
            this.Parameters.Add(ParameterTypes.Dummy("FIELDBUS_REF_CONTROL_12"));

            this.Parameters.Add(ParameterTypes.Dummy("optPE_CONFIGBYTE"));
            this.Parameters.Add(ParameterTypes.Dummy("optPE_OPT_MODBUS"));
            this.Parameters.Add(ParameterTypes.Dummy("optPE_OPT_ARROW_UD"));


            this.Parameters.Add(ParameterTypes.Dummy("NOMEUT1"));
            this.Parameters.Add(ParameterTypes.Dummy("NOMEUT1"));
            this.Parameters.Add(ParameterTypes.Dummy("NOMEUT1"));
            this.Parameters.Add(ParameterTypes.Dummy("NOMEUT1"));
            this.Parameters.Add(ParameterTypes.Dummy("NOMEUT1"));
        }

        /// <summary>
        /// Hands the raw bytes to the collection and, only if the collection accepts them, rebuilds
        /// ScaleInfo from the decimal and unit bytes. On false, the previous ScaleInfo stays in
        /// place. The method reads FirmwareInfo.Extensions, so it needs an instance built by a
        /// firmware constructor.
        /// </summary>
        public bool AssignBuffer(byte[] buffer)
        {
            if (!this.Parameters.AssignBuffer(buffer))
            {
                return false;
            }

            // A fresh ScaleInfo replaces the old one instead of being updated field by field, so
            // any copy held elsewhere keeps the previous values.
            this.ScaleInfo = new ScaleInfo();
            this.ScaleInfo.DecimaliForza = this.Parameters.GetUInt8("DecimalsForce");
            // Unit bytes are raw ids that helpers turn into units. Force and low force use
            // ForceUnitFromId, position uses PositionUnitFromId, and the probe uses the general
            // UnitFromId.
            this.ScaleInfo.umForza = PressRightFundamentals.ForceUnitFromId(this.Parameters.GetUInt8("UnitForce"));
            this.ScaleInfo.DecimaliQuota = this.Parameters.GetUInt8("DecimalsPosition");
            this.ScaleInfo.UnitPosition = PressRightFundamentals.PositionUnitFromId(this.Parameters.GetUInt8("UnitPosition"));
            this.ScaleInfo.DecimaliSuppl = this.Parameters.GetUInt8("DecimalsProbe");
            this.ScaleInfo.umSuppl = PressRightFundamentals.UnitFromId(this.Parameters.GetUInt8("UnitProbe"));

            // Matches the level-69 check in the constructor: below that level the low-force
            // parameters were never registered, so the force scale is reused. For example, at
            // extension level 68 with a force scale of 2 decimals, the low-force scale also gets 2
            // decimals and the same unit.
            if (this.FirmwareInfo.Extensions >= 69)
            {
                this.ScaleInfo.DecimalsLowForce = this.Parameters.GetUInt8("DecimalsLowForce");
                this.ScaleInfo.UnitLowForce = PressRightFundamentals.ForceUnitFromId(this.Parameters.GetUInt8("UnitLowForce"));
            }
            else
            {
                this.ScaleInfo.DecimalsLowForce = this.ScaleInfo.DecimaliForza;
                this.ScaleInfo.UnitLowForce = this.ScaleInfo.umForza;
            }

            return true;
        }
        /// <summary>
        /// Builds a string of the form name v version from Assembly.GetEntryAssembly, the main
        /// program, or from this library when there is none. The result feeds the BackupOrigin
        /// constant.
        /// </summary>
        private string GetProgramVersion()
        {
            /*Scopo: ritornare la versione del programma principale*/
            Assembly programAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            Version assemblyVersion = programAssembly.GetName().Version;
            string assemblyName = programAssembly.GetName().Name;
            return $"{assemblyName} v{assemblyVersion}";
        }

        /// <summary>
        /// Joins three parts: PR; then 2 when the firmware reports no keyboard, otherwise 1; then
        /// PE for an electric press, otherwise OP. A model with a keyboard on an electric press
        /// gives PR1PE, and a keyboardless model on another press type gives PR2OP.
        /// </summary>
        private string GetDeviceModel()
        {
            int carattereModello = this.FirmwareInfo.NoKeyboard ? 2 : 1;
            string carattereTipoPressa = this.FirmwareInfo.ForElectricPress ? "PE" : "OP";
            return $"PR{carattereModello}{carattereTipoPressa}";
        }

        /// <summary>
        /// Shared name strings for the self-test parameters. SelfTestInterval has the same text as
        /// the literal used when it is registered, and the others are used directly as names at
        /// bytes 245 and 246.
        /// </summary>
        public static readonly string SelfTestInterval = "SelfTestInterval";
        public static readonly string SelfTestSamples = "SelfTestSamples";
        public static readonly string SelfTestBlockOnOK = "SelfTestBlockOnOK";
        public static readonly string SelfTestBlockOnKO = "SelfTestBlockOnKO";
        public static readonly string SelfTestOnPowerUp = "SelfTestOnPowerUp";
        public static readonly string SelfTestOnJobSelection = "SelfTestOnJobSelection";
        public static readonly string SelfTestOnJobEdit = "SelfTestOnJobEdit";
        public static readonly string SelfTestDisableBasket = "SelfTestDisableBasket";
        public static readonly string SelfTestDedicatedJob = "SelfTestDedicatedJob";

        /// <summary>
        /// Returns a new table on each call, keyed by the current parameter name with legacy names
        /// as values, so each constructor passes its own copy to ParameterCollection. Keys are set
        /// through the indexer, so a repeated key overwrites the earlier entry instead of throwing.
        /// </summary>
        private Dictionary<string, string[]> CreaListaVecchiNomi()
        {
            // OrdinalIgnoreCase makes key lookup ignore letter case, so typein0 and TYPEIN0 both
            // find the TypeIn0 entry. It applies only to the dictionary keys, not to the alias
            // strings stored as values.
            Dictionary<string, string[]> aliases = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

            aliases["DeviceName"] = new string[] { "DeviceName", "NOMESTRUMENTO" };
            aliases["DecimalsForce"] = new string[] { "NumDecimalsForce", "NUMDECIMALIFORZA" };
            aliases["UnitForce"] = new string[] { "UMFORZA" };
            aliases["DecimalsLowForce"] = new string[] { "LoadCell2Decimals", "LOADCELL2DECIMALS" };
            aliases["UnitLowForce"] = new string[] { "LoadCell2Unit", "LOADCELL2UNIT" };
            aliases["DecimalsPosition"] = new string[] { "NumDecimalsQuota", "NUMDECIMALIQUOTA" };
            aliases["UnitPosition"] = new string[] { "UnitQuota", "UMQUOTA" };
            aliases["DecimalsProbe"] = new string[] { "NumDecimalsSuppl", "NUMDECIMALISUPPL" };
            aliases["UnitProbe"] = new string[] { "UnitSuppl", "UMSUPPL" };
            aliases["CycleCounter"] = new string[] { "CONTACOLPI" };
            aliases["JobNumber"] = new string[] { "NUMEROLAVORO" };
            aliases["MaskLoadCellsOff"] = new string[] { "MASKCELLEOFF" };
            aliases["TurnOffRedOnReset"] = new string[] { "opstL_SPEGNI_ROSSO" };
            aliases["EnablePotentiometer"] = new string[] { "opstH_POTENZ" };
            aliases["NoRepositionWithPhases"] = new string[] { "opstL_QSTART_OLD" };
            aliases["StartAcquisitionOnContact"] = new string[] { "opstU_REAZGO" };
            aliases["DisableRejectReset"] = new string[] { "opstL_DIS_KRESET", "opstL_DISRESET" };
            aliases["ExternalStop"] = new string[] { "opstL_STOPEXT" };
            aliases["TestSupervisorConnection"] = new string[] { "PlcAlwaysActive", "opstL_PLCSEMPRE", "opz_PLCSEMPRE" };
            aliases["TestPCCommunication"] = new string[] { "opstL_PCSEMPRE", "opstL_TESTCOMMPC" };
            aliases["MoveToRestBeforeStart"] = new string[] { "opstL_ALWAYS_REST" };
            aliases["PressTypeMOP"] = new string[] { "opstL_MOP" };
            aliases["ManualPress"] = new string[] { "opstL_PREMANU" };
            aliases["NoRejectWithoutForce"] = new string[] { "opstH_NOFONOPEZ" };
            aliases["AutoSavingEnabledByDefault"] = new string[] { "opstH_SALVA_DFLT" };
            aliases["SaveEachPhase"] = new string[] { "opstH_SALVAogniFASE" };
            aliases["ForceSetPoint"] = new string[] { "opstH_SETPOINTFORZA" };
            aliases["InvertPositions"] = new string[] { "opstH_INVERTIQUOTE" };
            aliases["UseRelativePosByDefault"] = new string[] { "opstH_QUOTEREL_DFLT" };
            aliases["SupplAnalog"] = new string[] { "sesuANALOGICO" };
            aliases["AdcForJoystickOrPressure"] = new string[] { "opzsup_JOYSTICK" };
            aliases["HideMeasuredValues"] = new string[] { "prefNOSHOWVAL", "prefL_NOSHOWVAL" };
            aliases["OverlayCurves"] = new string[] { "prefSOVRAP", "prefL_SOVRAP" };
            aliases["EnableLight"] = new string[] { "opz_LUCE_AREA", "prefL_LUCE" };
            aliases["ShowIOStatus"] = new string[] { "prefL_INOUT" };
            aliases["JogRequiresPassword"] = new string[] { "opstU_JOGCONPW", "prefL_JOGCONPW" };
            aliases["ReservedJobsEnabled"] = new string[] { "opstU_LAVRISERVATI", "prefL_LAVRISERVATI" };

            aliases["HorizontalMounting"] = new string[] { "opzmot_FRECCESXDX", "optPE_OPT_ARROW_LR" };
            aliases["InvertJogDirection"] = new string[] { "opzmot_FRECCEINV" };
            aliases["NoThermalSensor"] = new string[] { "opzmot_NOTERMO", "optPE_OPT_NOTEMP" };
            aliases["EncoderDivisor91"] = new string[] { "opzmot_ENCO100" };
            aliases["EncoderDivisor189"] = new string[] { "opzmot_ENCO70" };
            aliases["EncoderDivisor32"] = new string[] { "opzmot_ENCOSKF22" };

            aliases["HoldBrake"] = new string[] { "opzst_TIENIFRENO" };
            aliases["SwapCharFieldbus"] = new string[] { "opzst_SWAP_CHAR_FB" };
            aliases["SwapWordFieldbus"] = new string[] { "opstU_SWAPWORD_FB", "opzst_SWAP_WORD_FB" };
            aliases["ManualReturn"] = new string[] { "opzst_RITORNO_DA_INPUT" };
            aliases["NoWaitForReturn"] = new string[] { "opstU_NOWAITRETURN" };
            aliases["AutoReset"] = new string[] { "opzst_AUTO_RIARMO" };
            aliases["UseEncoder"] = new string[] { "opzst_ENCODER" };
            aliases["ResetUnlocksPiece"] = new string[] { "opzst_RESET_SBLOCCA_PZ" };

            aliases["Hide_RelativePositions"] = new string[] { "ophide_QUOTEREL" };
            aliases["Hide_PhaseType"] = new string[] { "ophide_TIPOFASE" };
            aliases["Hide_RestPosition"] = new string[] { "ophide_QUOTARIPOSO" };
            aliases["Hide_VerySlowOps"] = new string[] { "ophide_OPLENTE" };
            aliases["Hide_ExecuteImmediately"] = new string[] { "ophide_ESEGUISUBITO" };
            aliases["Hide_Repetitions"] = new string[] { "ophide_RIPETIZIONI" };
            aliases["Hide_IgnoreEnabling"] = new string[] { "ophide_IGNORAABILIT" };
            aliases["Hide_WorkStrokeRepetition"] = new string[] { "ophide_RIPCORSALAVORO" };
            aliases["Hide_AskPieceCode"] = new string[] { "ophide_ASKCODICEPEZZO" };
            aliases["Hide_AskKOConfirmation"] = new string[] { "ophide_ASKFINEPEZZO" };
            aliases["Hide_AutoVerification"] = new string[] { "ophide_AUTOVERIFICA" };
            aliases["Hide_OrderManagement"] = new string[] { "ophide_COMMESSA" };
            aliases["Hide_ObsoletePhaseTypes"] = new string[] { "hideH_TIPIFASI_OBSOLETE" };
            aliases["Hide_ReleaseCurve"] = new string[] { "ophide_CURVARILASCIO" };
            aliases["Hide_IgnoreBasket"] = new string[] { "ophide_IGNORACESTO" };
            aliases["Hide_OperatorManagement"] = new string[] { "hideH_GEST_OPERATORE" };
            aliases["Hide_PhaseManagement"] = new string[] { "hideU_GESTIONEFASI" };
            aliases["Hide_TestPCCommunication"] = new string[] { "ophide_IGNORACOMMPC" };
            aliases["Hide_ToolWeight"] = new string[] { "ophide_TOOL_WEIGHT" };
            aliases["Hide_FeedbackForce"] = new string[] { "ophide_CLOSED_LOOP_JOB" };
            aliases["Hide_Prestop"] = new string[] { "ophide_PRESTOP" };
            aliases["Hide_PieceCounter"] = new string[] { "ophide_COUNTERS" };
            aliases["MaintenancePosition"] = new string[] { "optPE_MANUT_POS" };
            aliases["MaxSpeed"] = new string[] { "optPE_MAX_SPEED" };
            aliases["MaxForce"] = new string[] { "optPE_MAX_FORCE" };
            aliases["MaxStroke"] = new string[] { "optPE_MAX_STROKE" };
            aliases["MaxCurrent"] = new string[] { "optPE_MAX_CURRENT" };
            aliases["AutoAcceleration"] = new string[] { "optPE_AUTO_ACCEL", "optPE_ACCEL" };
            aliases["AutoDeceleration"] = new string[] { "optPE_AUTO_DECEL", "optPE_DECEL" };
            aliases["TouchForceThreshold"] = new string[] { "optPE_TOUCH_FORCE", "optPE_CONTACT_FORCE" };
            aliases["TouchSpeed"] = new string[] { "optPE_TOUCH_SPEED" };
            aliases["ForceFeedbackGain"] = new string[] { "optPE_LOOP_FORCE" };
            aliases["PositionFeedbackGain"] = new string[] { "optPE_LOOP_POSITION" };
            aliases["JogFastSpeed"] = new string[] { "optPE_JOG_FAST" };
            aliases["JogSlowSpeed"] = new string[] { "optPE_JOG_SLOW" };
            aliases["CollisionDetectionForce"] = new string[] { "optPE_COLLISION_FORCE" };
            aliases["ToolsConfiguration"] = new string[] { "TOOLS_CONFIG" };
            aliases["MaxSelectableJobs"] = new string[] { "NUMLAVORISEL" };
            aliases["IndexStartOrderInCode"] = new string[] { "INDEX_START_ORDER_INCODE" };
            aliases["LengthNameOrderInCode"] = new string[] { "LEN_NAME_ORDER_INCODE" };
            aliases["OptSetPoint1"] = new string[] { "OPT_SETPOINT1" };
            aliases["OptSetPoint2"] = new string[] { "OPT_SETPOINT2" };
            aliases["OptSetPoint3"] = new string[] { "OPT_SETPOINT3" };
            aliases["OptSetPoint4"] = new string[] { "OPT_SETPOINT4" };
            aliases["SelectJobByIndex"] = new string[] { "opselSELLAVEXT" };
            aliases["IndexStartsAtZero"] = new string[] { "opselBASEZERO" };
            aliases["SelectJobWithBarcode"] = new string[] { "opSELJOB_BARCODE" };
            aliases["SelectJobWithToolA"] = new string[] { "opSELJOB_TOOLA" };
            aliases["SelectJobWithToolB"] = new string[] { "opSELJOB_TOOLB" };
            aliases["SelectJobWithToolC"] = new string[] { "opSELJOB_TOOLC" };
            aliases["RequireJobCodeScan"] = new string[] { "opselALWAYS_CODLAV" };
            aliases["TimeFormat"] = new string[] { "FORMATO_ORA" };
            aliases["NoAutoPhases"] = new string[] { "opselSELFASEEXT", "oplaSELFASEEXT" };
            aliases["IgnorePhaseKo"] = new string[] { "opz_IGNORA_FASE_KO" };
            aliases["RetryPhase"] = new string[] { "opz_RIPETIFASE" };
            aliases["InternalLoadCell1"] = new string[] { "opz_CELLA1INTERNA" };
            aliases["LowForceLoadCell"] = new string[] { "opfaCELLALOWFORCE" };
            aliases["AutoLoadCellSelection"] = new string[] { "opz_AUTOSELCELLA" };
            aliases["AvOptionsV1"] = new string[] { "AV_OPTIONS" };
            aliases["AvOptionsV2"] = new string[] { "AV_OPTIONS_V2" };
            aliases["SelfTestSamples"] = new string[] { "AV_CAMPIONI" };
            aliases["DeformCoefLF"] = new string[] { "COEF_DEFOR_LF" };
            aliases["DeformTrigLF"] = new string[] { "TRIG_DEFOR_LF" };
            aliases["DeformCoef"] = new string[] { "COEF_DEFOR_HF" };
            aliases["SupplFilter"] = new string[] { "SUPPL_FILTER" };
            aliases["FzeroDefault"] = new string[] { "FZERO_DEFAULT" };
            aliases["CalTouchXMin"] = new string[] { "CAL_TOUCH_XMIN" };
            aliases["CalTouchXMax"] = new string[] { "CAL_TOUCH_XMAX" };
            aliases["CalTouchYMin"] = new string[] { "CAL_TOUCH_YMIN" };
            aliases["CalTouchYMax"] = new string[] { "CAL_TOUCH_YMAX" };
            aliases["ToolLife"] = new string[] { "VITAUTENSILE" };
            aliases["MaintenanceLife"] = new string[] { "VITATARATURA" };
            aliases["ToolCounter"] = new string[] { "COLPIUTENSILE" };
            aliases["MaintenanceCounter"] = new string[] { "COLPITARATURA" };
            aliases["DelaySuppl"] = new string[] { "RITARDOSUPPL" };
            aliases["SelfTestInterval"] = new string[] { "AV_INTERVALLO" };
            aliases["GainPosition"] = new string[] { "GainQuota", "GAINQUOTA" };
            aliases["OffsetPosition"] = new string[] { "OffsetQuota", "OFFSETQUOTA" };
            aliases["GainLoadCell1"] = new string[] { "GAINCELLA1" };
            aliases["OffsetLoadCell1"] = new string[] { "OFFSETCELLA1" };
            aliases["GainLoadCell2"] = new string[] { "GAINCELLA2" };
            aliases["OffsetLoadCell2"] = new string[] { "OFFSETCELLA2" };
            aliases["GainLoadCell3"] = new string[] { "GAINCELLA3" };
            aliases["OffsetLoadCell3"] = new string[] { "OFFSETCELLA3" };
            aliases["GainLoadCell4"] = new string[] { "GAINCELLA4" };
            aliases["OffsetLoadCell4"] = new string[] { "OFFSETCELLA4" };
            aliases["GainLoadCell5"] = new string[] { "GAINCELLA5" };
            aliases["OffsetLoadCell5"] = new string[] { "OFFSETCELLA5" };
            aliases["GainLoadCell6"] = new string[] { "GAINCELLA6" };
            aliases["OffsetLoadCell6"] = new string[] { "OFFSETCELLA6" };
            aliases["GainSuppl"] = new string[] { "GAINSUPPL" };
            aliases["OffsetSuppl"] = new string[] { "OFFSETSUPPL" };
            aliases["ToolAName"] = new string[] { "TOOL_A_NAME" };
            aliases["ToolBName"] = new string[] { "TOOL_B_NAME" };
            aliases["ToolCName"] = new string[] { "TOOL_C_NAME" };
            aliases["Box1Name"] = new string[] { "BOX_1_NAME" };
            aliases["Box2Name"] = new string[] { "BOX_2_NAME" };
            aliases["Box3Name"] = new string[] { "BOX_3_NAME" };
            aliases["Box4Name"] = new string[] { "BOX_4_NAME" };
            aliases["Box5Name"] = new string[] { "BOX_5_NAME" };
            aliases["Box6Name"] = new string[] { "BOX_6_NAME" };
            aliases["Box7Name"] = new string[] { "BOX_7_NAME" };
            aliases["Box8Name"] = new string[] { "BOX_8_NAME" };
            aliases["EnableName1"] = new string[] { "NOMEENABLE1" };
            aliases["EnableName2"] = new string[] { "NOMEENABLE2" };
            aliases["EnableName3"] = new string[] { "NOMEENABLE3" };
            aliases["SetPointName1"] = new string[] { "NOMESETPOINT1" };
            aliases["SetPointName2"] = new string[] { "NOMESETPOINT2" };
            aliases["SetPointName3"] = new string[] { "NOMESETPOINT3" };
            aliases["SetPointName4"] = new string[] { "NOMESETPOINT4" };
            aliases["NumUsers"] = new string[] { "NUTENTI" };

            // Loop-built aliases pair TypeIn i with TYPE_IN i and TypeOut i with TYPE_OUT i for i
            // from 0 to 15. They use the same prefix constants as the registration loops, so
            // changing a prefix keeps both places consistent.
            for (int i = 0; i <= 15; i++)
            {
                string nomeBase = $"{NomeBaseTipoInput}{i}";
                string nomeVecchio = $"TYPE_IN{i}";
                aliases[nomeBase] = new string[] { nomeVecchio };
            }

            for (int i = 0; i <= 15; i++)
            {
                string nomeBase = $"{NomeBaseTipoOutput}{i}";
                string nomeVecchio = $"TYPE_OUT{i}";
                aliases[nomeBase] = new string[] { nomeVecchio };
            }

            return aliases;
        }

        /// <summary>
        /// Values stored in the one-byte DAC mode fields at 86 and 93. A stored byte outside 0 to 3
        /// has no named member.
        /// </summary>
        public enum DACMode
        {
            None = 0,
            ForPneumoHydraulic = 1,
            PneumaticPressureRegulator = 2,
            PercentageSignal = 3
        }
    }
}
