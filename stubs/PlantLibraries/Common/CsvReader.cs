// Stand-in for the product's common library (Autodesk.ZenlaTro.Common): reading and writing comma- or tab-separated
// text tables whose first line names the columns, and the name-based hash guid of a text.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Autodesk.ZenlaTro.Common
{
    /// <summary>
    /// Reads a table row by row: Open reads the heading line, Next moves to the next row, and values are read by column
    /// name (null for a column the table does not have). Separator: a tab when bTabSeparated, else a comma; values may
    /// be quoted with doubled quotes inside.
    /// </summary>
    public class CsvReader
    {
        private readonly string m_fileName;
        private readonly char m_separator;
        private TextReader m_reader;
        private StringCollection m_fieldNames;
        private readonly Dictionary<string, int> m_index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private List<string> m_row;

        public CsvReader(string fileName, bool bTabSeparated)
        {
            m_fileName = fileName;
            m_separator = bTabSeparated ? '\t' : ',';
        }

        public void Open()
        {
            m_reader = new StreamReader(m_fileName, Encoding.UTF8, true);
            m_fieldNames = new StringCollection();
            List<string> heading = ReadRecord();
            if (heading == null)
                return;
            foreach (string name in heading)
            {
                string field = name.Trim();
                if (!m_index.ContainsKey(field))
                    m_index[field] = m_fieldNames.Count;
                m_fieldNames.Add(field);
            }
        }

        public StringCollection FieldNames
        {
            get { return m_fieldNames; }
        }

        /// <summary>Moves to the next row that is not blank; false after the last one.</summary>
        public bool Next()
        {
            if (m_reader == null)
                return false;
            while ((m_row = ReadRecord()) != null)
            {
                if (m_row.Count > 1 || m_row[0].Length > 0)
                    return true;
            }
            return false;
        }

        public string this[string fieldName]
        {
            get
            {
                int i;
                if (m_row == null || fieldName == null || !m_index.TryGetValue(fieldName.Trim(), out i))
                    return null;
                return i < m_row.Count ? m_row[i] : string.Empty;
            }
        }

        /// <summary>The value of the current row's column at the index; null past the heading's columns.</summary>
        public string this[int index]
        {
            get
            {
                if (m_row == null || index < 0 || index >= m_fieldNames.Count)
                    return null;
                return index < m_row.Count ? m_row[index] : string.Empty;
            }
        }

        public void Close()
        {
            if (m_reader != null)
                m_reader.Dispose();
            m_reader = null;
            m_row = null;
        }

        // One record; a quoted value may hold separators and line breaks.
        private List<string> ReadRecord()
        {
            string line = m_reader.ReadLine();
            if (line == null)
                return null;
            List<string> values = new List<string>();
            StringBuilder value = new StringBuilder();
            bool quoted = false;
            for (int i = 0; ; i++)
            {
                if (i == line.Length)
                {
                    if (!quoted)
                        break;
                    string more = m_reader.ReadLine();
                    if (more == null)
                        break;
                    value.Append('\n');
                    line = more;
                    i = -1;
                    continue;
                }
                char c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        value.Append('"');
                        i++;
                    }
                    else if (c == '"')
                        quoted = false;
                    else
                        value.Append(c);
                }
                else if (c == '"' && value.Length == 0)
                    quoted = true;
                else if (c == m_separator)
                {
                    values.Add(value.ToString());
                    value.Clear();
                }
                else
                    value.Append(c);
            }
            values.Add(value.ToString());
            return values;
        }
    }

    /// <summary>Writes a table line by line in the format CsvReader reads.</summary>
    public class CsvFileWriter
    {
        private readonly string m_fileName;
        private readonly char m_separator;
        private StreamWriter m_writer;

        public CsvFileWriter(string fileName, bool bTabSeparated)
        {
            m_fileName = fileName;
            m_separator = bTabSeparated ? '\t' : ',';
        }

        public void Open()
        {
            m_writer = new StreamWriter(m_fileName, false, new UTF8Encoding(false));
        }

        public void WriteProperties(StringCollection values)
        {
            StringBuilder line = new StringBuilder();
            for (int i = 0; i < values.Count; i++)
            {
                if (i > 0)
                    line.Append(m_separator);
                string value = values[i] ?? string.Empty;
                if (value.IndexOf(m_separator) >= 0 || value.IndexOf('"') >= 0 || value.IndexOf('\n') >= 0)
                    value = "\"" + value.Replace("\"", "\"\"") + "\"";
                line.Append(value);
            }
            m_writer.WriteLine(line.ToString());
        }

        public void Close()
        {
            if (m_writer != null)
                m_writer.Dispose();
            m_writer = null;
        }
    }

    public static class Encryption
    {
        /// <summary>A guid made from the MD5 hash of the text's UTF-8 bytes: the same text always gives the same guid.</summary>
        public static Guid ComputeHashGuid(string text)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }
    }
}
