/*
 * Combines a job-file header and a curve-file header, either of which may be null, into one
 * resolved description of a press result. The job header supplies the firmware info, scale, device
 * name and result date, and the curve header supplies the job name and serial number. A missing
 * source leaves empty strings and a default date. Firmware and scale fall back to new default
 * instances, so the result never carries null for them. A private helper fills zero-valued
 * firmware fields from another firmware info.
 */
using System;

namespace PressDataModel
{
    /// <summary>
    /// Unifica JOB.BIN (priorità operativa) + CURVEx.BIN (storico).
    /// </summary>
    public static class PressRightMetaResolver
    {
        /// <summary>
        /// Each output field comes from only one of the two headers, so curve data never overrides
        /// job data.
        /// </summary>
        public static PressRightResolvedMeta Merge(
            PressRightCurveBinFileInfo curveHeader,
            PressRightJobBinFileInfo jobHeader)
        {
            // fallback se manca il JOB.BIN
            PressRightFirmwareInfo fw = null;
            ScaleInfo scale = null;

            string deviceName = string.Empty;
            string jobName = string.Empty;
            string serialNumber = string.Empty;
            DateTime resultDate = default;

            if (jobHeader != null)
            {
                fw = jobHeader.basicInfo;
                scale = jobHeader.scaleInfo;
                deviceName = jobHeader.DeviceName;
                resultDate = jobHeader.FileDate;
            }

            if (curveHeader != null)
            {
                jobName = curveHeader.JobName;
                serialNumber = curveHeader.SerialNumber;
            }

            if (jobHeader != null && curveHeader != null)
            {
                fw = jobHeader.basicInfo;
                // scale: curve non garantisce, lasciamo jobHeader
            }

            // ulteriore safety
            if (fw == null) fw = new PressRightFirmwareInfo(false);
            if (scale == null) scale = new ScaleInfo();

            var resolved = new PressRightResolvedMeta();
            // Both original headers are passed along, so the result still shows which of them was
            // null.
            resolved.Set(fw, scale, deviceName, jobName, serialNumber, resultDate, curveHeader, jobHeader);
            return resolved;
        }

        /// <summary>
        /// Replaces each numeric field of target only when it is 0, so values already set on target
        /// are kept; a false ForElectricPress takes src's flag.
        /// </summary>
        private static void MergeFirmwareInfoSilently(PressRightFirmwareInfo target, PressRightFirmwareInfo src)
        {
            // merge minimale: se target non ha valori “più informati”, prendi src
            if (target == null || src == null) return;

            // set "safe"
            if (target.Protocol == 0) target.Protocol = src.Protocol;
            if (target.Extensions == 0) target.Extensions = src.Extensions;
            if (target.Release == 0) target.Release = src.Release;

            // bool non può essere "nullato": se false, prendi src
            if (!target.ForElectricPress)
                target.ForElectricPress = src.ForElectricPress;

            // lunghezze/dimensioni: se target è 0, prendi quelle di src
            if (target.MaxLenDeviceName == 0) target.MaxLenDeviceName = src.MaxLenDeviceName;
            if (target.MaxLenJobName == 0) target.MaxLenJobName = src.MaxLenJobName;
            if (target.MaxLenOrderName == 0) target.MaxLenOrderName = src.MaxLenOrderName;
            if (target.MaxLenUserName == 0) target.MaxLenUserName = src.MaxLenUserName;
            if (target.MaxLenPartNumber == 0) target.MaxLenPartNumber = src.MaxLenPartNumber;

            if (target.DimJobHead == 0) target.DimJobHead = src.DimJobHead;
            if (target.DimPhase == 0) target.DimPhase = src.DimPhase;
            if (target.DimCheckPoint == 0) target.DimCheckPoint = src.DimCheckPoint;

            if (target.MaxNumOfPhases == 0) target.MaxNumOfPhases = src.MaxNumOfPhases;
            if (target.MaxNumCheckPoint == 0) target.MaxNumCheckPoint = src.MaxNumCheckPoint;

            if (target.MaxLenPhaseName == 0) target.MaxLenPhaseName = src.MaxLenPhaseName;
        }
    }
}
