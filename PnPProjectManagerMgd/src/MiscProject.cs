using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Autodesk.ZenlaTro.DataLinks;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// The "Misc" project part: files of the project that are not plant drawings, listed as
    /// MiscItem nodes under PnPDrawingFiles. Its data cache, if any, keeps a single tag registry.
    /// </summary>
    public class MiscProject : Project
    {
        public const string PartName = "Misc";
        private const string TAGREGISTRY = "PnPTagRegistry";

        public MiscProject()
        {
        }

        /// <summary>
        /// Every table of this part uses the one registry.
        /// </summary>
        public override string GetTagRegistryName(string tabname, string colname)
        {
            return TAGREGISTRY;
        }

        /// <summary>
        /// The column of the table, or of its nearest base table, enlisted in the tag registry;
        /// an empty string when there is none.
        /// </summary>
        public override string TagColumnNameForTable(string tabname)
        {
            if (string.IsNullOrEmpty(tabname) || DataLinksManager == null)
                return string.Empty;
            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            List<KeyValuePair<string, string>> enlisted = DataLinksManager.GetTagEnlistedColumns(TAGREGISTRY);
            if (db == null || enlisted == null)
                return string.Empty;

            PnPTable table = db.Tables.Contains(tabname) ? db.Tables[tabname] : null;
            string name = tabname;
            while (!string.IsNullOrEmpty(name))
            {
                foreach (KeyValuePair<string, string> column in enlisted)
                {
                    if (string.Compare(column.Key, name, StringComparison.OrdinalIgnoreCase) == 0)
                        return column.Value;
                }
                table = table == null ? null : table.BaseTable;
                name = table == null ? null : table.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Stamps the drawing and registers it in the cache; Misc drawings carry no part type in
        /// their hint.
        /// </summary>
        public override string GetFingerprintGuid(string sFile, string sTitle, ref bool bSameFileAlreadyExists)
        {
            return GetFingerprintGuid(sFile, sTitle, string.Empty, ref bSameFileAlreadyExists);
        }

        /// <summary>
        /// The default column order is the PnPDataGridColumnOrder element of the part's file, if
        /// it has one.
        /// </summary>
        protected override void LoadDefaultColumnOrder()
        {
            XmlNode node = DocumentElement.SelectSingleNode("PnPDataGridColumnOrder");
            ProjectClassPropertyOrder = node == null ? null : PnPDataGridColumnPersist.FromXmlTextReader(new StringReader(node.OuterXml));
        }

        protected override void TagRegistryEventHandler(object sender, TagRegistryEventArgs e)
        {
            // Misc items carry no tagged plant objects, so registry changes need no follow-up here.
        }
    }

    public class MiscProjectFactory : PnPProjectPartFactory
    {
        public override Project CreateInstance()
        {
            return new MiscProject();
        }
    }
}
