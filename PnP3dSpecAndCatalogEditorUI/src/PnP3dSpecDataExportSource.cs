/*
 * Exports a spec PnPDataView under column names taken from parts-repository display names. Prepare
 * must run first. It resets the names, the property map and the row list, and builds unique names
 * in DescribeResults order. It then copies each view row into a list with one string per column,
 * which GetRows returns. Next and the indexers still read the live view at the current cursor
 * rather than the copied rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
	/// <summary>
	/// PnP3dSpecDataExportSource
	/// Mapping compoenet source for map editor
	/// </summary>
	public class PnP3dSpecDataExportSource : PnPExportSource, IDisposable
	{
		private List<string> m_ColumnNames;
		private List<List<string>> m_strsList;
		private Dictionary<string, PartProperty> m_dispcolmap;
		private PnPDataView m_SpecDataView;
        private DataTable m_dataTable;
		
		#region Membership	
		PartsRepository.PartsRepository m_PartsRepository;
		#endregion

		#region constructor/destructor
		int				m_count = -1;

        public bool IsFlag { get; set; }

        public DataTable DataTable
        {
            get { return m_dataTable; }
            set { if (value != null) { m_dataTable = value; } }
        }

		public PnP3dSpecDataExportSource( PnPDataView dv, PartsRepository.PartsRepository PR)
		{
			m_SpecDataView = dv;
			m_PartsRepository = PR;
			m_count = -1;
            m_dataTable = null;
		}
		#endregion
		#region IDisposable Members

		public void Dispose()
		{
			Close();
		}

		#endregion

		#region Close()

		public void Close()
		{
		}

		#endregion

		#region Prepare()

		// prepare helps the ExportSource fill out the list of column names
		// that will be used when source columns are requested and during
		// automatic column matching.
		public void Prepare( PnPMap map )
		{
			m_ColumnNames = new List<string>();
			
			m_dispcolmap = new Dictionary<string, PartProperty>( StringComparer.InvariantCultureIgnoreCase );
			
			// Reset on every Prepare, so GetRows returns an empty list rather than null when there
			// is no view or no database.
			m_strsList = new List<List<string>>();
			
			// if there are no records, there is nothing to do
			if ( m_SpecDataView == null )
			{
				return;
			}
			
			// if there is no PartsRepository, nothing to do either
			if ( m_PartsRepository.Database == null )
			{
				return;
			}

			foreach ( KeyValuePair<PnPTable, PnPColumn> kv in m_SpecDataView.DescribeResults() )
			{
				PartProperty p = m_PartsRepository.GetPartProperty(
					kv.Key.Name,
					kv.Value.Name,
					false );

				string colname = kv.Value.Name;
				
				if ( p != null )
					colname = p.DisplayName;
				
				string uniquename = colname;
				int num = 0;
				
				// Repeated names get a numeric suffix starting at 0, so "Size" seen three times
				// becomes "Size", "Size0" and "Size1".
				while ( m_dispcolmap.ContainsKey( uniquename ) )
				{
					uniquename = string.Format("{0}{1}",colname, num++);
				}

				m_ColumnNames.Add(uniquename);
				m_dispcolmap.Add(uniquename, p);
			}

			
			// Rows are copied only when at least one column was described.
			if ( m_ColumnNames.Count > 0)
				foreach (PnPRowView pnprv in m_SpecDataView)
				{
					List<string> strColumnList = new List<string>();
					
					for (int col = 0; col < m_ColumnNames.Count; ++col)
					{
					    // Reads by position, in the order of m_ColumnNames; null becomes an empty
					    // string, and DBNull also gives an empty string through ToString.
					    string strVal = pnprv[col] == null ? String.Empty : pnprv[col].ToString();
                        strColumnList.Add(strVal);
					}
					m_strsList.Add(strColumnList);
				}
		}

		#endregion

		#region GetPropertyNames()

		// Get PropertyNames
		public List<string> GetPropertyNames()
		{
			return m_ColumnNames;
		}

		#endregion

		#region GetRows()

		// Get Rows
		public List<List<string>> GetRows()
		{
			return m_strsList;
		}

		#endregion	

		#region PnPExportSource overrides

		public int NumProperties
		{
			get { return 0; }
		}

		public bool IsReadOnly( string colname )
		{
			PartProperty p = null;

			// Read-only unless the name maps to a PartProperty that allows editing.
			if ( !m_dispcolmap.TryGetValue( colname, out p ) )
				return true;

			if ( p == null )
				return true;

			return p.IsReadOnly;
		}

		#endregion

		#region IsValidExportSource()

		public bool IsValidExportSource()
		{
			// Checks only the view, so a valid source can still have no columns when the
			// repository has no database.
			if ( m_SpecDataView == null )
			{
				return false;
			}
			return true;
		}

		#endregion

		#region Next()

		public bool Next()
		{
			// Walks the view itself, not m_strsList; the first call moves from -1 to row 0.
			if ( m_count < m_SpecDataView.Count - 1 )
			{
				m_count++;
				return true;
			}
			return false;
		}

		#endregion

		#region this[string name]

		public string this[string name]
		{
			get
			{
				int nIdx = m_ColumnNames.IndexOf( name );
				
				if ( nIdx >= 0 )
				{
					// Turns the unique display name into its position in m_ColumnNames and reads
					// that column.
					return this [nIdx];
				}
				return string.Empty;
			}
		}

		public string this[int index]
		{
			get
			{
				if( index < m_ColumnNames.Count )
				{
					// Reads the live row view at the cursor; null and DBNull give an empty string.
					object obj = (m_SpecDataView[m_count] as Autodesk.ZenlaTro.DataObjects.PnPRowView)[index];

                    if (obj != null && obj != DBNull.Value)
                    {
                        return obj.ToString();
                    }
				}
				return string.Empty;
			}
			
		}

		#endregion

		public string SheetName
		{
			get { return PnP3dExportManager.SpecData; }
		}
	}
}
