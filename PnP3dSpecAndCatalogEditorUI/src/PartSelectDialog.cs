using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
	/// <summary>
	/// Interaction logic for PartUsePriority.xaml
	/// </summary>
	public partial class PartUsePriority : Window
	{
        #region Member Fields

        /// <summary>
        /// Name of the undo mark this dialog writes and discards. Every undo, discard and
        /// start-mark call in this dialog has to use it so that they all work on the same span of
        /// edits.
        /// </summary>
        private static string s_UndoMarker = "PartUsePriorityDialog";

        // Spec file that contains the selected user part priorities
        private SpecFileObject m_CurSpecFile;

        // Class Name
        private SpecSheetEditorRow m_Row;

        // Dictionary to hold size information and corresponding priority
        private Dictionary<SizeListViewRow, ArrayList> m_PriorityDict = new Dictionary<SizeListViewRow, ArrayList>();

        #endregion

        #region Initialization functions

        /// <summary>
        /// Constructor
        /// </summary>
        public PartUsePriority(SpecSheetEditorRow Row, ref SpecFileObject CurSpecFile)
        {
            this.InitializeComponent();

            // If any of these early returns is taken, m_CurSpecFile and m_Row stay null and no
            // undo mark gets written. The Closing handler still calls PreClose later, and PreClose
            // then returns without touching m_CurSpecFile.
            if (null == CurSpecFile)
                return;

            if (null == Row)
                return;

            if (String.IsNullOrEmpty(Row.ClassName))
                return;

            this.Icon = HelperUtils.loadIcon(Autodesk.ZenlaTro.PnPAcExeBrandRes.Resourses.SEAppIco);
            m_CurSpecFile = CurSpecFile;
            m_Row = Row;

            PartGroupText.Text = PnP3dSpecAndCatalogEditorUI.Properties.Resources.IDS_PUP_PARTGROUP + m_Row.ClassName;

            // Nothing is selected yet, so the move buttons and the resolved checkbox start
            // disabled. Selection handlers enable them later.
            EnableButtons(false);
            EnableMarkResolvedCheck(false);

            PopulatePrioritySizes();

            // The start mark is written only after the size list has been filled. Anything the
            // user edits after this point can be rolled back to here by PreClose.
            m_CurSpecFile.UndoRecorder.WriteStartMark(s_UndoMarker);
        }

        private void Form_Loaded(object Sender, System.EventArgs args)
        {
            Helper.DisableMaxmizeAndMinimizBox(this);
        }
        #endregion

        #region UI Event Handlers

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            InvokeHelp();
        }

        private void InvokeHelp()
        {
            HelpHookup.InvokeHelp("PartUsePriorityDialog");
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                InvokeHelp();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (null == m_CurSpecFile)
            {
                this.Close();
                return;
            }

            //Call apply
            m_CurSpecFile.SpecModified = true;
            // Discarding and then re-marking commits the edits made so far. A later Undo in
            // PreClose only reverts what comes after this point, so closing after OK leaves the
            // committed edits in place.
            m_CurSpecFile.UndoRecorder.DiscardUndo(s_UndoMarker);
            m_CurSpecFile.UndoRecorder.WriteStartMark(s_UndoMarker);

            this.Close();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (null == m_CurSpecFile)
                return;

            m_CurSpecFile.SpecModified = true;
            // Does the same commit as OK but keeps the dialog open. Changes made after Apply can
            // still be cancelled.
            m_CurSpecFile.UndoRecorder.DiscardUndo(s_UndoMarker);
            m_CurSpecFile.UndoRecorder.WriteStartMark(s_UndoMarker);
        }

        /// <summary>
        /// Select the default family for the specified size
        /// </summary>
        private void SizeListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The buttons are disabled first because refreshing the part list clears its
            // selection. Selecting a part enables them again.
            EnableButtons(false);
            PopulateSpecParts();
        }

        /// <summary>
        /// Enable buttons on selection
        /// </summary>
        private void SpecPartListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (null == SpecPartListView.SelectedItem)
                EnableButtons(false);
            else
                EnableButtons(true);

            // Enable both buttons first, then switch off whichever one would move the row past the
            // top or bottom of the list. If the list has a single row, both buttons end up
            // disabled.
            if(0 == SpecPartListView.SelectedIndex)
            {// Selected item is the first in the list; disable
                // Move Up button
                MoveUpButton.IsEnabled = false;
            }

            if( SpecPartListView.SelectedIndex == SpecPartListView.Items.Count - 1)
            {// Selected item is the last in the list; disable
                // Move Down button
                MoveDownButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Handle all status changes
        /// </summary>
        private void MarkResolvedCheck_Checked(object sender, RoutedEventArgs e)
        {   
            // The checkbox is also set in code by PopulateSpecParts. Acting only when the checkbox
            // has focus makes sure those programmatic changes are not written back into the
            // priorities.
            if (MarkResolvedCheck.IsFocused == true)
                HandleMarkResolvedCheck(true);
        }

        /// <summary>
        /// Handle all status changes
        /// </summary>
        private void MarkResolvedCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same focus guard as in the Checked handler. It keeps a refresh from clearing the
            // resolved flags.
            if (MarkResolvedCheck.IsFocused == true)
                HandleMarkResolvedCheck(false);
        }

        /// <summary>
        /// Update priorities by moving the current selection up
        /// </summary>
        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            // Save the index of the current selection
            int idx = SpecPartListView.SelectedIndex;

            // Update priority
            UpdatePriorityStatus(true);

            // Refresh ListView
            PopulateSpecParts();

            // Restore the index
            SpecPartListView.SelectedIndex = (idx - 1);
        }

        /// <summary>
        /// Update priorities by moving the current selection down
        /// </summary>
        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            // Save the index of the current selection
            int idx = SpecPartListView.SelectedIndex;

            // Update priority
            UpdatePriorityStatus(false);

            // Refresh ListView
            PopulateSpecParts();

            // Restore the index
            SpecPartListView.SelectedIndex = (idx + 1);
        }

        /// <summary>
        /// Call the Functions that needs to be executed before the window closes
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every close runs PreClose, including after OK. Because OK has already moved the undo
            // mark, the only edits undone are those made after the last OK or Apply.
            PreClose();
        }
        #endregion

        #region Helper functions

        /// <summary>
        /// Enable/Disable buttons
        /// </summary>
        private void EnableButtons(bool bEnable)
        {
            MoveUpButton.IsEnabled = bEnable;
            MoveDownButton.IsEnabled = bEnable;
        }

        /// <summary>
        /// Check/Uncheck the resolved checkbox
        /// </summary>
        private void CheckMarkResolvedCheck(bool bCheck)
        {
            MarkResolvedCheck.IsChecked = bCheck;
        }

        /// <summary>
        /// Enable/Disable the resolved checkbox
        /// </summary>
        private void EnableMarkResolvedCheck(bool bEnable)
        {
            MarkResolvedCheck.IsEnabled = bEnable;
        }


        /// <summary>
        /// Populate all standard sizes
        /// </summary>
        private void PopulatePrioritySizes()
        {
            PartUsePriorities userPriority = m_CurSpecFile.PipePartSpecification.PartPriorities;

            if (null == userPriority)
                return;

            // Each key is a nominal size on which several part families in this class conflict.
            // The value is the list of conflicting family references for that size.
            Dictionary<NominalDiameter, LinkedList<SpecPartReference>> priority = userPriority.FindSizeConflicts(m_Row.ClassName, false, false);

            foreach (KeyValuePair<NominalDiameter, LinkedList<SpecPartReference>> entry in priority)
            {
                NominalDiameter ND = entry.Key;
                LinkedList<SpecPartReference> specPartsWithND = entry.Value;

                StringCollection existingPartSizes = new StringCollection();

                // Check all if the parts with that ND have got any other
                // ND values in the Standard, and if so display those too 

                // get the Standard ND and any conflicts with it
                System.Text.StringBuilder query = new System.Text.StringBuilder(1024);

                // Builds a filter of the form (ND=v and unit=u or ND=v2 and unit=u2) and
                // PartFamilyId in (g1,g2,...). SQL evaluates "and" before "or", so each size/unit
                // pair is grouped correctly even without inner parentheses.
                query.Append('(');
                query.Append(string.Format("{0}={1} and {2}={3}", PnPDatabase.ToSQLIdentifier("NominalDiameter"), PnPDatabase.ToSQLLiteral(ND.Value), PnPDatabase.ToSQLIdentifier("NominalUnit"), PnPDatabase.ToSQLLiteral(ND.Units)));
                NominalDiameter conflictingND = ND.GetAlternativeND();
                // Sizes that have an alternative ND, for example one in the other unit system,
                // also match rows stored under that alternative.
                if(!conflictingND.IsNull)
                {
                    query.Append(string.Format("or {0}={1} and {2}={3}", PnPDatabase.ToSQLIdentifier("NominalDiameter"), PnPDatabase.ToSQLLiteral(conflictingND.Value), PnPDatabase.ToSQLIdentifier("NominalUnit"), PnPDatabase.ToSQLLiteral(conflictingND.Units)));
                }
                query.Append(") and ");
                query.Append(string.Format("{0} in (", "PartFamilyId"));

                bool bAddComma = false;
                foreach (SpecPartReference part in specPartsWithND)
                {
                    if (bAddComma)
                        query.Append(",");
                    else
                        bAddComma = true;

                    query.Append(PnPDatabase.ToSQLLiteral(new Guid(part.PartFamilyId)));
                }
                query.Append(')');

                // Perform query to get all the displayable sizes
                using (PartQueryResults sizes = m_CurSpecFile.PipePartSpecification.SelectParts(m_Row.ClassName, query.ToString()))
                {
                    Part curSize = sizes.NextPart();

                    while (null != curSize)
                    {
                        // A StringCollection lets the same size come back once per matching part,
                        // so duplicates are dropped by hand here.
                        if (!existingPartSizes.Contains(curSize[HelperUtils.Size].ToString()))
                        {
                            existingPartSizes.Add(curSize[HelperUtils.Size].ToString());
                        }

                        curSize = sizes.NextPart();
                    }
                }

                string stdSize = ND.ToDisplayString(NominalDiameterMap.DefaultMap);
                System.Text.StringBuilder foundSizes = new System.Text.StringBuilder(256);
                bool bDoComma = false;
                foreach (string size in existingPartSizes)
                {
                    // The comparison ignores case. It leaves out the standard size itself, so only
                    // the other sizes appear in parentheses, for example "2\" (50mm)".
                    if (string.Compare(stdSize, size, true) != 0)
                    {
                        if (bDoComma)
                            foundSizes.Append(",");
                        else
                            bDoComma = true;
                        foundSizes.Append(size);
                    }
                }

                if (foundSizes.Length > 0)
                {
                    stdSize += string.Format(" ({0})", foundSizes.ToString());
                }

                SizeListViewRow newRow = new SizeListViewRow(false /* unresolved by default */, ND, stdSize);

                SizeListView.Items.Add(newRow);
            }
        }

        /// <summary>
        /// Fetch spec parts that match the specified ND
        /// </summary>
        private void PopulateSpecParts()
        {
            // Enable checkbox for resolved status
            EnableMarkResolvedCheck(true);
            // Combines the selected rows into a bool?. It is null when the selected sizes
            // disagree, which shows the checkbox as indeterminate.
            MarkResolvedCheck.IsChecked = GetResolvedStatus();

            // Reset the list view
            SpecPartListView.Items.Clear();

            // Parts are listed only for a single selected size. With several sizes selected the
            // part list stays empty, and only the resolved checkbox applies.
            if (SizeListView.SelectedItems.Count > 1)
                return;

            // Fetch the ND value
            SizeListViewRow stdSizeRow = SizeListView.SelectedItem as SizeListViewRow;

            if (null == stdSizeRow)
                return;

            NominalDiameter ND = stdSizeRow.NominalDiameter;

            if (ND.IsNull)
                return;

            PopulateSpecParts(ND);
        }

        private void PopulateSpecParts(NominalDiameter ND)
        {
            bool bIsResolved = false;
            // The resolved flag from the single size's stored priority replaces the combined value
            // set above.
            ArrayList specPartList = FetchSpecPartsInOrder(ND, ref bIsResolved);
            foreach (SpecPartListViewRow specPart in specPartList)
            {
                SpecPartListView.Items.Add(specPart);
            }

            //Reset status
            CheckMarkResolvedCheck(bIsResolved);
        }

        /// <summary>
        /// Get the status of parts based on the selected rows
        /// </summary>
        private bool? GetResolvedStatus()
        {
            IList rowsList = SizeListView.SelectedItems;

            bool? bIsResolved = null;
            foreach (SizeListViewRow row in rowsList)
            {
                if (null == row)
                    continue;

                NominalDiameter ND = row.NominalDiameter;

                if (ND.IsNull)
                    continue;

                bool bRowIsResolved = false;
                FetchSpecPartsInOrder(ND, ref bRowIsResolved);

                // The first valid row sets the result. Any later row that disagrees makes it null
                // and stops the loop.
                if (bIsResolved == null)
                    bIsResolved = bRowIsResolved;
                else if (bIsResolved != bRowIsResolved)
                {
                    // Conflicting ResolvedFlags found
                    bIsResolved = null;
                    break;
                }
            }

            return bIsResolved;
        }

        /// <summary>
        /// Get the fetch the list of parts in order for the specified ND value
        /// </summary>
        private ArrayList FetchSpecPartsInOrder(NominalDiameter ND)
        {
            bool bIsResolved = false;
            return FetchSpecPartsInOrder(ND, ref bIsResolved);
        }

        /// <summary>
        /// Get the fetch the list of parts in order for the specified ND value
        /// </summary>
        /// <param name="ND"></param>
        /// <param name="bIsResolved">Receives the resolved flag of the stored
        /// priority for the specified ND, if there is one</param>
        private ArrayList FetchSpecPartsInOrder(NominalDiameter ND, ref bool bIsResolved)
        {
            ArrayList rows = new ArrayList();

            if (ND.IsNull)
                return rows;

            PartUsePriorities priority = m_CurSpecFile.PipePartSpecification.PartPriorities;

            if (null == priority)
                return rows;

            int index = 0;
            // Stored order comes first, numbered 1, 2, 3 and so on. A family is kept only if a
            // query for it returns at least one part. Families that fail this check are skipped
            // and do not take up a number.
            if (priority.PartUsePriorites.Contains(m_Row.ClassName, ND))
            {
                PartTypeUsePriority typeUsePriority = priority.PartUsePriorites[m_Row.ClassName, ND];

                foreach (SpecPartReference specPart in typeUsePriority.PartFamilyUseOrder)
                {
                    // There can be cases where the user had customized the standard and
                    // deleted the referenced part family, or the priority file user
                    // had provided for a custom standard has got other invalid stuff.
                    // Validate the information obtained from priority file and proceed

                    PartQueryResults part = null;
                    try
                    {
                        part = m_CurSpecFile.PipePartSpecification.SelectPartsByFamilyGuid(specPart.PartType, specPart.PartFamilyId);

                        if (null != part)
                        {
                            if (null != part.NextPart())
                            {
                                ++index;

                                SpecPartListViewRow row = new SpecPartListViewRow(index, specPart);
                                rows.Add(row);
                            }
                        }
                    }
                    finally
                    {
                        if (part != null)
                            part.Dispose();
                    }
                }

                bIsResolved = typeUsePriority.IsResolved;
            }

            // Additional rows for parts customized to a different size?
            Dictionary<NominalDiameter, LinkedList<SpecPartReference>> priorities = 
                priority.FindSizeConflicts(m_Row.ClassName, ND, false, false);

            foreach (KeyValuePair<NominalDiameter, LinkedList<SpecPartReference>> entry in priorities)
            {
                LinkedList<SpecPartReference> specPartsWithND = entry.Value;
            
                foreach (SpecPartReference part in specPartsWithND)
                {
                    bool bFound = false;
                    // Check if this row is already added to the list
                    foreach (SpecPartListViewRow row in rows)
                    {
                        if (row.SpecPartReference.PartFamilyId.Equals(part.PartFamilyId))
                        {
                            row.SpecPartReference = part;
                            bFound = true;
                            break;
                        }
                    }

                    if (bFound)
                        continue;

                    PartQueryResults partResult = null;
                    try
                    {
                        partResult = m_CurSpecFile.PipePartSpecification.SelectPartsByFamilyGuid(part.PartType, part.PartFamilyId);

                        if (null != partResult)
                        {
                            if (null != partResult.NextPart())
                            {
                                ++index;

                                SpecPartListViewRow row = new SpecPartListViewRow(index, part);
                                rows.Add(row);
                            }
                        }
                    }
                    finally
                    {
                        if (partResult != null)
                            partResult.Dispose();
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Mark the selected SpecPart as a part to use by default
        /// for the ND selected by the user in the SizeListView
        /// </summary>
        private void UpdatePriorityStatus(bool bMoveUp)
        {
            if (null == SizeListView.SelectedItem)
                return;

            SizeListViewRow stdSizeRow = SizeListView.SelectedItem as SizeListViewRow;

            if (null == stdSizeRow)
                return;

            NominalDiameter ND = stdSizeRow.NominalDiameter;

            if (ND.IsNull)
                return;

            SpecPartListViewRow specPartRow = (SpecPartListViewRow)SpecPartListView.SelectedItem;

            if (null == specPartRow)
                return;

            // Get the index of the selected row
            int idx = SpecPartListView.Items.IndexOf(specPartRow);

            if (idx < 0)
                return;

            //Get the index of the row we want to move to
            if (bMoveUp)
                idx -= 1;
            else
                idx += 1;

            // Remove existing child
            SpecPartListView.Items.Remove(specPartRow);

            //Insert at the new index
            SpecPartListView.Items.Insert(idx, specPartRow);

            PartTypeUsePriority priority = null;
            PartUsePriorityCollection priorities = m_CurSpecFile.PipePartSpecification.PartPriorities.PartUsePriorites;

            if (null == priorities)
                return;

            // This reuses the stored entry for this class and size, or makes a new one. It is then
            // replaced or added, so each class/size pair has only one entry.
            if (!priorities.Contains(m_Row.ClassName, ND))
                priority = new PartTypeUsePriority(m_Row.ClassName, ND);
            else
                priority = priorities[m_Row.ClassName, ND];

            if (null == priority)
                priority = new PartTypeUsePriority(m_Row.ClassName, ND);

            ArrayList rows = new ArrayList();
            foreach (SpecPartListViewRow row in SpecPartListView.Items)
                rows.Add(row.SpecPartReference);

            priority.PartFamilyUseOrder = rows;

            if (m_CurSpecFile.PipePartSpecification.PartPriorities.PartUsePriorites.Contains(m_Row.ClassName, ND))
                m_CurSpecFile.PipePartSpecification.PartPriorities.PartUsePriorites[m_Row.ClassName, ND] = priority;
            else
                m_CurSpecFile.PipePartSpecification.PartPriorities.PartUsePriorites.Add(priority);
        }

        /// <summary>
        /// Prepare to close the dialog
        /// </summary>
        private void PreClose()
        {
            // Changes have not been commited. Undo recording
            // done through the dialog
            if (null == m_CurSpecFile)
                return;

            bool bWasRecordingOn = m_CurSpecFile.UndoRecorder.EnableRedoRecording(false);
            // Redo recording is switched off while the dialog's edits are rolled back and restored
            // afterwards. Any exception thrown by Undo is swallowed, so closing is never blocked.
            try
            {
                // I need to undo the users action
                m_CurSpecFile.UndoRecorder.Undo(s_UndoMarker);
            }
            catch (Exception)
            {}
            finally
            {
                m_CurSpecFile.UndoRecorder.EnableRedoRecording(bWasRecordingOn);
            }
        }

        /// <summary>
        /// Mark the selected ND's as resolved
        /// </summary>
        private void HandleMarkResolvedCheck(bool bIsResolved)
        {
            IList rowsList = SizeListView.SelectedItems;

            if (rowsList.Count <= 0)
                return;

            PartUsePriorities priority = m_CurSpecFile.PipePartSpecification.PartPriorities;

            if (null == priority)
                return;

            PartUsePriorityCollection priorities = priority.PartUsePriorites;

            if (null == priorities)
                return;

            foreach (SizeListViewRow row in rowsList)
            {
                if (null == row)
                    continue;

                NominalDiameter ND = row.NominalDiameter;

                if (ND.IsNull)
                    continue;

                // An empty entry is created first so that the indexer read below returns a value
                // for sizes that had no stored priority yet.
                if (!priorities.Contains(m_Row.ClassName, ND))
                {
                    PartTypeUsePriority newPriority = new PartTypeUsePriority(m_Row.ClassName, ND);
                    // Make changes
                    m_CurSpecFile.PipePartSpecification.PartPriorities.PartUsePriorites[m_Row.ClassName, ND] = newPriority;
                }

                PartTypeUsePriority typePriority = m_CurSpecFile.PipePartSpecification.PartPriorities.PartUsePriorites[m_Row.ClassName, ND];

                if (null != typePriority)
                {
                    // The full current order, stored families plus conflicts, is saved along with
                    // the flag. Marking a size as resolved therefore also fixes its part order.
                    ArrayList rows = FetchSpecPartsInOrder(ND);

                    ArrayList arr = new ArrayList();
                    foreach (SpecPartListViewRow specPart in rows)
                    {
                        arr.Add(specPart.SpecPartReference);
                    }

                    typePriority.PartFamilyUseOrder = arr;
                    typePriority.IsResolved = bIsResolved;
                }
            }
        }
        #endregion
    }

    public class SizeListViewRow : IEquatable<SizeListViewRow>
    {
        #region Non-public members

        private bool m_Resolved;
        private NominalDiameter m_NominalDiameter;
        private string m_DisplaySize = string.Empty;

        #endregion

        #region Properties

        /// <summary>
        /// Indicates whether all the parts of the current size are resolved
        /// among themselves
        /// </summary>
        public bool IsResolved
        {
            get { return m_Resolved; }
            set { m_Resolved = value; }
        }

        /// <summary>
        /// Get or set the ND value corresponding to this standard size
        /// </summary>
        public NominalDiameter NominalDiameter
        {
            get { return m_NominalDiameter; }
            set { m_NominalDiameter = value; }
        }

        /// <summary>
        /// Get or set the display size
        /// </summary>
        public string DisplaySize
        {
            get { return m_DisplaySize; }
            set { m_DisplaySize = value; }
        }
        #endregion

        #region Ctor
        public SizeListViewRow(bool Resolved, NominalDiameter NominalDiameter, string DisplaySize)
        {
            m_Resolved = Resolved;
            m_NominalDiameter = NominalDiameter;
            m_DisplaySize = DisplaySize;
        }
        #endregion
        /// <summary>
        /// Rows count as equal when both the resolved flag and the ND match. DisplaySize is not
        /// compared. A null argument throws.
        /// </summary>
        public bool Equals(SizeListViewRow Row)
        {
            if (m_Resolved == Row.IsResolved &&
                m_NominalDiameter.Equals(Row.NominalDiameter))
            {
                return true;
            }

            return false;
        }
    };

    /// <summary>
    /// This class is used to present all the parts available 
    /// in order of priority
    /// </summary>
    public class SpecPartListViewRow
    {
        #region Non-public members

        private int m_Priority = 1;
        private SpecPartReference m_SpecPartReference;
        private string m_Description = string.Empty;

        #endregion

        #region Properties

        /// <summary>
        /// Get or set the priority level
        /// </summary>
        public int Priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        /// <summary>
        /// Descrition of the spec part: Concatenation of PartFamilyName and PartType
        /// </summary>
        public string Description
        {
            get { return m_SpecPartReference.PartFamilyName + " " + m_SpecPartReference.PartType; }
        }

        public SpecPartReference SpecPartReference
        {
            get { return m_SpecPartReference; }
            set { m_SpecPartReference = value; }
        }
        #endregion

        #region Ctor
        public SpecPartListViewRow(int Priority, SpecPartReference SpecPartReference)
        {
            m_Priority = Priority;
            m_SpecPartReference = SpecPartReference;
        }
        #endregion

        /// <summary>
        /// Rows count as equal when both the priority number and the part reference match. A null
        /// argument throws.
        /// </summary>
        public bool Equals(SpecPartListViewRow Row)
        {
            if (m_Priority == Row.Priority && 
                m_SpecPartReference.Equals(Row.SpecPartReference))
            {
                return true;
            }

            return false;
        }
    };

}
