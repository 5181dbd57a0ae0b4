/*
 * Holds the metadata read from a curve file's raw bytes: firmware and scale info, device and job
 * names, serial number, file date, and the curve and job headers. Instances can only be created
 * inside this assembly, through the internal constructor, and are filled in one step by Set. Every
 * property has a private setter, so outside the assembly the object is read-only. Set turns null
 * device, job and serial strings into empty strings, so readers never see null there; the header
 * and info objects are stored exactly as passed.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

#nullable enable

namespace PressDataModel
{
    /// <summary>
    /// Runtime metadata resolved from raw file bytes using firmware-specific mapping.
    /// </summary>
    public sealed class PressRightResolvedMeta
    {
        public PressRightFirmwareInfo FirmwareInfo { get; private set; }
        public ScaleInfo ScaleInfo { get; private set; }

        public string DeviceName { get; private set; }
        public string JobName { get; private set; }

        /// <summary>
        /// Optional serial number (if device provides it). Empty if unknown.
        /// </summary>
        public string SerialNumber { get; private set; }

        public PressRightCurveBinFileInfo CurveHeader { get; private set; }
        public PressRightJobBinFileInfo JobHeader { get; private set; }

        public DateTime FileDate { get; private set; }

        // Keep constructor internal to allow creation only within PressRightFile code if desired.
        internal PressRightResolvedMeta()
        {
        }
        // Internal setter used by loader.
        internal void Set(PressRightFirmwareInfo firmwareInfo, ScaleInfo scaleInfo, string deviceName, string jobName, string serialNumber, DateTime fileDate, PressRightCurveBinFileInfo curveHeader, PressRightJobBinFileInfo jobHeader)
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
