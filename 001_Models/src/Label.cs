/*
 * Holds one label site on a map as public fields, and clones it with its own list of cloned parent
 * match groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Models
{
    public class Label : ICloneable
    {
        public object Clone()
        {
            var c = (Label)MemberwiseClone();
            // MemberwiseClone alone would leave the copy sharing this list, so a new list of each
            // group's clone replaces it.
            c.ParentMatchgroups = ParentMatchgroups.Select(mg => (MatchGroup) mg.Clone()).ToList();
            return c;
        }

        public int Channel;
        public float Coverage;
        public int LabelId;
        public long MapId;
        public string MatchType;
        public float Occurence;
        public List<MatchGroup> ParentMatchgroups = new List<MatchGroup>();

        //Not used for BNX files
        public int HapSite;
        public double RelPosition;
        public float Stdev;
    }
}
