/*
 * Removes branch symbols whose part families no longer have parts from the branch table editor,
 * and strips those symbols from the cells that refer to them. Start stores the spec, the cell text
 * boxes and an optional list of deleted symbols, then runs CheckBranchSymbol on the calling
 * thread. CheckBranchSymbol moves every control access and event onto the editor's dispatcher.
 * When no list is given, GetNeedDeletedSymbols works it out from the cached map of symbols to part
 * families. SetBranchTableEditor must be called before Start, or Start does nothing.
 */
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    class CheckNeedToDeleteSymbol
    {
        #region global

        private bool bSelfRunning;
        private SpecFileObject m_spec;
        private ICollection m_textBoxCollection;
        private StringCollection m_deletedBranchSymbols;
        private BranchTableEditor m_BranchTableEditor;
        delegate void DummyDelegate();

        public CheckNeedToDeleteSymbol()
        {
            m_BranchTableEditor = null;
            m_spec = null;
            m_textBoxCollection = null;
            m_deletedBranchSymbols = null;
        }

        public void SetBranchTableEditor(BranchTableEditor branchTableEditor)
        {
            m_BranchTableEditor = branchTableEditor;
        }



        /// <summary>
        /// Collects the names of symbols whose part family has no parts left in the spec, and never
        /// collects Pipe symbols. If the lookup throws, it returns the symbols gathered so far.
        /// </summary>
        private StringCollection GetNeedDeletedSymbols()
        {
            Dictionary<string, BranchSymbolPartTypeFamilyIDRelation> symbolNameFamilyIDDict = BranchTableHelper.GetCachedSymbolFamilyDict(m_BranchTableEditor.CurrentSpecFile.PipePartSpecification, false);
            StringCollection symbolsNeedToDelete = new StringCollection();
            try
            {
                foreach (BranchSymbolPartTypeFamilyIDRelation branchDetailFamly in symbolNameFamilyIDDict.Values)
                {
                    // For example, a Tee symbol whose family ID matches zero parts is added, while
                    // one whose family ID matches two parts is kept.
                    if (!string.Equals(branchDetailFamly.PartType, "Pipe", StringComparison.OrdinalIgnoreCase) && 0 == BranchTableHelper.GetPartsByPartFamilyID(m_spec.PipePartSpecification, branchDetailFamly.PartType, branchDetailFamly.PartFamilyID).Count)
                    {
                        symbolsNeedToDelete.Add(branchDetailFamly.SymbolName);
                    }
                }
            }
            catch (Exception)
            {

            }
            return symbolsNeedToDelete;
        }

        private void CheckBranchSymbol()
        {
            var bBranchTableVisible = false;
            // IsVisible is read on the dispatcher thread, and a hidden editor means no work is
            // done.
            m_BranchTableEditor.Dispatcher.Invoke(DispatcherPriority.Normal, (DummyDelegate)delegate
            {
                bBranchTableVisible = m_BranchTableEditor.IsVisible;
            }
            );
            if (!bBranchTableVisible)
                return;

            // Only one check runs at a time: a second caller that arrives while bSelfRunning is
            // set returns at once without checking.
            lock (this)
            {
                if (bSelfRunning)
                    return;
                bSelfRunning = true;
            }

            StringCollection deletedSymbols;
            // A null list means the caller left detection to this class. An empty list skips the
            // row removal and the cell updates.
            if (null == m_deletedBranchSymbols)
                deletedSymbols = GetNeedDeletedSymbols();
            else
                deletedSymbols = m_deletedBranchSymbols;

            ArrayList needToUpdateCellList = null;
            if (0 < deletedSymbols.Count)
            {
                var BSRD = new StringCollectionData(deletedSymbols);
                m_BranchTableEditor.Dispatcher.Invoke(DispatcherPriority.Normal, (DummyDelegate)delegate
                {
                    m_BranchTableEditor.RaiseBranchTableEvent(new SpecAndCatalog_EventArgs(SnCEventType.BranchTableRemoveSymbolRowEvent, BSRD));
                }
                );

                needToUpdateCellList = new ArrayList();
                foreach (object obj in m_textBoxCollection)
                {
                    ControlTag tag = null;
                    // The tag is read on the dispatcher thread, and items that are not tagged
                    // TextBoxes are skipped.
                    m_BranchTableEditor.Dispatcher.Invoke(DispatcherPriority.Normal, (DummyDelegate)delegate
                    {
                        if (null != obj as TextBox)
                            tag = (obj as Control).Tag as ControlTag;
                    }
                        );
                    if (tag == null)
                        continue;
                    // Each deleted symbol found in the cell is removed from it. For example, a
                    // cell holding symbols A and B, with B deleted, yields an update for the tag's
                    // row and column whose text is formatted from A alone in comma style.
                    StringCollection cellSymbols = MultiBranchDlgHelper.TryParseMultiBranches(tag.Text);
                    bool bExistDeletedSymbol = false;
                    foreach (string symbol in deletedSymbols)
                    {
                        if (cellSymbols.Contains(symbol))
                        {
                            bExistDeletedSymbol = true;
                            cellSymbols.Remove(symbol);
                        }
                    }
                    if (bExistDeletedSymbol)
                    {
                        string symbolText = Helper.FormatBranchCellText(Autodesk.ZenlaTro.PartsRepository.Specification.DisplayBranchCellsStyle.Comma, cellSymbols);
                        SpecifiedBranchCell SBC = new SpecifiedBranchCell(tag.RowIndex, tag.ColIndex, symbolText);
                        needToUpdateCellList.Add(SBC);
                    }
                }
                if (0 < needToUpdateCellList.Count)
                {
                    m_BranchTableEditor.Dispatcher.Invoke(DispatcherPriority.Normal, (DummyDelegate)delegate
                    {
                        // Visibility is checked again because the editor may have been hidden
                        // while the cells were being scanned.
                        if (m_BranchTableEditor.IsVisible)
                            m_BranchTableEditor.RaiseBranchTableEditEvent(BranchTableCellEditedType.CheckSymbol, needToUpdateCellList);
                    });
                }
            }
            lock (this)
            {
                bSelfRunning = false;
            }
        }
        #endregion 


       
        /// <summary>
        /// Stores the inputs and runs the check synchronously. A null deletedSymbols asks for the
        /// symbols to be worked out from the spec.
        /// </summary>
        public void Start(Autodesk.ZenlaTro.PnP3dCustomControlLibrary.SpecFileObject spec, ICollection textBoxCollection, StringCollection deletedSymbols)
        {
            if (null == m_BranchTableEditor || null == spec || null == textBoxCollection)
                return;

            m_deletedBranchSymbols = deletedSymbols;
            m_spec = spec;
            m_textBoxCollection = textBoxCollection;
            CheckBranchSymbol();
        }
    }




}
