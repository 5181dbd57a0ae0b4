/*
 * Gathers shared helpers of the data model: enumerations of measured quantities and units, a
 * lookup from each unit to its printed symbol, and file-name helpers. GetUniqueFileName runs
 * SanitizeFileName first, then probes the file system until it finds a path not yet taken.
 */
using System.IO;

namespace PressDataModel
{
    public static class Fundamental
    {
        public enum Quantity
        {
            text,
            number,
            force,
            length,
            time,
            speed,
            acceleration,
            value,
            data,
            hour,
            derivative,
            torque,
            angle,
            pressure
        }

        /// <summary>
        /// Each member needs a matching case in StringUnit; a member added here without one prints
        /// as ".".
        /// </summary>
        public enum Unit                            // elenco unità di misura
        {
            none,                               // "";
            Newton,                             // "N";
            decaNewton,                         // "daN";
            chiloNewton,                        // "kN";
            libbre,                             // "lb";
            meters,                             // "m";
            millimeters,                        // "mm";
            micrometers,                        // "µm";
            inch,                               // "in";
            celsius,                            // "°C";
        
            fahrenheit,                         // "°F";
            bar,                                // "Bar";
            seconds,                            // "s";
            watt,                               // "W";
            volt,                               // "V";
            millivolt,                          // "mV";
            ampere,                             // "A";
            microampere,                        // "µA";
            milliampere,                        // "mA";
            ohm,                                // "ohm";
            once,                               // "Oz";
            chilogrammi,                        // "kg";
            tonns,                              // "t";
            yd,                                 // "Yd";
            feet,                               // "ft";
            liters,                             // "l";
            gal,                                // "gal";
            metrisec,                           // "m/s";
            inchesPerSecond,                    // "ips";
            pa,                                 // "Pa";
            cv,                                 // "CV";
            gradi,                              // "°";
            rad,                                // "rad";
            percentuale                         // "%";
        };

        /// <summary>
        /// Returns the symbol shown next to a value; for example, Unit.chiloNewton gives "kN".
        /// Unit.none gives an empty string so callers print a bare number, and any integer cast to
        /// Unit outside the enum gives ".".
        /// </summary>
        public static string StringUnit(Unit unit)
        {
            switch (unit)
            {
                case Unit.none:
                    return "";
                case Unit.Newton:
                    return "N";
                case Unit.decaNewton:
                    return "daN";
                case Unit.chiloNewton:
                    return "kN";
                case Unit.libbre:
                    return "lb";
                case Unit.meters:
                    return "m";
                case Unit.millimeters:
                    return "mm";
                case Unit.micrometers:
                    return "µm";
                case Unit.inch:
                    return "in";
                case Unit.celsius:
                    return "°C";
                case Unit.fahrenheit:
                    return "°F";
                case Unit.bar:
                    return "Bar";
                case Unit.seconds:
                    return "s";
                case Unit.watt:
                    return "W";
                case Unit.volt:
                    return "V";
                case Unit.millivolt:
                    return "mV";
                case Unit.ampere:
                    return "A";
                case Unit.microampere:
                    return "µA";
                case Unit.milliampere:
                    return "mA";
                case Unit.ohm:
                    return "ohm";
                case Unit.once:
                    return "Oz";
                case Unit.chilogrammi:
                    return "kg";
                case Unit.tonns:
                    return "t";
                case Unit.yd:
                    return "Yd";
                case Unit.feet:
                    return "ft";
                case Unit.liters:
                    return "l";
                case Unit.gal:
                    return "gal";
                case Unit.metrisec:
                    return "m/s";
                case Unit.inchesPerSecond:
                    return "ips";
                case Unit.pa:
                    return "Pa";
                case Unit.cv:
                    return "CV";
                case Unit.gradi:
                    return "°";
                case Unit.rad:
                    return "rad";
                case Unit.percentuale:
                    return "%";
                default:
                    return ".";
            }
        }

        /// <summary>
        /// Builds folder/baseName+extension from the sanitised name; if that file exists, it tries
        /// "name (1)", "name (2)" and so on until File.Exists reports a free path. For example,
        /// with Report.csv and Report (1).csv present, baseName Report and extension ".csv" return
        /// the path of Report (2).csv. The extension is appended as given, so it must include its
        /// dot. Only the path is returned; no file is created.
        /// </summary>
        public static string GetUniqueFileName(string folder, string baseName, string extension)
        {
            // Sanitize the base name
            string sanitizedName = SanitizeFileName(baseName);

            // Combine the folder path, sanitized name, and extension
            string fullPath = Path.Combine(folder, sanitizedName + extension);

            // Check if the file already exists and append a number if it does
            int fileCount = 1;
            // The counter starts at 1 and grows by one per taken name, so the lowest free number
            // is used.
            while (File.Exists(fullPath))
            {
                string newFileName = $"{sanitizedName} ({fileCount}){extension}";
                fullPath = Path.Combine(folder, newFileName);
                fileCount++;
            }

            return fullPath;
        }

        /// <summary>
        /// Replaces each listed character with an underscore, so "Lot 3/A:1" becomes "Lot 3_A_1".
        /// Other characters, including spaces and dots, pass through unchanged. A null name throws
        /// NullReferenceException at the first Replace.
        /// </summary>
        public static string SanitizeFileName(string name)
        {
            // Covers path separators, characters reserved in Windows file names, and the null, tab
            // and line-break characters.
            char[] invalidChars = { '\\', '/', ':', '*', '?', '\"', '<', '>', '|', '\0', '\t', '\n', '\r' };
            foreach (char invalidChar in invalidChars)
            {
                name = name.Replace(invalidChar, '_');
            }
            return name;
        }

    }
}
