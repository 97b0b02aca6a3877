// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository): part families found by their long
// description and cloned, with their sizes and ports, into another repository (duplicating a family or pasting it
// into another catalog).
using System;
using System.Collections.Generic;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    public partial class PartsRepository
    {
        internal const string FamilyLongDescProperty = "PartFamilyLongDesc";

        /// <summary>The parts of the class whose family long description is the one given (case ignored).</summary>
        public PartQueryResults SelectPartsByFamilyName(string className, string familyLongDescription)
        {
            List<PnPRow> result = new List<PnPRow>();
            PnPTable table = ClassTable(className, false);
            if (table != null && table.AllColumns.Contains(FamilyLongDescProperty))
            {
                foreach (PnPRow row in table.Select())
                {
                    if (string.Equals(Convert.ToString(row[FamilyLongDescProperty]), familyLongDescription, StringComparison.OrdinalIgnoreCase))
                        result.Add(row);
                }
            }
            return new PartQueryResults(this, result.ToArray());
        }

        /// <summary>
        /// Copies of every part (size) of the family, with their ports, made in the target repository under one new
        /// family id and new part guids; partIdMap gets each new guid's source guid. The copies are not yet stored
        /// (see AddPart); an unknown family gives none.
        /// </summary>
        public Part[] ClonePartsFamilyTo(string partFamilyGuid, PartsRepository target, Dictionary<string, string> partIdMap)
        {
            List<Part> clones = new List<Part>();
            string newFamilyId = Guid.NewGuid().ToString();
            foreach (string className in GetAvailablePartTypes())
            {
                using (PartQueryResults parts = SelectPartsByFamilyGuid(className, partFamilyGuid))
                {
                    Part source;
                    while ((source = parts.NextPart()) != null)
                    {
                        Part clone = target.NewPart(className);
                        foreach (string name in source.PropertyNames)
                        {
                            if (name != PartGuidProperty && name != FamilyIdProperty)
                                clone[name] = source[name];
                        }
                        clone[FamilyIdProperty] = newFamilyId;
                        foreach (Port port in source.Ports)
                        {
                            Port copy = clone.NewPort(port.Name);
                            foreach (string name in port.PropertyNames)
                                copy[name] = port[name];
                            clone.Ports.Add(copy);
                        }
                        if (partIdMap != null)
                            partIdMap[clone.PartGuid] = source.PartGuid;
                        clones.Add(clone);
                    }
                }
            }
            return clones.ToArray();
        }
    }
}
