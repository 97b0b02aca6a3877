/*
 * Edits the class-to-property mappings of a PnPMap. A list box of class maps is bound through a
 * ClassMappingDataContext, and a Windows Forms DataGridView holds the property pairs of the
 * selected class map. The grid is only a working copy: changing the selection writes the grid rows
 * into the previously selected map and then reloads the grid from the new one. Save must be called
 * to flush the current selection's rows before the data context is updated. Class maps are copied
 * by name through the clipboard, and property pairs are copied as an ArrayList under a second
 * clipboard format.
 */
#pragma warning disable 1591

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using Autodesk.ZenlaTro.Common;
    using System.Windows.Automation;
    using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
    using System.Collections;

    /// <summary>
    /// Interaction logic for SpecMigration_EditUtilityMapping.xaml
    /// </summary>
    public partial class SpecMigration_EditUtilityMapping : System.Windows.Controls.UserControl {

        /// <summary>
        /// InitializeComponent has to run first so that PropertyGridView and the other named
        /// controls exist before ExtraInitializeComponent adds grid columns.
        /// </summary>
        public SpecMigration_EditUtilityMapping( PnPMap baseMap ) {

            InitializeComponent();
            ExtraInitializeComponent( baseMap );
        }

        /// <summary>
        /// Setting DataContext lets the XAML bindings (the class map list) resolve against the
        /// wrapped map. CreateTable adds columns each time it runs, so this must happen only once.
        /// </summary>
        private void ExtraInitializeComponent( PnPMap baseMap ) {

            m_cmDataContext = new ClassMappingDataContext( baseMap );
            this.DataContext = m_cmDataContext;
            CreateTable();
        }

        #region Add/Remove ClassMappingDataContext item from the Menu

        /// <summary>
        /// Shared by every handler; it stays null until the constructor's ExtraInitializeComponent
        /// assigns it.
        /// </summary>
        private ClassMappingDataContext m_cmDataContext = null;



        /// <summary>
        /// OnAddNewClassButtonClicked
        /// Event handler for add button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddButton_Click( object sender, RoutedEventArgs e ) {

            // The empty-name check runs before the uniqueness check, so an empty box always gives
            // the "valid name" message.
            if( string.IsNullOrEmpty( ClassNameWTextbox.InputText ) ) {
                System.Windows.MessageBox.Show(Properties.Resources.IDS_SMM_ENTERVALIDNAME);
                return;
            }
            if( !m_cmDataContext.IsClassNameUnique( this.ClassNameWTextbox.InputText ) ) {
                System.Windows.MessageBox.Show(Properties.Resources.IDS_SMM_ENTERUNIQUENAME);
                return;
            }

            // The new wrapper starts with a name and no property pairs. Selecting it raises
            // SelectionChanged, which saves the grid into the previous map and shows an empty
            // grid.
            PnPClassMapWrapper classMapWrapper = new PnPClassMapWrapper();
            classMapWrapper.Name = ClassNameWTextbox.InputText;

            m_cmDataContext.AddClassMap(classMapWrapper);
            m_cmDataContext.SelectedClassMap = classMapWrapper;

            ClassNamesListBox.ScrollIntoView( classMapWrapper );
            ClassNameWTextbox.ClearInputText();
        }

        /// <summary>
        /// OnRemoveClassButtonClicked
        /// Event handler for remove button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveButton_Click( object sender, RoutedEventArgs e ) {

            // The index is captured before removal so the same position can be reselected.
            // Removing index 2 of 5 leaves 4 items and selects the item that moved into slot 2.
            // Removing index 4 of 5 leaves Count 4, which is not greater than 4, so nothing is
            // reselected.
            int nIndex = this.ClassNamesListBox.SelectedIndex;
            PnPClassMapWrapper classMapWrapper = this.ClassNamesListBox.SelectedValue as PnPClassMapWrapper;
            if( classMapWrapper == null ) {
                return;
            }
            this.m_cmDataContext.RemoveClassMap( classMapWrapper );


            if( this.ClassNamesListBox.Items.Count > nIndex ) {

                this.ClassNamesListBox.SelectedIndex = nIndex;
                this.ClassNamesListBox.ScrollIntoView( this.ClassNamesListBox.Items[ nIndex ] );
            }
        }


        private void CM_CopyTag_Click( object sender, RoutedEventArgs e ) {
            this.CopyClass();
        }

        /// <summary>
        /// Paste the copied class map details onto the selected class map.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CM_PasteTag_Click( object sender, RoutedEventArgs e ) {

            this.PasteClass();
        }

        /// <summary>
        /// Every item is enabled first and then selectively disabled. Paste needs a class map name
        /// string on the clipboard. Move Up is off at index 0 and Move Down is off at the last
        /// index. An empty list has SelectedIndex -1 and Count - 1 also -1, so Move Down is
        /// disabled there too.
        /// </summary>
        private void ClassNamesListBox_ContextMenuOpening( object sender, ContextMenuEventArgs e ) {
            this.CM_PasteTag.IsEnabled = true;
            this.CM_MoveUp.IsEnabled = true;
            this.CM_MoveDown.IsEnabled = true;
            if( string.IsNullOrEmpty( System.Windows.Clipboard.GetData( "PnPClassMapWrapperName" ) as string ) ) {
                this.CM_PasteTag.IsEnabled = false;
            }
            if( ClassNamesListBox.SelectedIndex == 0 ) {
                this.CM_MoveUp.IsEnabled = false;
            }
            if( ClassNamesListBox.SelectedIndex == ClassNamesListBox.Items.Count - 1 ) {
                this.CM_MoveDown.IsEnabled = false;
            }
        }

        private void ClassNamesListBox_KeyDown( object sender, System.Windows.Input.KeyEventArgs e ) {


            // Both the main-keyboard and numeric-keypad minus and plus keys are accepted. The copy
            // and paste shortcuts require Control alone, so Ctrl+Shift+C does not match.
            if( e.Key == System.Windows.Input.Key.OemMinus || e.Key == System.Windows.Input.Key.Subtract ) {

                // move up class map.
                m_cmDataContext.MoveUp();
            }
            else if( e.Key == System.Windows.Input.Key.OemPlus || e.Key == System.Windows.Input.Key.Add ) {

                // move down class map.
                m_cmDataContext.MoveDown();
            }
            else if( e.Key == System.Windows.Input.Key.C && e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control ) {

                // copy items
                CopyClass();
            }
            else if( e.Key == System.Windows.Input.Key.V && e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control ) {

                // paste pairs
                PasteClass();
            }
        }

        private void CM_MoveUp_Click( object sender, RoutedEventArgs e ) {
            // move up class map.
            m_cmDataContext.MoveUp();
        }

        private void CM_MoveDown_Click( object sender, RoutedEventArgs e ) {
            m_cmDataContext.MoveDown();
        }


        /// <summary>
        /// Performs the first sizing from the container's actual size. Column 0 gets half the width
        /// left after the row headers. Column 1 gets the rest, less the vertical scrollbar width
        /// and 2 pixels. For example, width 600, row headers 40 and scrollbar 17 give column 0 a
        /// width of 280 and column 1 a width of 600-280-40-17-2 = 261.
        /// </summary>
        private void UserControl_Loaded( object sender, EventArgs args ) {

            // Set the data grid properties
            PropertyGridView.ColumnHeadersHeight = 50;
            PropertyGridView.Height = (int)ListViewGrid.ActualHeight;
            PropertyGridView.Width = (int)ListViewGrid.ActualWidth;

            PropertyGridView.Columns[ 0 ].Width = (PropertyGridView.Width - PropertyGridView.RowHeadersWidth) / 2;
            PropertyGridView.Columns[ 1 ].Width = PropertyGridView.Width - PropertyGridView.Columns[ 0 ].Width - PropertyGridView.RowHeadersWidth - (int)System.Windows.SystemParameters.VerticalScrollBarWidth - 2;
        }


        private void ListViewGrid_SizeChanged( object sender, SizeChangedEventArgs args ) {

            // A zero previous size means this is the first layout pass. Sizing for that pass is
            // left to UserControl_Loaded so the columns are not resized twice.
            if( args.PreviousSize.Width.Equals( 0d ) && args.PreviousSize.Height.Equals( 0d ) ) {
                return;
            }

            PropertyGridView.Height = (int)ListViewGrid.ActualHeight;
            PropertyGridView.Width = (int)ListViewGrid.ActualWidth;

            // get the change in width.
            double sizeChange = args.NewSize.Width - args.PreviousSize.Width;
            // Column 0 absorbs half of the width change, and column 1 is recomputed as the
            // remainder. The cast happens before the division, so a change of 101 adds 50. Going
            // from 600 to 700 with the earlier numbers gives 280+50 = 330 and 700-330-40-17-2 =
            // 311.
            PropertyGridView.Columns[ 0 ].Width = PropertyGridView.Columns[ 0 ].Width + (int)sizeChange / 2;
            PropertyGridView.Columns[ 1 ].Width = PropertyGridView.Width - PropertyGridView.Columns[ 0 ].Width - PropertyGridView.RowHeadersWidth - (int)System.Windows.SystemParameters.VerticalScrollBarWidth - 2;
        }


        /// <summary>
        /// This event is fired when the a selection is changed in the Class Map list.
        /// </summary>
        /// <param name="sender">list box</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void ClassNamesListBox_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e ) {

            // RemovedItems holds the previously selected map, and the grid still shows its rows.
            // Saving must happen before PopulatePropertiesTable clears the grid, or the edits
            // would be lost.
            foreach( PnPClassMapWrapper item in e.RemovedItems ) {
                SavePropertyPairs( item );
            }
            PopulatePropertiesTable();
        }



        #endregion

        #region Property Values to Translate (Property Table)

        /// <summary>
        /// Setup the data grid view for the property table.
        /// </summary>
        private void CreateTable() {

            // Create the Column
            DataGridViewColumn externalValues = new DataGridViewColumn();
            // Both columns are plain text. When saving and populating, column 0 is read into the
            // pair's Name and column 1 into ExternalPropertyName.
            externalValues.CellTemplate = new DataGridViewTextBoxCell();
            externalValues.HeaderText = Properties.Resources.IDS_SMM_COLUMN_EXTERNALVALUE;
            externalValues.Name = "ExternalPropertyValue";

            DataGridViewColumn pnpeValues = new DataGridViewColumn();
            pnpeValues.CellTemplate = new DataGridViewTextBoxCell();
            pnpeValues.HeaderText = Properties.Resources.IDS_SMM_COLUMN_VALUE;
            pnpeValues.Name = "Plant3DEquivalentValue";

            this.PropertyGridView.Columns.Add( externalValues );
            this.PropertyGridView.Columns.Add( pnpeValues );
        }

        /// <summary>
        /// Save the selcted row in the property pair collection into the class map wrapper.
        /// </summary>
        /// <param name="iIndex">Selcted index in list box.</param>
        private void SavePropertyPairs( int iIndex ) {

            try {

                if( iIndex < 0 || iIndex >= this.ClassNamesListBox.Items.Count ) {
                    return;
                }

                // save the current property pairs to the previous item added.
                PnPClassMapWrapper cm = this.ClassNamesListBox.SelectedValue as PnPClassMapWrapper;
                if( cm == null ) {
                    return;
                }

                SavePropertyPairs( cm );
            }
            catch { }
        }

        private void SavePropertyPairs( PnPClassMapWrapper pnpClassMapW ) {
            try {

                // Commits the cell that is still being edited, so its typed text is in Value
                // before the rows are read.
                PropertyGridView.CommitEdit( DataGridViewDataErrorContexts.Commit );
                // The collection is rebuilt from scratch, so rows deleted in the grid disappear
                // from the map.
                pnpClassMapW.PropertyPairCollection.Clear();
                foreach( DataGridViewRow row in PropertyGridView.Rows ) {

                    // Rows with either cell empty (null) are skipped rather than saved
                    // half-filled.
                    if( row.Cells[ 0 ].Value != null && row.Cells[ 1 ].Value != null ) {

                        PnPPropertyPair ppp = new PnPPropertyPair();

                        // save the external value
                        ppp.Name = row.Cells[ 0 ].Value.ToString();
                        ppp.ExternalPropertyName = row.Cells[ 1 ].Value.ToString();
                        // Rows saved from the grid are always marked for synchronisation, because
                        // the grid has no column for this flag.
                        ppp.SyncExtProperty = true;

                        // Map the property pair if the plant property does not exist.
                        if( !pnpClassMapW.PropertyPairCollection.Contains( ppp.Name ) ) {
                            pnpClassMapW.PropertyPairCollection.Add( ppp );
                        }
                    }
                }


            }
            catch( System.Exception ) { }
        }

        /// <summary>
        /// Get the collection from the selected indexed class map and populate the table.
        /// </summary>
        private void PopulatePropertiesTable() {
            try {

                // The grid is cleared before the selection is checked, so with nothing selected it
                // is left empty.
                this.PropertyGridView.Rows.Clear();

                // Get the property pair list from the selected class map. 
                PnPClassMapWrapper cm = this.ClassNamesListBox.SelectedValue as PnPClassMapWrapper;
                if( cm == null ) {
                    return;
                }

                // Each pair becomes one row in collection order, and each cell's tooltip repeats
                // its text so long values can be read in full.
                foreach( PnPPropertyPair ppp in cm.PropertyPairCollection ) {

                    DataGridViewRow row = new DataGridViewRow();
                    row.CreateCells( this.PropertyGridView );
                    row.Cells[ 0 ].Value = ppp.Name;
                    row.Cells[ 1 ].Value = ppp.ExternalPropertyName;
                    row.Cells[ 0 ].ToolTipText = row.Cells[ 0 ].Value.ToString();
                    row.Cells[ 1 ].ToolTipText = row.Cells[ 1 ].Value.ToString();

                    this.PropertyGridView.Rows.Add( row );
                }

                return;
            }
            catch { }
        }

        /// <summary>
        /// Maps that were deselected earlier were already saved on selection change, so only the
        /// current selection needs flushing. With no selection, the null argument throws inside
        /// SavePropertyPairs' try and is ignored, and only UpdateDataContext takes effect.
        /// </summary>
        public void Save() {

            SavePropertyPairs( ClassNamesListBox.SelectedValue as PnPClassMapWrapper );
            this.m_cmDataContext.UpdateDataContext();
        }

        #endregion


        #region Copy/Paste Class Maps

        /// <summary>
        /// Copy the selected class map name to the clipboard
        /// </summary>
        private void CopyClass() {
            try {

                // The clipboard is cleared before the selection is checked. Copying with nothing
                // selected therefore empties the clipboard, which disables Paste in the context
                // menu.
                System.Windows.Clipboard.Clear();
                PnPClassMapWrapper classMap = this.ClassNamesListBox.SelectedValue as PnPClassMapWrapper;
                if( classMap == null ) {
                    return;
                }
                // Only the name is stored. The source map's details are looked up by that name in
                // CopyDetailsOver when pasting.
                System.Windows.Clipboard.SetData( "PnPClassMapWrapperName", classMap.Name );
            }
            catch( System.Exception ) { }
        }

        /// <summary>
        /// Paste the copied class map details onto the selected class map
        /// </summary>
        private void PasteClass() {
            try {

                // This is null when the clipboard lacks the format; it is passed on to
                // CopyDetailsOver unchanged.
                string strClassMapName = System.Windows.Clipboard.GetData( "PnPClassMapWrapperName" ) as string;

                // Replace the external spec class map against the plant 3d class map.
                // update the grid also
                PnPClassMapWrapper destCm = this.ClassNamesListBox.SelectedValue as PnPClassMapWrapper;
                if( destCm == null ) {
                    return;
                }
                this.m_cmDataContext.CopyDetailsOver( strClassMapName, destCm.Name );

                // The grid is reloaded from the destination map, so the rows it showed before the
                // paste are replaced by the map's collection after the copy.
                PopulatePropertiesTable();
            }
            catch( System.Exception ) {
            }
        }
        #endregion 
        #region Copy/Paste Property Pairs


        /// <summary>
        /// Copy the selected property pairs
        /// </summary>
        private void CopyPropertyPairs() {
            try {

                System.Windows.Clipboard.Clear();

                System.Collections.ArrayList cpArray = new System.Collections.ArrayList();

                // Only whole selected rows are copied; cells selected on their own are ignored.
                foreach( DataGridViewRow row in PropertyGridView.SelectedRows ) {
                    PnPPropertyPair ppp = new PnPPropertyPair();
                    ppp.Name = row.Cells[ 0 ].Value.ToString();
                    ppp.ExternalPropertyName = row.Cells[ 1 ].Value.ToString();

                    // With only the two columns built by CreateTable, Count is below 3 and the
                    // flag defaults to true. With a third column, its text is compared with "True"
                    // ignoring case.
                    if( row.Cells.Count < 3 || string.Compare( row.Cells[ 2 ].Value.ToString(), Boolean.TrueString, true ) == 0) {
                        ppp.SyncExtProperty = true;
                    }
                    else {
                        ppp.SyncExtProperty = false;
                    }
                    // Inserting at the front reverses the order in which SelectedRows is
                    // enumerated.
                    cpArray.Insert(0,ppp);
                }

                // Stored under a separate format from class map names, so copying pairs and
                // copying class maps do not read each other's data.
                System.Windows.Clipboard.SetData( "PropertyPairCollection", cpArray );
            }
            catch( System.Exception ) {

            }
        }
        /// <summary>
        /// Paste the copied property pairs
        /// </summary>
        private void PastePropertyPairs() {
            try {

                // Nothing happens unless pairs were copied earlier under this format.
                if( !System.Windows.Clipboard.ContainsData( "PropertyPairCollection" ) )
                    return;

                // Get the Array from Clipboard
                System.Collections.ArrayList cpArray = System.Windows.Clipboard.GetData( "PropertyPairCollection" ) as System.Collections.ArrayList;
                if( cpArray == null || cpArray.Count <= 0 )
                    return;
                // Pasted pairs are appended after the existing rows with no duplicate check.
                // Duplicate names are dropped only when the grid is next saved.
                foreach( PnPPropertyPair ppp in cpArray ) {
                    DataGridViewRow row = new DataGridViewRow();
                    row.CreateCells( this.PropertyGridView );
                    row.Cells[ 0 ].Value = ppp.Name;
                    row.Cells[ 1 ].Value = ppp.ExternalPropertyName;
                    // The sync flag is written back only if a third column exists. With two
                    // columns it is lost, and saving sets it to true again.
                    if( row.Cells.Count > 2 ) {
                        row.Cells[ 2 ].Value = ppp.SyncExtProperty.ToString();
                    }

                    this.PropertyGridView.Rows.Add( row );
                }

            }
            catch( System.Exception ) {

            }
        }

        #region PropertyGridView_KeyDown
        /// <summary>
        /// handle the key down event for table grid view, Ctrl+C means copy, Ctrl+V means paste
        /// focus must on the property table.
        /// </summary>
        /// <param name="sender">property table</param>
        /// <param name="e">key event</param>
        private void PropertyGridView_KeyDown( object sender, System.Windows.Forms.KeyEventArgs e ) {

            // This is the Windows Forms key event, so Modifiers must be exactly Control for the
            // copy or paste to run.
            if( e.KeyCode == Keys.C && e.Modifiers == Keys.Control ) {

                // copy items
                this.CopyPropertyPairs();
            }
            else if( e.KeyCode == Keys.V && e.Modifiers == Keys.Control ) {

                // paste pairs
                this.PastePropertyPairs();
            }
        }


        #endregion PropertyGridView_KeyDown
        #endregion
    }
}
