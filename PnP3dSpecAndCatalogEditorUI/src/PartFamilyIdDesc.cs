using System;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// A part family as the clipboard carries it between catalogs: its id, part type and long description.
    /// </summary>
    [Serializable]
    public class PartFamilyIdDesc
    {
        public string FamilyId { get; set; }
        public string PartType { get; set; }
        public string LongDescription { get; set; }
    }
}
