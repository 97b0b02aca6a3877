/*
 * Wraps a CatalogListView and fills it with the parts of a catalog file. A refresh builds its rows
 * through GetAllRows, which picks grouped or expanded columns from the filter dictionary and
 * fetches the matching rows from the catalog's parts repository. The rows then go to the view,
 * which re-sorts them and selects either the first row or the rows of the given part families. The
 * wait cursor is shown while each refresh runs. Selection, listing and print requests pass
 * straight through to the view.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;

    /// <summary>
    /// 
    /// </summary>
    public partial class CatalogPartsList : UserControl
    {

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sncManager"></param>
        public CatalogPartsList(ref SnCManager sncManager)
        {
            this.InitializeComponent();
            this.ExtraInitializeComponent(ref sncManager);            
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sncManager"></param>
        private void ExtraInitializeComponent(ref SnCManager sncManager)
        {
            m_SnCManager = sncManager;
            m_CatalogListView = new CatalogListView(ref sncManager, CatalogListView.ParentType.CatalogParts);
            this.CatalogPartsGrid.Children.Add(m_CatalogListView);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="CFO"></param>
        /// <param name="FilterDict"></param>
        /// <param name="bUpdateFilters"></param>
        /// <param name="bGroup"></param>
        public void RefreshCatalogListView(CatalogFileObject CFO, Dictionary<FilterType, String> FilterDict, bool bUpdateFilters, bool bGroup)
        {
            this.Cursor = Cursors.Wait;
            CatalogListViewData CatalogRowArray = GetAllRows(CFO, FilterDict, bGroup);

            // Null row data, meaning there is no catalog, is still handed to the view so that it
            // shows nothing; sorting and selecting happen only when there is at least one row.
            m_CatalogListView.SetDataContext(CatalogRowArray, bUpdateFilters);
            if (CatalogRowArray != null && CatalogRowArray.CatalogPartRows.Count > 0)
            {
                m_CatalogListView.ReSort();
                // Index 0 is taken after ReSort, so the top row of the sorted order is the one
                // selected.
                m_CatalogListView.SetSelectedItemIndex(0);
            }

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="CFO"></param>
        /// <param name="FilterDict"></param>
        /// <param name="bGroup"></param>
        /// <param name="familyId"></param>
        public void RefreshPartFamilyInCatalogListView(CatalogFileObject CFO, Dictionary<FilterType, String> FilterDict, bool bGroup, System.Collections.ArrayList familyId)
        {
            this.Cursor = Cursors.Wait;
            CatalogListViewData CatalogRowArray = GetAllRows(CFO, FilterDict, bGroup);

            // Filters are never updated on this path. Selection matches the PartFamilyId column
            // against every id in the list, instead of picking the first row.
            m_CatalogListView.SetDataContext(CatalogRowArray, false);
            if (CatalogRowArray != null && CatalogRowArray.CatalogPartRows.Count > 0)
            {
                m_CatalogListView.ReSort();              
                m_CatalogListView.SetSelectedItem("PartFamilyId", familyId);
            }

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="CFO"></param>
        /// <param name="FilterDict"></param>
        /// <returns></returns>
        private CatalogListViewData GetAllRows(CatalogFileObject CFO, Dictionary<FilterType, String> FilterDict, bool bGoup)
        {
            if (CFO == null)
                return null;

            // The progress pop-up event is raised only when there is a catalog to read, and it is
            // raised before the repository fetch.
            m_SnCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.ProgressInfoPopupShow, new StringData(Properties.Resources.IDS_PROGRESS_POPULATINGCE)));
            String ContainerItemType = HelperUtils.EngineeringItems;
            String PnPItemType = HelperUtils.PnPClassName;
            // The filter dictionary yields two filter strings, one for part types and one for
            // ports, and both are passed separately to the fetch.
            String TypeFilter = Helper.GetFilterString(FilterDict);
            String PortFilter = Helper.GetFilterStringForPort(FilterDict);

            StringCollection PropNames = new StringCollection();
            StringCollection DisplayNames = new StringCollection();
            StringCollection HiddenColumnValues = new StringCollection();
            StringCollection HiddenColumnNames = new StringCollection();
            // Grouped and expanded modes fill the same four collections through ref: the property
            // and display names of the columns, and the hidden column names and values.
            if (bGoup)
                Helper.GetGroupCatalogPartsListProperties(FilterDict, ref PropNames, ref DisplayNames, ref HiddenColumnValues, ref HiddenColumnNames, CFO);
            else
                Helper.GetExpandCatalogPartsListProperties(FilterDict, ref PropNames, ref DisplayNames, ref HiddenColumnValues, ref HiddenColumnNames, CFO);

            return CatalogHelper.FetchRowArray(CFO.PartsRepository, CFO.FileName, ContainerItemType, PnPItemType, TypeFilter, PortFilter, PropNames, DisplayNames, HiddenColumnNames, HiddenColumnValues);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="CFO"></param>
        /// <param name="FilterDict"></param>
        /// <returns></returns>
        private CatalogListViewData GetAllRowsForExport(CatalogFileObject CFO, Dictionary<FilterType, String> FilterDict)
        {
            if (CFO == null)
                return null;

            String ContainerItemType = HelperUtils.EngineeringItems;
            String PnPItemType = HelperUtils.PnPClassName;
            String TypeFilter = Helper.GetFilterString(FilterDict);
            String PortFilter = Helper.GetFilterStringForPort(FilterDict);

            StringCollection PropNames = new StringCollection();
            StringCollection DisplayNames = new StringCollection();
            // Export takes every property name of the engineering items class and inserts the PnP
            // id first, so it becomes the first column.
            StringCollection PropNamesTemp = CFO.PartsRepository.GetPartPropertyNames(HelperUtils.EngineeringItems, false);
            PropNamesTemp.Insert(0, Autodesk.ZenlaTro.DataObjects.PnPDatabase.PnPID);
            foreach (string propName in PropNamesTemp)
            {
                Autodesk.ZenlaTro.PartsRepository.PartProperty property = CFO.PartsRepository.GetPartProperty(HelperUtils.EngineeringItems, propName, false);
                // A name without a property definition is still exported, with the raw name used
                // as its display name.
                if (property != null)
                {
                    PropNames.Add(property.Name);
                    DisplayNames.Add(property.DisplayName);
                }
                else
                {
                    PropNames.Add(propName);
                    DisplayNames.Add(propName);
                }
            }
            // No columns are hidden for export, and unlike GetAllRows no progress event is raised.
            StringCollection DefaultHiddenColumnValues = new StringCollection();
            StringCollection DefaultHiddenColumnNames = new StringCollection();

            return CatalogHelper.FetchRowArray(CFO.PartsRepository, CFO.FileName, ContainerItemType, PnPItemType, TypeFilter, PortFilter, PropNames, DisplayNames, DefaultHiddenColumnNames, DefaultHiddenColumnValues);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public ArrayList GetSelectedList()
        {
            return m_CatalogListView.GetSelectedList();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public ArrayList GetAllListItems()
        {
            return m_CatalogListView.GetAllListItems();
        }



        public void SetSelectedItem(string PropertyName, ArrayList PropertyValues)
        {
            m_CatalogListView.SetSelectedItem(PropertyName, PropertyValues);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <returns></returns>
        public ArrayList GetPrintElement(Double Width, Double Height)
        {
            return m_CatalogListView.GetPrintElement(Width, Height);
        }       

        private CatalogListView m_CatalogListView = null;
        SnCManager m_SnCManager = null;
    }
}
