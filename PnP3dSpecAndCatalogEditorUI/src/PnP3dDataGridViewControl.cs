using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Shows a part family's sizes with the cells that differ from the Excel file highlighted, a record navigator, and
    /// a toolbar button that takes the Excel values into the repository.
    /// </summary>
    public class PnP3dDataGridViewControl : UserControl
    {
        /// <summary>
        /// Cells that differ from the Excel file, of every family compared: MapCellKey (row's PnPID, column) to the
        /// Excel value.
        /// </summary>
        public Hashtable changeCells = new Hashtable();

        private ToolStrip m_toolStrip;
        private ToolStripButton m_acceptBtn;
        private DataGridView m_grid;
        private DataGridViewRowSpinner m_spinner;
        private DataTable m_table;

        public PnP3dDataGridViewControl()
        {
            m_toolStrip = new ToolStrip();
            m_acceptBtn = new ToolStripButton(Properties.Resources.IDS_ACCEPT_EXCEL_CHANGES);
            m_acceptBtn.Click += new EventHandler(m_acceptBtn_Click);
            m_toolStrip.Items.Add(m_acceptBtn);
            m_grid = new DataGridView();
            m_grid.Dock = DockStyle.Fill;
            m_grid.ReadOnly = true;
            m_grid.AllowUserToAddRows = false;
            m_grid.CellFormatting += new DataGridViewCellFormattingEventHandler(m_grid_CellFormatting);
            m_spinner = new DataGridViewRowSpinner();
            m_spinner.Dock = DockStyle.Bottom;
            m_spinner.RecordIndexChangedEvent += new DataGridViewRowSpinner.RecordIndexChangedHandler(m_spinner_RecordIndexChanged);
            m_toolStrip.Dock = DockStyle.Top;
            Controls.Add(m_grid);
            Controls.Add(m_spinner);
            Controls.Add(m_toolStrip);
        }

        public string ExcelFileName { get; set; }

        public PartsRepository.PartsRepository Repository { get; set; }

        /// <summary>Shows the family's table; with showChanges the cells in changeCells are highlighted.</summary>
        public void SetDataGridViewSource(PartsRepository.PartsRepository rp, ref DataTable dt, bool showChanges)
        {
            Repository = rp;
            m_table = dt;
            m_grid.Tag = showChanges;
            m_grid.DataSource = dt;
            m_spinner.RecordCount = dt == null ? 0 : dt.Rows.Count;
            m_spinner.RecordIndex = 1;
        }

        public void EnableToolbarBtn(bool enable)
        {
            m_acceptBtn.Enabled = enable;
        }

        private object ChangeAt(int rowIndex, string column)
        {
            if (m_table == null || rowIndex < 0 || rowIndex >= m_table.Rows.Count || !m_table.Columns.Contains(PnPDatabase.PnPID))
                return null;
            MapCellKey key = new MapCellKey();
            if (!int.TryParse(Convert.ToString(m_table.Rows[rowIndex][PnPDatabase.PnPID]), out key.id))
                return null;
            key.colName = column;
            return changeCells[key];
        }

        private void m_grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (!(m_grid.Tag is bool) || !(bool)m_grid.Tag || e.ColumnIndex < 0)
                return;
            object excelValue = ChangeAt(e.RowIndex, m_grid.Columns[e.ColumnIndex].DataPropertyName);
            if (excelValue != null)
            {
                e.CellStyle.BackColor = System.Drawing.Color.Yellow;
                m_grid.Rows[e.RowIndex].Cells[e.ColumnIndex].ToolTipText = Convert.ToString(excelValue);
            }
        }

        private void m_spinner_RecordIndexChanged(object sender, DataGridViewRowSpinner.RecordIndexChangedArgs args)
        {
            if (args.newIndex >= 1 && args.newIndex <= m_grid.Rows.Count)
                m_grid.CurrentCell = m_grid.Rows[args.newIndex - 1].Cells[0];
        }

        private void m_acceptBtn_Click(object sender, EventArgs e)
        {
            AcceptChanges();
            m_grid.Refresh();
        }

        /// <summary>
        /// Writes every changed cell's Excel value into the repository: a part property by its name, a port property
        /// by "name_Sn" (port n) or "name_S-ALL" (every port). Returns how many cells were taken; they leave changeCells.
        /// </summary>
        internal int AcceptChanges()
        {
            int taken = 0;
            foreach (DictionaryEntry change in new ArrayList(changeCells))
            {
                MapCellKey key = (MapCellKey)change.Key;
                string partType = Repository.Database.GetRowTableName(key.id);
                Part part = partType == null ? null : Repository.SelectParts(partType, PnPDatabase.PnPID + " = " + key.id).NextPart();
                if (part == null)
                    continue;
                Match port = Regex.Match(key.colName, @"^(.+)_S(\d+|-ALL)$");
                if (part.PropertyNames.Contains(key.colName))
                {
                    part[key.colName] = Typed(part.GetPropertyDesc(key.colName), change.Value);
                }
                else if (port.Success)
                {
                    for (int i = 0; i < part.Ports.Count; i++)
                    {
                        if (port.Groups[2].Value == "-ALL" || port.Groups[2].Value == (i + 1).ToString())
                            part.Ports[i][port.Groups[1].Value] = Typed(part.Ports[i].GetPropertyDesc(port.Groups[1].Value), change.Value);
                    }
                }
                else
                {
                    continue;
                }
                changeCells.Remove(change.Key);
                taken++;
            }
            Repository.AcceptChanges();
            return taken;
        }

        private static object Typed(PartProperty property, object value)
        {
            string text = Convert.ToString(value);
            if (string.IsNullOrEmpty(text))
                return DBNull.Value;
            if (property == null || property.Type == typeof(string))
                return text;
            return Convert.ChangeType(text, property.Type, CultureInfo.CurrentCulture);
        }
    }
}
