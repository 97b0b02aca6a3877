/*
 * A WPF dialog for editing the standard bolt length rows of the active catalog's parts repository.
 * Opening it writes an undo start mark on every catalog file's undo recorder, and closing always
 * undoes back to that mark, so only Apply keeps changes: it saves pending grid edits, accepts the
 * repository changes, moves the marks past them, flags the catalog as modified and closes. The
 * list box shows two unit defaults plus one entry per bolt standard, kept index-for-index in
 * m_stdBoltDef, and selecting an entry loads its length rows into the grid. Grid cell edits are
 * gathered in m_stdBoltLengthChanged and written back when the selection changes or on Apply.
 */
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class StandardBoltLengthEditMapping : Window
    {
        /// <summary>
        /// One marker name is shared by every WriteStartMark, DiscardUndo and Undo call, so they
        /// all address the same undo segment.
        /// </summary>
        private static string s_undoMarker = "EditStandardBoltLengthMappingDialog";

        private string m_activedCatalogName = System.String.Empty;
        /// <summary>
        /// Parallel to lbBoltMappingStd's items: entry i describes list item i. The two unit
        /// defaults come first and have an empty standard name.
        /// </summary>
        public List<ClBoltStandardDesc> m_stdBoltDef;
        /// <summary>
        /// Grid rows edited since the last save, or null when none are pending; SaveChangedRows,
        /// standard removal and the Delete key all shrink or clear it.
        /// </summary>
        private List<ClBoltStandardLength> m_stdBoltLengthChanged;
        private string m_saveCell = System.String.Empty;

        private SnCManager m_snCManager;
        private Dictionary<string, CatalogFileObject> m_catalogFileobjects;
        /// <summary>
        /// Selected index into both lbBoltMappingStd and m_stdBoltDef; it is also the selection
        /// restored when the list is rebuilt.
        /// </summary>
        private int m_lbBoltMappingStdIdx = 0;

        private PartsRepository.PartsRepository m_catalogRepository;

        public StandardBoltLengthEditMapping(string activedCatalogName, ref Dictionary<string, CatalogFileObject> CatalogFileobjects)
        {
            this.InitializeComponent();

            // Runs after InitializeComponent because it fills named controls such as ltCatalogName
            // and lbBoltMappingStd.
            ExtraInitializeComponent(activedCatalogName, ref CatalogFileobjects);
        }

        /// <summary>
        /// Marks are written on every catalog file, not only the active one, so PreClose can roll
        /// all of them back; the active name must be a key in the dictionary.
        /// </summary>
        private void ExtraInitializeComponent(string activedCatalogName, ref Dictionary<string, CatalogFileObject> CatalogFileobjects)
        {
            this.Icon = HelperUtils.loadIcon(PnPAcExeBrandRes.Resourses.SEAppIco);

            m_activedCatalogName = activedCatalogName;

            m_catalogFileobjects = CatalogFileobjects;

            // prepare the commit of compact and save operations
            foreach (CatalogFileObject catalogFileObject in m_catalogFileobjects.Values)
            {
                catalogFileObject.UndoRecorder.WriteStartMark(s_undoMarker);
            }

            m_catalogRepository = m_catalogFileobjects[m_activedCatalogName].PartsRepository;

            // set activated catalog name (only file name without path to show on LABEL
            string catalogName = Path.GetFileNameWithoutExtension(activedCatalogName);
            ltCatalogName.Content = string.Format("{0} {1}", "Catalog:", catalogName);

            lbBoltMappingStd_Initialize(string.Empty, string.Empty, reInit: false);

        }

        /// <summary>
        /// One size range returned by the add popup; btAddBoltStandard_Click turns it into lengths
        /// from LengthFrom to LengthTo in Increment steps.
        /// </summary>
        public class ClBoltStandardAdd
        {
            public string BoltSize { get; set; }
            public Double LengthFrom { get; set; }
            public Double LengthTo { get; set; }
            public Double Increment { get; set; }
        }
        public class ClBoltStandardDesc
        {
            public string BoltCompatibleStd { get; set; }
            public string LengthUnit { get; set; }
        }
        /// <summary>
        /// Grid row wrapper; the def is the backing repository row, and it stays null for a row
        /// typed into the grid that is not stored yet.
        /// </summary>
        private class ClBoltStandardLength
        {
            private PnPRow m_def = null;
            public string BoltSize { get; set; }
            public Double StandardLength { get; set; }
            public PnPRow getDef()
            {
                return m_def;
            }
            public void setDef(PnPRow def)
            {
                m_def = def;
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // Pending edits must reach the repository before AcceptChanges, or they would be lost
            // when the window closes.
            SaveChangedRows();

            // save all changes in PartsRepository
            m_catalogRepository.AcceptChanges();

            // Finish the recording operations of compact and save
            foreach (CatalogFileObject catalogFileObject in m_catalogFileobjects.Values)
            {
                // Closing runs PreClose, which undoes to the marker; dropping the old mark and
                // writing a fresh one after the accepted changes keeps that undo from reverting
                // them.
                catalogFileObject.UndoRecorder.DiscardUndo(s_undoMarker);
            }
            foreach (CatalogFileObject catalogFileObject in m_catalogFileobjects.Values)
            {
                catalogFileObject.UndoRecorder.WriteStartMark(s_undoMarker);
            }
            m_catalogFileobjects[m_activedCatalogName].CatalogModified = true;

            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            PreClose();
        }
        /// <summary>
        /// Undoes each recorder back to s_undoMarker with redo recording switched off, then
        /// restores the previous redo setting in finally; exceptions are swallowed so every
        /// recorder is still tried.
        /// </summary>
        private void PreClose()
        {
            foreach (CatalogFileObject catalogFileObject in m_catalogFileobjects.Values)
            {
                PnPUndoRecorder pnpUndoRecorder = catalogFileObject.UndoRecorder;

                bool redoRecording = pnpUndoRecorder.EnableRedoRecording(false);
                try
                {
                    pnpUndoRecorder.Undo(s_undoMarker);
                }
                catch (System.Exception) { } //do not care any failure now
                finally
                {
                    pnpUndoRecorder.EnableRedoRecording(redoRecording);
                }

            }
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }

        private void StandardBoltLengthEditMappingDialog_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                this.InvokeHelp();
            }
        }

        private void InvokeHelp()
        {
            HelpHookup.InvokeHelp("StandardBoltLengthMappingEditDialog");
        }
        /// <summary>
        /// Builds the list text, e.g. ("ANSI", "mm") gives "ANSI (" + the metric resource + ")";
        /// any unit other than exactly "mm" gets the imperial text.
        /// </summary>
        public string lbBoltMappingStd_getUnitLongDesc(string bStd, string bUnit)
        {
            return string.Format("{0} ({1})", bStd, bUnit.Equals("mm") ? Properties.Resources.IDS_UNIT_METRIC : Properties.Resources.IDS_UNIT_IMPERIAL);
        }
        private void lbBoltMappingStd_Initialize(string addStandard, string addUnit, bool reInit)
        {
            int i;
            if (reInit)
            {
                // Removing item 0 nItems times empties the list, since the remaining items shift
                // down after each removal.
                int nItems = lbBoltMappingStd.Items.Count;
                for (i = 0; i < nItems; i++)
                {
                    lbBoltMappingStd.Items.Remove(lbBoltMappingStd.Items[0]);
                }
            }

            List<ClBoltStandardDesc> boltStdDef = new List<ClBoltStandardDesc>();
            // The unit defaults always occupy indexes 0 ("in") and 1 ("mm").
            string[] units = { "in", "mm" };
            i = 0;
            foreach (string unit in units)
            {
                ListBoxItem newItem = new ListBoxItem();
                string longStdDesc = lbBoltMappingStd_getUnitLongDesc(" Default", unit);
                newItem.Content = longStdDesc;
                newItem.ToolTip = Properties.Resources.IDS_SBLAM_UNITDEFAULT_TOOLTIP;
                lbBoltMappingStd.Items.Add(newItem);
                boltStdDef.Add(new ClBoltStandardDesc()
                {
                    BoltCompatibleStd = "",
                    LengthUnit = unit
                });
                i++;
            }

            // Rows whose first column is null are skipped, and i counts only added items, so it
            // stays equal to the list box index. When addStandard and addUnit match a row, that
            // index is remembered, e.g. the second standard added here gets index 3.
            foreach (System.Data.DataRow row in m_catalogRepository.GetStandardBoltStdDefinitions().Rows)
            {
                if (!row.IsNull(0))
                {
                    ListBoxItem newItem = new ListBoxItem();
                    string longStdDesc = lbBoltMappingStd_getUnitLongDesc(row["BoltCompatibleStd"].ToString(), row["LengthUnit"].ToString());
                    newItem.Content = longStdDesc;
                    lbBoltMappingStd.Items.Add(newItem);
                    boltStdDef.Add(new ClBoltStandardDesc()
                    {
                        BoltCompatibleStd = row["BoltCompatibleStd"].ToString(),
                        LengthUnit = row["LengthUnit"].ToString()
                    });
                    if (!string.IsNullOrEmpty(addStandard)
                        && addStandard.Equals(row["BoltCompatibleStd"].ToString())
                        && addUnit.Equals(row["LengthUnit"].ToString())
                    )
                    {
                        m_lbBoltMappingStdIdx = i;
                    }
                    i++;
                }
            }

            m_stdBoltDef = boltStdDef;
            // With no match, the previous index is reused. A changed SelectedIndex raises
            // lbBoltMappingStd_SelectionChanged, which loads the grid.
            lbBoltMappingStd.SelectedIndex = m_lbBoltMappingStdIdx;
        }
        private void lbBoltMappingStd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Saving must come before m_lbBoltMappingStdIdx is updated, because SaveChangedRows
            // writes edits under the standard at that index, which is still the previous
            // selection.
            SaveChangedRows();
            if (lbBoltMappingStd.SelectedIndex >= 0)
            {
                m_lbBoltMappingStdIdx = lbBoltMappingStd.SelectedIndex;
                ClBoltStandardDesc ptd = m_stdBoltDef[m_lbBoltMappingStdIdx];
                dgBoltLength.ItemsSource = LoadCollectionData(ptd.BoltCompatibleStd, ptd.LengthUnit);
                // The unit defaults have no standard name and cannot be removed.
                if (string.IsNullOrEmpty(m_stdBoltDef[m_lbBoltMappingStdIdx].BoltCompatibleStd))
                {
                    btRemBoltStandard.IsEnabled = false;
                }
                else
                {
                    btRemBoltStandard.IsEnabled = true;
                }
            }
        }
        private void dgBoltLength_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            DataGrid dg = (DataGrid)sender;
            // Delete is handled only when focus is not in a cell's TextBox. Each selected row that
            // has a backing row is deleted in the repository and dropped from the pending edits;
            // rows typed into the grid without a def are ignored.
            if (e.Key == Key.Delete && !(e.OriginalSource is TextBox))
            {
                foreach (object obj in dg.SelectedItems)
                {
                    var x = obj as ClBoltStandardLength;
                    if (x != null && x.getDef() != null)
                    {
                        if (m_stdBoltLengthChanged != null)
                        {
                            m_stdBoltLengthChanged.Remove(x);
                        }
                        x.getDef().Delete();
                    }
                }
            }
        }
        private List<ClBoltStandardLength> LoadCollectionData(string BoltCompatibleStd, string LengthUnit)
        {
            List<ClBoltStandardLength> stdBoltLen = new List<ClBoltStandardLength>();
            // A null or empty result yields an empty list; StandardLength is cast straight to
            // double, so the column must hold a double.
            PnPRow[] rows = m_catalogRepository.GetStandardBoltLengthEntrys(BoltCompatibleStd, LengthUnit);
            if (rows != null && rows.Length > 0)
            {
                for (int ri = 0; ri < rows.Length; ri++)
                {
                    PnPRow row = rows[ri];
                    ClBoltStandardLength blEntry = new ClBoltStandardLength()
                    {
                        BoltSize = row["BoltSize"].ToString(),
                        StandardLength = (double)row["StandardLength"]
                    };
                    blEntry.setDef(row);
                    stdBoltLen.Add(blEntry);
                }
            }
            return stdBoltLen;
        }
        private void btAddBoltStandard_Click(object sender, RoutedEventArgs e)
        {
            // The popup runs modally, and its public fields are read afterwards only when
            // m_rangeAdded is true.
            StandardBoltLengthAddMapping popup = new StandardBoltLengthAddMapping(this);
            popup.Owner = this;
            popup.ShowDialog();

            if (popup.m_rangeAdded == true)
            {
                string boltStdName = popup.m_boltStdName;
                string boltStdUnit = popup.m_boltStdUnit;
                List<ClBoltStandardAdd> addedSizes = popup.m_addedSizes;
                ProgressDialog pDlg = new ProgressDialog(ref m_snCManager);
                // m_addCount is the number of lengths to generate, so each ProgressStep advances
                // an equal share of 100.
                pDlg.ProgressIncrement = 100.0 / popup.m_addCount;
                pDlg.SetMainOperationText(Properties.Resources.IDS_SBLAM_ADD_PROGRESS);
                pDlg.Show();

                for (int j = 0; j < addedSizes.Count; j++)
                {
                    ClBoltStandardAdd each = addedSizes[j];
                    string size = each.BoltSize;
                    Double fr = each.LengthFrom;
                    Double to = each.LengthTo;
                    Double ic = each.Increment;
                    pDlg.SetSubOperationText(string.Format(Properties.Resources.IDS_SBLAM_ADD_PROGRESS_BOLTSIZE, size));
                    // For example, From 10, To 20 and Increment 5 give 10, 15 and 20. Lengths
                    // already stored for this standard, size and unit are skipped, so repeated
                    // ranges create no duplicates.
                    for (Double i = fr; i <= to; i = i + ic)
                    {
                        pDlg.ProgressStep();
                        if (!m_catalogRepository.hasStandardBoltLengthEntry(boltStdName, size, (double)i, boltStdUnit))
                        {
                            Part newPart = m_catalogRepository.NewPart("StandardBoltLength");
                            newPart["BoltCompatibleStd"] = boltStdName;
                            newPart["BoltSize"] = size;
                            newPart["StandardLength"] = i;
                            newPart["LengthUnit"] = boltStdUnit;
                            m_catalogRepository.AddPart(newPart);
                        }
                    }
                }
                // Rebuilds the list and selects the standard just added, which reloads the grid.
                lbBoltMappingStd_Initialize(boltStdName, boltStdUnit, reInit: true);
                pDlg.ProgressStepComplete();
            }
        }
        private void btRemBoltStandard_Click(object sender, RoutedEventArgs e)
        {
            string bcs, lut;
            // The remove button is enabled only for named standards, so this index never points at
            // a unit default here.
            bcs = m_stdBoltDef[m_lbBoltMappingStdIdx].BoltCompatibleStd.ToString();
            lut = m_stdBoltDef[m_lbBoltMappingStdIdx].LengthUnit.ToString();
            // Pending grid edits belong to the standard being removed and are dropped.
            m_stdBoltLengthChanged = null;
            PnPRow[] rows = m_catalogRepository.GetStandardBoltLengthEntrys(bcs, lut);
            if (rows != null && rows.Length > 0)
            {
                for (int ri = 0; ri < rows.Length; ri++)
                {
                    rows[ri].Delete();
                }
            }
            // Moving to a default first triggers a reload while the old list still exists; the
            // rebuild that follows keeps index 0.
            lbBoltMappingStd.SelectedIndex = 0;
            lbBoltMappingStd_Initialize(string.Empty, string.Empty, reInit: true);
        }
        private void dgBoltLength_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Contains uses reference equality here, because ClBoltStandardLength does not
            // override Equals, so each edited grid object is listed once.
            var rowitem = (ClBoltStandardLength)e.Row.Item;
            if (m_stdBoltLengthChanged == null)
            {
                m_stdBoltLengthChanged = new List<ClBoltStandardLength>();
            }
            if (!m_stdBoltLengthChanged.Contains(rowitem))
            {
                m_stdBoltLengthChanged.Add(rowitem);
            }
        }
        /// <summary>
        /// Writes each pending grid row under the standard and unit at m_lbBoltMappingStdIdx, then
        /// clears the pending list. A row without a backing row is added only if its length is
        /// above zero and it has a size; a null size is accepted only under a unit default, and an
        /// existing matching entry is not added again. Rows that have a backing row get only the
        /// fields that changed.
        /// </summary>
        private void SaveChangedRows()
        {
            if (m_stdBoltLengthChanged != null)
            {
                string boltStd = m_stdBoltDef[m_lbBoltMappingStdIdx].BoltCompatibleStd;
                string lenUnit = m_stdBoltDef[m_lbBoltMappingStdIdx].LengthUnit;

                for (int i = 0; i < m_stdBoltLengthChanged.Count; i++)
                {
                    ClBoltStandardLength bltDesc = m_stdBoltLengthChanged[i];
                    PnPRow m_def = bltDesc.getDef();
                    if (m_def == null)
                    {
                        if ((bltDesc.BoltSize == null && string.IsNullOrEmpty(boltStd) || bltDesc.BoltSize != null) && bltDesc.StandardLength > 0.0)
                        {
                            string newBoltSize = bltDesc.BoltSize;
                            Double newStdLength = bltDesc.StandardLength;
                            if (!m_catalogRepository.hasStandardBoltLengthEntry(boltStd, newBoltSize, newStdLength, lenUnit))
                            {
                                Part newPart = m_catalogRepository.NewPart("StandardBoltLength");
                                // Empty standard or size columns are left unset, so a unit-default
                                // entry is stored without a standard.
                                if (!string.IsNullOrEmpty(boltStd))
                                {
                                    newPart["BoltCompatibleStd"] = boltStd;
                                }
                                if (!string.IsNullOrEmpty(newBoltSize))
                                {
                                    newPart["BoltSize"] = newBoltSize;
                                }
                                newPart["StandardLength"] = newStdLength;
                                newPart["LengthUnit"] = lenUnit;
                                m_catalogRepository.AddPart(newPart);
                            }
                        }
                    }
                    else
                    {
                        if (!bltDesc.BoltSize.Equals(m_def["BoltSize"]))
                        {
                            m_def["BoltSize"] = bltDesc.BoltSize;
                        }
                        if (bltDesc.StandardLength != (Double)m_def["StandardLength"])
                        {
                            m_def["StandardLength"] = bltDesc.StandardLength;
                        }
                    }
                }
                m_stdBoltLengthChanged = null;
            }
        }
    }
}
