/*
 * Holds one press-recipe phase as a ParameterCollection whose named entries are either filled from
 * a key/value settings section or laid out at fixed byte offsets over the controller's phase
 * buffer. The firmware-driven constructor registers each entry with its offset, bit or scale
 * factor. It walks a running address through optional blocks chosen by firmware Extensions, press
 * type and checkpoint size, then sets the minimum buffer size and parses the bytes if any were
 * given. The typed properties and the checkpoint and band accessors all read and write through
 * that collection, by name or by computed address, so a layout must be registered before they are
 * used. A separate name-to-object dictionary backs the IPhase indexers and is not tied to the
 * buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ParameterModel;


namespace PressDataModel
{
    /// <summary>
    /// Phase of a press recipe, whose parameters are mapped onto the phase's byte buffer.
    /// </summary>
    public class PressRightPhase : IPhase
    {
        #region Fields

        // Metadata about the firmware
        private PressRightFirmwareInfo FirmwareInfo;

        /// <summary>
        /// Base names that are joined with a 1-based checkpoint number, so CheckPointValueB plus 3
        /// gives "CheckPointValueB3". The constructor registers entries under these composed names
        /// and the accessors rebuild them the same way, so both sides must keep the same base
        /// strings.
        /// </summary>
        public const string NomeBaseCheckPoint = "CheckPoint";
        public const string NomeBaseCheckPointType = "CheckPointType";
        public const string NomeBaseCheckPointValueA = "CheckPointValueA";
        public const string NomeBaseCheckPointValueB = "CheckPointValueB";
        public const string NomeBaseCheckPointValueC = "CheckPointValueC";
        public const string NomeBaseCheckPointValueD = "CheckPointValueD";

        /// <summary>
        /// Names of the single leading byte of each limit band. The band accessors take the address
        /// of this byte as their base and step over it to reach the 15 X/Y points.
        /// </summary>
        public const string NomeBasePuntiBordoInf = "PuntiInf";
        public const string NomeBasePuntiBordoSup = "PuntiSup";
        /// <summary>
        /// The job and this phase's zero-based position in it. Enabled1 tests bit PhaseIndexInJob
        /// of the job's EnabledPhases mask on every read.
        /// </summary>
        private PressRightJob JobReference;
        private int PhaseIndexInJob;



        #endregion

        #region Properties - Common

        /// <summary>
        /// Collection of all parameters in the phase
        /// </summary>
        public ParameterCollection Parameters { get; }

        /// <summary>
        /// Stored as a string at offset 0 of the buffer and limited to the firmware's
        /// MaxLenPhaseName. When built from firmware info it is converted with that firmware's
        /// DecodeString and EncodeString functions.
        /// </summary>
        public string PhaseName
        {
            get => Parameters.GetString("PhaseName");
            set => Parameters.SetValue("PhaseName", value);
        }


        #endregion

        #region Properties - Common to ALL PRESS TYPES (Right, new Left)

        /// <summary>
        /// Computed live from the job. For PhaseIndexInJob 2 and EnabledPhases 0b0101, the mask 1
        /// &lt;&lt; 2 = 4 hits a set bit, so the result is true; unlike Enabled, it reflects later
        /// changes to the mask.
        /// </summary>
        public bool Enabled1 => ( JobReference.EnabledPhases & (1 << PhaseIndexInJob) ) != 0;

        /// <summary>
        /// The firmware constructor registers this as a constant taken from the job's enabled mask
        /// at construction time, so it does not follow later changes to that mask.
        /// </summary>
        public bool Enabled
        {
            get => Parameters.GetBoolean("Enabled");
            set => Parameters.SetValue("Enabled", value);
        }


        /// <summary>
        /// Scaled getters return the raw buffer word converted with the factor given at
        /// registration, here the position scale k2. Forces use k1, auxiliary values k3, speeds k4
        /// and delays k5.
        /// </summary>
        public double XAxisMin
        {
            get => Parameters.GetScaledValue("XAxisMin");
            set => Parameters.SetValue("XAxisMin", value);
        }
        public double StopForce
        {
            get => Parameters.GetScaledValue("StopForce");
            set => Parameters.SetValue("StopForce", value);
        }
        public double PeakForceMin
        {
            get => Parameters.GetScaledValue("PeakForceMin");
            set => Parameters.SetValue("PeakForceMin", value);
        }
        public double PeakForceMax
        {
            get => Parameters.GetScaledValue("PeakForceMax");
            set => Parameters.SetValue("PeakForceMax", value);
        }
        public double ContactTriggerForce
        {
            get => Parameters.GetScaledValue("ContactTriggerForce");
            set => Parameters.SetValue("ContactTriggerForce", value);
        }
        public double StopPosition
        {
            get => Parameters.GetScaledValue("StopPosition");
            set => Parameters.SetValue("StopPosition", value);
        }
        /// <summary>
        /// Each limit pair is stored as two adjacent words with min first: 28/30 for the reached
        /// position and 32/34 for the contact position.
        /// </summary>
        public double ReachedPositionLimitMin
        {
            get => Parameters.GetScaledValue("ReachedPositionLimitMin");
            set => Parameters.SetValue("ReachedPositionLimitMin", value);
        }
        public double ReachedPositionLimitMax
        {
            get => Parameters.GetScaledValue("ReachedPositionLimitMax");
            set => Parameters.SetValue("ReachedPositionLimitMax", value);
        }
        public double ContactPositionLimitMin
        {
            get => Parameters.GetScaledValue("ContactPositionLimitMin");
            set => Parameters.SetValue("ContactPositionLimitMin", value);
        }
        public double ContactPositionLimitMax
        {
            get => Parameters.GetScaledValue("ContactPositionLimitMax");
            set => Parameters.SetValue("ContactPositionLimitMax", value);
        }
        public double StartDelay
        {
            get => Parameters.GetScaledValue("StartDelay");
            set => Parameters.SetValue("StartDelay", value);
        }
        /// <summary>
        /// Registered as plain unscaled words at offsets 38 and 40, so these values are raw
        /// controller units.
        /// </summary>
        public ushort SpeedLimitMin
        {
            get => Parameters.GetUInt16("SpeedLimitMin");
            set => Parameters.SetValue("SpeedLimitMin", value);
        }
        public ushort SpeedLimitMax
        {
            get => Parameters.GetUInt16("SpeedLimitMax");
            set => Parameters.SetValue("SpeedLimitMax", value);
        }
        public double AuxiliaryStopValue
        {
            get => Parameters.GetScaledValue("AuxiliaryStopValue");
            set => Parameters.SetValue("AuxiliaryStopValue", value);
        }
        public double AuxiliaryLimitMin
        {
            get => Parameters.GetScaledValue("AuxiliaryLimitMin");
            set => Parameters.SetValue("AuxiliaryLimitMin", value);
        }
        public double AuxiliaryLimitMax
        {
            get => Parameters.GetScaledValue("AuxiliaryLimitMax");
            set => Parameters.SetValue("AuxiliaryLimitMax", value);
        }
        /// <summary>
        /// Test1Position and EndMaskPosition exist only for firmware Extensions below 0x4F. From
        /// 0x4F on, bytes 48 to 51 hold the option flags and Test1Options instead.
        /// </summary>
        public double Test1Position
        {
            get => Parameters.GetScaledValue("Test1Position");
            set => Parameters.SetValue("Test1Position", value);
        }
        public double EndMaskPosition
        {
            get => Parameters.GetScaledValue("EndMaskPosition");
            set => Parameters.SetValue("EndMaskPosition", value);
        }


        /// <summary>
        /// after reaching a forward position, set the reference to the current actual position before approaching a target position on return
        /// </summary>
        public bool RelativeOnTouch
        {
            get => Parameters.GetBoolean("RelativeOnTouch");
            set => Parameters.SetValue("RelativeOnTouch", value);
        }

        /// <summary>
        /// Registered only for non-electric presses, at bit 1 of byte 13 or of byte 48 depending on
        /// the firmware.
        /// </summary>
        public bool InTraction
        {
            get => Parameters.GetBoolean("InTraction");
            set => Parameters.SetValue("InTraction", value);
        }

        public bool VacuumOnForward
        {
            get => Parameters.GetBoolean("VacuumOnForward");
            set => Parameters.SetValue("VacuumOnForward", value);
        }

        public bool ProbeCurve
        {
            get => Parameters.GetBoolean("ProbeCurve");
            set => Parameters.SetValue("ProbeCurve", value);
        }

        /// <summary>
        /// Below Extensions 0x4F this bit exists only for electric presses. From 0x4F it is
        /// registered for both press types, at byte 48 bit 4.
        /// </summary>
        public bool PhaseOptionNoWait
        {
            get => Parameters.GetBoolean("PhaseOptionNoWait");
            set => Parameters.SetValue("PhaseOptionNoWait", value);
        }

        public bool NoEnable1
        {
            get => Parameters.GetBoolean("NoEnable1");
            set => Parameters.SetValue("NoEnable1", value);
        }

        public bool NoEnable2
        {
            get => Parameters.GetBoolean("NoEnable2");
            set => Parameters.SetValue("NoEnable2", value);
        }

        public bool NoEnable3
        {
            get => Parameters.GetBoolean("NoEnable3");
            set => Parameters.SetValue("NoEnable3", value);
        }

        /// <summary>
        /// LowSpeedWorking through DoNotSave share byte 49, and VacuumOnReturn and
        /// VacuumEndOnPosition share byte 50. All of them exist only from Extensions 0x4F.
        /// </summary>
        public bool LowSpeedWorking
        {
            get => Parameters.GetBoolean("LowSpeedWorking");
            set => Parameters.SetValue("LowSpeedWorking", value);
        }

        public bool LowSpeedAcquiring
        {
            get => Parameters.GetBoolean("LowSpeedAcquiring");
            set => Parameters.SetValue("LowSpeedAcquiring", value);
        }

        public bool LowForce
        {
            get => Parameters.GetBoolean("LowForce");
            set => Parameters.SetValue("LowForce", value);
        }

        public bool WithReturn
        {
            get => Parameters.GetBoolean("WithReturn");
            set => Parameters.SetValue("WithReturn", value);
        }


        public bool RelativeToEnd
        {
            get => Parameters.GetBoolean("RelativeToEnd");
            set => Parameters.SetValue("RelativeToEnd", value);
        }


        public bool DoNotSave
        {
            get => Parameters.GetBoolean("DoNotSave");
            set => Parameters.SetValue("DoNotSave", value);
        }


        public bool VacuumOnReturn
        {
            get => Parameters.GetBoolean("VacuumOnReturn");
            set => Parameters.SetValue("VacuumOnReturn", value);
        }

        public bool VacuumEndOnPosition
        {
            get => Parameters.GetBoolean("VacuumEndOnPosition");
            set => Parameters.SetValue("VacuumEndOnPosition", value);
        }


        public double StopDelay
        {
            get => Parameters.GetScaledValue("StopDelay");
            set => Parameters.SetValue("StopDelay", value);
        }

        /// <summary>
        /// NumberOfRepeats, Test2Options and Test3Options are single bytes at 66, 67 and 68. They
        /// are the last fixed offsets before the variable part of the layout begins at 69.
        /// </summary>
        public byte NumberOfRepeats
        {
            get => Parameters.GetUInt8("NumberOfRepeats");
            set => Parameters.SetValue("NumberOfRepeats", value);
        }
        public byte Test1Options
        {
            get => Parameters.GetUInt8("Test1Options");
            set => Parameters.SetValue("Test1Options", value);
        }
        public byte Test2Options
        {
            get => Parameters.GetUInt8("Test2Options");
            set => Parameters.SetValue("Test2Options", value);
        }

        public byte Test3Options
        {
            get => Parameters.GetUInt8("Test3Options");
            set => Parameters.SetValue("Test3Options", value);
        }


        /// <summary>
        /// XAxisMax through ForceFeedbackGain are registered only from Extensions 0x46, inside the
        /// 12-byte block present from 0x3E. XAxisMax uses the position scale, while YAxisMax and
        /// ToolWeight use the force scale.
        /// </summary>
        public double XAxisMax
        {
            get => Parameters.GetScaledValue("XAxisMax");
            set => Parameters.SetValue("XAxisMax", value);
        }
        public double YAxisMax
        {
            get => Parameters.GetScaledValue("YAxisMax");
            set => Parameters.SetValue("YAxisMax", value);
        }

        public double ToolWeight
        {
            get => Parameters.GetScaledValue("ToolWeight");
            set => Parameters.SetValue("ToolWeight", value);
        }

        public byte ToolNumber1
        {
            get => Parameters.GetUInt8("ToolNumber1");
            set => Parameters.SetValue("ToolNumber1", value);
        }
        public byte ToolNumber2
        {
            get => Parameters.GetUInt8("ToolNumber2");
            set => Parameters.SetValue("ToolNumber2", value);
        }
        public byte ToolNumber3
        {
            get => Parameters.GetUInt8("ToolNumber3");
            set => Parameters.SetValue("ToolNumber3", value);
        }
        public byte ChannelsOff
        {
            get => Parameters.GetUInt8("ChannelsOff");
            set => Parameters.SetValue("ChannelsOff", value);
        }

        public double ForceFeedbackGain
        {
            get => Parameters.GetScaledValue("ForceFeedbackGain");
            set => Parameters.SetValue("ForceFeedbackGain", value);
        }

       
        /// <summary>
        /// One byte directly after the 12-byte block, or at 69 when that block is absent. It is
        /// present from Extensions 0x4A.
        /// </summary>
        public byte PickToLightBox
        {
            get => Parameters.GetUInt8("PickToLightBox");
            set => Parameters.SetValue("PickToLightBox", value);
        }

        /// <summary>
        /// Registered only for electric presses, in the first four bytes of the 20-byte press-type
        /// block.
        /// </summary>
        public double RestPosition
        {
            get => Parameters.GetScaledValue("RestPosition");
            set => Parameters.SetValue("RestPosition", value);
        }
        public double ApproachPosition
        {
            get => Parameters.GetScaledValue("ApproachPosition");
            set => Parameters.SetValue("ApproachPosition", value);
        }

        /// <summary>
        /// Stored as one byte and cast to PhaseTypes. A byte with no matching enum member still
        /// converts, yielding an unnamed PhaseTypes value.
        /// </summary>
        public PhaseTypes PhaseType
        {
            get => (PhaseTypes)Parameters.GetUInt8("PhaseType");
            set => Parameters.SetValue("PhaseType", (byte)value);
        }

        /// <summary>
        /// A composite value registered under "CheckPoint1" by CheckPointParamV1 or
        /// CheckPointParamV2. The same bytes are also reachable through the separate type and A to
        /// D entries.
        /// </summary>
        public CheckPointData CheckPoint1
        {
            get => Parameters.Get<CheckPointData>("CheckPoint1");
            set => Parameters.SetValue("CheckPoint1", value);
        }

        /// <summary>
        /// Each reject option is a RejectedOptions entry at offset 54, told apart from the others
        /// by a bit number from 4 to 23. NameOfReject maps a RejectedType onto these property
        /// names.
        /// </summary>
        public RejectedOptions OptionsRejectedForceHigh
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedForceHigh");
            set => Parameters.SetValue("OptionsRejectedForceHigh", value);
        }
        public RejectedOptions OptionsRejectedPositionLow
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedPositionLow");
            set => Parameters.SetValue("OptionsRejectedPositionLow", value);
        }
        public RejectedOptions OptionsRejectedPositionHigh
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedPositionHigh");
            set => Parameters.SetValue("OptionsRejectedPositionHigh", value);
        }
        public RejectedOptions OptionsRejectedForceLow
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedForceLow");
            set => Parameters.SetValue("OptionsRejectedForceLow", value);
        }
        public RejectedOptions OptionsRejectedUpperLimit
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedUpperLimit");
            set => Parameters.SetValue("OptionsRejectedUpperLimit", value);
        }
        public RejectedOptions OptionsRejectedLowerLimit
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedLowerLimit");
            set => Parameters.SetValue("OptionsRejectedLowerLimit", value);
        }
        public RejectedOptions OptionsRejectedUserStop
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedUserStop");
            set => Parameters.SetValue("OptionsRejectedUserStop", value);
        }
        public RejectedOptions OptionsRejectedAborted
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedAborted");
            set => Parameters.SetValue("OptionsRejectedAborted", value);
        }
        public RejectedOptions OptionsRejectedTimeout
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedTimeout");
            set => Parameters.SetValue("OptionsRejectedTimeout", value);
        }
        public RejectedOptions OptionsRejectedAuxiliaryHigh
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedAuxiliaryHigh");
            set => Parameters.SetValue("OptionsRejectedAuxiliaryHigh", value);
        }
        public RejectedOptions OptionsRejectedAuxiliaryLow
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedAuxiliaryLow");
            set => Parameters.SetValue("OptionsRejectedAuxiliaryLow", value);
        }
        public RejectedOptions OptionsRejectedTestSignal1
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedTestSignal1");
            set => Parameters.SetValue("OptionsRejectedTestSignal1", value);
        }
        public RejectedOptions OptionsRejectedTestSignal2
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedTestSignal2");
            set => Parameters.SetValue("OptionsRejectedTestSignal2", value);
        }
        public RejectedOptions OptionsRejectedTestSignal3
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedTestSignal3");
            set => Parameters.SetValue("OptionsRejectedTestSignal3", value);
        }
        public RejectedOptions OptionsRejectedSpeedHigh
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedSpeedHigh");
            set => Parameters.SetValue("OptionsRejectedSpeedHigh", value);
        }
        public RejectedOptions OptionsRejectedSpeedLow
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedSpeedLow");
            set => Parameters.SetValue("OptionsRejectedSpeedLow", value);
        }
        public RejectedOptions OptionsRejectedContactHigh
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedContactHigh");
            set => Parameters.SetValue("OptionsRejectedContactHigh", value);
        }
        public RejectedOptions OptionsRejectedContactLow
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedContactLow");
            set => Parameters.SetValue("OptionsRejectedContactLow", value);
        }
        public RejectedOptions OptionsRejectedCheckPointHigh
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedCheckPointHigh");
            set => Parameters.SetValue("OptionsRejectedCheckPointHigh", value);
        }
        public RejectedOptions OptionsRejectedCheckPointLow
        {
            get => Parameters.Get<RejectedOptions>("OptionsRejectedCheckPointLow");
            set => Parameters.SetValue("OptionsRejectedCheckPointLow", value);
        }
        /// <summary>
        /// Registered for both press types, at offset 6 of the press-type block. PreStopPosition
        /// sits at +10 for electric presses and at +16 otherwise.
        /// </summary>
        public double ReferencePosition
        {
            get => Parameters.GetScaledValue("ReferencePosition");
            set => Parameters.SetValue("ReferencePosition", value);
        }
        /// <summary>
        /// These speeds exist only on electric presses and use the speed scale k4.
        /// </summary>
        public double ApproachSpeed
        {
            get => Parameters.GetScaledValue("ApproachSpeed");
            set => Parameters.SetValue("ApproachSpeed", value);
        }
        public double PreStopPosition
        {
            get => Parameters.GetScaledValue("PreStopPosition");
            set => Parameters.SetValue("PreStopPosition", value);
        }
        public double ContactSpeed
        {
            get => Parameters.GetScaledValue("ContactSpeed");
            set => Parameters.SetValue("ContactSpeed", value);
        }
        public double WorkingSpeed
        {
            get => Parameters.GetScaledValue("WorkingSpeed");
            set => Parameters.SetValue("WorkingSpeed", value);
        }
        public double ReturnSpeed
        {
            get => Parameters.GetScaledValue("ReturnSpeed");
            set => Parameters.SetValue("ReturnSpeed", value);
        }
        public double PreStopSpeed
        {
            get => Parameters.GetScaledValue("PreStopSpeed");
            set => Parameters.SetValue("PreStopSpeed", value);
        }


        /// <summary>
        /// The DAC values are registered only for non-electric presses, and the DAC positions are
        /// plain unscaled words.
        /// </summary>
        public byte InitialDAC1Value
        {
            get => Parameters.GetUInt8("InitialDAC1Value");
            set => Parameters.SetValue("InitialDAC1Value", value);
        }
        public byte FinalDAC1Value
        {
            get => Parameters.GetUInt8("FinalDAC1Value");
            set => Parameters.SetValue("FinalDAC1Value", value);
        }
        public ushort PositionForDAC1
        {
            get => Parameters.GetUInt16("PositionForDAC1");
            set => Parameters.SetValue("PositionForDAC1", value);
        }
        public byte InitialDAC2Value
        {
            get => Parameters.GetUInt8("InitialDAC2Value");
            set => Parameters.SetValue("InitialDAC2Value", value);
        }
        public byte FinalDAC2Value
        {
            get => Parameters.GetUInt8("FinalDAC2Value");
            set => Parameters.SetValue("FinalDAC2Value", value);
        }
        public ushort PositionForDAC2
        {
            get => Parameters.GetUInt16("PositionForDAC2");
            set => Parameters.SetValue("PositionForDAC2", value);
        }


        public ushort LowSpeedPosition
        {
            get => Parameters.GetUInt16("LowSpeedPosition");
            set => Parameters.SetValue("LowSpeedPosition", value);
        }

        /// <summary>
        /// Present only for non-electric presses with Extensions 0x51 or later, at the last byte
        /// (+19) of the press-type block.
        /// </summary>
        public byte LowSpeedDelay
        {
            get => Parameters.GetUInt8("LowSpeedDelay");
            set => Parameters.SetValue("LowSpeedDelay", value);
        }

        /// <summary>
        /// The four set points are consecutive unscaled words. They are registered from Extensions
        /// 0x4E and placed directly after the press-type block.
        /// </summary>
        public ushort SetPoint1
        {
            get => Parameters.GetUInt16("SetPoint1");
            set => Parameters.SetValue("SetPoint1", value);
        }

        public ushort SetPoint2
        {
            get => Parameters.GetUInt16("SetPoint2");
            set => Parameters.SetValue("SetPoint2", value);
        }

        public ushort SetPoint3
        {
            get => Parameters.GetUInt16("SetPoint3");
            set => Parameters.SetValue("SetPoint3", value);
        }

        public ushort SetPoint4
        {
            get => Parameters.GetUInt16("SetPoint4");
            set => Parameters.SetValue("SetPoint4", value);
        }

        /// <summary>
        /// Fixed at 5. The number of checkpoint entries actually registered is set by
        /// FirmwareInfo.MaxNumCheckPoint in the constructor.
        /// </summary>
        public int CheckPointCount => 5;

        #region Checkpoint properties

        /// <summary>
        /// Reads the checkpoint 'type'.
        /// </summary>
        /// <param name="index">It varies between [0, CheckPointCount[</param>
        /// <returns></returns>
        public int GetCheckPointType(int index)
        {
            // Index 0 gives "CheckPointType1", so the zero-based index maps onto the 1-based names
            // registered by the constructor.
            string nomeParam = NomeBaseCheckPointType + ( index + 1 ).ToString();
            return Parameters.GetUInt16(nomeParam);
        }

        /// <summary>
        /// Writes the checkpoint 'type'.
        /// </summary>
        /// <param name="index">It varies between [0, CheckPointCount[</param>
        public void SetCheckPointType(int index, byte val)
        {
            // Writes by name, so the value lands at whichever byte the firmware layout assigned to
            // this checkpoint's type.
            string nomeParam = NomeBaseCheckPointType + (  index + 1 ).ToString();
            Parameters.SetValue(nomeParam, val);
        }

        public ushort GetCheckPointValueA(int index)
        {
            // Value A of checkpoint index+1. Under the 9-byte layout it follows the type byte;
            // under the 7-byte layout it is the checkpoint's first word.
            string nomeParam = NomeBaseCheckPointValueA + ( index + 1 ).ToString();
            return Parameters.GetUInt16(nomeParam);
        }
        public void SetCheckPointValueA(int index, ushort val)
        {
            string nomeParam = NomeBaseCheckPointValueA + (  index + 1 ).ToString();
            Parameters.SetValue(nomeParam, val);
        }
        /// <summary>
        /// B, C and D follow A in consecutive words.
        /// </summary>
        public ushort GetCheckPointValueB(int index)
        {
            string nomeParam = NomeBaseCheckPointValueB + ( index + 1 ).ToString();
            return Parameters.GetUInt16(nomeParam);
        }
        public void SetCheckPointValueB(int index, ushort val)
        {
            string nomeParam = NomeBaseCheckPointValueB + (  index + 1 ).ToString();
            Parameters.SetValue(nomeParam, val);
        }
        public ushort GetCheckPointValueC(int index)
        {
            string nomeParam = NomeBaseCheckPointValueC + ( index + 1 ).ToString();
            return Parameters.GetUInt16(nomeParam);
        }
        public void SetCheckPointValueC(int index, ushort val)
        {
            string nomeParam = NomeBaseCheckPointValueC + ( index + 1 ).ToString();
            Parameters.SetValue(nomeParam, val);
        }
        /// <summary>
        /// D entries are registered only by the 9-byte checkpoint layout, since the 7-byte layout
        /// stops at C before its type byte.
        /// </summary>
        public ushort GetCheckPointValueD(int index)
        {
            string nomeParam = NomeBaseCheckPointValueD + (  index + 1 ).ToString();
            return Parameters.GetUInt16(nomeParam);
        }
        public void SetCheckPointValueD(int index, ushort val)
        {
            string nomeParam = NomeBaseCheckPointValueD + (  index + 1 ).ToString();
            Parameters.SetValue(nomeParam, val);
        }

        #endregion

        #region Band

        /// <summary>
        /// Starts at 1, after the leading byte of the band block.
        /// Span 4
        /// </summary>
        public ushort GetBandInfX(int index)
        {
            // Each band point takes 4 bytes, an X word then a Y word, after the one leading byte.
            // Index 2 gives 1 + 8 = 9 bytes past PuntiInf's address, and the constructor reserves
            // room for 15 points, indexes 0 to 14.
            int relativeAddress = 1 + index * 4;
            int absoluteAddress = Parameters.GetAddress(NomeBasePuntiBordoInf) + relativeAddress;

            // Reads by raw address rather than by named entry, so the result depends only on the
            // base address registered for PuntiInf.
            return Parameters.GetUInt16AtAddress(absoluteAddress);
        }
        /// <summary>
        /// Stores value as the X word of point index in the lower band, at the same address that
        /// GetBandInfX(index) reads.
        /// </summary>
        public void SetBandInfX(int index, ushort value)
        {
            int relativeAddress = 1 + index * 4;
            int absoluteAddress = Parameters.GetAddress(NomeBasePuntiBordoInf) + relativeAddress;

            Parameters.SetUInt16AtAddress(absoluteAddress, value);
        }
        public ushort GetBandInfY(int index)
        {
            // Y is the second word of the point, so index 2 gives 1 + 8 + 2 = 11.
            int relativeAddress = 1 + index * 4 + 2;
            int absoluteAddress = Parameters.GetAddress(NomeBasePuntiBordoInf) + relativeAddress;

            return Parameters.GetUInt16AtAddress(absoluteAddress);
        }
        /// <summary>
        /// Stores the Y word that GetBandInfY(index) reads back.
        /// </summary>
        public void SetBandInfY(int index, ushort value)
        {
            int relativeAddress = 1 + index * 4 + 2;
            int absoluteAddress = Parameters.GetAddress(NomeBasePuntiBordoInf) + relativeAddress;

            Parameters.SetUInt16AtAddress(absoluteAddress, value);
        }
        public ushort GetBandSupX(int index)
        {
            // Uses the same arithmetic as the lower band but starts from PuntiSup, which the
            // constructor places 61 bytes after PuntiInf.
            int relativeAddress = 1 + index * 4;
            int absoluteAddress = Parameters.GetAddress(NomeBasePuntiBordoSup) + relativeAddress;

            return Parameters.GetUInt16AtAddress(absoluteAddress);
        }

        /// <summary>
        /// Stores the X word that GetBandSupX(index) reads back.
        /// </summary>
        public void SetBandSupX(int index, ushort value)
        {
            int relativeAddress = 1 + index * 4;
            int absoluteAddress = Parameters.GetAddress(NomeBasePuntiBordoSup) + relativeAddress;

            Parameters.SetUInt16AtAddress(absoluteAddress, value);
        }

        public ushort GetBandSupY(int index)
        {
            // Index 0 gives 3, the Y word of the upper band's first point.
            int relativeAddress = 1 + index * 4 + 2;
            int absoluteAddress = Parameters.GetAddress(NomeBasePuntiBordoSup) + relativeAddress;

            return Parameters.GetUInt16AtAddress(absoluteAddress);
        }

        /// <summary>
        /// Stores the Y word that GetBandSupY(index) reads back.
        /// </summary>
        public void SetBandSupY(int index, ushort value)
        {
            int relativeAddress = 1 + index * 4 + 2;
            int absoluteAddress = Parameters.GetAddress(NomeBasePuntiBordoSup) + relativeAddress;

            Parameters.SetUInt16AtAddress(absoluteAddress, value);
        }
        #endregion



        #endregion

        #region EnumTypes

        #region EnumRejected

        /// <summary>
        /// Returns the property name, which is also the parameter key registered for that reject
        /// option, so callers can use it with Parameters. Any RejectedType not listed yields null,
        /// and nameof keeps the strings in step with property renames.
        /// </summary>
        public static string NameOfReject(RejectedType tipo)
        {
            switch (tipo)
            {
                case RejectedType.fcsFMAX: return nameof(OptionsRejectedForceHigh);
                case RejectedType.fcsNOFMIN: return nameof(OptionsRejectedForceLow);
                case RejectedType.fcsBORDOINF: return nameof(OptionsRejectedLowerLimit);
                case RejectedType.fcsBORDOSUP: return nameof(OptionsRejectedUpperLimit);
                case RejectedType.fcsOPERATORE: return nameof(OptionsRejectedUserStop);
                case RejectedType.fcsESTERNO: return nameof(OptionsRejectedAborted);
                case RejectedType.fcsMEMORIA: return nameof(OptionsRejectedTimeout);
                case RejectedType.fcsSUPPHIGH: return nameof(OptionsRejectedAuxiliaryHigh);
                case RejectedType.fcsSUPPLOW: return nameof(OptionsRejectedAuxiliaryLow);
                case RejectedType.fcsCONTROLLO1: return nameof(OptionsRejectedTestSignal1);
                case RejectedType.fcsSPEEDHIGH: return nameof(OptionsRejectedSpeedHigh);
                case RejectedType.fcsSPEEDLOW: return nameof(OptionsRejectedSpeedLow);
                case RejectedType.fcsQMAX: return nameof(OptionsRejectedPositionHigh);
                case RejectedType.fcsNOQMIN: return nameof(OptionsRejectedPositionLow);
                case RejectedType.fcsQZMAX: return nameof(OptionsRejectedContactHigh);
                case RejectedType.fcsNOQZMIN: return nameof(OptionsRejectedContactLow);
                case RejectedType.fcsCHKPNTHIGH: return nameof(OptionsRejectedCheckPointHigh);
                case RejectedType.fcsCHKPNTLOW: return nameof(OptionsRejectedCheckPointLow);
                case RejectedType.fcsCONTROLLO2: return nameof(OptionsRejectedTestSignal2);
                case RejectedType.fcsCONTROLLO3: return nameof(OptionsRejectedTestSignal3);
                default: return null;
            }
        }

        #endregion


        #endregion

        #region Private Members

        // Dictionary of additional named values, accessed through the indexers
        private Dictionary<string, object> parametri = new Dictionary<string, object>();

        #endregion

        #region Constructors
        /// <summary>
        /// Used when loading from a generic configuration file (see PressRightJob.LoadFromConfigurationData())
        /// </summary>
        /// <param name="valoriSezione"></param>
        public PressRightPhase(Dictionary<string, string> valoriSezione, PressRightJob job, int phaseNumber)
        {
            // Only the job and the index are kept on this path. FirmwareInfo stays unset and no
            // byte offsets are registered.
            JobReference = job;
            PhaseIndexInJob = phaseNumber;

            // Rimuove parametri che ora sono lista
            for (int i = 0; i < 29; i++)
            {
                // Drops the per-index GestioneScarto and ClasseScarto keys 0 to 28 from the
                // caller's dictionary, which is changed in place. Missing keys are skipped.
                string nomeG = $"GestioneScarto{i}";
                string nomeC = $"ClasseScarto{i}";

                if (valoriSezione.ContainsKey(nomeG))
                {
                    valoriSezione.Remove(nomeG);
                }

                if (valoriSezione.ContainsKey(nomeC))
                {
                    valoriSezione.Remove(nomeC);
                }

            }

            // Nuova struttura parametri
            RejectedOptions rejected = new RejectedOptions(false, false, false, false);

            // Every reject option is then set to an all-false RejectedOptions string. This
            // overwrites any value the section already held under these keys, so reject handling
            // always starts cleared on this path.
            valoriSezione["OptionsRejectedAborted"] = rejected.ToString();
            valoriSezione["OptionsRejectedUserStop"] = rejected.ToString();
            valoriSezione["OptionsRejectedTimeout"] = rejected.ToString();
            valoriSezione["OptionsRejectedTestSignal1"] = rejected.ToString();
            valoriSezione["OptionsRejectedTestSignal2"] = rejected.ToString();
            valoriSezione["OptionsRejectedTestSignal3"] = rejected.ToString();
            valoriSezione["OptionsRejectedForceHigh"] = rejected.ToString();
            valoriSezione["OptionsRejectedForceLow"] = rejected.ToString();
            valoriSezione["OptionsRejectedPositionHigh"] = rejected.ToString();
            valoriSezione["OptionsRejectedPositionLow"] = rejected.ToString();
            valoriSezione["OptionsRejectedContactHigh"] = rejected.ToString();
            valoriSezione["OptionsRejectedContactLow"] = rejected.ToString();
            valoriSezione["OptionsRejectedUpperLimit"] = rejected.ToString();
            valoriSezione["OptionsRejectedLowerLimit"] = rejected.ToString();
            valoriSezione["OptionsRejectedAuxiliaryHigh"] = rejected.ToString();
            valoriSezione["OptionsRejectedAuxiliaryLow"] = rejected.ToString();
            valoriSezione["OptionsRejectedCheckPointHigh"] = rejected.ToString();
            valoriSezione["OptionsRejectedCheckPointLow"] = rejected.ToString();
            valoriSezione["OptionsRejectedSpeedHigh"] = rejected.ToString();
            valoriSezione["OptionsRejectedSpeedLow"] = rejected.ToString();

            // The old-name map lets section keys written under earlier names resolve, such as
            // NomeFase for PhaseName.
            Parameters = new ParameterCollection(valoriSezione, CreaListaVecchiNomi());
        }

        /// <summary>
        /// Used for creating a PressRightPhase initialized with recipe data
        /// </summary>
        /// <param name="firmwareInfo">instance of PressRightFirmwareInfo attached to the new PressRightJob - it will also be attached to this phase</param>
        /// <param name="scaleInfo">used for initializing the scaled values</param>
        /// <param name="buffer">if provided, the byte content of a recipe phase is parsed and parameters updated</param>
        public PressRightPhase(PressRightFirmwareInfo firmwareInfo, ScaleInfo scaleInfo, PressRightJob job, int phaseNumber, byte[] buffer = null)
        {
            JobReference = job;
            PhaseIndexInJob = phaseNumber;
            // FirmwareInfo is stored before the collection is built because the string codec and
            // every layout decision below come from it.
            FirmwareInfo = firmwareInfo;

            Parameters = new ParameterCollection(FirmwareInfo.DecodeString, FirmwareInfo.EncodeString, CreaListaVecchiNomi());

            // Scale factors by kind: k1 force, k2 position, k3 auxiliary, k4 speed and k5 time.
            // gainScale is a fixed factor of 100, used only for ForceFeedbackGain.
            double k1 = scaleInfo.ScaleForce;
            double k2 = scaleInfo.ScalePosition;
            double k3 = scaleInfo.ScaleAuxiliary;
            double k4 = scaleInfo.ScaleSpeed;
            double k5 = scaleInfo.ScaleTime;
            double gainScale = 100;

            // Tests bit phaseNumber of the job mask. Phase 0 tests value 1 and phase 3 tests value
            // 8.
            bool phaseEnabled = ( job.EnabledPhases & ( 1 << phaseNumber ) ) != 0;

            // Calculated enable parameter
            Parameters.Add(ParameterTypes.Const("Enabled", phaseEnabled));


            Parameters.Add(Parameters.CustomString("PhaseName", 0, firmwareInfo.MaxLenPhaseName));


            // Older firmware (Extensions below 0x4F) keeps Test1Options at byte 12 and the option
            // flags at byte 13, bits 0 to 7. Newer firmware moves them to bytes 48 to 51 below, so
            // each flag is registered exactly once per layout.
            if (FirmwareInfo.Extensions < 0x4F)
            {
                Parameters.Add(ParameterTypes.UInt8("Test1Options", 12));

                Parameters.Add(ParameterTypes.Boolean("RelativeOnTouch", 13, 0));
                // In this layout bit 1 (InTraction) and bit 4 (PhaseOptionNoWait) are each
                // registered for one press type only.
                if (!FirmwareInfo.ForElectricPress)
                    Parameters.Add(ParameterTypes.Boolean("InTraction", 13, 1));
                Parameters.Add(ParameterTypes.Boolean("VacuumOnForward", 13, 2));
                Parameters.Add(ParameterTypes.Boolean("ProbeCurve", 13, 3));
                if (FirmwareInfo.ForElectricPress)
                    Parameters.Add(ParameterTypes.Boolean("PhaseOptionNoWait", 13, 4));
                Parameters.Add(ParameterTypes.Boolean("NoEnable1", 13, 5));
                Parameters.Add(ParameterTypes.Boolean("NoEnable2", 13, 6));
                Parameters.Add(ParameterTypes.Boolean("NoEnable3", 13, 7));
            }

            // Offsets 16 to 47 are the same for every firmware: one 16-bit word per value, each
            // with the scale of its kind. SpeedLimitMin and SpeedLimitMax are the only ones left
            // unscaled.
            Parameters.Add(ParameterTypes.UInt16Scaled("XAxisMin", 16, k2));
            Parameters.Add(ParameterTypes.UInt16Scaled("StopForce", 18, k1));
            Parameters.Add(ParameterTypes.UInt16Scaled("PeakForceMin", 20, k1));
            Parameters.Add(ParameterTypes.UInt16Scaled("PeakForceMax", 22, k1));
            Parameters.Add(ParameterTypes.UInt16Scaled("ContactTriggerForce", 24, k1));
            Parameters.Add(ParameterTypes.UInt16Scaled("StopPosition", 26, k2));
            Parameters.Add(ParameterTypes.UInt16Scaled("ReachedPositionLimitMin", 28, k2));
            Parameters.Add(ParameterTypes.UInt16Scaled("ReachedPositionLimitMax", 30, k2));
            Parameters.Add(ParameterTypes.UInt16Scaled("ContactPositionLimitMin", 32, k2));
            Parameters.Add(ParameterTypes.UInt16Scaled("ContactPositionLimitMax", 34, k2));
            Parameters.Add(ParameterTypes.UInt16Scaled("StartDelay", 36, k5));
            Parameters.Add(ParameterTypes.UInt16("SpeedLimitMin", 38));
            Parameters.Add(ParameterTypes.UInt16("SpeedLimitMax", 40));
            Parameters.Add(ParameterTypes.UInt16Scaled("AuxiliaryStopValue", 42, k3));
            Parameters.Add(ParameterTypes.UInt16Scaled("AuxiliaryLimitMin", 44, k3));
            Parameters.Add(ParameterTypes.UInt16Scaled("AuxiliaryLimitMax", 46, k3));

            // From 0x4F, bytes 48 to 51 carry three flag bytes plus Test1Options. Below 0x4F the
            // same four bytes hold two position words, so the two layouts never coexist.
            if (FirmwareInfo.Extensions >= 0x4F)
            {
                Parameters.Add(ParameterTypes.Boolean("RelativeOnTouch", 48, 0));
                if (!FirmwareInfo.ForElectricPress)
                    Parameters.Add(ParameterTypes.Boolean("InTraction", 48, 1));
                Parameters.Add(ParameterTypes.Boolean("VacuumOnForward", 48, 2));
                Parameters.Add(ParameterTypes.Boolean("ProbeCurve", 48, 3));
                Parameters.Add(ParameterTypes.Boolean("PhaseOptionNoWait", 48, 4));
                Parameters.Add(ParameterTypes.Boolean("NoEnable1", 48, 5));
                Parameters.Add(ParameterTypes.Boolean("NoEnable2", 48, 6));
                Parameters.Add(ParameterTypes.Boolean("NoEnable3", 48, 7));

                Parameters.Add(ParameterTypes.Boolean("LowSpeedWorking", 49, 0));
                // Bit 1 of byte 49 has no entry, so LowSpeedAcquiring starts at bit 2.
                Parameters.Add(ParameterTypes.Boolean("LowSpeedAcquiring", 49, 2));
                Parameters.Add(ParameterTypes.Boolean("LowForce", 49, 3));
                Parameters.Add(ParameterTypes.Boolean("WithReturn", 49, 4));

                Parameters.Add(ParameterTypes.Boolean("RelativeToEnd", 49, 5));
                Parameters.Add(ParameterTypes.Boolean("DoNotSave", 49, 6));

                Parameters.Add(ParameterTypes.Boolean("VacuumOnReturn", 50, 0));
                Parameters.Add(ParameterTypes.Boolean("VacuumEndOnPosition", 50, 1));

                Parameters.Add(ParameterTypes.UInt8("Test1Options", 51));

            }
            else
            {
                Parameters.Add(ParameterTypes.UInt16Scaled("Test1Position", 48, k2));
                Parameters.Add(ParameterTypes.UInt16Scaled("EndMaskPosition", 50, k2));
            }

            // StopDelay at 52 and the reject block at 54 are again common to all layouts.
            Parameters.Add(ParameterTypes.UInt16Scaled("StopDelay", 52, k5));
            // All twenty reject options share address 54 and differ only by bit number, 4 to 23.
            // The next field starts at 66, which leaves 12 bytes for this block.
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedAborted", 54, (int)RejectedType.fcsESTERNO));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedUserStop", 54, (int)RejectedType.fcsOPERATORE));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedTimeout", 54, (int)RejectedType.fcsMEMORIA));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedTestSignal1", 54, (int)RejectedType.fcsCONTROLLO1));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedTestSignal2", 54, (int)RejectedType.fcsCONTROLLO2));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedTestSignal3", 54, (int)RejectedType.fcsCONTROLLO3));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedForceHigh", 54, (int)RejectedType.fcsFMAX));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedForceLow", 54, (int)RejectedType.fcsNOFMIN));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedPositionHigh", 54, (int)RejectedType.fcsQMAX));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedPositionLow", 54, (int)RejectedType.fcsNOQMIN));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedContactHigh", 54, (int)RejectedType.fcsQZMAX));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedContactLow", 54, (int)RejectedType.fcsNOQZMIN));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedUpperLimit", 54, (int)RejectedType.fcsBORDOSUP));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedLowerLimit", 54, (int)RejectedType.fcsBORDOINF));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedAuxiliaryHigh", 54, (int)RejectedType.fcsSUPPHIGH));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedAuxiliaryLow", 54, (int)RejectedType.fcsSUPPLOW));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedCheckPointHigh", 54, (int)RejectedType.fcsCHKPNTHIGH));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedCheckPointLow", 54, (int)RejectedType.fcsCHKPNTLOW));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedSpeedHigh", 54, (int)RejectedType.fcsSPEEDHIGH));
            Parameters.Add(RejectedOptions.RejectedOptionsParam("OptionsRejectedSpeedLow", 54, (int)RejectedType.fcsSPEEDLOW));

            Parameters.Add(ParameterTypes.UInt8("NumberOfRepeats", 66));
            Parameters.Add(ParameterTypes.UInt8("Test2Options", 67));
            Parameters.Add(ParameterTypes.UInt8("Test3Options", 68));

            // Newer firmware extensions add a block of 12 bytes here
            int address = 69;
            // The 12-byte block exists from 0x3E, but its fields are named only from 0x46. Between
            // those versions the bytes are still skipped, so the later offsets line up.
            if (FirmwareInfo.Extensions >= 0x3E)
            {
                // X = Position, Y = Force
                if (FirmwareInfo.Extensions >= 0x46)
                {
                    Parameters.Add(ParameterTypes.UInt16Scaled("XAxisMax", address, k2));
                    Parameters.Add(ParameterTypes.UInt16Scaled("YAxisMax", address + 2, k1));
                    Parameters.Add(ParameterTypes.UInt16Scaled("ToolWeight", address + 4, k1));

                    Parameters.Add(ParameterTypes.UInt8("ToolNumber1", address + 6));
                    Parameters.Add(ParameterTypes.UInt8("ToolNumber2", address + 7));
                    Parameters.Add(ParameterTypes.UInt8("ToolNumber3", address + 8));
                    Parameters.Add(ParameterTypes.UInt8("ChannelsOff", address + 9));
                    // A single byte read with the fixed factor of 100.
                    Parameters.Add(ParameterTypes.UInt8Scaled("ForceFeedbackGain", address + 10, gainScale));
                }
                // After this step, address is 81 when the block is present and still 69 otherwise.
                address += 12;
            }

            if (FirmwareInfo.Extensions >= 0x4A)
            {
                // With the 12-byte block present, PickToLightBox sits at 81 and the next block
                // starts at 82.
                Parameters.Add(ParameterTypes.UInt8("PickToLightBox", address));
                address += 1;
            }

            // Layout depends on the press type
            if (FirmwareInfo.ForElectricPress)
            {
                // The electric layout holds positions and speeds in a 20-byte block, with
                // PhaseType at +4 and no entry for byte +5.
                Parameters.Add(ParameterTypes.UInt16Scaled("RestPosition", address, k2));
                Parameters.Add(ParameterTypes.UInt16Scaled("ApproachPosition", address + 2, k2));
                Parameters.Add(ParameterTypes.UInt8("PhaseType", address + 4));
                Parameters.Add(ParameterTypes.UInt16Scaled("ReferencePosition", address + 6, k2));
                Parameters.Add(ParameterTypes.UInt16Scaled("ApproachSpeed", address + 8, k4));
                Parameters.Add(ParameterTypes.UInt16Scaled("PreStopPosition", address + 10, k2));
                Parameters.Add(ParameterTypes.UInt16Scaled("ContactSpeed", address + 12, k4));
                Parameters.Add(ParameterTypes.UInt16Scaled("WorkingSpeed", address + 14, k4));
                Parameters.Add(ParameterTypes.UInt16Scaled("ReturnSpeed", address + 16, k4));
                Parameters.Add(ParameterTypes.UInt16Scaled("PreStopSpeed", address + 18, k4));

                address += 20;
            }
            else
            {
                // The non-electric layout keeps PhaseType and ReferencePosition at the same +4 and
                // +6 as the electric one. It registers nothing at +0 to +3 and uses +8 to +15 for
                // the two DAC ramps.
                Parameters.Add(ParameterTypes.UInt8("PhaseType", address + 4));
                Parameters.Add(ParameterTypes.UInt16Scaled("ReferencePosition", address + 6, k2));
                Parameters.Add(ParameterTypes.UInt8("InitialDAC1Value", address + 8));
                Parameters.Add(ParameterTypes.UInt8("FinalDAC1Value", address + 9));
                Parameters.Add(ParameterTypes.UInt16("PositionForDAC1", address + 10));
                Parameters.Add(ParameterTypes.UInt8("InitialDAC2Value", address + 12));
                Parameters.Add(ParameterTypes.UInt8("FinalDAC2Value", address + 13));
                Parameters.Add(ParameterTypes.UInt16("PositionForDAC2", address + 14));
                Parameters.Add(ParameterTypes.UInt16Scaled("PreStopPosition", address + 16, k2));

               
                if (FirmwareInfo.Extensions >= 0x51)
                    Parameters.Add(ParameterTypes.UInt8("LowSpeedDelay", address + 19));

                // Both branches consume 20 bytes, so later offsets depend on the firmware and not
                // on the press type.
                address += 20;
            }


            // Eight bytes of set points. With the electric example in the total below, they occupy
            // 102 to 109.
            if (FirmwareInfo.Extensions >= 0x4E)
            {
                Parameters.Add(ParameterTypes.UInt16("SetPoint1", address));
                Parameters.Add(ParameterTypes.UInt16("SetPoint2", address + 2));
                Parameters.Add(ParameterTypes.UInt16("SetPoint3", address + 4));
                Parameters.Add(ParameterTypes.UInt16("SetPoint4", address + 6));

                address += 8;
            }

            // Each checkpoint takes 9 bytes when DimCheckPoint is 9 and 7 bytes otherwise: either
            // type then A to D, or A to C then type. With five 9-byte checkpoints starting at 110,
            // the loop ends at 155.
            for (int i = 0; i < FirmwareInfo.MaxNumCheckPoint; ++i)
            {
                if (FirmwareInfo.DimCheckPoint == 9)
                {
                    // FCSCiclo 4
                    int index = i + 1;
                    // The composite CheckPoint entry starts at the same address as the separate
                    // fields that follow, so both views cover the same bytes.
                    Parameters.Add(CheckPointData.CheckPointParamV2(NomeBaseCheckPoint + index.ToString(), address, k2, k1));
                    Parameters.Add(ParameterTypes.UInt8(NomeBaseCheckPointType + index.ToString(), address + 0)); // +1 byte shared
                    address += 1;
                    Parameters.Add(ParameterTypes.UInt16(NomeBaseCheckPointValueA + index.ToString(), address));
                    address += 2;
                    Parameters.Add(ParameterTypes.UInt16(NomeBaseCheckPointValueB + index.ToString(), address));
                    address += 2;
                    Parameters.Add(ParameterTypes.UInt16(NomeBaseCheckPointValueC + index.ToString(), address));
                    address += 2;
                    Parameters.Add(ParameterTypes.UInt16(NomeBaseCheckPointValueD + index.ToString(), address));
                    address += 2;
                }
                else
                {
                    // FCSCiclo 1-3
                    int index = i + 1;
                    // In this layout the type byte comes last, after three words.
                    Parameters.Add(CheckPointData.CheckPointParamV1(NomeBaseCheckPoint + index.ToString(), address, k2, k1));
                    Parameters.Add(ParameterTypes.UInt16(NomeBaseCheckPointValueA + index.ToString(), address));
                    address += 2;
                    Parameters.Add(ParameterTypes.UInt16(NomeBaseCheckPointValueB + index.ToString(), address));
                    address += 2;
                    Parameters.Add(ParameterTypes.UInt16(NomeBaseCheckPointValueC + index.ToString(), address));
                    address += 2;
                    Parameters.Add(ParameterTypes.UInt8(NomeBaseCheckPointType + index.ToString(), address));
                    address += 1;
                }
            }

            // BPunti[] dove "bpunti":{ InfX, InfY, SupX, SupY }
            Parameters.Add(ParameterTypes.UInt8(NomeBasePuntiBordoInf, address));
            // Each band is one byte named PuntiInf or PuntiSup followed by 15 points of 4 bytes,
            // 61 bytes in all. Only the leading byte is a named entry; the points are reached
            // through the band accessors.
            address += 1 + 4 * 15;
            Parameters.Add(ParameterTypes.UInt8(NomeBasePuntiBordoSup, address));
            address += 1 + 4 * 15;

            // Worked total for Extensions 0x4F, an electric press and five 9-byte checkpoints: 69,
            // +12 gives 81, +1 gives 82, +20 gives 102, +8 gives 110, +45 gives 155, +61 gives
            // 216, +61 gives 277.

            // Minimum buffer size
            Parameters.BufferMinSize = address;

            // We can now efficiently assign the buffer values
            if (buffer != null)
            {
                // The buffer is parsed only after every entry is registered and BufferMinSize is
                // set, so the collection has the full layout when it maps the bytes. The returned
                // flag is not used here.
                AssignBuffer(buffer);
            }
        }
        private string[] PNames(string name) { return new string[] { name }; }
        /// <summary>
        /// Maps each current name to the older names it was saved under. The lookup ignores case,
        /// so "nomefase" also matches, and JobName sits here too, so job-level keys share this map.
        /// </summary>
        private Dictionary<string, string[]> CreaListaVecchiNomi()
        {
            // per nome in config: entry con i vecchi nomi
            return new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
            {
                {nameof(PhaseName), new string [] { "NomeFase" } },
                { nameof(Enabled), new string [] { "FaseAbilitata" } },
                { nameof(VacuumOnForward), new string [] { "VacuumEndPosition" } },
                { nameof(XAxisMin), new string [] { "GraficoMinQuota" } },
                { nameof(StopForce), new string [] { "ForzaArresto" } },
                { nameof(PeakForceMin), new string [] { "ForzaMin" } },
                { nameof(PeakForceMax), new string [] { "ForzaMax" } },
                { nameof(ContactTriggerForce), new string [] { "ForzaInizio" } },
                { nameof(StopPosition), new string [] { "QuotaArresto" } },
                { nameof(ReachedPositionLimitMin), new string [] { "QuotaMin" } },
                { nameof(ReachedPositionLimitMax), new string [] { "QuotaMax" } },
                { nameof(ContactPositionLimitMin), new string [] { "QuotaInizMin" } },
                { nameof(ContactPositionLimitMax), new string [] { "QuotaInizMax" } },
                { nameof(AuxiliaryStopValue), new string [] { "QuotaTastatoreStop" } },
                { nameof(AuxiliaryLimitMin), new string [] { "QuotaTastatoreMin" } },
                { nameof(AuxiliaryLimitMax), new string [] { "QuotaTastatoreMax" } },
                { nameof(DoNotSave), new string [] { "NoSavePhase" } },
                { nameof(NumberOfRepeats), new string [] { "RipetizioniFase" } },
                { nameof(XAxisMax), new string [] { "GraficoMaxQuota" } },
                { nameof(YAxisMax), new string [] { "GraficoMaxForza" } },
                { nameof(ToolWeight), new string [] { "PesoTool" } },
                { nameof(ToolNumber1), new string [] { "ToolID1" } },
                { nameof(ToolNumber2), new string [] { "ToolID2" } },
                { nameof(ToolNumber3), new string [] { "ToolID3" } },
                { nameof(ForceFeedbackGain), new string [] { "GainAnelloForza" } },
                { nameof(RestPosition), new string [] { "QuotaAttesa" } },
                { nameof(ApproachPosition), new string [] { "QuotaRapido" } },
                { nameof(PhaseType), new string [] { "TipoFase" } },
                { nameof(ReferencePosition), new string [] { "QuotaRiferimento" } },
                { nameof(ApproachSpeed), new string [] { "SpeedRapido" } },
                { nameof(PreStopPosition), new string [] { "QuotaPreStop" } },
                { nameof(ContactSpeed), new string [] { "SpeedContatto" } },
                { nameof(WorkingSpeed), new string [] { "SpeedLavoro" } },
                { nameof(ReturnSpeed), new string [] { "SpeedRitorno" } },
                { nameof(PreStopSpeed), new string [] { "SpeedPreStop" } },
                { nameof(InitialDAC2Value), new string [] { "ValueDAC2" } },
                { nameof(SetPoint1), new string [] { "SetPointPos1" } },
                { nameof(SetPoint2), new string [] { "SetPointPos2" } },
                { nameof(SetPoint3), new string [] { "SetPointPos3" } },
                { nameof(SetPoint4), new string [] { "SetPointPos4" } },

                { nameof(PressRightJob.JobName), new string [] { "Nome" } }
            };
        }

        #endregion

        #region Methods


        /// <summary>
        /// This is used when setting new program BUFFER on the information related to the finished movement
        /// </summary>
        /// <param name="phaseBuffer"></param>
        public bool AssignBuffer(byte[] phaseBuffer)
        {
            // The result comes straight from the collection; the phase adds no checks of its own.
            return Parameters.AssignBuffer(phaseBuffer);
        }

        public byte[] GetBuffer()
        {
            // Returns the bytes as the collection holds them, laid out by the offsets registered
            // in the constructor.
            return Parameters.GetBuffer();
        }
        public bool Copy(PressRightPhase destinationData)
        {
            return false;
        }


        #endregion

        #region IPhase Members


        /// <summary>
        /// Questa e' la variabile che sostituisce le property sopra (mancano le property che ora sono direttamente su questa classe, anziche' su parameters
        /// </summary>
        public object this[string nomeParametro]
        {
            // These values live only in the private dictionary, never in Parameters or the phase
            // buffer. A missing name gives null rather than an exception.
            get
            {
                if( !parametri.ContainsKey( nomeParametro ) )
                    return null;

                return parametri[ nomeParametro ];
            }
            // Assigning replaces any earlier value, including a list built by the two-argument
            // indexer.
            set { parametri[ nomeParametro ] = value; }

        }

        public object this[string nomeParametro, int index]
        {
            get
            {
                // Returns null for a missing name, a value that is not an IList<object>, or an
                // index out of range. A stored List<string> does not count, since IList<T> is not
                // covariant.
                if( parametri.ContainsKey( nomeParametro ) )
                {
                    IList<object> lista = parametri[ nomeParametro ] as IList<object>;

                    if( lista != null && index >= 0 && index < lista.Count )
                        return lista[ index ];
                }

                return null;
            }
            set
            {
                // The first write to a name creates an empty List<object>.
                if( !parametri.ContainsKey( nomeParametro ) )
                    parametri[ nomeParametro ] = new List<object>();

                IList<object> lista = parametri[ nomeParametro ] as IList<object>;

                // A name that already holds a non-list value is not replaced; the else branch
                // throws instead.
                if( lista != null )
                {
                    // Pads with nulls up to index: setting index 3 on an empty list adds four
                    // nulls, then stores at 3, leaving Count 4. A negative index skips the loop,
                    // and List<object> then throws ArgumentOutOfRangeException.
                    while( lista.Count <= index )
                        lista.Add( null );

                    lista[ index ] = value;
                }
                else
                    throw new InvalidOperationException( "Il parametro '" + nomeParametro + "' non è una lista e non può essere indicizzato." );
            }
        }

        public bool ContainsParameter(string nomeParametro)
        {
            // Looks only at the indexer dictionary, not at the buffer-backed Parameters.
            return parametri.ContainsKey( nomeParametro );
        }

        public bool ContainsParameterIndex(string nomeParametro, int index)
        {
            // Returns false for a missing name, a non-list value or a negative index. Otherwise it
            // returns true only when index is below the list's Count.
            if( parametri.ContainsKey( nomeParametro ) )
            {
                IList<object> lista = parametri[ nomeParametro ] as IList<object>;

                if( lista != null && index >= 0 )
                    return index < lista.Count;
            }

            return false;
        }

        public int GetParameterCount(string nomeParametro)
        {
            // Returns 0 for a missing name or a non-list value, so a scalar stored under the name
            // reads as empty.
            if( parametri.ContainsKey( nomeParametro ) )
            {
                IList<object> lista = parametri[ nomeParametro ] as IList<object>;

                if( lista != null )
                    return lista.Count;
            }

            return 0;
        }
        #endregion

        private void SetValue<T>( ref T backingField, T value, string paramName )
        {
            // Avoid pointless writes
            bool isEqual = EqualityComparer<T>.Default.Equals( backingField, value );

            if( !isEqual )
            {
                backingField = value;
                Parameters.SetValue( paramName, value );
            }
        }

        public void AddParameterListTo( List<string> output )
        {
            // Rejects null before delegating, so the collection never receives it.
            if (output == null)
                throw new ArgumentNullException(nameof(output));
            Parameters.AddParameterListTo(output);


        }

        public CheckPointData GetCheckPoint(int index)
        {
            // Index 0 gives "CheckPoint1". The raw value from the collection is converted by
            // CheckPointData, matching the composite entry registered in the checkpoint loop.
            string nomeParam = NomeBaseCheckPoint + ( index + 1 ).ToString();

            return CheckPointData.FromParameterValue( Parameters.GetParameterValue( nomeParam ) );
        }
    }
}
