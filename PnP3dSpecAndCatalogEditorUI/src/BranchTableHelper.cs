/*
 * Keeps the selection state of a branch table grid of text box cells, and decides whether a branch
 * symbol fits a header and branch diameter pair. The selection, the unavailable-cell set and the
 * symbol and parts caches are all static, so every caller shares them until
 * ReleaseCachedSymbolFamily resets them. A fit check goes from IsSymbolFitForBranchCell to the
 * cached symbol relation, which is built from the specification's branch table on first use. It
 * then goes through IsPartFamilyFitForBranchCell, which sets the check condition, and into the two
 * IsBranchSizeAvailable overloads. These test each part's first and last ports, recurse into a
 * second "add part" family when one exists, and can fall back to a catalog reducer. The Update and
 * Delete methods keep the symbol cache matched to edits made in the editor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;


using Autodesk.ZenlaTro.PnP3dContentMigration;
using System.Drawing;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Carried in a cell text box's Tag property; SelectedBranches reads Text from it, and
    /// UpdateUnavailableCellDict builds the cell's dictionary key from RowIndex and ColIndex.
    /// </summary>
    public class ControlTag
    {
        public string Branch;
        public string Header;
        public int RowIndex;
        public int ColIndex;
        public string Text;
        public ControlTag(string branch, string header, int rowIndex, int colIndex, string text)
        {
            this.Branch = branch;
            this.Header = header;
            this.RowIndex = rowIndex;
            this.ColIndex = colIndex;
            this.Text = text;
        }
    }

    /// <summary>
    /// Plain holder of one cell's grid position and text.
    /// </summary>
    public class SpecifiedBranchCell
    {
        public int RowIndex { get; set; }
        public int ColIndex { get; set; }
        public string Text { get; set; }

        public SpecifiedBranchCell(int rowIndex, int colIndex, string text)
        {
            RowIndex = rowIndex;
            ColIndex = colIndex;
            Text = text;
        }
    }

    /// <summary>
    /// Used as the dictionary key for cells; as a struct with two int fields, two keys are equal
    /// only when both the row and the column match.
    /// </summary>
    public struct ControlIndex
    {
        public int RowIndex;
        public int ColIndex;
        public ControlIndex(int rowIndex, int colIndex)
        {
            RowIndex = rowIndex;
            ColIndex = colIndex;
        }
    }

    /// <summary>
    /// Selection is held in one static dictionary shared by all callers, so a cell is selected at
    /// most once per row and column pair. GetTopLeftIndex is an instance method, but it reads the
    /// same static data.
    /// </summary>
    internal class SelectedBranches
    {
        private static Dictionary<ControlIndex, TextBox> m_selectedBranchesDic = new Dictionary<ControlIndex, TextBox>();

        public static Dictionary<ControlIndex, TextBox> SelectedBranchesDic
        {
            get
            {
                return m_selectedBranchesDic;
            }
        }

        /// <summary>
        /// A cell already in the dictionary is left as it is, so a repeated add neither replaces
        /// the stored control nor reapplies the brushes.
        /// </summary>
        public static void AddSelectedBranch(int rowIndx, int colIndex, TextBox control)
        {
            ControlTag ctrlTag = control.Tag as ControlTag;

            string text = string.Empty;
            if (ctrlTag != null)
            {
                text = ctrlTag.Text;
            }

            ControlIndex ctrlIndex = new ControlIndex(rowIndx, colIndex);

            if (!m_selectedBranchesDic.ContainsKey(ctrlIndex))
            {
                m_selectedBranchesDic.Add(ctrlIndex, control);

                control.Background = BranchTableControls.SELECTEDBACKGROUNDBRUSH;
                control.Foreground = BranchTableControls.SELECTEDTEXTBRUSH;
            }
        }

        /// <summary>
        /// The colours are restored even when the position was not selected, so this can also be
        /// used to repaint an unselected cell.
        /// </summary>
        public static void RemoveSelectedBranch(PipePartSpecification spec, int rowIndx, int colIndex, TextBox control, bool bNeedShaded)
        {
            ControlIndex ctrlIndex = new ControlIndex(rowIndx, colIndex);

            if (m_selectedBranchesDic.ContainsKey(ctrlIndex))
            {
                m_selectedBranchesDic.Remove(ctrlIndex);
            }

            control.Background = BranchTableControls.GetCellBackgroundBrush(spec, control, false, bNeedShaded);
            control.Foreground = BranchTableControls.UNSELECTEDTEXTBRUSH;
        }

        /// <summary>
        /// Copies the values into an array and reads the tag of the last element in the
        /// dictionary's enumeration order. Returns an empty string when nothing is selected or when
        /// that control's Tag is not a ControlTag.
        /// </summary>
        public static string GetCurrentSelectedText()
        {
            if (m_selectedBranchesDic.Count == 0)
            {
                return string.Empty;
            }

            TextBox[] selectedControlArray = new TextBox[m_selectedBranchesDic.Count];
            m_selectedBranchesDic.Values.CopyTo(selectedControlArray, 0);
            ControlTag ctrlTag = selectedControlArray[m_selectedBranchesDic.Count - 1].Tag as ControlTag;
            string retVal = string.Empty;
            if (ctrlTag != null)
            {
                retVal = ctrlTag.Text;
            }
            return retVal;
        }

        public static bool IsAlreadySelected(int rowIndex, int colIndex)
        {
            ControlIndex ctrlIndex = new ControlIndex(rowIndex, colIndex);
            return m_selectedBranchesDic.ContainsKey(ctrlIndex);
        }

        /// <summary>
        /// With a null specification the method returns at once, and the selection and colours stay
        /// unchanged.
        /// </summary>
        public static void ClearSelectedBranches(SpecFileObject currentSpec, bool bNeedShaded)
        {
            if (currentSpec is null)
            {
                return;
            }

            // The controls are copied out before Clear so the dictionary is already empty while
            // each cell is repainted with its unselected background.
            ArrayList selectControlArray = new ArrayList();
            foreach (TextBox control in m_selectedBranchesDic.Values)
            {
                selectControlArray.Add(control);
            }
            m_selectedBranchesDic.Clear();

            foreach (TextBox control in selectControlArray)
            {
                control.Background = BranchTableControls.GetCellBackgroundBrush(currentSpec.PipePartSpecification, control, false, bNeedShaded);
                control.Foreground = BranchTableControls.UNSELECTEDTEXTBRUSH;
            }
        }

        /// <summary>
        /// Starts from Int16.MaxValue (32767) for both indexes, so an empty selection returns
        /// (32767, 32767).
        /// </summary>
        public ControlIndex GetTopLeftIndex()
        {
            ControlIndex topLeftidx = new ControlIndex(Int16.MaxValue, Int16.MaxValue);

            // Column wins first and row breaks ties. For keys (2,1), (0,3) and (1,1), the first
            // sets (2,1), the second is skipped because column 3 > 1, and the third has equal
            // column and row 1 ≤ 2, so the result is row 1, column 1.
            foreach (ControlIndex idx in m_selectedBranchesDic.Keys)
            {
                ControlIndex index = idx;
                if (index.ColIndex <= topLeftidx.ColIndex)
                {
                    if ((index.ColIndex == topLeftidx.ColIndex) && (index.RowIndex > topLeftidx.RowIndex))
                    {
                        continue;
                    }
                    topLeftidx.RowIndex = index.RowIndex;
                    topLeftidx.ColIndex = index.ColIndex;
                }
            }
            return topLeftidx;
        }

    }


    /// <summary>
    /// Combobox is not readly from dropdown list directly, this class is used to help initialize the combox itemsource, also used to process the combox text change, selection change
    /// </summary>
    internal class BranchFittingComboxItem
    {
        /// <summary>
        /// SymbolName alone decides equality and hashing; Description only affects the displayed
        /// text.
        /// </summary>
        public string SymbolName = string.Empty;
        public string Description = string.Empty;

        public BranchFittingComboxItem(string symbolName, string description)
        {
            SymbolName = symbolName;
            Description = description;
        }

        public BranchFittingComboxItem(string symbolName)
        {
            SymbolName = symbolName;
        }

        public BranchFittingComboxItem()
        {

        }

        /// <summary>
        /// A symbol "GV" with description "Gate" shows as "GV - (Gate)". An empty description shows
        /// the symbol only. A description with an empty symbol falls through to the last branch and
        /// yields " - (Gate)".
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Description) && string.IsNullOrEmpty(SymbolName))
            {
                return string.Empty;
            }
            else if (string.IsNullOrEmpty(Description) && !string.IsNullOrEmpty(SymbolName))
            {
                return SymbolName;
            }
            else
            {
                return SymbolName + " - (" + Description + ")";
            }
        }

        /// <summary>
        /// Matches either another item or a plain string by symbol name, so typed combo box text
        /// equals the item with that symbol.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj is BranchFittingComboxItem)
            {
                return (obj as BranchFittingComboxItem).SymbolName == SymbolName;
            }
            else if (obj is string)
            {
                return obj.ToString() == SymbolName;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Depends on SymbolName being non-null, because the parameterless constructor leaves it as
        /// string.Empty and the other constructors take it from the caller.
        /// </summary>
        public override int GetHashCode()
        {
            return SymbolName.GetHashCode();
        }
    }

    /// <summary>
    /// One part reference of a branch symbol: its part type and part family id. AddPart holds the
    /// symbol's second reference when one exists.
    /// </summary>
    public class BranchSymbolPartTypeFamilyIDRelation
    {
        public string SymbolName { get; set; }
        public string PartType { get; set; }
        public string PartFamilyID { get; set; }
        /// <summary>
        /// If a symbol need add part(eg. ball valve), we need cache it's family id as pipe family id during the whole catalog editing session.
        /// </summary>
        public BranchSymbolPartTypeFamilyIDRelation AddPart { get; set; }

        public BranchSymbolPartTypeFamilyIDRelation(string symbolName, string partType, string partFamilyID)
        {
            SymbolName = symbolName;
            PartType = partType;
            PartFamilyID = partFamilyID;
            AddPart = null;
        }
    }

    /// <summary>
    /// Immutable pair of the header and branch diameter strings of a selection.
    /// </summary>
    public class SelectedBranchesDimension
    {
        private string m_headerDiameter;
        public string HeaderDiameter
        {
            get
            {
                return m_headerDiameter;
            }
        }

        private string m_branchDiameter;
        public string BranchDiameter
        {
            get
            {
                return m_branchDiameter;
            }
        }

        public SelectedBranchesDimension(string headerDiameter, string branchDiameter)
        {
            m_headerDiameter = headerDiameter;
            m_branchDiameter = branchDiameter;
        }
    }

    /// <summary>
    /// Both dictionaries below are static and start as null; null means "not built yet" for the
    /// symbol cache and "no unavailable cells" for the size dictionary.
    /// </summary>
    public class BranchTableHelper
    {
        /// <summary>
        /// Symbol name to relation. It is rebuilt from the specification by
        /// GetCachedSymbolFamilyDict when null or forced.
        /// </summary>
        private static Dictionary<string, BranchSymbolPartTypeFamilyIDRelation> m_cachedSymbolFamily = null;
        /// <summary>
        /// Cells whose current symbol has no fitting size, keyed by row and column. It is created
        /// lazily by UpdateUnavailableCellDict.
        /// </summary>
        private static Dictionary<ControlIndex, TextBox> m_sizeUnavaialbeDict = null;

        //use fake family id to present none ell reducers part
        private static readonly string FakeFamilyIDForAllReducer = "FakeFamilyIDForAllReducer";
        /// <summary>
        ///this parts dictionary is to cache parts under some part family to improve performance
        /// if part family is the same then part will be re-used
        /// </summary>
        private static Dictionary<string, List<Part>> m_cachedPartsByFamilyID = new Dictionary<string, List<Part>>();

        /// <summary>
        /// Nulls both symbol-level caches so the next lookup rebuilds them, but only empties the
        /// parts cache, which is a static readonly-style instance that is never replaced.
        /// </summary>
        public static void ReleaseCachedSymbolFamily()
        {
            if (m_cachedSymbolFamily != null)
            {
                m_cachedSymbolFamily.Clear();
                m_cachedSymbolFamily = null;
            }

            if (m_sizeUnavaialbeDict != null)
            {
                m_sizeUnavaialbeDict.Clear();
                m_sizeUnavaialbeDict = null;
            }
            m_cachedPartsByFamilyID.Clear();

        }

        /// <summary>
        /// For each cached symbol in the list, removes the symbol and the parts list cached under
        /// its main family id. A family id used by another symbol is then re-queried on its next
        /// check. The AddPart family's parts stay cached.
        /// </summary>
        public static void DeleteCachedSymbols(StringCollection symbolsList)
        {
            if(symbolsList == null || m_cachedSymbolFamily == null)
            {
                return;
            }

            foreach(string symbolName in symbolsList)
            {
                if(m_cachedSymbolFamily.ContainsKey(symbolName))
                {
                    BranchSymbolPartTypeFamilyIDRelation relation = m_cachedSymbolFamily[symbolName];
                    if(relation.PartFamilyID != null && m_cachedPartsByFamilyID.ContainsKey(relation.PartFamilyID))
                    {
                        m_cachedPartsByFamilyID.Remove(relation.PartFamilyID);
                    }
                    m_cachedSymbolFamily.Remove(symbolName);
                }
            }
        }

        /// <summary>
        /// Empties the parts cache so the next fit check queries the repository again.
        /// </summary>
        public static void UpdateCachedPartsByFamilyID()
        {
            lock(m_cachedPartsByFamilyID)
            {
                m_cachedPartsByFamilyID.Clear();
            }
        }

        /// <summary>
        /// Marks a cell as unavailable or available again. A null cell or tag is ignored. An
        /// existing entry is overwritten so the dictionary always holds the latest control for that
        /// position.
        /// </summary>
        public static void UpdateUnavailableCellDict(TextBox cell, ControlTag tag, bool bSizeUnavailable, bool bCellNeedShade)
        {
            if(cell == null || tag == null)
            {
                return;
            }
            if (m_sizeUnavaialbeDict == null)
            {
                m_sizeUnavaialbeDict = new Dictionary<ControlIndex, TextBox>();
            }

            if (tag != null)
            {
                ControlIndex cellIdx = new ControlIndex(tag.RowIndex, tag.ColIndex);
                if (bSizeUnavailable)
                {
                    if (!m_sizeUnavaialbeDict.ContainsKey(cellIdx))
                    {
                        m_sizeUnavaialbeDict.Add(cellIdx, cell);
                    }
                    else
                    {
                        m_sizeUnavaialbeDict[cellIdx] = cell;
                    }
                }
                else
                {
                    // Only a cell that was recorded as unavailable is repainted. Dispatcher.Invoke
                    // runs the brush change on the cell's UI thread and waits for it before the
                    // entry is removed.
                    if (m_sizeUnavaialbeDict.ContainsKey(cellIdx))
                    {
                        // Set cell background when cell is enabled back and symbol size is changed.
                        cell.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (DummyDelegate)(() => {
                            cell.Background = BranchTableControls.GetAvailableOrSelectedBackground(cell, tag, bCellNeedShade);
                        }));
                        m_sizeUnavaialbeDict.Remove(cellIdx);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy; it is null until the first
        /// UpdateUnavailableCellDict call with a non-null cell and tag.
        /// </summary>
        public static Dictionary<ControlIndex, TextBox> GetUnavailableCellDict()
        {
            return m_sizeUnavaialbeDict;
        }

        public static bool IsBranchSizeUnavailableForCell(int rowIndex, int colIndex)
        {
            return IsBranchSizeUnavailableForCell(new ControlIndex(rowIndex, colIndex));
        }

        /// <summary>
        /// Reports false when no cell has ever been marked, since the dictionary then does not
        /// exist.
        /// </summary>
        public static bool IsBranchSizeUnavailableForCell(ControlIndex ctrlIndex)
        {
            bool retVal = false;
            if(m_sizeUnavaialbeDict == null)
            {
                return retVal;
            }

            return m_sizeUnavaialbeDict.ContainsKey(ctrlIndex);
        }

        /// <summary>
        /// Parameterless delegate type needed to pass a lambda to Dispatcher.Invoke, which takes a
        /// Delegate.
        /// </summary>
        private delegate void DummyDelegate();

        /// <summary>
        /// The non-short-circuit | still gives "rebuild when null or forced". A rebuild assigns a
        /// new dictionary, so references returned earlier keep the old contents.
        /// </summary>
        public static Dictionary<string, BranchSymbolPartTypeFamilyIDRelation> GetCachedSymbolFamilyDict(PipePartSpecification spec, bool bForce)
        {
            if (m_cachedSymbolFamily == null | bForce)
            {
                m_cachedSymbolFamily = GetSymbolFamilyDict(spec);
            }
            return m_cachedSymbolFamily;
        }

        /// <summary>
        /// A null specification gives an empty dictionary that is still cached by the caller.
        /// Dictionary.Add throws when two symbols share a name.
        /// </summary>
        private static Dictionary<string, BranchSymbolPartTypeFamilyIDRelation> GetSymbolFamilyDict(PipePartSpecification spec)
        {
            Dictionary<string, BranchSymbolPartTypeFamilyIDRelation> retDic = new Dictionary<string, BranchSymbolPartTypeFamilyIDRelation>();
            
            if(spec == null)
            {
                return retDic;
            }

            //BranchSymbol may refer multiple parts
            foreach (BranchSymbol symbol in spec.BranchTable.BranchSymbols)
            {
                string symbolName = string.Empty;
                // The break ends the whole symbol loop, so any symbols after the first unnamed one
                // are not cached.
                if(string.IsNullOrEmpty(symbol.Name))
                {
                    //empty Branch Symbol
                    break;
                }

                symbolName = symbol.Name;
                int idx = 0;
                // Only the first two references are used. For a symbol with references [Tee in
                // family A, Pipe in family B], the entry is {Tee, A} with AddPart {Pipe, B}; a
                // third reference is never read. A symbol without references gets no entry.
                foreach(BranchPartReference pr in symbol.BranchPartReferences)
                {
                    SpecPartReference partRef = pr.PartReference;
                    string partType = partRef.PartType;
                    BranchSymbolPartTypeFamilyIDRelation relation = new BranchSymbolPartTypeFamilyIDRelation(symbolName, partType, partRef.PartFamilyId);
                    
                    if (idx == 0)
                    {
                        retDic.Add(symbolName, relation);
                    }
                    else if (retDic.ContainsKey(symbolName))
                    {
                        // The second reference is stored as the first relation's AddPart, and the
                        // loop stops.
                        retDic[symbolName].AddPart = relation;
                        //if need add part, only one symbol and symbol with one part need add part
                        break;
                    }
                    idx++;
                }
            }
            return retDic;
        }

        /// <summary>
        /// Only replaces AddPart of a symbol that is already cached. A null family id is rejected,
        /// but an empty one is accepted, and GetPartsByPartFamilyID then queries by part type
        /// alone.
        /// </summary>
        public static void UpdateCachedSymbolFamilyAddPart(string symbolName, string addedPartType, string addedFamilyId)
        {
            if(string.IsNullOrEmpty(symbolName) || addedFamilyId == null || string.IsNullOrEmpty(addedPartType))
            {
                return;
            }
            
            if(m_cachedSymbolFamily != null && m_cachedSymbolFamily.ContainsKey(symbolName))
            {
                BranchSymbolPartTypeFamilyIDRelation addPart = new BranchSymbolPartTypeFamilyIDRelation(symbolName, addedPartType, addedFamilyId);
                m_cachedSymbolFamily[symbolName].AddPart = addPart;
            }
        }

        /// <summary>
        /// Does nothing while the cache is not built. On a rename the old key is removed even if
        /// the upsert below then rejects the new values, for example an empty part type.
        /// </summary>
        public static void UpdateCachedSymbolFamily(string originalSymbolName, string newSymbolName, string partType, string familyId, bool hasAddPart)
        {
            if(m_cachedSymbolFamily != null)
            {
                if(originalSymbolName != newSymbolName)
                {
                    if(m_cachedSymbolFamily.ContainsKey(originalSymbolName))
                    {
                        m_cachedSymbolFamily.Remove(originalSymbolName);
                    }
                }

                UpdateCachedSymbolFamily(newSymbolName, partType, familyId, hasAddPart);
            }
        }

        /// <summary>
        /// Upsert. For an existing symbol, hasAddPart false drops its AddPart, and true keeps the
        /// current one. A new symbol gets a relation with no AddPart whatever hasAddPart says;
        /// UpdateCachedSymbolFamilyAddPart can add it afterwards.
        /// </summary>
        public static void UpdateCachedSymbolFamily(string symbolName, string partType, string familyId, bool hasAddPart)
        {
            if (string.IsNullOrEmpty(symbolName) || familyId == null || string.IsNullOrEmpty(partType))
            {
                return;
            }
            
            if (m_cachedSymbolFamily != null)
            {
                BranchSymbolPartTypeFamilyIDRelation relation;
                if (m_cachedSymbolFamily.ContainsKey(symbolName))
                {
                    relation = m_cachedSymbolFamily[symbolName];
                    relation.PartFamilyID = familyId;
                    relation.PartType = partType;
                    if(!hasAddPart)
                    {
                        relation.AddPart = null;
                    }
                    // The relation is a class already held in the dictionary, so the field changes
                    // above are already visible; this assignment stores the same reference again.
                    m_cachedSymbolFamily[symbolName] = relation;
                }
                else
                {
                    BranchSymbolPartTypeFamilyIDRelation newRelation = new BranchSymbolPartTypeFamilyIDRelation(symbolName, partType, familyId);
                    m_cachedSymbolFamily.Add(symbolName, newRelation);
                }
            }
        }

        /// <summary>
        /// Builds the cache on first use and returns the main part's family id, or null for an
        /// unknown symbol.
        /// </summary>
        public static string GetSymbolFamilyFromCachedDict(PipePartSpecification spec, string symbolName)
        {
            if (m_cachedSymbolFamily == null)
            {
                GetCachedSymbolFamilyDict(spec, false);
            }
            string familyId = null;
            if(m_cachedSymbolFamily.ContainsKey(symbolName))
            {
                familyId = m_cachedSymbolFamily[symbolName].PartFamilyID;
            }
            return familyId;
        }

        /// <summary>
        /// Returns the cached object itself, so changes a caller makes to it change the cache.
        /// </summary>
        public static BranchSymbolPartTypeFamilyIDRelation GetSymbolPartTypeFamilyRelationCached(PipePartSpecification spec, string symbolName)
        {
            if(m_cachedSymbolFamily == null)
            {
                GetCachedSymbolFamilyDict(spec, false);
            }
            BranchSymbolPartTypeFamilyIDRelation relation = null;
            if(m_cachedSymbolFamily.ContainsKey(symbolName))
            {
                relation = m_cachedSymbolFamily[symbolName];
            }
            return relation;
        }

        /// <summary>
        /// Get all available parts by part family id
        /// Switching the same part type will not trigger reget new parts from part repository(otherwise every time user switch will re-query)
        /// </summary>
        /// <param name="specRepository"></param>
        /// <param name="partType"></param>
        /// <param name="familyID"></param>
        /// <returns></returns>
        private static List<Part> GetCachedPartsByPartFamilyID(PartsRepository.PartsRepository specRepository, string partType, string familyID)
        {
            // A non-empty family id is looked up directly. Without one, only the "Reducer" type
            // can be served from the shared reducer key, which is filled only by
            // IsReducerExistWithExistingDiameter. Other types without a family id are queried
            // every time.
            if (!string.IsNullOrEmpty(familyID))
            {
                if(m_cachedPartsByFamilyID.ContainsKey(familyID))
                {
                    return m_cachedPartsByFamilyID[familyID];
                }
            }
            else
            {
                //there are some part types like reducers and Ells don't have family ids, but still need cache part instances to avoid frequent re-queries on part repository
                //we treat these parts as in a fake family.
                if(partType == "Reducer" && m_cachedPartsByFamilyID.ContainsKey(FakeFamilyIDForAllReducer))
                {
                    return m_cachedPartsByFamilyID[FakeFamilyIDForAllReducer];
                }
            }
            return GetPartsByPartFamilyID(specRepository, partType, familyID);
        }

        /// <summary>
        /// Queries by family guid when a family id is given, otherwise every part of the type. It
        /// does not read the cache first, so a direct call always queries.
        /// </summary>
        public static List<Part> GetPartsByPartFamilyID(PartsRepository.PartsRepository specRepository, string partType, string familyID)
        {
            List<Part> retList = new List<Part>();
            PartQueryResults partResults;
            try
            {
                if(string.IsNullOrEmpty(familyID))
                {
                    partResults = specRepository.SelectParts(partType, null);
                }
                else
                {
                    partResults = specRepository.SelectPartsByFamilyGuid(partType, familyID);
                }
            }
            catch (Exception)
            {
                // Any query failure yields an empty list that is not cached, so the next call
                // tries the repository again.
                return retList;
            }

            using (partResults)
            {
                Part p = null;
                // Drains the results until NextPart returns null; the using block disposes them
                // once the list is filled.
                while ((p = partResults.NextPart()) != null)
                {
                    retList.Add(p);
                }
            }

            // Only lists with a family id are cached, and the same list instance is stored and
            // returned, so later changes by a caller affect the cache.
            if(!string.IsNullOrEmpty(familyID) && !m_cachedPartsByFamilyID.ContainsKey(familyID))
            {
                m_cachedPartsByFamilyID.Add(familyID, retList);
            }
            return retList;
        }

        /// <summary>
        /// An unknown symbol returns false with bAdoptAutoReducer false; otherwise the cached
        /// relation decides.
        /// </summary>
        public static bool IsSymbolFitForBranchCell(PipePartSpecification spec, string symbolName, string headerDiameter, string branchDiameter, bool canUseReducer, out bool bAdoptAutoReducer)
        {
            bool retVal = false;
            bAdoptAutoReducer = false;
            
            BranchSymbolPartTypeFamilyIDRelation relation = GetSymbolPartTypeFamilyRelationCached(spec, symbolName);

            if (relation == null)
            {
                return retVal;
            }

            return IsPartFamilyFitForBranchCell(spec, relation, headerDiameter, branchDiameter, canUseReducer, out bAdoptAutoReducer);
        }

        /// <summary>
        /// A "Pipe" part type means a stub-in branch. Reducers are allowed only if canUseReducer is set. Part
        /// types outside the default filter get the weld-end checks, and the 3-argument condition
        /// then turns off CanBeEqual.
        /// </summary>
        public static bool IsPartFamilyFitForBranchCell(PipePartSpecification spec, BranchSymbolPartTypeFamilyIDRelation relation, string headerDiameter, string branchDiameter, bool canUseReducer, out bool bAdoptAutoReducer)
        {
            // The "Pipe" test ignores case, so "pipe" also counts as a stub-in branch.
            bool bStubin = false;
            if(string.Equals(relation.PartType, "Pipe", StringComparison.OrdinalIgnoreCase))
            {
                bStubin = true;
            }

            // For example, a part type missing from DefaultBranchPartsFilter gives the condition
            // (stub-in as found, reducer as asked, weld true), and CanBeEqual false.
            bool bNeedWeldCheck = !BranchTableSetupHelper.DefaultBranchPartsFilter.Contains(relation.PartType);

            BranchTableCheckCondition condition = new BranchTableCheckCondition(bStubin, canUseReducer, bNeedWeldCheck);
            bool retVal = IsBranchSizeAvailable(spec, relation, headerDiameter, branchDiameter, condition, out bAdoptAutoReducer);
            return retVal;
        }

        /// <summary>
        /// Makes two passes over the family's parts. The first pass never allows a reducer. The
        /// second runs only when reducers are allowed, the relation has no AddPart and nothing
        /// matched. A match in the first pass comes back with bAdoptAutoReducer false, so only the
        /// second pass can report a reducer.
        /// </summary>
        private static bool IsBranchSizeAvailable(PipePartSpecification spec, BranchSymbolPartTypeFamilyIDRelation relation, string headerDiameter, string branchDiameter, BranchTableCheckCondition checkCondition, out bool bAdoptAutoReducer)
        {
            bool retVal = false;
            bAdoptAutoReducer = false;
            
            if(string.IsNullOrEmpty(relation.PartType))
            {
                return retVal;
            }
            // An empty list, for example after a failed query, leads to false because neither loop
            // runs.
            List<Part> parts = GetCachedPartsByPartFamilyID(spec, relation.PartType, relation.PartFamilyID);

            // Only the first part's port count is tested here; each part is tested again in the
            // per-part overload.
            if (parts.Count > 0 && parts[0].Ports.Count < 2)
            {
                // Do not support less two ports
                return retVal;
            }

            // Made with the three-argument constructor, so CanBeEqual is again false whenever
            // IsForWeld is set.
            BranchTableCheckCondition addPartCondition = new BranchTableCheckCondition(checkCondition.IsStubIn, false, checkCondition.IsForWeld);

            // Stops at the first part that fits; bAdoptAutoReducer then describes that part.
            foreach (Part part in parts)
            {
                retVal = IsBranchSizeAvailable(spec, relation.AddPart, headerDiameter, branchDiameter, part, addPartCondition, out bAdoptAutoReducer);

                if (retVal)
                {
                    return retVal;
                }
            }

            // A symbol with a second part already supplies its own fitting, so the reducer pass is
            // skipped for it.
            bool bUseReducer = checkCondition.CanUseReducer;
            if(relation.AddPart != null)
            {
                bUseReducer = false;
            }

            if (bUseReducer && !retVal)
            {
                BranchTableCheckCondition newCondition = new BranchTableCheckCondition(checkCondition.IsStubIn, bUseReducer, checkCondition.IsForWeld);
                foreach (Part part in parts)
                {
                    retVal = IsBranchSizeAvailable(spec, relation.AddPart, headerDiameter, branchDiameter, part, newCondition, out bAdoptAutoReducer);

                    if (retVal)
                    {
                        return retVal;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Treats Ports[0] as the part's header end and the last port as its branch end. It sets
        /// bMatched and the "additional" diameter that the branch still has to meet, then checks
        /// that diameter against the AddPart family, the branch diameter or a reducer.
        /// </summary>
        private static bool IsBranchSizeAvailable(PipePartSpecification spec, BranchSymbolPartTypeFamilyIDRelation addPartRelation, string headerDiameter, string branchDiameter, Part part, BranchTableCheckCondition checkCondition, out bool bAdoptAutoReducer)
        {
            bAdoptAutoReducer = false;

            // Parts with fewer than two ports cannot be checked because both ends are read.
            if (part.Ports.Count <= 1)
            {
                return false;
            }

            bool bRetVal = false;

            NominalDiameter headerPortDiameter = part.Ports[0].NominalDiameter;
            NominalDiameter header = Helper.FromString(headerDiameter);

            // A stub-in fits any header at least as large as the part's header port, with no
            // branch check. A stub-in with a smaller header falls to the else block, where the
            // AddPart recursion below is skipped.
            if (checkCondition.IsStubIn && (header.CompareTo(headerPortDiameter) >= 0))
            {
                bRetVal = true;
            }
            else
            {
                // The last port is read even for parts with more than two ports, such as a
                // three-port part.
                NominalDiameter branchPortDiameter = part.Ports[part.Ports.Count - 1].NominalDiameter;
                NominalDiameter branch = Helper.FromString(branchDiameter);

                bool bMatched = false;
                NominalDiameter addtionalDiameter = branchPortDiameter;
                // Weld mode first tries the part's header end welded onto the header, which needs
                // a weld-capable end and a larger header, or an equal one when CanBeEqual is set.
                // For ports 2 and 1 with header cell 6, 6 > 2 matches and leaves 1 for the branch.
                if (checkCondition.IsForWeld)
                {
                    //For welded symbol, we use figh end part, check:
                    //1. if header is equal to header port( fig head) && stubIn
                    //2. if header is greater than port diameter(fig head) && fig head is weld capable end type


                    Port headerPort = part.Ports[0];
                    if (SpecSheetEditorHelper.WeldCapableEndTypes.Contains(headerPort.EndCondition))
                    {
                        int compareResult = header.CompareTo(headerPortDiameter);
                        if (checkCondition.CanBeEqual && compareResult == 0)
                        {
                            bMatched = true;
                            addtionalDiameter = branchPortDiameter;
                        }
                        else if (compareResult > 0)
                        {
                            //header diameter is greate than figure header 

                            bMatched = true;
                            addtionalDiameter = branchPortDiameter;
                        }

                    }

                    // Otherwise the part is tried reversed, with its branch end welded onto a
                    // larger header, and the part's header port becomes the diameter the branch
                    // has to meet.
                    if (!bMatched)
                    {
                        Port branchPort = part.Ports[part.Ports.Count - 1];
                        if (SpecSheetEditorHelper.WeldCapableEndTypes.Contains(branchPort.EndCondition))
                        {
                            if (header.CompareTo(branchPortDiameter) > 0)
                            {
                                //header diameter is greate than figure header 
                                bMatched = true;
                                addtionalDiameter = headerPortDiameter;
                            }
                        }
                    }


                }
                else
                {

                    // all ports in catalog editor are big to small, swap if needed
                    if (part.Ports.Count == 2 && headerPortDiameter.CompareTo(branchPortDiameter) < 0)
                    {
                        // Swaps only two-port parts whose first port is smaller, so the header
                        // port holds the larger diameter; other parts keep catalog order.
                        NominalDiameter diameterTemp = headerPortDiameter;
                        headerPortDiameter = branchPortDiameter;
                        branchPortDiameter = diameterTemp;

                    }

                    // When the cell's header is smaller than its branch, the part is used
                    // reversed. For a part 6×4 and a cell with header 4 and branch 6, the header
                    // matches port 4 and the branch is compared with 6. For a cell with header 6
                    // and branch 4, the header matches port 6 and 4 is left for the branch.
                    if (header.CompareTo(branch) < 0)
                    {
                        bMatched = header.Equals(branchPortDiameter);
                        addtionalDiameter = headerPortDiameter;
                    }
                    else
                    {
                        bMatched = header.Equals(headerPortDiameter);
                        addtionalDiameter = branchPortDiameter;
                    }

                }
                // Nothing is returned as fitting without a match on the header side.
                if (bMatched)
                {
                    //if addpart is splited into another symbol, then we don't need check addtional diameter
                    if (!checkCondition.IsStubIn && addPartRelation != null)
                    {
                        // The AddPart family is checked with the leftover diameter as its header
                        // and the same branch, in plain mode and without reducers.
                        BranchTableCheckCondition newCondition = new BranchTableCheckCondition(false, false, false);
                        bRetVal = IsBranchSizeAvailable(spec, addPartRelation, addtionalDiameter.ToString(), branchDiameter, newCondition, out bAdoptAutoReducer);
                    }

                    //when user select 3 and 2.5, the first symbol should be found when select 2.5
                    if (addPartRelation == null)
                    {
                        //when Add part is null, need check header and branch, else reducer can be used
                        if (branch.CompareTo(addtionalDiameter) == 0)
                        {
                            // For the part 6×4 and a cell with header 6 and branch 4, the leftover
                            // 4 equals the branch, so the part fits directly.
                            bRetVal = true;
                        }

                        // With branch 3 instead, 4 ≠ 3, and the part fits only if a two-port
                        // reducer between 4 and 3 exists, which also sets bAdoptAutoReducer.
                        if (!bRetVal && checkCondition.CanUseReducer)
                        {
                            bRetVal = IsReducerExistWithExistingDiameter(spec, addtionalDiameter, branch);
                            if (bRetVal)
                            {
                                bAdoptAutoReducer = true;
                            }
                        }
                    }
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// In weld mode the header must be strictly larger than the port and the end type
        /// weld-capable; otherwise the diameters must be equal.
        /// </summary>
        private static bool IsHeaderDiameterMatch(NominalDiameter header, NominalDiameter headerPortDiameter, string portEndType, bool bWeld)
        {
            bool retVal = false;
            if (bWeld)
            {
                if (SpecSheetEditorHelper.WeldCapableEndTypes.Contains(portEndType)
                    && header.CompareTo(headerPortDiameter) > 0)
                {
                    retVal = true;
                }
            }
            else
            {
                retVal = header.CompareTo(headerPortDiameter) == 0;
            }

            return retVal;
        }

        /// <summary>
        /// Order-independent match: both pairs are sorted large to small before comparing. For
        /// example, a header 4 and branch 6 against ports 6 and 4 become 6/4 against 6/4 and match.
        /// </summary>
        private static bool IsDiameterMatch(NominalDiameter header, NominalDiameter branch, NominalDiameter headerPortDiameter, NominalDiameter branchPortDiameter)
        {
            bool retVal = false;
            if (header.CompareTo(branch) < 0)
            {
                //switch header and branch, doesn't matter for iso catalog, but matters for 3D content
                NominalDiameter diameterTemp = header;
                header = branch;
                branch = diameterTemp;
            }
            if (headerPortDiameter.CompareTo(branchPortDiameter) < 0)
            {
                NominalDiameter diameterTemp = headerPortDiameter;
                headerPortDiameter = branchPortDiameter;
                branchPortDiameter = diameterTemp;
            }
            if (header.Equals(headerPortDiameter)
                && branch.Equals(branchPortDiameter))
            {
                retVal = true;

            }

            return retVal;
        }

        /// <summary>
        /// Loads every "Reducer" part once through the specification and keeps the list under the
        /// shared reducer key, where GetCachedPartsByPartFamilyID can also find it.
        /// </summary>
        private static bool IsReducerExistWithExistingDiameter(PipePartSpecification spec, NominalDiameter diameter1, NominalDiameter diameter2)
        {
            bool retVal = false;
            List<Part> parts = null;
            if (m_cachedPartsByFamilyID.ContainsKey(FakeFamilyIDForAllReducer))
            {
                parts = m_cachedPartsByFamilyID[FakeFamilyIDForAllReducer];
            }
            else
            {
            parts = new List<Part>();
            PartQueryResults partResults = spec.SelectParts("Reducer", null);
            using (partResults)
            {
                Part p = null;
                while ((p = partResults.NextPart()) != null)
                {
                    parts.Add(p);
                }
            }
                if (!m_cachedPartsByFamilyID.ContainsKey(FakeFamilyIDForAllReducer))
                {
                    m_cachedPartsByFamilyID.Add(FakeFamilyIDForAllReducer, parts);
                }
            }

            NominalDiameter header = diameter1;
            NominalDiameter branch = diameter2;
            if (header.CompareTo(branch) < 0)
            {
                NominalDiameter diameterTemp = header;
                header = branch;
                branch = diameterTemp;
            }

            foreach (Part part in parts)
            {
                // Only two-port reducers are compared; the loop stops at the first whose two ends
                // match the pair in either order.
                if (part.Ports.Count == 2)
                {
                    //for reducer, the diameter 1 and diameter 2 orders are not important
                    //reducer part always store diameter1, diameter2 from big to small
                    NominalDiameter reducerHeaderDiameter = part.Ports[0].NominalDiameter;
                    NominalDiameter reducerBranchDiameter = part.Ports[part.Ports.Count - 1].NominalDiameter;

                    retVal = IsDiameterMatch(header, branch, reducerHeaderDiameter, reducerBranchDiameter);

                    if (retVal)
                    {
                        break;
                    }
                }
            }
            return retVal;
        }
    }

    /// <summary>
    /// This class is used to describe one branch cell connection condition
    /// Branch cell branch is need check Part Header/Branch Diameter and connection end types (weld)
    /// </summary>
    internal class BranchTableCheckCondition
    {
        /// <summary>
        /// is this a stub in condition
        /// </summary>
        public bool IsStubIn
        {
            get;
            set;
        }

        /// <summary>
        /// Allows the fallback to a catalog reducer between the leftover diameter and the branch;
        /// it is not passed on to AddPart checks.
        /// </summary>
        public bool CanUseReducer
        {
            get;
            set;
        }

        /// <summary>
        /// Check weld capable end types of the part against header/branch
        /// </summary>
        public bool IsForWeld
        {
            get;
            set;
        }

        /// <summary>
        /// Read only by the weld header-port test, where it lets a header equal to the part's
        /// header port match.
        /// </summary>
        public bool CanBeEqual
        {
            get;
            set;
        }

        /// <summary>
        /// Plain stub-in or non-stub-in check: no reducer, no weld test, equal header allowed.
        /// </summary>
        public BranchTableCheckCondition(bool bStubIn)
        {
            IsStubIn = bStubIn;
            CanUseReducer = false;
            IsForWeld = false;
            CanBeEqual = true;
        }

        /// <summary>
        /// Ties CanBeEqual to IsForWeld, so a weld check built here never matches a header equal to
        /// the part's weld-capable header port; for that it needs the four-argument constructor.
        /// </summary>
        public BranchTableCheckCondition(bool bStubIn, bool canUseReducer, bool isForWeld)
        {
            IsStubIn = bStubIn;
            CanUseReducer = canUseReducer;
            IsForWeld = isForWeld;
            CanBeEqual = !isForWeld;
        }

        /// <summary>
        /// Sets all four flags directly, so equality can be allowed together with a weld check.
        /// </summary>
        public BranchTableCheckCondition(bool bStubIn, bool canUseReducer, bool isForWeld, bool canBeEqual)
        {
            IsStubIn = bStubIn;
            CanUseReducer = canUseReducer;
            IsForWeld = isForWeld;
            CanBeEqual = canBeEqual;
        }
    }
}
