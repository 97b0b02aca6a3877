// Stand-in for the product's data layer (Autodesk.ZenlaTro.DataObjects): the undo recorder of a database. A start mark
// keeps the rows of every table as they are; undo to a mark puts them back in memory (the file stays as last saved until
// the changes are accepted) and drops the marks after it.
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
            m_marks.Add(Capture(name));
            m_redo.Clear();
        }

        private Mark Capture(string name)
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
            return mark;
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
            Restore(mark);
        }

        private void Restore(Mark mark)
        {
            if (Database == null)
                return;
            foreach (DataTable table in Database.BaseTables)
            {
                // Deleted, not cleared: the rows as last accepted stay the ones a save of the committed rows writes.
                foreach (DataRow row in table.Select())
                    row.Delete();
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
            Database.Restores++;
        }

        private readonly List<Mark> m_redo = new List<Mark>();

        /// <summary>True when no mark is left to undo to.</summary>
        public bool IsUndoStackEmpty
        {
            get { return m_marks.Count == 0; }
        }

        /// <summary>True when no undone step is left to redo.</summary>
        public bool IsRedoStackEmpty
        {
            get { return m_redo.Count == 0; }
        }

        /// <summary>Undoes the last steps: the rows go back to the mark that many steps back; the state left is kept for redo.</summary>
        public void Undo(int steps)
        {
            if (steps <= 0 || m_marks.Count == 0)
                return;
            int index = System.Math.Max(0, m_marks.Count - steps);
            Mark mark = m_marks[index];
            Mark current = Capture(mark.Name);
            m_marks.RemoveRange(index, m_marks.Count - index);
            Restore(mark);
            m_redo.Add(current);
        }

        /// <summary>Puts back the rows the last undo replaced, with its mark to undo again.</summary>
        public void Redo()
        {
            if (m_redo.Count == 0)
                return;
            Mark redo = m_redo[m_redo.Count - 1];
            m_redo.RemoveAt(m_redo.Count - 1);
            m_marks.Add(Capture(redo.Name));
            Restore(redo);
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
