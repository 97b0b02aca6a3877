namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI {
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Autodesk.ZenlaTro.PnP3dContentMigration;

    /// <summary>
    /// Interaction logic for SpecMigration_EditGeomMapping.xaml: per external class, the properties whose values pick a
    /// geometry script and a row per script: the matched values, the script, its parameters as NAME=EXPRESSION;...
    /// </summary>
    public partial class SpecMigration_EditGeomMapping : System.Windows.Controls.UserControl {

        private P3dGeometryMap m_baseMap;

        public SpecMigration_EditGeomMapping( P3dGeometryMap baseMap ) {

            InitializeComponent();
            m_baseMap = baseMap;
            ScriptGridView.Columns.Add( "Values", "Values" );
            ScriptGridView.Columns.Add( "Script", "Script" );
            ScriptGridView.Columns.Add( "Parameters", "Parameters" );
            ClassNamesListBox.ItemsSource = baseMap.Classes;
        }

        private void ClassNamesListBox_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e ) {

            foreach( P3dGeometryClass item in e.RemovedItems ) {
                SaveScripts( item );
            }
            ScriptGridView.Rows.Clear();
            MatchTextBox.Text = string.Empty;
            P3dGeometryClass gc = ClassNamesListBox.SelectedItem as P3dGeometryClass;
            if( gc == null ) {
                return;
            }
            MatchTextBox.Text = Join( gc.PropertiesToMatch );
            foreach( P3dGeometryScript script in gc.Scripts ) {
                List<string> parameters = new List<string>();
                foreach( P3dGeomPropertyPair pair in script.Parameters ) {
                    parameters.Add( pair.Name + "=" + pair.ExternalValue );
                }
                ScriptGridView.Rows.Add( Join( script.MatchValues ), script.ScriptName, string.Join( ";", parameters.ToArray() ) );
            }
        }

        private static string Join( System.Collections.Specialized.StringCollection values ) {
            string[] array = new string[ values.Count ];
            values.CopyTo( array, 0 );
            return string.Join( ",", array );
        }

        private static string[] Split( object value, char separator ) {
            return value == null ? new string[ 0 ] : value.ToString().Split( new char[] { separator }, StringSplitOptions.RemoveEmptyEntries );
        }

        private void SaveScripts( P3dGeometryClass gc ) {

            if( gc == null ) {
                return;
            }
            ScriptGridView.CommitEdit( DataGridViewDataErrorContexts.Commit );
            gc.PropertiesToMatch.Clear();
            gc.PropertiesToMatch.AddRange( Split( MatchTextBox.Text, ',' ) );
            gc.Scripts.Clear();
            foreach( DataGridViewRow row in ScriptGridView.Rows ) {
                if( row.Cells[ 1 ].Value == null ) {
                    continue;
                }
                P3dGeometryScript script = new P3dGeometryScript();
                script.ScriptName = row.Cells[ 1 ].Value.ToString();
                script.MatchValues.AddRange( Split( row.Cells[ 0 ].Value, ',' ) );
                foreach( string parameter in Split( row.Cells[ 2 ].Value, ';' ) ) {
                    int eq = parameter.IndexOf( '=' );
                    if( eq > 0 ) {
                        script.Parameters.Add( new P3dGeomPropertyPair() { Name = parameter.Substring( 0, eq ), ExternalValue = parameter.Substring( eq + 1 ) } );
                    }
                }
                gc.Scripts.Add( script );
            }
        }

        public void Save() {

            SaveScripts( ClassNamesListBox.SelectedItem as P3dGeometryClass );
        }
    }
}
