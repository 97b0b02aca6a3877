/*
 * Checks each branch table cell's text against the spec, when the branch table editor is visible,
 * and records per cell whether a matching branch symbol is available; if any cell is listed, its
 * background is repainted and a dialog lists those cells. Start stores the spec and cell
 * collection, then runs the check on the caller's thread. Every read or write of UI state goes
 * through the editor's Dispatcher.Invoke, so the check can be called from a worker thread. A flag
 * guarded by a lock makes an overlapping call return at once. SetBranchTableEditor must be called
 * first, or Start does nothing.
 */
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    // This class is used to check if branch symbol is available for branch table cells(multi-branch is single symbol size only!).
    internal class CheckBranchSymbolAvailabilityForCells
    {
        // The thread of current task is running.
        private bool bSelfRunning;
        // Current spec.
        private SpecFileObject m_spec;
        // TextBox collection.
        private ICollection m_textBoxCollection;
        private BranchTableEditor m_BranchTableEditor;

        public CheckBranchSymbolAvailabilityForCells()
        {
            m_BranchTableEditor = null;
            m_spec = null;
            m_textBoxCollection = null;
        }

        public void SetBranchTableEditor(BranchTableEditor branchTableEditor)
        {
            m_BranchTableEditor = branchTableEditor;
        }

        private delegate void DummyDelegate();

        private void CheckHasAutoAdoptReducerForCell()
        {
            // Only required when flyout is visible.
            bool bBranchTableVisible = false;
            // Visibility is read on the UI thread, and a hidden editor returns before the running
            // flag is claimed.
            m_BranchTableEditor.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                new DummyDelegate(delegate
                {
                    bBranchTableVisible = m_BranchTableEditor.IsVisible;
                }));

            if (!bBranchTableVisible)
                return;

            // A second call made while a check is running returns at once and does no work; it
            // does not wait for the first call.
            lock (this)
            {
                if (bSelfRunning == true)
                {
                    return;
                }
                else
                {
                    bSelfRunning = true;
                }
            }
            var sizeUnavailableTagList = new List<ControlTag>();

            bool bNeedShade = false;
            m_BranchTableEditor.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                new DummyDelegate(delegate
                {
                    // The shading setting is read once and then used for every cell in this run.
                    bNeedShade = m_BranchTableEditor.EditorSettings.IsDisplayCellShaded;
                }));
            foreach (object item in m_textBoxCollection)
            {
                TextBox textBox = item as TextBox;
                if (textBox == null)
                {
                    continue;
                }

                ControlTag tag = null;
                m_BranchTableEditor.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                    new DummyDelegate(delegate
                    {
                        // Tag belongs to a UI element, so it is read on the dispatcher thread like
                        // the other UI values.
                        tag = textBox.Tag as ControlTag;
                    }));

                if (tag != null)
                {
                    bool bFit = false;
                    bool bFoundFitSize = true;

                    // A cell's text may hold several nominal sizes, and each size is checked in
                    // turn.
                    var branchArray = MultiBranchDlgHelper.TryParseMultiBranches(tag.Text);
                    foreach (string branchNominalSize in branchArray)
                    {
                        bFit = false; //initial value.
                        bFoundFitSize = BranchTableHelper.IsSymbolFitForBranchCell(m_spec.PipePartSpecification,
                            branchNominalSize, tag.Header, tag.Branch, true, out bFit);
                        // The loop stops at the first size that is not found or that fits, so a
                        // tag is added to the list at most once. For example, with sizes "2" and
                        // "3": if "2" gives found and not fit, the loop goes on to "3"; if "3" is
                        // not found, the tag is added and the loop ends.
                        if ((!bFoundFitSize) || bFit)
                        {
                            // Found auto-adopt reducer in multi-branch text.
                            sizeUnavailableTagList.Add(tag);
                            break;
                        }
                    }
                    // Both flags keep the values from the last size checked. When no size is
                    // found, the cell is recorded with true whatever bFit holds. An empty size
                    // list leaves found true and fit false.
                    if (bFoundFitSize)
                    {
                        BranchTableHelper.UpdateUnavailableCellDict(textBox, tag, bFit, bNeedShade);
                    } 
                    else
                    {
                        BranchTableHelper.UpdateUnavailableCellDict(textBox, tag, true, bNeedShade);
                    }
                }
            }
            if (sizeUnavailableTagList.Count > 0)
            {
                // Only required when flyout is visible.
                m_BranchTableEditor.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render,
                    new DummyDelegate(delegate
                    {
                        // Visibility is checked again because the editor may have closed while the
                        // cells were being scanned.
                        if (m_BranchTableEditor.IsVisible)
                        {
                            foreach (var tag in sizeUnavailableTagList)
                            {
                                // Selection state is passed to the brush so a selected cell stays
                                // highlighted after it is repainted.
                                bool isSelected = SelectedBranches.IsAlreadySelected(tag.RowIndex, tag.ColIndex);
                                TextBox cell = m_BranchTableEditor.GetControlByControlIndex(tag.RowIndex, tag.ColIndex);

                                if (cell != null)
                                {
                                    cell.Background =
                                        BranchTableControls.GetCellBackgroundBrush(m_spec.PipePartSpecification, cell, false,
                                            isSelected, bNeedShade);
                                }

                            }
                            // The dialog receives the whole list once, after every listed cell has
                            // been repainted.
                            m_BranchTableEditor.ShowBranchSizeAvailableDialog(sizeUnavailableTagList);
                        }
                    }));
            }


            lock (this)
            {
                // Clearing the flag lets the next Start run a check.
                bSelfRunning = false;
            }
        }

        public void Start(SpecFileObject spec, ICollection textBoxCollection)
        {
            // If the editor has not been set or either argument is null, the call is ignored and
            // nothing is reported.
            if (m_BranchTableEditor == null || spec == null || textBoxCollection == null)
            {
                return;
            }

            m_spec = spec;
            m_textBoxCollection = textBoxCollection;
            CheckHasAutoAdoptReducerForCell();
        }
    }
}
