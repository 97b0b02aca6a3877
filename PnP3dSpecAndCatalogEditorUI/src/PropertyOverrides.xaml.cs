/*
 * A user control that exposes an include check box and the material, material code and schedule
 * text boxes as properties, so callers read and set the override values without touching the
 * controls.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
	using System.Windows.Controls;
	using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

	/// <summary>
	/// Interaction logic for PropertyOverrides.xaml
	/// </summary>
	public partial class PropertyOverrides : UserControl
	{
		#region local variables
		private SnCManager m_SnCManager;
		#endregion

		#region public properties
		public bool OverrideProperties
		{
			get => Include_CheckBox.IsChecked.Value;
			set => Include_CheckBox.IsChecked = value;
		}

		public string Material
		{
			get => Material_TextBox.Text;
			set => Material_TextBox.Text = value;
		}

		public string MaterialCode
		{
			get => MaterialCode_TextBox.Text;
			set => MaterialCode_TextBox.Text = value;
		}

		public string Schedule
		{
			get => Schedule_TextBox.Text;
			set => Schedule_TextBox.Text = value;
		}
		#endregion

		#region constructor
		/// <summary>
		/// The manager arrives by ref, but only its current reference is stored, so later
		/// reassigning the caller's variable leaves m_SnCManager unchanged.
		/// </summary>
		public PropertyOverrides(ref SnCManager sncManager)
		{
			InitializeComponent();

			this.ExtraInitializeComponent(ref sncManager);
		}

		private void ExtraInitializeComponent(ref SnCManager sncManager)
		{
			m_SnCManager = sncManager;
		}
		#endregion
	}
}
