using System.Collections.Generic;
using Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.ViewModel
{
    /// <summary>
    /// One row of the valve operator mapping: the valve bodies of a family whose sizes lie in Min..Max and the actuator
    /// they are combined with.
    /// </summary>
    public class ValveFamilyItem
    {
        public string ValveFamilyId { get; set; }
        public string ValveFamilyLongDesc { get; set; }
        public string ActuatorDesc { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public List<Part> ValveBodies { get; set; }
        public Part Actuator { get; set; }
    }
}
