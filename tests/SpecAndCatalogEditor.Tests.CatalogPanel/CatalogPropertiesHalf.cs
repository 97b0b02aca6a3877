// The rest of the catalog properties panel, for the tests: CatalogProperties.PropertyUpdates.cs (the panel's update code) is compiled
// here (see the project file) and needs the panel's members that live in its other partial files (which need WPF) and in
// its markup. Here they are plain: the selection as the test sets it (what PopulatePropertiesList sets), the named elements
// as the markup makes them (the "same for all ports" boxes unticked), and the row-building and all-ports paths the test keeps
// off throw.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public partial class CatalogProperties
    {
        internal PartFamilyMultiSelectType m_partFamilyMultiSelectType = PartFamilyMultiSelectType.eNone;
        internal Part m_CurrentPart;
        internal int m_showPortIndex;
        private PartFamily m_CurrentPartFamily;
        private List<Part> m_CurrentPartList = new List<Part>();
        public List<PartFamilyWrapper> CurrentPartFamilyWrapperList = new List<PartFamilyWrapper>();
        public PartFamilyWrapper CurrentPartFamilyWrapper { get; set; }
        public int SizeListBoxSelectedCount { get; set; }
        public bool? ActuatorEnable { get; set; }

        public Part CurrentPart
        {
            get { return m_CurrentPart; }
        }

        public List<Part> CurrentPartList
        {
            get { return m_CurrentPartList; }
        }

        private string m_current_actuator_height, m_current_actuator_width, m_param_actuator_height, m_param_actuator_width;
        private DataTable actuator_table = new DataTable("actuator_table");
        private object actuatorEnableBinding = new object();
        private Dictionary<string, TextBox> CatalogPropertiesTextBoxes = new Dictionary<string, TextBox>();
        private CheckBox AllPortGeneralPropertyCheckBox = new CheckBox(), AllPortSizePropertyCheckBox = new CheckBox();
        private Grid GeneralTabConnectPortFoot = new Grid(), SizeTabConnectPortFoot = new Grid();
        private StackPanel ActuatorHeightAndWidthPanel = new StackPanel { Visibility = Visibility.Hidden };
        private CommonPropertiesGrid ComponentRegularPropertyGrid = new CommonPropertiesGrid(), PortRegularPropertyGrid = new CommonPropertiesGrid(),
            PortGraphicPropertyGrid = new CommonPropertiesGrid(), ComponentSizePropertyGrid = new CommonPropertiesGrid(), PartGeometryGrid = new CommonPropertiesGrid();

        /// <summary>A row of one of the panel's grids edited: the value goes where the panel's text boxes hand it.</summary>
        internal void Edit(GridType grid, PartPortProperty property, object value)
        {
            UpdatePartPortProperties(grid, property, value);
        }

        private void UpdateSubPortSizeRecordId(int portIndex, bool isModified)
        {
            if (portIndex > 0 & isModified)
                CurrentPart.Ports[portIndex][HelperUtils.SizeRecordId] = Guid.NewGuid();
        }

        private void UpdateSubPortSizeRecordId(Part part, int portIndex, bool isModified)
        {
            throw new NotSupportedException("UpdateSubPortSizeRecordId");
        }

        private void UpdateAllSubPortSizeRecordId()
        {
            throw new NotSupportedException("UpdateAllSubPortSizeRecordId");
        }

        private bool UpdatePortProperties(Part part, PortPart portPart)
        {
            throw new NotSupportedException("UpdatePortProperties");
        }

        private void HandleCompoundProperties(ArrayList Properties)
        {
            throw new NotSupportedException("HandleCompoundProperties");
        }

        private Border GetPropertyNameControlByPPP(PartPortProperty PPP, GridType enumGridType)
        {
            throw new NotSupportedException("GetPropertyNameControlByPPP");
        }

        private FrameworkElement GetPropertyValueControlByPPP(Grid containerGrid, PartPortProperty PPP, GridType enumGridType)
        {
            throw new NotSupportedException("GetPropertyValueControlByPPP");
        }

        private FrameworkElement GetPropertyValueListControlByPPP(Grid containerGrid, List<PartPortProperty> PPPList, GridType enumGridType, bool bAllVaries = false)
        {
            throw new NotSupportedException("GetPropertyValueListControlByPPP");
        }
    }
}
