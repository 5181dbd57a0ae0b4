/*
 * Supplies unit symbols for display and builds file paths that do not collide with existing files.
 * StringUnit maps each Unit value to its symbol. GetUniqueFileName first passes the base name
 * through SanitizeFileName, which replaces characters that cannot appear in a file name. It then
 * probes the folder and adds a counter until no file with that name exists.
 */
using System;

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
            pressure,
        }

        public enum Unit
        {
            none,
            Newton,
            decaNewton,
            chiloNewton,
            libbre,
            meters,
            millimeters,
            micrometers,
            inch,
            celsius,
            fahrenheit,
            bar,
            seconds,
            watt,
            volt,
            millivolt,
            ampere,
            microampere,
            milliampere,
            ohm,
            once,
            chilogrammi,
            tonns,
            yd,
            feet,
            liters,
            gal,
            metrisec,
            inchesPerSecond,
            pa,
            cv,
            gradi,
            rad,
            percentuale
        }

        public static string StringUnit(Unit unit)
        {
            switch (unit)
            {
                // none yields an empty string, so appending its symbol to a number adds nothing.
                case Unit.none: return "";
                case Unit.Newton: return "N";
                case Unit.decaNewton: return "daN";
                case Unit.chiloNewton: return "kN";
                case Unit.libbre: return "lb";
                case Unit.meters: return "m";
                case Unit.millimeters: return "mm";
                case Unit.micrometers: return "µm";
                case Unit.inch: return "in";
                case Unit.celsius: return "°C";
                case Unit.fahrenheit: return "°F";
                case Unit.bar: return "Bar";
                case Unit.seconds: return "s";
                case Unit.watt: return "W";
                case Unit.volt: return "V";
                case Unit.millivolt: return "mV";
                case Unit.ampere: return "A";
                case Unit.microampere: return "µA";
                case Unit.milliampere: return "mA";
                case Unit.ohm: return "ohm";
                case Unit.once: return "Oz";
                case Unit.chilogrammi: return "kg";
                case Unit.tonns: return "t";
                case Unit.yd: return "Yd";
                case Unit.feet: return "ft";
                case Unit.liters: return "l";
                case Unit.gal: return "gal";
                case Unit.metrisec: return "m/s";
                case Unit.inchesPerSecond: return "ips";
                case Unit.pa: return "Pa";
                case Unit.cv: return "CV";
                case Unit.gradi: return "°";
                case Unit.rad: return "rad";
                case Unit.percentuale: return "%";
                // Reached only for an integer cast to Unit outside the declared members; it
                // returns '.' instead of throwing.
                default: return ".";
            }
        }

        /// <summary>
        /// The extension is appended exactly as given, so it must include its leading dot and is
        /// not sanitized. Example: if 'Job.csv' and 'Job (1).csv' already exist, the loop returns
        /// the path for 'Job (2).csv'.
        /// </summary>
        public static string GetUniqueFileName(string folder, string baseName, string extension)
        {
            string safeBaseName = SanitizeFileName(baseName);
            string fullPath = System.IO.Path.Combine(folder, safeBaseName + extension);
            int counter = 1;

            // The first candidate has no number; the counter starts at 1 and appears only once the
            // plain name is taken.
            while (System.IO.File.Exists(fullPath))
            {
                string candidateName = $"{safeBaseName} ({counter}){extension}";
                fullPath = System.IO.Path.Combine(folder, candidateName);
                counter++;
            }

            return fullPath;
        }

        public static string SanitizeFileName(string name)
        {
            // Covers the characters Windows does not allow in file names, plus NUL, tab, newline
            // and carriage return. Each becomes an underscore, so 'A/B:C' turns into 'A_B_C'. A
            // null name throws NullReferenceException on the first Replace.
            var invalid = new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|', '\0', '\t', '\n', '\r' };
            foreach (var c in invalid)
            {
                name = name.Replace(c, '_');
            }
            return name;
        }
    }
}
