/*
 * Builds a dialog that compares part families listed in an Excel workbook against a spec or
 * catalog repository and shows which families differ. The constructor does all the loading:
 * FetchPartFamilyDataFromExcel scans the sheets and maps family ids to sheet names and class
 * names, then FetchPartFamilyData queries the repository for each family and runs an
 * import-difference check against its sheet. Results are kept in two nested dictionaries keyed by
 * part type and family id, one for all families and one for changed families only. On Load those
 * dictionaries fill a tree; choosing a family node loads its DataTable into the grid, and OK or
 * Apply only flag the spec or catalog as modified.
 */
using System;
using System.Windows.Forms;
using System.Data;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using System.Collections.Generic;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using System.IO;
using System.Collections.Specialized;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class ResolveExcelImportChanges : Form
    {
        /// <summary>
        /// At most one of these two is set per dialog; whichever is non-null decides IsSpec and
        /// which PartsRepository the Repository property returns.
        /// </summary>
        SpecFileObject m_SFO = null;
        CatalogFileObject m_CFO = null;

        String m_excelFileName = null;
        List<string> m_excelSheetNames = null;
        /// <summary>
        /// May be null; it is passed as-is to every PnPExcelSheetImportSource created here.
        /// </summary>
        ClosedXML.Excel.XLWorkbook m_wb = null;

        /// <summary>
        /// Part type (class name) to family id to helper for every family found in the repository;
        /// a part type whose families were all missing still gets an empty inner dictionary.
        /// </summary>
        Dictionary<string, Dictionary<string, PartFamilyInfoHelper>> m_partFamilyNames = null;
        /// <summary>
        /// Same shape as m_partFamilyNames but holds only families whose sheet differs; a part type
        /// is added only when it has at least one such family.
        /// </summary>
        Dictionary<string, Dictionary<string, PartFamilyInfoHelper>> m_partFamilyNamesDiff = null;

        /// <summary>
        /// Family id to the first sheet name it was found on; later sheets with the same id do not
        /// overwrite it.
        /// </summary>
        Dictionary<string, string> m_ExcelSheetDic = new Dictionary<string, string>();
        /// <summary>
        /// Class name to the family ids read from the sheets in sheet order; an id can appear more
        /// than once, and FetchPartFamilyData skips the repeats.
        /// </summary>
        Dictionary<string, StringCollection> m_ExcelSheetAndIdDic = new Dictionary<string, StringCollection>();

        /// <summary>
        /// Stepped during construction: once after InitializeComponent, once per scanned sheet,
        /// once after the sheet scan and once per part type.
        /// </summary>
        ProgressDialog m_progressBar = null;

        /// <summary>
        /// Outcome of FindDifferenceByPartFamily; eFailed makes FetchPartFamilyData stop and return
        /// false.
        /// </summary>
        enum DiffType
        {
            eSucceedWithDiff = 0,
            eSucceedWithoutDiff = 1,
            eFailed = 2
        }
    
        /// <summary>
        /// Workbook and sheet list must be stored before InitializeData, because the sheet scan it
        /// triggers reads m_wb and ExcelSheetNames.
        /// </summary>
        public ResolveExcelImportChanges(ref SpecFileObject SFO, ref ProgressDialog progressBar, String exceFileName, List<string> sheets = null, ClosedXML.Excel.XLWorkbook wb = null)
        {
            m_progressBar = progressBar;

            InitializeComponent();

            progressBar.ProgressStep();

            m_wb = wb;
            if (sheets != null)
            {
                m_excelSheetNames = sheets;
            }

            InitializeData(SFO, null, exceFileName);
        }

        public ResolveExcelImportChanges(ref CatalogFileObject CFO, ref ProgressDialog progressBar, String excelFileName, List<string> sheets = null, ClosedXML.Excel.XLWorkbook wb = null)
        {
            m_progressBar = progressBar;

            InitializeComponent();

            m_progressBar.ProgressStep();

            m_wb = wb;
            if (sheets != null)
            {
                m_excelSheetNames = sheets;
            }

            InitializeData(null, CFO, excelFileName);
        }

        /// <summary>
        /// Runs the whole Excel scan and repository comparison synchronously, so it is slow for
        /// large workbooks. m_SFO or m_CFO must be set before IsSpec is read below.
        /// </summary>
        public void InitializeData(SpecFileObject SFO, CatalogFileObject CFO, String excelFileName)
        {
            m_excelFileName = excelFileName;
            m_PnP3dDataGridViewControl.ExcelFileName = excelFileName;

            if (SFO != null)
            {
                m_SFO = SFO;
            }
            if (CFO != null)
            {
                m_CFO = CFO;
            }

            if (IsSpec)
            {
                m_Label_TypeName.Text = String.Format(Properties.Resources.IDS_FRMT_SPEC, SFO.PartsRepository.Name);
            }
            else
            {
                m_Label_TypeName.Text = String.Format(Properties.Resources.IDS_FRMT_CATALOG, CFO.PartsRepository.Name);
            }

            FetchPartFamilyData();
            // Assigned only after the fetch, so the grid gets the repository after any change
            // cells were added during the comparison.
            m_PnP3dDataGridViewControl.Repository = Repository;
        }

        /// <summary>
        /// Returns false only while m_partFamilyNames is null; FetchPartFamilyData assigns it
        /// before reading any family, even in the cases where it later returns false.
        /// </summary>
        public bool Prepare()
        {
            if (m_partFamilyNames == null)
            {
                return false;
            }

            return true;
        }

        # region Event Handlers
        private void ResolveExcelImportChanges_Load(object sender, EventArgs e)
        {
            // The parameterless overload adds the root node first; both overloads add part type
            // nodes under Nodes[0].
            InitTreeNode();
        }

        private void m_CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Only the root's children are rebuilt, so the root node persists across toggles and
            // is reselected afterwards.
            m_TreeView.Nodes[0].Nodes.Clear();
            if (m_partFamilyNames == null)
            {
                return;
            }

            if (m_CheckBox.Checked)
            {
                //Show difference
                if (m_partFamilyNamesDiff != null || m_partFamilyNamesDiff.Count > 0)
                {
                    InitTreeNode(true);
                }
            }
            else
            {
                InitTreeNode(false);
            }

            m_TreeView.SelectedNode = m_TreeView.Nodes[0];
        }

        private void m_TreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // The root node carries no data table, so selecting it leaves the grid unchanged.
            if (m_TreeView.Nodes[0].IsSelected)
            {
                return;
            }

            // Part type nodes are named with a key of m_partFamilyNames, so they return here; only
            // family nodes, whose parent is a part type node, reach the grid update.
            string id = e.Node.Name;
            //Select a part type node.
            if (m_partFamilyNames.ContainsKey(id))
            {
                return;
            }
                
            string parsetCaption = e.Node.Parent.Name;
            if (!m_partFamilyNames.ContainsKey(parsetCaption))
            {
                return;
            }

            Dictionary<string, PartFamilyInfoHelper> partFamilyInfoHelperDicSelect = m_partFamilyNames[parsetCaption];
            if (!partFamilyInfoHelperDicSelect.ContainsKey(id))
            {
                return;
            }
            DataTable dt = partFamilyInfoHelperDicSelect[id].PartFamilyDataTable;
            // Shows the repository's rows for that family; cells flagged as changed were already
            // recorded in the grid control's changeCells during construction.
            m_PnP3dDataGridViewControl.SetDataGridViewSource(Repository, ref dt, true);
        }

        /// <summary>
        /// OK and Apply only set the modified flag on the spec or catalog object; OK also closes
        /// the form.
        /// </summary>
        private void m_btn_OK_Click(object sender, EventArgs e)
        {
            if (IsSpec)
            {
                m_SFO.SpecModified = true;
            }
            else
            {
                m_CFO.CatalogModified = true;
            }

            this.Close();
        }

        private void m_btn_Cancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void m_Apply_Click(object sender, EventArgs e)
        {
            if (IsSpec)
            {
                m_SFO.SpecModified = true;
            }
            else
            {
                m_CFO.CatalogModified = true;
            }
        }

        private void m_btn_Help_Click(object sender, EventArgs e)
        {
            InvokeHelp();
        }

        private void m_Panel_Bottom_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            InvokeHelp();
        }
        #endregion


        #region private members
        /// <summary>
        /// True whenever a SpecFileObject was supplied; otherwise the dialog works on the catalog.
        /// </summary>
        private bool IsSpec
        {
            get
            {
                if (m_SFO != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private PnPDatabase CurrentDatabase
        {
            get
            {
                return Repository.Database;
            }
        }

        /// <summary>
        /// Prefers the spec's repository when both objects are present, and returns null when
        /// neither is.
        /// </summary>
        private PartsRepository.PartsRepository Repository
        {
            get
            {
                if (m_SFO != null)
                {
                    return m_SFO.PartsRepository;
                }

                if (m_CFO != null)
                {
                    return m_CFO.PartsRepository;
                }

                return null;
            }
        }

        /// <summary>
        /// Lazily reads sheet names from the file only when the constructor received no list, and
        /// caches them in m_excelSheetNames.
        /// </summary>
        public List<String> ExcelSheetNames
        {
            get
            {
                if (m_excelSheetNames == null)
                {
                    m_excelSheetNames = ExcelUtils.GetSheets(m_excelFileName);
                }
                return m_excelSheetNames;
            }
        }

        /// <summary>
        /// Called once from Load; it adds the root node that every other tree method indexes as
        /// Nodes[0].
        /// </summary>
        private void InitTreeNode()
        {
            if (IsSpec)
            {
                m_TreeView.Nodes.Add(Resources.IDS_FRMT_SPEC_PARTS);
            }
            else
            {
                m_TreeView.Nodes.Add(Resources.IDS_FRMT_CATALOG_PARTS);
            }

            InitTreeNode(false);
            
            // With no differing families there is nothing to act on, so the grid's toolbar buttons
            // are turned off.
            if (m_partFamilyNamesDiff == null || m_partFamilyNamesDiff.Count <= 0)
            {
                m_PnP3dDataGridViewControl.EnableToolbarBtn(false);
            }
        }

        /// <summary>
        /// Fills the root with one node per part type from either the full or the diff dictionary.
        /// Node Name holds the key used for lookups in AfterSelect, while Text holds a display
        /// string.
        /// </summary>
        private void InitTreeNode(bool showDiff)
        {
            if (m_partFamilyNames == null)
            {
                return;
            }

            Dictionary<string, Dictionary<string, PartFamilyInfoHelper>> dicts = m_partFamilyNames;
            if (showDiff)
            {
                dicts = m_partFamilyNamesDiff;
            }
            foreach (KeyValuePair<string, Dictionary<string, PartFamilyInfoHelper>> pair in dicts)
            {
                bool bDiffType = false;
                string text = pair.Key;
                string textBak = text;                
                if (Repository != null)
                {
                    textBak = Repository.GetPartTypeDisplayName(text);
                }
                TreeNode node = new TreeNode();
                node.Name = text;
                // Highlighting is decided against the diff dictionary even in the full view, so
                // changed types and families stand out among unchanged ones.
                if (m_partFamilyNamesDiff != null && m_partFamilyNamesDiff.ContainsKey(text))
                {
                    node.BackColor = System.Drawing.Color.Yellow;
                    bDiffType = true;
                }

                node.Text = textBak;
                node.ToolTipText = string.Empty;
                foreach (KeyValuePair<string, PartFamilyInfoHelper> pairFamily in pair.Value)
                {
                    TreeNode node2 = new TreeNode();
                    node2.Name = pairFamily.Key;
                    node2.ToolTipText = string.Empty;
                    // Example: family F1 read from sheet Valves of Book.xlsx gets a yellow node
                    // whose tooltip is the resource format filled with Valves and Book.xlsx.
                    if (bDiffType == true && m_partFamilyNamesDiff[text] != null && m_partFamilyNamesDiff[text].ContainsKey(pairFamily.Key))
                    {
                        node2.BackColor = System.Drawing.Color.Yellow;
                        if (m_ExcelSheetDic.ContainsKey(pairFamily.Key))
                        {
                            node2.ToolTipText = string.Format(Resources.IDS_CB_TREENODE_TOOLTIP_DIFF, m_ExcelSheetDic[pairFamily.Key], Path.GetFileName(m_excelFileName));
                        }
                    }
                    node2.Text = pairFamily.Value.PartFamilyShortDescription;
                    node.Nodes.Add(node2);
                }
                m_TreeView.Nodes[0].Nodes.Add(node);
            }
        }

        /// <summary>
        /// Returns false as soon as one family's comparison fails, leaving only the part types
        /// processed so far in the dictionaries. Sheets whose family id has no parts in the
        /// repository are silently skipped.
        /// </summary>
        private bool FetchPartFamilyData()
        {
            PartsRepository.PartsRepository pr = Repository;

            m_progressBar.SetMainOperationText(Properties.Resources.IDS_IMPORT_FROM_EXCEL_MAININFO);

            FetchPartFamilyDataFromExcel();
            m_progressBar.ProgressStep();


            m_partFamilyNames = new Dictionary<string, Dictionary<string, PartFamilyInfoHelper>>();
            m_partFamilyNamesDiff = new Dictionary<string, Dictionary<string, PartFamilyInfoHelper>>();
            Dictionary<String, ISheetDescription> SheetsDes = new Dictionary<string, ISheetDescription>();

            Dictionary<string, PartFamilyInfoHelper> partFamilyInfoHelperDic = null;
            Dictionary<string, PartFamilyInfoHelper> partFamilyInfoHelperDicDiff = null;
            ResolveExcelImportChanges.DiffType result;
            DataTable dt = null;
            PartFamilyInfoHelper partFamilyHelper = null;

            foreach (KeyValuePair<String, StringCollection> pair in m_ExcelSheetAndIdDic)
            {
                String partType = pair.Key;
                // Property names are read once per part type and shared by every family of that
                // type.
                StringCollection options = pr.GetPartPropertyNames(partType, false, false);               
                
                partFamilyInfoHelperDic = new Dictionary<string, PartFamilyInfoHelper>();
                partFamilyInfoHelperDicDiff = new Dictionary<string, PartFamilyInfoHelper>(); ;

                foreach (string value in pair.Value)
                {

                    // Guards against the same family id appearing on several sheets, so each
                    // family is queried and compared once per part type.
                    if (!partFamilyInfoHelperDic.ContainsKey(value))
                    {
                        partFamilyHelper = FetchPartFamilyData(pr, partType, value, ref options, ref SheetsDes);
                        if (partFamilyHelper == null)
                        {
                            continue;
                        }
                        partFamilyInfoHelperDic.Add(value, partFamilyHelper);

                        // Only families that were mapped to a sheet are compared; the comparison
                        // reads that single sheet.
                        if (m_ExcelSheetDic.ContainsKey(partFamilyHelper.PartFamilyId))
                        {
                            dt = partFamilyHelper.PartFamilyDataTable;
                            result = FindDifferenceByPartFamily(partFamilyHelper.PartFamilyId, ref dt);
                            if (result == ResolveExcelImportChanges.DiffType.eFailed)
                            {
                                return false;
                            }

                            if (result == ResolveExcelImportChanges.DiffType.eSucceedWithDiff && !partFamilyInfoHelperDicDiff.ContainsKey(value))
                            {
                                partFamilyInfoHelperDicDiff.Add(value, partFamilyHelper);
                            }

                    }
                }
                }                
                // Assigned even when no family of this type was found, which yields a part type
                // node with no children.
                if (!m_partFamilyNames.ContainsKey(partType))
                {
                    m_partFamilyNames.Add(partType, null);
                }
                m_partFamilyNames[partType] = partFamilyInfoHelperDic;

                if (partFamilyInfoHelperDicDiff != null && partFamilyInfoHelperDicDiff.Count > 0)
                {
                    if (!m_partFamilyNamesDiff.ContainsKey(partType))
                    {
                        m_partFamilyNamesDiff.Add(partType, null);
                    }
                    m_partFamilyNamesDiff[partType] = partFamilyInfoHelperDicDiff;
                }

                m_progressBar.ProgressStep();
            }

            if (m_partFamilyNamesDiff == null || m_partFamilyNamesDiff.Count <= 0)
            {
                m_PnP3dDataGridViewControl.EnableToolbarBtn(false);
            }
            return true;
        }

        /// <summary>
        /// Returns null when there is no database or no part matches the family id. The first part
        /// supplies the short description and is handed by ref, together with the query, to the
        /// exporter, which reads the remaining rows.
        /// </summary>
        private PartFamilyInfoHelper FetchPartFamilyData(PartsRepository.PartsRepository rp, String PartType, String FamilyID, ref StringCollection classProperties, ref Dictionary<String, ISheetDescription> SheetsDes)
        {
            if (CurrentDatabase == null)
            {
                return null;
            }

            PartQueryResults queryResult = rp.SelectPartsByFamilyGuid(PartType, FamilyID);
            Part nextPart = queryResult.NextPart();
            if (nextPart == null)
            {
                return null;
            }

            String description = nextPart[HelperUtils.ShortDescription].ToString();
            PartFamilyInfoHelper partFamilyInfoHelper = new PartFamilyInfoHelper(PartType, FamilyID, description);

            // The normalized name is later the key added to SheetsDes; Dictionary.Add throws on a
            // duplicate key, so this relies on the name not already being a key there.
            description = G2ExcelFileDecorator.NormalizeSheetName(description, SheetsDes.Keys, 0);
            partFamilyInfoHelper.PartFamilyShortDescription = description;

            SheetDescriptionData sdd = G2FormatExcelExporter.GetSheetDescription(rp, null, PartType, nextPart, FamilyID);
            // Reuses an already built sheet description when the part type and the GeoScript and
            // bAllPortSame values match and this family's graphic mode is P3D; otherwise the
            // freshly built one is kept.
            foreach (SheetDescriptionData sheetdesc in SheetsDes.Values)
            {
                if (sheetdesc.PartType.Equals(PartType) &&
                    sdd.GraphicMode.Equals("P3D") &&
                    sheetdesc.bAllPortSame.Equals(sdd.bAllPortSame) &&
                    sheetdesc.GeoScript.Equals(sdd.GeoScript))
                {
                    sdd = null;
                    sdd = sheetdesc;
                    break;
                }
            }

            DataTable dt = G2FormatExcelExporter.FechPartFamilyData(FamilyID, classProperties, sdd, ref queryResult, ref nextPart);
            // The first row of the exporter's table is dropped before the table is stored and
            // compared.
            dt.Rows.RemoveAt(0);
            partFamilyInfoHelper.PartFamilyDataTable = dt;

            SheetsDes.Add(description, sdd);
            return partFamilyInfoHelper;
        }

        /// <summary>
        /// Imports the family's Excel sheet against its repository DataTable without writing
        /// anything and copies every differing cell into the grid control's changeCells, which
        /// accumulates across all families.
        /// </summary>
        private DiffType FindDifferenceByPartFamily(String partFamilyId, ref DataTable dt)
        {
            if (String.IsNullOrEmpty(partFamilyId))
            {
                return DiffType.eFailed;
            }

            if (!m_ExcelSheetDic.ContainsKey(partFamilyId))
            {
                return DiffType.eFailed;
            }

            PnPExcelSheetImportSource source = new PnPExcelSheetImportSource(m_excelFileName, m_ExcelSheetDic[partFamilyId], m_wb);
            PnP3dCatalogFullRecordsImportTarget target = new PnP3dCatalogFullRecordsImportTarget(dt);
            PnPImportManager importManager = new PnPImportManager(PnPDatabase.PnPID, PnPDatabase.PnPID, target, source, null);

            PnPDifferances differances = null; ;
            try
            {
                // The source is disposed only on success; an exception skips it and returns
                // eFailed after showing the full exception text.
                differances = importManager.FindDifferances();
                source.Dispose();
            }
            catch (Exception exc)
            {
                System.Windows.Forms.MessageBox.Show(exc.ToString());
                return DiffType.eFailed;
            }

            if (differances == null)
            {
                return DiffType.eSucceedWithoutDiff;
            }

            if (differances.HashTable.Count < 1)
            {
                return DiffType.eSucceedWithoutDiff;
            }

            foreach (System.Collections.DictionaryEntry cell in differances.HashTable)
            {
                m_PnP3dDataGridViewControl.changeCells.Add(cell.Key, cell.Value);
            }

            return DiffType.eSucceedWithDiff;
        }

        /// <summary>
        /// Reads only the first data row of each sheet to learn its family id and class name.
        /// Export summary sheets are skipped by name, case-insensitively.
        /// </summary>
        private void FetchPartFamilyDataFromExcel()
        {

            if (ExcelSheetNames == null)
            {
                return;
            }

            foreach (string sheetName in ExcelSheetNames)
            {
                if (sheetName.StartsWith(PnP3dExportManager.CatalogData, StringComparison.InvariantCultureIgnoreCase) ||
                    sheetName.StartsWith(PnP3dExportManager.SpecData, StringComparison.InvariantCultureIgnoreCase) ||
                    String.Compare(sheetName, Resources.IDS_EXPORT_SPECSHEET, true) == 0 ||
                    String.Compare(sheetName, Resources.IDS_EXPORT_BRANCHTABLE, true) == 0)
                {
                    continue;
                }

                using (PnPExcelSheetImportSource ss = new PnPExcelSheetImportSource(m_excelFileName, sheetName, m_wb))
                {
                    ss.Prepare(null);

                    StringCollection propertyNames = ss.getPropertyNames();
                    // When the version marker column is present an extra row is consumed first, so
                    // the row read below is the next one.
                    if (propertyNames.Contains(ExcelWrapper.CURRENT_G2_EXCEL_FORMAT_VERSION))
                    {
                        ss.Next();
                    }

                    // Sheets lacking either column, with no data row, or with an empty id or class
                    // name add nothing to the maps.
                    if (propertyNames.Contains(HelperUtils.PartFamilyId) && propertyNames.Contains(HelperUtils.PnPClassName) && ss.Next())
                    {
                        String familyId = ss[HelperUtils.PartFamilyId];
                        String ClassName = ss[HelperUtils.PnPClassName];
                        if (String.IsNullOrEmpty(ClassName) || String.IsNullOrEmpty(familyId))
                        {
                            continue;
                        }

                        if (!m_ExcelSheetDic.ContainsKey(familyId))
                        {
                            m_ExcelSheetDic.Add(familyId, sheetName);
                        }

                        if (!m_ExcelSheetAndIdDic.ContainsKey(ClassName))
                        {
                            m_ExcelSheetAndIdDic.Add(ClassName, new StringCollection());
                        }

                        m_ExcelSheetAndIdDic[ClassName].Add(familyId);

                    }

                    m_progressBar.ProgressStep();
                }

            }
        }

        private void InvokeHelp()
        {
            // The help button and a help request from the bottom panel open the same help topic.
            HelpHookup.InvokeHelp("ResolveExcelImportChangesDialog");
        }

        private void m_Label_TypeName_MouseHover(object sender, EventArgs e)
        {
            // Shows the label's own text as a tooltip next to it on hover.
            toolTip1.Show(m_Label_TypeName.Text, m_Label_TypeName);
        }
        #endregion
    }
}
