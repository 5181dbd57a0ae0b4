/*
 * Holds the metadata resolved for one press file: firmware and scale info, device and job names,
 * serial number, file date, and the curve and job headers. Instances can only be built and filled
 * from inside the assembly through Set, so outside code sees read-only values.
 */
using System;

namespace PressDataModel
{
    public sealed class PressRightResolvedMeta
    {
        public PressRightFirmwareInfo FirmwareInfo { get; private set; }
        public ScaleInfo ScaleInfo { get; private set; }
        public string DeviceName { get; private set; }
        public string JobName { get; private set; }
        public string SerialNumber { get; private set; }
        public PressRightCurveBinFileInfo CurveHeader { get; private set; }
        public PressRightInfo JobHeader { get; private set; }
        public DateTime FileDate { get; private set; }

        internal PressRightResolvedMeta()
        {
        }

        /// <summary>
        /// Replaces all eight values in one call. Null strings become empty strings, so readers
        /// never get a null name or serial number. The other references and the date are stored
        /// exactly as passed.
        /// </summary>
        internal void Set(PressRightFirmwareInfo firmwareInfo,
                          ScaleInfo scaleInfo,
                          string deviceName,
                          string jobName,
                          string serialNumber,
                          DateTime fileDate,
                          PressRightCurveBinFileInfo curveHeader,
                          PressRightInfo jobHeader)
        {
            FirmwareInfo = firmwareInfo;
            ScaleInfo = scaleInfo;
            DeviceName = deviceName ?? string.Empty;
            JobName = jobName ?? string.Empty;
            SerialNumber = serialNumber ?? string.Empty;
            FileDate = fileDate;
            CurveHeader = curveHeader;
            JobHeader = jobHeader;
        }
    }
}
