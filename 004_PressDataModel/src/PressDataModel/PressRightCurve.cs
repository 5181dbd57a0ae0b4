/*
 * Holds one press curve: a fixed-layout header whose fields are read through a ParameterCollection
 * at byte offsets with scale factors, followed by point records holding a position and per-channel
 * force values. The layout constructor registers every header field at its offset and records
 * where the points begin. AssignBuffer then attaches the raw memory, so the header properties and
 * GetPoint can decode from it. Points can instead be filled in with InitArrayPunti and NuovoPunto;
 * once any channel array exists, GetPoint reads only those arrays. The dictionary constructor
 * builds only Parameters, so members that use CurveInfo or scaleInfo need the layout constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ParameterModel;
using static ParameterModel.ParameterTypes;

namespace PressDataModel {
    public class PressRightCurve {

        /// <summary>
        /// Immutable x/y pair; GetPoint puts the position in x and the selected channel's force in
        /// y.
        /// </summary>
        public class CurvePoint
        {
            public double x { get; }
            public double y { get; }

            public CurvePoint(double x, double y)
            {
                this.x = x;
                this.y = y;
            }

            /// <summary>
            /// Uses the invariant culture, so the decimal separator is always a dot and the comma
            /// only separates the two values, for example (12.5,-3).
            /// </summary>
            public override string ToString()
            {
                return $"({x.ToString(System.Globalization.CultureInfo.InvariantCulture)},{y.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
            }
        }

        //
        // The memory buffer is tightly related with knowledge of the curve structure
        // and the offsets per channel, plus all the values need scaling, so we have to
        // store a reference to that information.
        //
        Dictionary<int, CurvePoint[]> ChannelCurves;
        //
        private byte[] bufferPunti;
        /// <summary>
        /// Byte offset where the point records start; the layout constructor sets it to
        /// DimCurveHead, so the Size field occupies the two bytes just before it.
        /// </summary>
        int OffsetPunti;


        /// <summary>
        /// Header values by name; every property below reads through it, so values come from the
        /// assigned buffer or from the old-format dictionary.
        /// </summary>
        public ParameterCollection Parameters { get; }
        private CurveBasicInfo CurveInfo
        {
            get;
        }

        private ScaleInfo scaleInfo
        {
            get;
        }

        /// <summary>
        /// Returns freqAcquire from the curve info, the same value the layout constructor registers
        /// as Prescaler.
        /// </summary>
        public int Frequenza
        {
            get
            {
                return CurveInfo.freqAcquire;
            }
        }

        public string DeviceName { get { return Parameters.GetString("DeviceName"); } }

        public string JobName { get { return Parameters.GetString("JobName"); } }
        public string PhaseName { get { return Parameters.GetString("PhaseName"); } }

        public string OrderName { get { return Parameters.GetString("OrderName"); } }
        public string UserName { get { return Parameters.GetString("UserName"); } }

        private DateTime SaveDate { get { return Parameters.GetDateTime("SaveDate"); } }

        public byte RejectFlagsChanel1 { get { return Parameters.GetUInt8("RejectFlagsChanel1"); } }
        public byte RejectFlagsChanel2 { get { return Parameters.GetUInt8("RejectFlagsChanel2"); } }
        public byte RejectFlagsChanel3 { get { return Parameters.GetUInt8("RejectFlagsChanel3"); } }
        public byte RejectFlagsChanel4 { get { return Parameters.GetUInt8("RejectFlagsChanel4"); } }
        public byte RejectFlagsChanel5 { get { return Parameters.GetUInt8("RejectFlagsChanel5"); } }
        public byte RejectFlagsChanel6 { get { return Parameters.GetUInt8("RejectFlagsChanel6"); } }
        public byte RejectFlagsH { get { return Parameters.GetUInt8("RejectFlagsH"); } }
        public byte RejectFlagsU { get { return Parameters.GetUInt8("RejectFlagsU"); } }


        /// <summary>
        /// True only when all eight reject flag bytes are zero; any nonzero bit in any channel, H
        /// or U flag makes it false.
        /// </summary>
        public bool ResultOK
        {
            get
            {
                return
                    RejectFlagsChanel1 == 0 &&
                    RejectFlagsChanel2 == 0 &&
                    RejectFlagsChanel3 == 0 &&
                    RejectFlagsChanel4 == 0 &&
                    RejectFlagsChanel5 == 0 &&
                    RejectFlagsChanel6 == 0 &&
                    RejectFlagsH == 0 &&
                    RejectFlagsU == 0;
            }
        }

        public double ReachedForceChanel1 { get { return Parameters.GetScaledValue("ReachedForceChanel1"); } }
        public double ReachedForceChanel2 { get { return Parameters.GetScaledValue("ReachedForceChanel2"); } }
        public double ReachedForceChanel3 { get { return Parameters.GetScaledValue("ReachedForceChanel3"); } }
        public double ReachedForceChanel4 { get { return Parameters.GetScaledValue("ReachedForceChanel4"); } }
        public double ReachedForceChanel5 { get { return Parameters.GetScaledValue("ReachedForceChanel5"); } }
        public double ReachedForceChanel6 { get { return Parameters.GetScaledValue("ReachedForceChanel6"); } }
        public double ReachedPosition { get { return Parameters.GetScaledValue("ReachedPosition"); } }

        public double ContactPosition { get { return Parameters.GetScaledValue("ContactPosition"); } }

        public double ReachedAuxiliary { get { return Parameters.GetScaledValue("ReachedAuxiliary"); } }
        public double MeasuredSpeed { get { return Parameters.GetScaledValue("MeasuredSpeed"); } }

        public string PartNumber { get { return Parameters.GetString("PartNumber"); } }

        public bool Traction { get { return Parameters.GetBoolean("Traction"); } }
        public bool ZeroOnContactRelativePosition { get { return Parameters.GetBoolean("ZeroOnContactRelativePosition"); } }
        public bool ZeroPositionValid { get { return Parameters.GetBoolean("ZeroPositionValid"); } }
        public bool ContactDetected { get { return Parameters.GetBoolean("ContactDetected"); } }

        public byte PhaseNumber { get { return Parameters.GetUInt8("PhaseNumber"); } }
        public byte RepetitionsCount { get { return Parameters.GetUInt8("RepetitionsCount"); } }
        public byte Repetition { get { return Parameters.GetUInt8("Repetition"); } }
        public byte MumMaxCanaliOn { get { return Parameters.GetUInt8("MumMaxCanaliOn"); } }

        /// <summary>
        /// Zero-based selector: 0 to 4 return check points 1 to 5, and any other number returns 0
        /// instead of throwing. Value2CheckPoint uses the same mapping.
        /// </summary>
        public double Value1CheckPoint(int number)
        {
            switch (number)
            {
                case 0:
                    return Value1CheckPoint1;
                case 1:
                    return Value1CheckPoint2;
                case 2:
                    return Value1CheckPoint3;
                case 3:
                    return Value1CheckPoint4;
                case 4:
                    return Value1CheckPoint5;
                default:
                    return 0;
            }
        }

        public double Value2CheckPoint(int number)
        {
            switch (number)
            {
                case 0:
                    return Value2CheckPoint1;
                case 1:
                    return Value2CheckPoint2;
                case 2:
                    return Value2CheckPoint3;
                case 3:
                    return Value2CheckPoint4;
                case 4:
                    return Value2CheckPoint5;
                default:
                    return 0;
            }
        }

        public double Value1CheckPoint1 { get { return Parameters.GetScaledValue("Value1CheckPoint1"); } }
        public double Value2CheckPoint1 { get { return Parameters.GetScaledValue("Value2CheckPoint1"); } }
        public double Value1CheckPoint2 { get { return Parameters.GetScaledValue("Value1CheckPoint2"); } }
        public double Value2CheckPoint2 { get { return Parameters.GetScaledValue("Value2CheckPoint2"); } }
        public double Value1CheckPoint3 { get { return Parameters.GetScaledValue("Value1CheckPoint3"); } }
        public double Value2CheckPoint3 { get { return Parameters.GetScaledValue("Value2CheckPoint3"); } }
        public double Value1CheckPoint4 { get { return Parameters.GetScaledValue("Value1CheckPoint4"); } }
        public double Value2CheckPoint4 { get { return Parameters.GetScaledValue("Value2CheckPoint4"); } }
        public double Value1CheckPoint5 { get { return Parameters.GetScaledValue("Value1CheckPoint5"); } }
        public double Value2CheckPoint5 { get { return Parameters.GetScaledValue("Value2CheckPoint5"); } }

        private ushort DimCurveHead { get { return Parameters.GetUInt16("DimCurveHead"); } }
        public ushort Prescaler { get { return Parameters.GetUInt16("Prescaler"); } }
        public ushort AcquireTime { get { return Parameters.GetUInt16("AcquireTime"); } }


        /// <summary>
        /// Reports zero points when ZeroOnContactRelativePosition is set and ZeroPositionValid is
        /// not, whatever the stored Size holds; otherwise returns the stored count.
        /// </summary>
        public ushort Size
        {
            get
            {
                if (ZeroOnContactRelativePosition && !ZeroPositionValid)
                {
                    return 0;
                }
                return Parameters.GetUInt16("Size");
            }
        }

        // for reading from old format declare a function that build a dictionary of values
        public PressRightCurve(Dictionary<string, string> valoriSezione)
        {
            // Only Parameters is set here; CurveInfo and scaleInfo stay null and OffsetPunti stays
            // 0, so Frequenza, CalcolateBufferSize and the buffer path of GetPoint need the other
            // constructor.
            this.Parameters = new ParameterCollection(valoriSezione, CreaListaVecchiNomi());
        }

        // Create an empty curve for writing to a curve file
        public PressRightCurve(PressRightFirmwareInfo firmwareInfo, ScaleInfo scaleInfo, CurveBasicInfo curveInfo)
        {
            // Only scaleInfo is checked; firmwareInfo and curveInfo are dereferenced below without
            // a check, so they must not be null either.
            if (scaleInfo == null)
            {
                throw new ArgumentNullException("scaleInfo");
            }

            this.scaleInfo = scaleInfo;

            // The factors are copied once here, so later changes to the ScaleInfo's units or
            // decimals do not change the registered fields, while GetPoint reads scaleInfo each
            // time it is called.
            double scaleForce = this.scaleInfo.ScaleForce;
            double scalePos = this.scaleInfo.ScalePosition;
            double scaleAux = this.scaleInfo.ScaleAuxiliary;
            double scaleSpeed = this.scaleInfo.ScaleSpeed;

            this.CurveInfo = curveInfo;

            Parameters = new ParameterModel.ParameterCollection(firmwareInfo.DecodeString, firmwareInfo.EncodeString, CreaListaVecchiNomi());

            // These entries take their values from curveInfo and are given no byte offset.
            Parameters.Add(Const("PhaseNumber", curveInfo.phaseNumber));
            Parameters.Add(Const("RepetitionsCount", curveInfo.repetitionsCount));
            Parameters.Add(Const("DimCurveHead", curveInfo.DimCurveHead));
            Parameters.Add(Const("MumMaxCanaliOn", curveInfo.numMaxCanaliOn));
            Parameters.Add(Const("Prescaler", curveInfo.freqAcquire));
            Parameters.Add(Const("AcquireTime", curveInfo.timeAcquire));
            // Header layout from byte 0: seven one-byte reject flags at 0 to 6, then ten two-byte
            // scaled values at 7 to 26, each offset being the previous one plus 2.
            Parameters.Add(ParameterModel.ParameterTypes.UInt8("RejectFlagsChanel1", 0));
            Parameters.Add(ParameterModel.ParameterTypes.UInt8("RejectFlagsChanel2", 1));
            Parameters.Add(ParameterModel.ParameterTypes.UInt8("RejectFlagsChanel3", 2));
            Parameters.Add(ParameterModel.ParameterTypes.UInt8("RejectFlagsChanel4", 3));
            Parameters.Add(ParameterModel.ParameterTypes.UInt8("RejectFlagsChanel5", 4));
            Parameters.Add(ParameterModel.ParameterTypes.UInt8("RejectFlagsChanel6", 5));
            Parameters.Add(ParameterModel.ParameterTypes.UInt8("RejectFlagsH", 6));
            // Each scaled field is paired with the factor for its quantity: the force channels and
            // check points use scaleForce, positions use scalePos, the auxiliary value uses
            // scaleAux and speed uses scaleSpeed.
            Parameters.Add(UInt16Scaled("ReachedForceChanel1", 7, scaleForce));
            Parameters.Add(UInt16Scaled("ReachedForceChanel2", 9, scaleForce));
            Parameters.Add(UInt16Scaled("ReachedForceChanel3", 11, scaleForce));
            Parameters.Add(UInt16Scaled("ReachedForceChanel4", 13, scaleForce));
            Parameters.Add(UInt16Scaled("ReachedForceChanel5", 15, scaleForce));
            Parameters.Add(UInt16Scaled("ReachedForceChanel6", 17, scaleForce));
            Parameters.Add(UInt16Scaled("ReachedPosition", 19, scalePos));
            Parameters.Add(UInt16Scaled("ContactPosition", 21, scalePos));
            Parameters.Add(UInt16Scaled("ReachedAuxiliary", 23, scaleAux));
            Parameters.Add(UInt16Scaled("MeasuredSpeed", 25, scaleSpeed));
            // RejectFlagsU sits at 27, after the scaled block, not next to the other reject flags.
            Parameters.Add(UInt8("RejectFlagsU", 27));



            // The part number starts at 28 and the next field is fixed at 60, so the fixed offsets
            // leave 32 bytes (28 to 59) for it whatever MaxLenPartNumber is.
            Parameters.Add(Parameters.CustomString("PartNumber", 28, firmwareInfo.MaxLenPartNumber));


            // Four flags share byte 60 and are told apart by the third argument, 0 to 3.
            Parameters.Add(ParameterModel.ParameterTypes.Boolean("ZeroOnContactRelativePosition", 60, 0));
            Parameters.Add(ParameterModel.ParameterTypes.Boolean("Traction", 60, 1));
            Parameters.Add(ParameterModel.ParameterTypes.Boolean("ZeroPositionValid", 60, 2));
            Parameters.Add(ParameterModel.ParameterTypes.Boolean("ContactDetected", 60, 3));

            Parameters.Add(UInt8("Repetition", 61));

            // Ten force-scaled check-point values at 62 to 80, two bytes each, so the fixed part
            // of the header ends at byte 81.
            Parameters.Add(UInt16Scaled("Value1CheckPoint1", 62, scaleForce));
            Parameters.Add(UInt16Scaled("Value2CheckPoint1", 64, scaleForce));
            Parameters.Add(UInt16Scaled("Value1CheckPoint2", 66, scaleForce));
            Parameters.Add(UInt16Scaled("Value2CheckPoint2", 68, scaleForce));
            Parameters.Add(UInt16Scaled("Value1CheckPoint3", 70, scaleForce));
            Parameters.Add(UInt16Scaled("Value2CheckPoint3", 72, scaleForce));
            Parameters.Add(UInt16Scaled("Value1CheckPoint4", 74, scaleForce));
            Parameters.Add(UInt16Scaled("Value2CheckPoint4", 76, scaleForce));
            Parameters.Add(UInt16Scaled("Value1CheckPoint5", 78, scaleForce));
            Parameters.Add(UInt16Scaled("Value2CheckPoint5", 80, scaleForce));


            // Points begin right after the header, so OffsetPunti equals DimCurveHead in both
            // branches.
            OffsetPunti = curveInfo.DimCurveHead;
            // OrderName and UserName are registered only when the header reaches past the fixed
            // fields. Each string takes its maximum length plus one byte, so with MaxLenOrderName
            // 20 UserName starts at 82 + 21 = 103.
            if (curveInfo.DimCurveHead >= 82)
            {
                int offset = 82;
                Parameters.Add(Parameters.CustomString("OrderName", offset, firmwareInfo.MaxLenOrderName));
                offset = offset + firmwareInfo.MaxLenOrderName + 1;
                Parameters.Add(Parameters.CustomString("UserName", offset, firmwareInfo.MaxLenUserName));
                offset = offset + firmwareInfo.MaxLenUserName + 1;
            }
            else
            {
                OffsetPunti = curveInfo.DimCurveHead;
            }


            // Size is held in the last two bytes of the header; with DimCurveHead 120 it sits at
            // 118 and 119, the same place CalcolateBufferSize reads.
            Parameters.Add(ParameterTypes.UInt16("Size", OffsetPunti - 2));


            Parameters.BufferMinSize = 0;
        }


        /// <summary>
        /// Wraps a single old name in the array form that the alias table stores.
        /// </summary>
        string[] PNames(string name)
        {
            return new string[] { name };
        }

        /// <summary>
        /// Maps each current parameter name to its older key names. Both constructors pass the
        /// table to ParameterCollection, and its keys are compared without regard to case.
        /// </summary>
        Dictionary<string, string[]> CreaListaVecchiNomi()
        {
            Dictionary<string, string[]> namesOld = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

            namesOld["PartNumber"] = PNames("Nome");
            namesOld["SaveDate"] = PNames("Data");
            namesOld["DeviceName"] = PNames("NomeStrumento");
            namesOld["JobName"] = PNames("NomeLavoro");
            namesOld["PhaseName"] = PNames("NomeFase");
            namesOld["Repetition"] = PNames("Ripetizione");
            namesOld["PhaseNumber"] = PNames("FaseLavoro");
            namesOld["Size"] = PNames("Punti");

            return namesOld;
        }

        /// <summary>
        /// Returns the total byte length of the curve that starts at start: header plus Size point
        /// records. For DimCurveHead 200, DimPunto 20 and a stored size of 500, the result is 200 +
        /// 20 × 500 = 10200. It reads the raw Size bytes, so the zero rule of the Size property
        /// does not apply here.
        /// </summary>
        public int CalcolateBufferSize(byte[] buffer, int start)
        {
            int offPoints = start + OffsetPunti - 2; // in the -2 size is included

            // BitConverter uses the machine's byte order and needs two bytes available at
            // offPoints, otherwise it throws.
            int size = BitConverter.ToUInt16(buffer, offPoints);
            return CurveInfo.DimCurveHead + CurveInfo.DimPunto * size;
        }

        /// <summary>
        /// Keeps a reference to the same array for GetPoint's buffer path and hands it to
        /// Parameters so the header properties decode from it; returns whatever the collection
        /// reports.
        /// </summary>
        public bool AssignBuffer(byte[] memoryBuffer)
        {
            this.bufferPunti = memoryBuffer;
            return this.Parameters.AssignBuffer(memoryBuffer);
        }

        /// <summary>
        /// Throws on a null list; otherwise the collection appends its parameter entries to output.
        /// </summary>
        public void AddParameterListTo(List<string> output)
        {
            if (output == null)
            {
                throw new ArgumentNullException("output");
            }

            Parameters.AddParameterListTo(output);
        }

        /// <summary>
        /// Creates the channel dictionary on first use and gives the channel a fresh array of size
        /// empty slots, replacing any earlier array for that channel. After the first call GetPoint
        /// reads only these arrays, for every channel.
        /// </summary>
        public void InitArrayPunti(int size, int channel)
        {
            if (ChannelCurves == null) // First initialization
            {
                ChannelCurves = new Dictionary<int, CurvePoint[]>();
            }
            ChannelCurves[channel] = new CurvePoint[size];

        }

        /// <summary>
        /// InitArrayPunti must be called first: before any call the dictionary is null and this
        /// throws NullReferenceException, an unknown channel throws KeyNotFoundException, and an
        /// index outside 0 to size-1 throws IndexOutOfRangeException.
        /// </summary>
        public void NuovoPunto(int indice, double x, double y, int channel)
        {
            CurvePoint[] points = ChannelCurves[channel];

            points[indice] = new CurvePoint(x, y);
        }

        /// <summary>
        /// Prefers the filled arrays, then decodes from the assigned buffer, and throws if neither
        /// exists. On the array path, a slot never set by NuovoPunto returns null.
        /// </summary>
        public CurvePoint GetPoint(int index, int channel)
        {
            if (ChannelCurves != null)
            {
                CurvePoint[] points = ChannelCurves[channel];
                if (index >= 0 && index < points.Length)
                {
                    return points[index];
                }
                else
                {
                    throw new IndexOutOfRangeException($"Index {index} is out of range for the points array.");
                }
            }
            else if (bufferPunti != null && bufferPunti.Length > 0)
            {
                // Each point is a DimPunto-byte record: a two-byte position at 0, then three bytes
                // per channel starting at 2 (a two-byte force and a flag byte). For OffsetPunti
                // 200, DimPunto 20, index 3 and channel 1, the record starts at 260, the force is
                // at 265 and its flag byte at 267. The index is not range-checked on this path.
                int position = OffsetPunti + index * CurveInfo.DimPunto;

                // Bit 0x02 of the byte at record offset 4 makes the position negative; that byte
                // is also channel 0's flag byte.
                double quota = (BitConverter.ToUInt16(bufferPunti, position) / scaleInfo.ScalePosition);
                if ((bufferPunti[position + 4] & 0x02) != 0)
                {
                    quota = -quota;
                }
                // The raw magnitude is divided by ScaleForce, and bit 0x01 of the channel's own
                // flag byte sets the sign.
                double forza = (BitConverter.ToUInt16(bufferPunti, position + 2 + channel * 3) / scaleInfo.ScaleForce);
                if ((bufferPunti[position + 4 + channel * 3] & 0x01) != 0)
                {
                    forza = -forza;
                }

                return new CurvePoint(quota, forza);
            }
            else
            {
                throw new InvalidOperationException("No points array or buffer available.");
            }
        }
    }
}
