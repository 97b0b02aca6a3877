/*
 * Builds, fills and saves the branch table grid of a pipe part specification editor.
 * LoadBranchSymbolRows expands each branch symbol of the open specification into one
 * BranchSymbolRow per part reference. ConstructGridRowFromBranchRow and the Make*Cell methods turn
 * such a row into grid cells. SaveBranchSymbolRows clears the specification's symbols and rebuilds
 * them from the rows, folding an add-part row and the row after it into one symbol. Part type
 * lists come from static caches that fill lazily and do not record which specification filled
 * them, so they hold their contents until ReleaseBranchTableSetupCache runs. The legend symbol and
 * name collections are shared static state that loading and saving refill and that default legend
 * symbols are chosen to avoid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Windows.Forms;

using DataObjects = Autodesk.ZenlaTro.DataObjects;
using PartsRepository = Autodesk.ZenlaTro.PartsRepository;
using PartsSpecification = Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.DataObjects;
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public static class BranchTableSetupHelper
    {

        #region Private Members
        /// <summary>
        /// Legend symbols already in use. GetDefaultLegendSymbol numbers new symbols to avoid
        /// these, and LoadBranchSymbolRows and SaveBranchSymbolRows refill the collection.
        /// </summary>
        static StringCollection m_LegendSymbols = new StringCollection();
        /// <summary>
        /// Part types that FilterAllPartWithDefaultList accepts by name alone.
        /// </summary>
        static StringCollection m_DefaultPartsFilter = new StringCollection() { "Pipe", "Nipple", "Tee", "Olet", "Cross", "Coupling", "Lateral", "Wye" };
        /// <summary>
        /// Base types: any other part type whose database table IsKindOf one of these is also
        /// accepted by FilterAllPartWithDefaultList.
        /// </summary>
        static StringCollection m_DefaultBasePartsFilter = new StringCollection() { "Tee", "Olet" };
        /// <summary>
        /// The nullable caches below share one pattern. Null or empty means the next request
        /// rebuilds the cache, and a non-empty cache is returned as it is.
        /// </summary>
        static StringCollection cache_AvailablePartTypes = null;
        static StringCollection cached_GetPartTypesNormalType = null;
        /// <summary>
        /// Part family ids already confirmed as reducing. Only positive answers are stored here.
        /// </summary>
        static StringCollection cached_ReducingPartFamily = new StringCollection();
        /// <summary>
        /// Part types that have at least one two-port reducing family, filled by
        /// FetchExistingReducing2PortsParts.
        /// </summary>
        static StringCollection cached_2PortsReducingParts = null;
        /// <summary>
        /// Distinct part types of the first reference of each saved branch symbol, plus whatever
        /// the default filter appends to it.
        /// </summary>
        static StringCollection cache_BranchTablePartTypes = null;
        /// <summary>
        /// Handed out as a live collection through BranchTalbeSetupRemovedSymbols; this class never
        /// replaces the instance.
        /// </summary>
        static StringCollection m_removedBranchSymbols = new StringCollection();
        static List<BranchSymbolRenameItem> m_BranchTalbeSetupRenamedList = new List<BranchSymbolRenameItem>();

        #endregion
        #region Public Static Interfaces
        /// <summary>
        /// Returns the live filter collection, so changes made through it alter what
        /// FilterAllPartWithDefaultList accepts.
        /// </summary>
        public static StringCollection DefaultBranchPartsFilter
        {
            get { return m_DefaultPartsFilter; }
        }

        /// <summary>
        /// This property represents the base PartTypes (Tee and Olet) used to filter derived PartTypes.
        /// </summary>
        public static StringCollection DefaultPartsFilterGroup
        {
            get { return m_DefaultBasePartsFilter; }
        }

        /// <summary>
        /// Releases Branch Table Setup related caches.
        /// </summary>
        public static void ReleaseBranchTableSetupCache()
        {
            // Drops the branch-symbol part type cache first, then the catalog-based caches.
            ReleaseBranchTableSetupCacheWhenSavingSymbol();
            if (cache_AvailablePartTypes != null)
            {
                cache_AvailablePartTypes.Clear();
                // Nulling, not just clearing, makes the next GetCachedAvailablePartTypes start
                // from a new collection.
                cache_AvailablePartTypes = null;
            }

            if (cached_GetPartTypesNormalType != null)
            {
                cached_GetPartTypesNormalType.Clear();
                cached_GetPartTypesNormalType = null;
            }

            // This cache is only cleared, never nulled, because IsReducingPartFamily calls
            // Contains on it without a null check.
            if (cached_ReducingPartFamily != null)
            {
                cached_ReducingPartFamily.Clear();
            }

            if (cached_2PortsReducingParts != null)
            {

                cached_2PortsReducingParts.Clear();
                cached_2PortsReducingParts = null;
            }
        }

        /// <summary>
        /// Releaes Branch Table Setup caches when save the branch symbols.
        /// </summary>
        public static void ReleaseBranchTableSetupCacheWhenSavingSymbol() {
            // Only this cache is built from the branch symbols themselves, which a save rewrites,
            // so it is the only one released here.
            if (cache_BranchTablePartTypes != null) {
                cache_BranchTablePartTypes.Clear();
                cache_BranchTablePartTypes = null;
            }
        }


        public static StringCollection BranchTalbeSetupRemovedSymbols
        {
            get { return m_removedBranchSymbols; }
        }

        internal static List<BranchSymbolRenameItem> BranchTalbeSetupRenamedList {
            get { return m_BranchTalbeSetupRenamedList; }
        }

        static StringCollection m_LegendNames = new StringCollection();
        /// <summary>
        /// The setter replaces the shared collection. The save methods use the field, so they act
        /// on whatever collection was last assigned.
        /// </summary>
        public static StringCollection LegendSymbols
        {
            get { return m_LegendSymbols; }
            set { m_LegendSymbols = value; }
        }

        public static StringCollection LegendNames
        {
            get { return m_LegendNames; }
            set { m_LegendNames = value; }
        }

        /// <summary>
        /// Cleared by LoadBranchSymbolRows; otherwise only exposed through AddPartCells.
        /// </summary>
        static ArrayList m_addPartCells = new ArrayList();
        public static ArrayList AddPartCells
        {
            get { return m_addPartCells; }
            set { m_addPartCells = value; }
        }

        /// <summary>
        /// Makes a DataGridViewColumn for Branch Table Grid.
        /// </summary>
        public static DataGridViewColumn MakeDataGridViewColumn(BranchGridColumnIndex colIndex)
        {
            // Column types pair with the cells MakeDataGridViewCell builds for the same index; any
            // other index yields null.
            switch (colIndex)
            {
                case BranchGridColumnIndex.ColumnPartTypes: return new DataGridViewComboBoxColumn();
                case BranchGridColumnIndex.ColumnSpecPart: return new DataGridViewComboBoxColumn();
                case BranchGridColumnIndex.ColumnAddPart: return new DataGridViewCheckBoxColumn();
                case BranchGridColumnIndex.ColumnLegendSymbol: return new DataGridViewTextBoxColumn();
                case BranchGridColumnIndex.ColumnLegendName: return new DataGridViewTextBoxColumn();
            }
            return null;
        }

        /// <summary>
        /// Make a DataGridViewCell for Branch Table Grid.
        /// </summary>
        public static DataGridViewCell MakeDataGridViewCell(BranchGridColumnIndex colIndex, BranchSymbolRow symbolRow, SpecFileObject currentSpec, PartTypesKind kind)
        {
            switch (colIndex)
            {
                case BranchGridColumnIndex.ColumnPartTypes: return BranchTableSetupHelper.MakePartTypeCell(symbolRow, currentSpec);
                case BranchGridColumnIndex.ColumnSpecPart: return MakeSpecPartCell(symbolRow, currentSpec, kind);
                // Passes true for bCanAddPart, so a first-port row that is not Pipe always gets a
                // check box here.
                case BranchGridColumnIndex.ColumnAddPart: return MakeAddPartCell(symbolRow,true);
                case BranchGridColumnIndex.ColumnLegendSymbol: return MakeLegendSymbolCell(symbolRow);
                case BranchGridColumnIndex.ColumnLegendName: return MakeLegendNameCell(symbolRow);
            }
            return null;
        }
        /// <summary>
        /// Make PartType cell content.
        /// </summary>
        public static DataGridViewCell MakePartTypeCell(BranchSymbolRow symbolRow, SpecFileObject currentSpec) {
            DataGridViewComboBoxCell cell = new DataGridViewComboBoxCell();
            // For first-port rows this is the shared branch-table cache itself, with the filtered
            // catalog types already appended to it.
            StringCollection types = GetBranchTablePartTypesWithPartTypesKind(symbolRow.KindPartTypes,currentSpec);
            foreach (string type in types)
            {
                cell.Items.Add(type);
            }
            // The row's own part type is added if missing so that the Value set next is among the
            // Items. A combo box cell whose Value is not in its Items raises a DataError when
            // shown.
            if (!cell.Items.Contains(symbolRow.PartType))
                cell.Items.Add(symbolRow.PartType);
            cell.Value = symbolRow.PartType;
            return cell;
        }
        /// <summary>
        /// Make SpecPart cell content.
        /// </summary>
        public static DataGridViewCell MakeSpecPartCell(BranchSymbolRow symbolRow, SpecFileObject currentSpec, PartTypesKind kind) {
            DataGridViewComboBoxCell cell = new DataGridViewComboBoxCell();
            // The full SpecPartItem list, preferred item first, is kept in Tag so that a chosen
            // display string can later be mapped back with FindSpecPartItemBySpecPartString.
            ArrayList specParts = BranchTableSetupHelper.GetSpectParts(symbolRow.PartType, currentSpec.PipePartSpecification, kind);
            cell.Tag = specParts;
            SpecPartItem item = null;
            foreach (object specPartString in specParts)
            {
                // Items are deduplicated by display text, so SpecPartItems with equal text appear
                // as a single entry.
                if (!cell.Items.Contains(specPartString.ToString()))
                {
                    cell.Items.Add(specPartString.ToString());
                }
                // Matching is by PartFamilyId, and the last match wins. Entries are cast directly,
                // so the list must hold only SpecPartItem objects, as GetSpectParts returns.
                if (((SpecPartItem)specPartString).PartFamilyId == symbolRow.SpecPart.PartFamilyId)
                {
                    item = specPartString as SpecPartItem;
                }
            }
            if (item != null)
            {
                cell.Value = item.SpecPartData;
            }
            else
            {
                // When no family matches the row, the cell falls back to the preferred item's
                // text.
                cell.Value = SpecPartItem.GetPreferredItem().ToString(); ;
            }
            
            cell.ToolTipText = cell.Value.ToString();
            return cell;
        }


        /// <summary>
        /// Make AddPart cell content.
        /// </summary>
        public static DataGridViewCell MakeAddPartCell(string partType,PartTypesKind kind, bool? bAddPart, bool bCanAddPart)
        {
            // Examples: ("Pipe", FirstPort, true, true) gives an empty text cell; ("Tee",
            // FirstPort, null, true) gives a check box holding null; any SecondPort row gives an
            // empty text cell. Any other kind returns null.
            DataGridViewCell cell = null;
            if (kind == PartTypesKind.FirstPort)
            {
                //Special deal with pipe, keep it as is for AddPart==false.
                if ((String.Compare(partType, "Pipe", true) == 0) || !bCanAddPart)
                {
                    cell = new DataGridViewTextBoxCell();
                    cell.Value = string.Empty;
                }
                else
                {
                    cell = new DataGridViewCheckBoxCell();
                    cell.Value = bAddPart;
                }
            }
            else if (kind == PartTypesKind.SecondPort)
            {
                cell = new DataGridViewTextBoxCell();
                cell.Value = string.Empty;
            }
            return cell;
        }

        /// <summary>
        /// Make AddPart cell content from a BranchSymbolRow.
        /// </summary>
        public static DataGridViewCell MakeAddPartCell(BranchSymbolRow symbolRow, bool bCanAddPart) {
            return MakeAddPartCell(symbolRow.PartType, symbolRow.KindPartTypes, symbolRow.IsAddPart, bCanAddPart);
        }
        /// <summary>
        /// Make Legend symbol cell content.
        /// </summary>
        public static DataGridViewCell MakeLegendSymbolCell(BranchSymbolRow symbolRow) {
            DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell();
            // Only first-port rows show the legend symbol. Second-port rows follow the first-port
            // row of the same symbol and stay blank.
            if (symbolRow.KindPartTypes == PartTypesKind.FirstPort)
            {
                cell.Value = symbolRow.BranchLegendSymbol;
                // Tag starts equal to Value, keeping the symbol as it was when the cell was built.
                cell.Tag = symbolRow.BranchLegendSymbol;
            }
            else if (symbolRow.KindPartTypes == PartTypesKind.SecondPort)
            {
                cell.Value = string.Empty;
                cell.Tag = string.Empty;
            }
            return cell;
        }
        /// <summary>
        /// Make Legend name cell content.
        /// </summary>
        public static DataGridViewCell MakeLegendNameCell(BranchSymbolRow symbolRow) {
            DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell();
            // Uses the same first-port and second-port split as the legend symbol cell. Other
            // kinds leave Value null.
            if (symbolRow.KindPartTypes == PartTypesKind.FirstPort)
            {
                cell.Value = symbolRow.BranchLegendName;
            }
            else if (symbolRow.KindPartTypes == PartTypesKind.SecondPort)
            {
                cell.Value = string.Empty;
            }
            return cell;
        }



        /// <summary>
        /// Makes a template BranchSymbolRow for Branch Table Grid.
        /// </summary>
        public static BranchSymbolRow MakeTemplateBranchRow(SpecFileObject currentSpec, PartTypesKind kind)
        {
            if (currentSpec == null)
                return null;

            string strPartType = string.Empty;
            // The template takes the first entry of the kind's part type list. An empty list gives
            // an empty part type, and therefore an empty default legend symbol and name.
            StringCollection types = BranchTableSetupHelper.GetBranchTablePartTypesWithPartTypesKind(kind,currentSpec);
            if (types.Count > 0)
            {
                strPartType = types[0];
            }

            // Example: first type "Pipe" with LegendSymbols holding "P" gives symbol "P1", name
            // "Pipe", no add-part, the preferred spec part and empty notes. The new symbol is not
            // added to LegendSymbols here.
            BranchSymbolRow symbolRow = new BranchSymbolRow(strPartType, SpecPartItem.GetPreferredItem(), false, GetDefaultLegendSymbol(strPartType), GetDefaultLegendName(strPartType), string.Empty);
            symbolRow.KindPartTypes = kind;
            return symbolRow;
        }

        /// <summary>
        /// Makes a DataGridViewRow for Branch Table Grid.
        /// </summary>
        public static DataGridViewRow MakeTemplateGridRow(SpecFileObject currentSpec, PartTypesKind kind)
        {
            // A null currentSpec gives a null template, and ConstructGridRowFromBranchRow then
            // returns an empty row.
            return ConstructGridRowFromBranchRow(BranchTableSetupHelper.MakeTemplateBranchRow(currentSpec, kind), currentSpec, kind);
        }

        /// <summary>
        /// Get PartTypes stored as Branch symbol rows from Specification opened currently.
        /// </summary>
        public static StringCollection GetBranchTablePartTypes(SpecFileObject currentSpec)
        {
            // A null cache gets a new empty instance, and a non-empty cache is returned at once.
            // An empty cache is rebuilt, so a specification with no branch symbols is scanned
            // again on every call.
            if (cache_BranchTablePartTypes == null)
            {
                cache_BranchTablePartTypes = new StringCollection();
            }
            else if (cache_BranchTablePartTypes.Count > 0)
            {
                return cache_BranchTablePartTypes;
            }


            // A null spec returns the empty cache unfilled, so a later call with a spec still
            // fills it.
            if (currentSpec == null)
                return cache_BranchTablePartTypes;

            foreach (PartsSpecification.BranchSymbol symbol in currentSpec.PipePartSpecification.BranchTable.BranchSymbols)
            {
                // Only the first part reference of each symbol counts. Symbols without references
                // are skipped, and repeated types are stored once.
                if (symbol.BranchPartReferences.Count > 0)
                {
                    PartsSpecification.SpecPartReference partReference = (symbol.BranchPartReferences[0] as PartsSpecification.BranchPartReference).PartReference;
                    if (!cache_BranchTablePartTypes.Contains(partReference.PartType))
                    {
                        cache_BranchTablePartTypes.Add(partReference.PartType);
                    }
                }
            }

            // The cache instance itself is returned, so callers that add to it change the cache.
            return cache_BranchTablePartTypes;
        }
        /// <summary>
        /// Gets or initialize a cache for Available PartTypes.
        /// </summary>
        public static StringCollection GetCachedAvailablePartTypes(PartsSpecification.PipePartSpecification currentSpec)
        {
            if (cache_AvailablePartTypes == null)
            {
                cache_AvailablePartTypes = new StringCollection();
            }
            else if (cache_AvailablePartTypes.Count > 0)
            {
                return cache_AvailablePartTypes;
            }

            // A null spec leaves the cache empty, and the next call tries again.
            if (currentSpec == null)
                return cache_AvailablePartTypes;

            // Replaces the cache reference with the specification's own collection instead of
            // copying into the instance created above.
            cache_AvailablePartTypes = currentSpec.GetAvailablePartTypes();
            return cache_AvailablePartTypes;
        }

        /// <summary>
        /// Fileter Default PartTypes list.
        /// </summary>
        public static void FilterAllPartWithDefaultList(StringCollection outPartTypes, StringCollection availabelPartTypes,SpecFileObject currentSpec)
        {
            // Any null argument makes this method do nothing.
            if (outPartTypes == null || availabelPartTypes == null || currentSpec == null)
                return;

            DataObjects.PnPDatabase db = currentSpec.PipePartSpecification.Database;
            foreach (string strType in availabelPartTypes)
            {
                // Example: available types Pipe, Tee and a type whose table IsKindOf Olet are all
                // appended. A type with no table, or whose table is kind of neither Tee nor Olet,
                // is dropped.
                if (m_DefaultPartsFilter.Contains(strType))
                {
                    if (!outPartTypes.Contains(strType))
                    {
                        outPartTypes.Add(strType);
                    }
                }
                else 
                {
                    DataObjects.PnPTable partTable = db.Tables[strType];
                    if (partTable != null)
                    {
                        foreach (string strBaseType in m_DefaultBasePartsFilter)
                        {
                            // The Contains check also stops a type that matches both bases from
                            // being added twice.
                            if (partTable.IsKindOf(strBaseType) && !outPartTypes.Contains(strType))
                            {
                                outPartTypes.Add(strType);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Gets Branch Table related PartTypes.
        /// </summary>
        public static StringCollection GetBranchTablePartTypesWithPartTypesKind(PartTypesKind kind, SpecFileObject currentSpec)
        {
            StringCollection types = null;
            if (kind == PartTypesKind.FirstPort)
            {
                // First port merges the saved branch types with the filtered catalog types inside
                // the shared cache. currentSpec must be non-null here because its
                // PipePartSpecification is read directly.
                types = BranchTableSetupHelper.GetBranchTablePartTypes(currentSpec);
                StringCollection availablePartTypes = BranchTableSetupHelper.GetCachedAvailablePartTypes(currentSpec.PipePartSpecification);
                BranchTableSetupHelper.FilterAllPartWithDefaultList(types, availablePartTypes,currentSpec);
            }
            else
            {
                types = new StringCollection();
                // Kinds other than FirstPort and SecondPort get an empty collection.
                if (kind == PartTypesKind.SecondPort)
                {
                    //for second port symbol, only reducer part could be added.
                    StringCollection reducerPartTypes = FetchExistingReducing2PortsParts(currentSpec.PipePartSpecification);
                    // Example: reducer types {Swage, Reducer} are returned as {Reducer, Swage}.
                    // When no reducing type is found, the list holds only "Reducer".
                    if (reducerPartTypes.Count == 0)
                    {
                        types.Add("Reducer");
                    }
                    else
                    {
                        foreach (string type in reducerPartTypes)
                        {
                            types.Add(type);
                        }

                        // Moving Reducer to the front makes it types[0], which
                        // MakeTemplateBranchRow picks as the default part type.
                        if (types.Contains("Reducer"))
                        {
                            types.Remove("Reducer");
                            types.Insert(0, "Reducer");
                        }
                    }
                }
            }
            return types;
        }


        /// <summary>
        /// Gets PartTypes from Specification file depends on kind.
        /// </summary>
        public static StringCollection GetPartTypes(PartTypesKind kind, SpecFileObject currentSpec)
        {
            // Unlike GetBranchTablePartTypesWithPartTypesKind, this lists every class the
            // engineering items query returns, and for the second port it keeps the cache order
            // without moving Reducer first.
            StringCollection types = new StringCollection();
            if (kind == PartTypesKind.FirstPort)//Normal
            {
                if (currentSpec != null)
                {
                    DataObjects.PnPDatabase db = currentSpec.PipePartSpecification.Database;
                    if (cached_GetPartTypesNormalType == null)
                    {
                        cached_GetPartTypesNormalType = new StringCollection();
                    }

                    // The class list is queried only while the cache is empty. The cache object
                    // itself is returned afterwards, so changes callers make to the result persist
                    // in it.
                    if (cached_GetPartTypesNormalType.Count == 0)
                    {
                        foreach (object source in Helper.FetchFilterItems(new DataObjects.PnPTableQuerySpecification(HelperUtils.EngineeringItems, null), db, HelperUtils.PnPClassName))
                        {
                            cached_GetPartTypesNormalType.Add(source.ToString());
                        }
                    }
                    types = cached_GetPartTypesNormalType;
                }
            }
            else if (kind == PartTypesKind.SecondPort)//Reducing
            {
                // currentSpec must be non-null for SecondPort because its PipePartSpecification is
                // read directly.
                StringCollection reducerPartTypes = FetchExistingReducing2PortsParts(currentSpec.PipePartSpecification);
                if (reducerPartTypes.Count == 0)
                {
                    types.Add("Reducer");
                }
                else
                {
                    foreach (string type in reducerPartTypes)
                    {
                        types.Add(type);
                    }
                }
            }
            return types;
        }


        /// <summary>
        /// Gets SpecParts arraylist for current PartType.
        /// </summary>
        public static ArrayList GetSpectParts(string strClassName, PartsSpecification.PipePartSpecification partsSpec, PartTypesKind kind)
        {
            ArrayList arrAvailableParts = new ArrayList();
            // A null spec or an empty class name returns an empty list, without the preferred
            // item.
            if (partsSpec == null || string.IsNullOrEmpty(strClassName))
                return arrAvailableParts;

            arrAvailableParts = Helper.FetchSpectSheetRowStrings(partsSpec, strClassName);

            // For second-port rows, only families that IsReducingPartFamily confirms are kept.
            if (PartTypesKind.SecondPort == kind)
            {
                ArrayList parts = new ArrayList();
                foreach (SpecPartItem specPartString in arrAvailableParts)
                {
                    if (IsReducingPartFamily(partsSpec, strClassName, specPartString.PartFamilyId))
                    {
                        parts.Add(specPartString);
                    }
                }
                arrAvailableParts = parts;
            }

            // The preferred item is placed at index 0 of every list that passes the early return,
            // and MakeSpecPartCell falls back to it.
            arrAvailableParts.Insert(0, SpecPartItem.GetPreferredItem());
            return arrAvailableParts;
        }

        /// <summary>
        /// Fetches all already exsiting Reducing2Ports parts and caches it.
        /// </summary>
        public static StringCollection FetchExistingReducing2PortsParts(PartsSpecification.PipePartSpecification Spec)
        {
            if (cached_2PortsReducingParts == null)
            {
                cached_2PortsReducingParts = new StringCollection();
            }
            else if (cached_2PortsReducingParts.Count > 0)
            {
                return cached_2PortsReducingParts;
            }

            // A null spec returns the empty cache unfilled, so a later call with a spec still
            // fills it.
            if (Spec == null)
                return cached_2PortsReducingParts;
            
            StringCollection availableParts = GetCachedAvailablePartTypes(Spec);
            DataObjects.PnPDatabase db = Spec.Database;
            // For each available part type, this reads the distinct PartFamilyId values of its
            // two-port rows. It records the type at its first reducing family and breaks, so each
            // type is added once; if Reducer has a non-reducing family A and a reducing family B,
            // it is added when B is checked.
            foreach (string strPartType in availableParts)
            {
                DataObjects.PnPTable pnpTable = db.Tables[strPartType];
                StringCollection columns = new StringCollection();
                columns.Add("PartFamilyId");
                string filter = "ConnectionPortCount=2";//two ports
                DataTable fetchedTable = pnpTable.SelectDistinct(columns, filter, null);

                foreach (DataRow row in fetchedTable.Rows)
                {
                    // Rows with a null family id are skipped.
                    if (!row.IsNull("PartFamilyId"))
                    {
                        string strPartFamilyId = row["PartFamilyId"].ToString();
                        // Verfiy that it is a Reducing part.
                        if (IsReducingPartFamily(Spec, strPartType, strPartFamilyId))
                        {
                            cached_2PortsReducingParts.Add(strPartType);
                            break;
                        }
                    }
                }
            }

            return cached_2PortsReducingParts;
        }

        public static bool IsReducingPartFamily(PartsRepository.PartsRepository partsSpec, string partType, string partFamilyId)
        {
            // A cached id returns true without asking the repository, whatever partType is passed.
            // Non-reducing answers are not cached, so those ids are queried again on every call.
            bool bResult = false;
            if (partFamilyId != null && !cached_ReducingPartFamily.Contains(partFamilyId))
            {
                bResult = partsSpec.IsReducingPartFamily(partType, partFamilyId);
                if (bResult)
                {
                    cached_ReducingPartFamily.Add(partFamilyId);
                }
            }
            else
            {
                bResult = true;
            }
            return bResult;
        }

        public static string GetDefaultLegendSymbol(string partType)
        {
            if (string.IsNullOrEmpty(partType))
                return string.Empty;

            // Example: for "Tee" with LegendSymbols {"T","T1"}, "T" is taken so it becomes "T1"
            // and idx becomes 2; "T1" is taken so it becomes "T2" and idx becomes 3; "T2" is free
            // and is returned.
            string defaultLegend = partType.Substring(0, 1);
            int idx = 1;
            while (true)
            {
                if (LegendSymbols.Contains(defaultLegend))
                {
                    defaultLegend = partType.Substring(0, 1) + idx.ToString();
                    idx++;
                }
                else
                {
                    break;
                }
            }
            return defaultLegend;
        }

        public static string GetDefaultLegendName(string partType)
        {
            if (string.IsNullOrEmpty(partType))
                return string.Empty;

            // The default legend name is the part type itself, for example "Tee".
            return partType;
        }

        public static DataGridViewRow ConstructGridRowFromBranchRow(BranchSymbolRow branchRow, SpecFileObject currentSpec, PartTypesKind kind)
        {
            DataGridViewRow newRow = new DataGridViewRow();
            if (branchRow == null || currentSpec == null)
                return newRow;

            // Cells are added in enum order from 0 through ColumnLegendName. The enum values must
            // therefore run consecutively from zero and match the grid's column order.
            for (int i = 0; i <= (int)BranchGridColumnIndex.ColumnLegendName; i++)
            {
                newRow.Cells.Add(MakeDataGridViewCell((BranchGridColumnIndex)i, branchRow, currentSpec, kind));
            }
            if (kind == PartTypesKind.SecondPort)
            {
                //single Port symbol branch, Addpart is empty, and disable it.
                for (int j = 2; j < newRow.Cells.Count; j++)
                {
                    newRow.Cells[j].Style.BackColor = System.Drawing.SystemColors.InactiveBorder;
                }
            }
            return newRow;
        }

        public static SpecPartItem FindSpecPartItemBySpecPartString(string strSpecPartData, ArrayList arrList)
        {
            // A null list or empty string returns null. Otherwise the first SpecPartItem whose
            // SpecPartData equals the string exactly is returned, skipping other entry types, or
            // null when none matches.
            if (arrList == null || string.IsNullOrEmpty(strSpecPartData))
                return null;

            foreach (object o in arrList)
            {
                SpecPartItem item = o as SpecPartItem;
                if (item != null)
                {
                    if (item.SpecPartData == strSpecPartData)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the column comun friendly name for all columns.
        /// </summary>
        public static string GetColumnName(BranchGridColumnIndex index)
        {
            // Header texts come from the resources, and an unknown index gives an empty header.
            switch (index)
            {
                case BranchGridColumnIndex.ColumnPartTypes:
                    return Resources.IDS_BRANCH_TABLE_SETUP_COL_PART_TYPE;
                case BranchGridColumnIndex.ColumnSpecPart:
                    return Resources.IDS_BRANCH_TABLE_SETUP_COL_SPEC_PART;
                case BranchGridColumnIndex.ColumnAddPart:
                    return Resources.IDS_BRANCH_TABLE_SETUP_COL_ADD_PART;
                case BranchGridColumnIndex.ColumnLegendSymbol:
                    return Resources.IDS_BRANCH_TABLE_SETUP_COL_LEGEND_SYMBOL;
                case BranchGridColumnIndex.ColumnLegendName:
                    return Resources.IDS_BRANCH_TABLE_SETUP_COL_LEGEND_NAME;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Load branch rows from the specification directly
        /// </summary>
        /// <param name="currentSpec">Specification file object</param>
        /// <returns>a list of branch rows</returns>
        public static ArrayList LoadBranchSymbolRows(SpecFileObject currentSpec)
        {
            ArrayList arrBranchRows = new ArrayList();
            if (currentSpec == null)
                return arrBranchRows;

            // The legend lists are emptied and refilled only from this specification, so default
            // symbols made later avoid exactly the symbols loaded here.
            LegendNames.Clear();
            LegendSymbols.Clear();
            m_addPartCells.Clear();
            foreach (PartsSpecification.BranchSymbol symbol in currentSpec.PipePartSpecification.BranchTable.BranchSymbols)
            {
                int idx = 0;
                foreach (PartsSpecification.BranchPartReference reference in symbol.BranchPartReferences)
                {
                    PartsSpecification.SpecPartReference specPartReference = reference.PartReference;
                    string strType = specPartReference.PartType;
                    SpecPartItem specPartItem = new SpecPartItem(specPartReference);
                    // Only the first reference of a symbol with more than one reference is flagged
                    // add-part. SaveNewBranchSymbolRows uses this flag to merge that row with the
                    // next one.
                    bool bAddPart = (symbol.BranchPartReferences.Count > 1 && idx == 0) ? true : false;
                    string strNotes = reference.Notes;
                    string strLegendName = string.Empty;
                    if (string.IsNullOrEmpty(symbol.Description))
                    {
                        strLegendName = BranchTableSetupHelper.GetDefaultLegendName(strType);
                    }
                    else
                    {
                        strLegendName = symbol.Description;
                    }
                    string strLegendSymbol = string.Empty;
                    // A symbol without a name gets a default. That default depends on the symbols
                    // already added earlier in this loop.
                    if (string.IsNullOrEmpty(symbol.Name))
                    {
                        strLegendSymbol = BranchTableSetupHelper.GetDefaultLegendSymbol(strType);
                    }
                    else
                    {
                        strLegendSymbol = symbol.Name;
                    }
                    // Symbol and name are added as a pair only for a new symbol, so the two lists
                    // keep matching positions during a load.
                    if (!LegendSymbols.Contains(strLegendSymbol))
                    {
                        LegendSymbols.Add(strLegendSymbol);
                        LegendNames.Add(strLegendName);
                    }

                    // Each reference yields a row carrying the symbol's legend symbol and name.
                    // Example: symbol "T" with Tee and Reducer references gives a Tee FirstPort
                    // row with add-part true, then a Reducer SecondPort row with add-part false.
                    BranchSymbolRow branchRow = new BranchSymbolRow(strType,
                            specPartItem,
                            bAddPart,
                            strLegendSymbol,
                            strLegendName,
                            strNotes);

                    if (idx == 0)
                        branchRow.KindPartTypes = PartTypesKind.FirstPort;
                    else
                        branchRow.KindPartTypes = PartTypesKind.SecondPort;

                    arrBranchRows.Add(branchRow);
                    idx++;
                }
            }

            return arrBranchRows;
        }

        /// <summary>
        /// To remove BranchSymbols from the specification directly.
        /// </summary>
        /// <param name="currentSpec">Specification file object</param>
        /// <param name="symbols">symbols to be deleted</param>
        public static bool RemoveBranchSymbols(SpecFileObject currentSpec, StringCollection symbols)
        {
            // Returns false for null or empty input. Otherwise it returns true when at least one
            // named symbol existed and was removed; names not found are skipped.
            if (currentSpec == null || symbols == null || symbols.Count == 0)
                return false;

            PartsSpecification.BranchSymbols branchSymbols = currentSpec.PipePartSpecification.BranchTable.BranchSymbols;
            bool bRemoved = false;
            foreach (string strName in symbols)
            {
                if (branchSymbols.Contains(strName))
                {
                    branchSymbols.Remove(strName);
                    bRemoved = true;
                }
            }
            return bRemoved;
        }

        /// <summary>
        /// To save rows to specFile object.
        /// </summary>
        /// <param name="currentSpec">Specification file object</param>
        /// <param name="branchSymbolRows">branchRows for save</param>
        public static void SaveNewBranchSymbolRows(SpecFileObject currentSpec, ArrayList branchSymbolRows)
        {
            if (currentSpec == null || branchSymbolRows == null)
                return;

            // Rows are added to the existing collection. SaveBranchSymbolRows clears it first,
            // while a direct call replaces only same-named symbols.
            PartsSpecification.BranchSymbols newBranchSymbols = currentSpec.PipePartSpecification.BranchTable.BranchSymbols;
            for (int i = 0; i < branchSymbolRows.Count; i++)
            {
                BranchSymbolRow branchRow = branchSymbolRows[i] as BranchSymbolRow;
                PartsSpecification.BranchSymbol newBranchSymbol = null;
                // Convert the preferred item to empty values as it represents a database null
                if (branchRow.SpecPart.Equals(SpecPartItem.GetPreferredItem()))
                {
                    // The preferred item is stored as an empty family id and name, and this
                    // changes the row's own SpecPart.
                    branchRow.SpecPart.PartFamilyId = string.Empty;
                    branchRow.SpecPart.PartFamilyName = string.Empty;
                }

                if (newBranchSymbol == null)
                {
                    newBranchSymbol = new PartsSpecification.BranchSymbol(branchRow.BranchLegendSymbol,
                        branchRow.BranchLegendName,
                        new PartsSpecification.BranchPartReference(new PartsSpecification.SpecPartReference(branchRow.PartType,
                                                                branchRow.SpecPart.PartFamilyName,
                                                                branchRow.SpecPart.PartFamilyId)));
                }
                // Example: rows [Tee add-part, Reducer, Olet] give, at i=0, a Tee symbol that
                // takes the Reducer reference and sets i to 1; the loop step then moves to Olet,
                // which becomes a single-reference symbol. An add-part flag on the last row adds
                // no second reference.
                if (branchRow.IsAddPart == true && i < branchSymbolRows.Count - 1)
                {
                    BranchSymbolRow nextBranchRow = branchSymbolRows[i + 1] as BranchSymbolRow;
                    if (nextBranchRow.SpecPart.Equals(SpecPartItem.GetPreferredItem()))
                    {
                        nextBranchRow.SpecPart.PartFamilyId = string.Empty;
                        nextBranchRow.SpecPart.PartFamilyName = string.Empty;
                    }
                    PartsSpecification.BranchPartReference br = new PartsSpecification.BranchPartReference(new PartsSpecification.SpecPartReference(nextBranchRow.PartType,
                                                                nextBranchRow.SpecPart.PartFamilyName,
                                                                nextBranchRow.SpecPart.PartFamilyId));
                    newBranchSymbol.BranchPartReferences.Add(br);
                    // This increment and the loop's own step together skip the row that was just
                    // folded in.
                    i++;//move towards next row
                }
                // A symbol with the same name is removed before the new one is added, so the last
                // row with a given legend symbol wins.
                if (newBranchSymbols.Contains(newBranchSymbol.Name))
                {
                    newBranchSymbols.Remove(newBranchSymbol.Name);
                }
                // Symbol and name are deduplicated separately here, so their positions in the two
                // lists can differ after a save.
                if (!m_LegendSymbols.Contains(branchRow.BranchLegendSymbol))
                {
                    m_LegendSymbols.Add(branchRow.BranchLegendSymbol);
                }
                if (!m_LegendNames.Contains(branchRow.BranchLegendName))
                {
                    m_LegendNames.Add(branchRow.BranchLegendName);
                }
                newBranchSymbols.Add(newBranchSymbol);
            }
        }
        /// <summary>
        /// To save rows to specFile data.
        /// </summary>
        /// <param name="currentSpec">Specification file object</param>
        /// <param name="branchSymbolRows">branchRows for save</param>
        public static void SaveBranchSymbolRows(SpecFileObject currentSpec, ArrayList branchSymbolRows)
        {
            // Null arguments leave the specification and the legend lists untouched.
            if (currentSpec == null || branchSymbolRows == null)
                return;

            //To clean up old symbol as there is no way to modify.
            currentSpec.PipePartSpecification.BranchTable.BranchSymbols.Clear();
            //to clean legend symbol and names table
            m_LegendNames.Clear();
            m_LegendSymbols.Clear();

            // With the symbols and legend lists emptied, SaveNewBranchSymbolRows rebuilds both
            // solely from the rows.
            SaveNewBranchSymbolRows(currentSpec, branchSymbolRows);
        }
        #endregion
    }

}
