using Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// A mapping of the valve operator editor as it is saved: the valve bodies of sizes From..To and the actuator they
    /// are combined with.
    /// </summary>
    public class ValveOperatorMapping
    {
        public NominalDiameter From { get; set; }
        public NominalDiameter To { get; set; }
        public Part[] ValveBodies { get; set; }
        public Part Actuator { get; set; }
    }
}
