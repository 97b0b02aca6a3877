namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI {
    using System.Windows;
    using System.Windows.Forms;
    using Autodesk.ZenlaTro.Common;

    /// <summary>
    /// Interaction logic for SpecMigration_EditClassMapping.xaml: the class maps of a class mapping, each an external
    /// class with the native class it becomes and its property pairs (property, external property, sync).
    /// </summary>
    public partial class SpecMigration_EditClassMapping : System.Windows.Controls.UserControl {

        private ClassMappingDataContext m_cmDataContext = null;

        public SpecMigration_EditClassMapping( PnPMap baseMap ) {

            InitializeComponent();
            m_cmDataContext = new ClassMappingDataContext( baseMap );
            this.DataContext = m_cmDataContext;
            PropertyGridView.Columns.Add( "Name", Properties.Resources.IDS_SMM_COLUMN_VALUE );
            PropertyGridView.Columns.Add( "ExternalPropertyName", Properties.Resources.IDS_SMM_COLUMN_EXTERNALVALUE );
            PropertyGridView.Columns.Add( new DataGridViewCheckBoxColumn() { Name = "SyncExtProperty", HeaderText = "Sync" } );
        }

        private void AddButton_Click( object sender, RoutedEventArgs e ) {

            if( string.IsNullOrEmpty( ClassNameTextBox.Text ) ) {
                System.Windows.MessageBox.Show( Properties.Resources.IDS_SMM_ENTERVALIDNAME );
                return;
            }
            if( !m_cmDataContext.IsClassNameUnique( ClassNameTextBox.Text ) ) {
                System.Windows.MessageBox.Show( Properties.Resources.IDS_SMM_ENTERUNIQUENAME );
                return;
            }
            PnPClassMapWrapper classMapWrapper = new PnPClassMapWrapper();
            classMapWrapper.Name = ClassNameTextBox.Text;
            m_cmDataContext.AddClassMap( classMapWrapper );
            m_cmDataContext.SelectedClassMap = classMapWrapper;
            ClassNamesListBox.ScrollIntoView( classMapWrapper );
            ClassNameTextBox.Clear();
        }

        private void RemoveButton_Click( object sender, RoutedEventArgs e ) {

            PnPClassMapWrapper classMapWrapper = ClassNamesListBox.SelectedValue as PnPClassMapWrapper;
            if( classMapWrapper != null ) {
                m_cmDataContext.RemoveClassMap( classMapWrapper );
            }
        }

        private void ClassNamesListBox_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e ) {

            // The rows shown belong to the map that lost the selection: they are written back before the grid is refilled.
            foreach( PnPClassMapWrapper item in e.RemovedItems ) {
                SavePropertyPairs( item );
            }
            PropertyGridView.Rows.Clear();
            PnPClassMapWrapper cm = ClassNamesListBox.SelectedValue as PnPClassMapWrapper;
            if( cm == null ) {
                return;
            }
            foreach( PnPPropertyPair ppp in cm.PropertyPairCollection ) {
                PropertyGridView.Rows.Add( ppp.Name, ppp.ExternalPropertyName, ppp.SyncExtProperty );
            }
        }

        private void SavePropertyPairs( PnPClassMapWrapper pnpClassMapW ) {

            if( pnpClassMapW == null ) {
                return;
            }
            PropertyGridView.CommitEdit( DataGridViewDataErrorContexts.Commit );
            pnpClassMapW.PropertyPairCollection.Clear();
            foreach( DataGridViewRow row in PropertyGridView.Rows ) {
                if( row.Cells[ 0 ].Value == null || pnpClassMapW.PropertyPairCollection.Contains( row.Cells[ 0 ].Value.ToString() ) ) {
                    continue;
                }
                PnPPropertyPair ppp = new PnPPropertyPair();
                ppp.Name = row.Cells[ 0 ].Value.ToString();
                ppp.ExternalPropertyName = row.Cells[ 1 ].Value == null ? string.Empty : row.Cells[ 1 ].Value.ToString();
                ppp.SyncExtProperty = row.Cells[ 2 ].Value is bool && (bool)row.Cells[ 2 ].Value;
                pnpClassMapW.PropertyPairCollection.Add( ppp );
            }
        }

        public void Save() {

            SavePropertyPairs( ClassNamesListBox.SelectedValue as PnPClassMapWrapper );
            m_cmDataContext.UpdateDataContext();
        }
    }
}
