/*
 * Holds one named settings section: a case-insensitive key/value table plus six lists of curve
 * point coordinates. AddSection merges another section into this one. Keys from the merged section
 * overwrite existing values, while each point list is copied from it only when this section's list
 * is still empty.
 */
using System;
using System.Collections.Generic;

namespace CallaNo
{
    public class IniSection
    {
        public string Name;
        public Dictionary<string, string> Parameters;
        public List<double> PuntiInfX, PuntiInfY, PuntiSupX, PuntiSupY, CurvaX, CurvaY;
        public IniSection()
        {
            Name = "";
            Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            PuntiInfX = new List<double>();
            PuntiInfY = new List<double>();
            PuntiSupX = new List<double>();
            PuntiSupY = new List<double>();
            CurvaX = new List<double>();
            CurvaY = new List<double>();
        }





        public void AddSection(IniSection section)
        {
            if (section == null)
                return;

            // ------------------------------------------------------------------
            // 1) Unisci i dizionari dei parametri
            // ------------------------------------------------------------------
            foreach (var kv in section.Parameters)
            {
                if (Parameters.ContainsKey(kv.Key) && !string.Equals(kv.Key, "progressivo", StringComparison.OrdinalIgnoreCase))
                {
                    Name = Name;
                };
                // Later merges win for every key, including keys already present here.
                Parameters[kv.Key] = kv.Value;
            }

            // ------------------------------------------------------------------
            // 2) Concatena le liste di punti, solo se questa sezione non ne ha già
            // ------------------------------------------------------------------
            if (PuntiInfX.Count == 0) PuntiInfX.AddRange(section.PuntiInfX);
            // Each list is checked on its own, so the X and Y lists of one curve can come from
            // different sections when only one of them was empty.
            if (PuntiInfY.Count == 0) PuntiInfY.AddRange(section.PuntiInfY);

            if (PuntiSupX.Count == 0) PuntiSupX.AddRange(section.PuntiSupX);
            if (PuntiSupY.Count == 0) PuntiSupY.AddRange(section.PuntiSupY);

            if (CurvaX.Count == 0) CurvaX.AddRange(section.CurvaX);
            if (CurvaY.Count == 0) CurvaY.AddRange(section.CurvaY);
        }
    }
}
