/*
 * Holds one configuration section: key-value text, paired lists of lower points, upper points and
 * curve points. AddSection merges another section into this one; its values replace matching keys,
 * while its point lists are copied only into lists that are still empty, so data already loaded is
 * never combined or replaced.
 */
using System;
using System.Collections.Generic;

namespace CallaNo
{
    public class IniSection
    {
        public string Name;
        public Dictionary<string, string> Parameters;
        public List<double> PuntiInfX;
        public List<double> PuntiInfY;
        public List<double> PuntiSupX;
        public List<double> PuntiSupY;
        public List<double> CurvaX;
        public List<double> CurvaY;
        public IniSection()
        {
            this.Name = "";
            // Keys ignore case, so "Speed" and "SPEED" are one entry.
            this.Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            this.PuntiInfX = new();
            this.PuntiInfY = new();
            this.PuntiSupX = new();
            this.PuntiSupY = new();
            this.CurvaX = new();
            this.CurvaY = new();
        }
        /// <summary>
        /// Example: if this section has CurvaX [1, 2] and the other has CurvaX [5] and PuntiInfX
        /// [3], the result keeps CurvaX [1, 2] and gains PuntiInfX [3].
        /// </summary>
        public void AddSection(IniSection section)
        {
            if (section == null)
                return;

            // Add parameters from the new section
            foreach (var param in section.Parameters)
            {
                // Check if the key already exists and is not "progressivo" (case-insensitive)
                if (this.Parameters.ContainsKey(param.Key) && !string.Equals(param.Key, "progressivo", StringComparison.OrdinalIgnoreCase))
                {

                    // Handle the case where the key already exists
                    this.Name = this.Name;
                    
                }
                // The incoming value always wins, whether or not the key already existed.
                this.Parameters[param.Key] = param.Value; // Overwrite or add
            }

            // Merge arrays and lists only if the current instance has empty data
            if (this.PuntiInfX.Count == 0)
                this.PuntiInfX.AddRange(section.PuntiInfX);

            // Each list is checked on its own, so the X and Y lists of a pair can end up coming
            // from different sections.
            if (this.PuntiInfY.Count == 0)
                this.PuntiInfY.AddRange(section.PuntiInfY);

            if (this.PuntiSupX.Count == 0)
                this.PuntiSupX.AddRange(section.PuntiSupX);

            if (this.PuntiSupY.Count == 0)
                this.PuntiSupY.AddRange(section.PuntiSupY);

            if (this.CurvaX.Count == 0)
                this.CurvaX.AddRange(section.CurvaX);

            if (this.CurvaY.Count == 0)
                this.CurvaY.AddRange(section.CurvaY);
        }
    }
}
