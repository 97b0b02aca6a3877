// Stand-in for the product's data layer (Autodesk.ZenlaTro.DataObjects): the undo recorder of a database. A start mark
// keeps the rows of every table as they are; undo to a mark puts them back and drops the marks after it.
using System.Collections.Generic;
using System.Data;

namespace Autodesk.ZenlaTro.DataObjects
{
    public class PnPUndoRecorder
    {
        private class Mark
        {
            public string Name;
            public Dictionary<string, List<object[]>> Rows = new Dictionary<string, List<object[]>>();
            public Dictionary<string, string[]> Columns = new Dictionary<string, string[]>();
        }

        private readonly List<Mark> m_marks = new List<Mark>();
        private bool m_redoRecording = true;

        /// <summary>The database whose rows the marks keep; without one a mark keeps only its name.</summary>
        public PnPDatabase Database { get; set; }

        public virtual void WriteStartMark(string name)
        {
            Mark mark = new Mark { Name = name };
            if (Database != null)
            {
                foreach (DataTable table in Database.BaseTables)
                {
                    string[] columns = new string[table.Columns.Count];
                    for (int i = 0; i < columns.Length; i++)
                        columns[i] = table.Columns[i].ColumnName;
                    List<object[]> rows = new List<object[]>();
                    foreach (DataRow row in table.Rows)
                    {
                        if (row.RowState != DataRowState.Deleted)
                            rows.Add(row.ItemArray);
                    }
                    mark.Columns[table.TableName] = columns;
                    mark.Rows[table.TableName] = rows;
                }
            }
            m_marks.Add(mark);
        }

        /// <summary>Keeps what was done since the last mark of the name: the mark (and those after it) go.</summary>
        public void DiscardUndo(string name)
        {
            int index = m_marks.FindLastIndex(m => m.Name == name);
            if (index >= 0)
                m_marks.RemoveRange(index, m_marks.Count - index);
        }

        /// <summary>Puts the rows back as they were at the last mark of the name; that mark and those after it go.</summary>
        public void Undo(string name)
        {
            int index = m_marks.FindLastIndex(m => m.Name == name);
            if (index < 0)
                return;
            Mark mark = m_marks[index];
            m_marks.RemoveRange(index, m_marks.Count - index);
            if (Database == null)
                return;
            foreach (DataTable table in Database.BaseTables)
            {
                table.Rows.Clear();
                List<object[]> rows;
                if (!mark.Rows.TryGetValue(table.TableName, out rows))
                    continue;
                string[] columns = mark.Columns[table.TableName];
                foreach (object[] values in rows)
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < columns.Length; i++)
                    {
                        if (table.Columns.Contains(columns[i]))
                            row[columns[i]] = values[i];
                    }
                    table.Rows.Add(row);
                }
            }
            Database.AcceptChanges();
        }

        /// <summary>Turns redo recording on or off; returns whether it was on.</summary>
        public bool EnableRedoRecording(bool enable)
        {
            bool was = m_redoRecording;
            m_redoRecording = enable;
            return was;
        }
    }
}
