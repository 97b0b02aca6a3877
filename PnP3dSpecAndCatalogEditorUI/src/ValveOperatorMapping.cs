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

        /// <summary>
        /// The same sizes From..To with the same actuator (by its guid): the window saves such mappings once. The bodies
        /// are those of the range in the one family the window edits.
        /// </summary>
        public override bool Equals(object obj)
        {
            ValveOperatorMapping other = obj as ValveOperatorMapping;
            return other != null && object.Equals(From, other.From) && object.Equals(To, other.To)
                && object.Equals(Actuator == null ? null : Actuator.PartGuid, other.Actuator == null ? null : other.Actuator.PartGuid);
        }

        public override int GetHashCode()
        {
            return (From == null ? 0 : From.GetHashCode()) ^ (To == null ? 0 : To.GetHashCode());
        }
    }
}
