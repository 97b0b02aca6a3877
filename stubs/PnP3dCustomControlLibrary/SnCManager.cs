// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): the event bus of
// the spec and catalog manager - handlers added to a manager get every event raised on it.
using System;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public enum SnCEventType
    {
        SEVENT_UpdateNCIsDataToMdb,
        moduleSelectionChanged,
        // raised by the component editor and its dialog
        eShowCreateEdit,
        PartFamilyCreatedOrModified,
        // raised by the catalog browser, the filter panels, the parts lists and the part editors
        CatalogSelectionChange,
        AddToSpecClick,
        CatalogChevronClick,
        CatalogComboItemSelected,
        CatalogFileSelectionChanged,
        CatalogListSelectionChanged,
        CatalogOpenedEvent,
        CatalogPartsPopUpClose,
        ChevronClick,
        ChevronClickBottom,
        ChevronClickTop,
        ChevronClickTopIsGroup,
        EngineeringItemsAdded,
        ExpandCatalogGroup,
        FilterChanged,
        FilterType_CommonFilter,
        FindPartInCatalog,
        FocusOpenCatalog,
        IncludePropertiesChanged,
        IncrementProgressBar,
        InvalidCatalogSelection,
        OnCatalogComboBoxSelectionChanged,
        OnCatalogComboBoxSelectionChangedTermination,
        OnCatalogNew,
        OnCatalogOpen,
        ProgressInfoPopupShow,
        ResolutionChanged,
        SelectionChangedEvent,
        SetStatusMessage,
        SnCEvent_ModifiedCatalogProperty,
        SpecFilterChanged,
        eSpecCommonFilterValueChanged,
        RefreshSpec,
        // raised by the catalog properties panel and the catalog editor
        ModifyCatalogProps,
        DuplicateComponent,
        DeleteComponent,
        UpdateOldRecords,
        FindNode,
        ReInitCatalogListview,
        eMainPortIndexChanged,
        kPortIndexClicked,
        NewFamilyRejected,
        ModifyRejected,
        NewOrDuplicateFamilyRejected,
        eShowOrHideSnCOverView,
        eShowOrHidePropertyOverView,
        ePopDownActuatorProperties,
        // raised by the main window, the welcome screen, the spec editor and the spec sheet editor
        AddNotesToGroup, AliasChange, AliasReset, CatalogBottomChevron, CatalogPartsSelected,
        CategoryOrder_DownButton_Click, CategoryOrder_UpButton_Click, ClassOrder_DownButton_Click,
        ClassOrder_UpButton_Click, EditLDStyle_LevelStyle1, EditLDStyle_LevelStyle2, EditLayout, EditOperatorAssignments,
        EditPartProperties, EditSpecDescription,
        EditTheParts, GenerateLongDescription, GridSettingsChanged, LevelStyle1Check, LevelStyle2Check,
        MigrationCompleted, NewBranchTableEntry, RemoveNotesFromGroup, RemovePartFromSpec,
        ResolveMigrationError, ShowDuplicatePartsInSpec, ShowLayoutAndSettings, ShowPartUsePriorityDialog, SpecTopChevron,
        ToggleShowClassIdentifier, ToggleShowClassNames, ViewMigrationErrorLog, eBruSpecModifyModified, eCatalogEditorAddToSpec,
        eCatalogEditorCreateCatalogRequested, eCatalogEditorItemDeleted, eCatalogEditorRefreshForSpecUpdates,
        eCatalogEditorRequestedToOpen, eCatalogEditorRequestedToSetFile, eCatalogEditorShowWarnings,
        eCatalogEditorStatusItemLoaded, eCatalogEvent_SavedCatalog, eCheckForCatalogUpdates, eExportToExcelRequested,
        eFixSpecMismatchWithAssemblyCatalog, eLayoutSettings, eRefreshManager, eRefreshSpecEditor,
        eSpecEditorEditPartAsNewRequest, eSpecEditorEditPartRequested, eSpecEditorOpenFindPartInCatalogDlg,
        eSpecEditorOpenOperatorAssignmentsDlg, eSpecEditorPartSizeRenamed, eSpecEditorRefreshForUpdatedOrInvalidCatalog,
        eSpecEditorRequestedToCheckForChangedRegExPatterns, eSpecEditorRequestedToCreate, eSpecEditorRequestedToOpen,
        eSpecEditorRequestedToOpenCatalog, eSpecEditorRequestedToSetFile, eWelcomeScreenRecentFileSelected,
        eWelcomeScreenRequestedToCreateCustom, eWelcomeScreenRequestedToCreateCustomCatalog,
        eWelcomeScreenRequestedToCreateStandardSpec, eWelcomeScreenRequestedToOpenCatalog, eWelcomeScreenRequestedToOpenSpec,
        eWelcomeScreenRequestedToViewHelp, eWelcomeScreenRequestedToViewResources, eWelcomeScreen_Open,
        // handled by the catalog editor
        TopCatalogEditorChevronClick,
        BottomCatalogEditorChevronClick,
        DuplicateComponents,
        DialogSizeChanged,
        ChangeCatalogListSelection,
        CatalogListSelectionsRejected,
        RemovePartsFromCatalog,
        CloseCatalog,
        MeasurementUnitsChanged,
        PrintCatalogParts,
        PrintPartPreview,
        UnitChanged,
        UnitChangedText,
        EditExpanderExpandCollapse,
        EditCatalogPropertiesExpanded,
        RefreshPropertiesPanel,
        ApplyPropertiesOverSelection,
        UpdatePropertiesListView,
        CatalogChanged,
        QuantityColumnValueChanged,
        RejectRepositoryUnsavedChanges,
        // the branch table editor's events
        CellEditedEvent,
        BranchTableSaveSpecFileEvent,
        BranchTableUpdateSymbolRowEvent,
        BranchTableSaveSymbolRowEvent,
        BranchTableRemoveSymbolRowEvent,
        BranchTableTitleNameChangedEvent,
        BranchTableOpenSpecFileEvent,
        BranchTableNewSpecFileEvent,
        BranchTableSetCurrentSpecFileEvent,
        // raised by the spec sheet's list and the main window
        SpecPartsSelected,
        SpecGridDoubleClick,
        SpecSheetModified,
        eSpecEvent_SavedSpec,
        // the names the welcome screen raises its requests by, which the main window handles under the names above
        SnC_OpenSpec = eWelcomeScreenRequestedToOpenSpec,
        SnC_CreateSpec = eWelcomeScreenRequestedToCreateStandardSpec,
        SnC_NewFromExisting_Spec = eWelcomeScreenRequestedToCreateCustomCatalog,
        SnC_OpenCatalog = eWelcomeScreenRequestedToOpenCatalog,
        SnC_NewFromExisting_Catalog = eWelcomeScreenRequestedToCreateCustom,
        SnC_File = eWelcomeScreenRecentFileSelected,
        SnC_LogonForOnlineHelp = eWelcomeScreenRequestedToViewHelp,
        SnC_LogonForSampleFiles = eWelcomeScreenRequestedToViewResources,
        SnC_LogonForPlantExchange = eWelcomeScreenRequestedToViewResources,
        // the names the spec sheet editor and the part group selection raise their requests by, which the main window,
        // the group selection and the spec sheet editor handle under the names above
        AddPartInCatalog = AddToSpecClick,
        AddPartButtonClick = ShowDuplicatePartsInSpec,
        CatalogPartAddButtonEnablement = CatalogPartsSelected,
        OpenSpecFromList = eSpecEditorRequestedToOpen,
        NewSpecFromList = eSpecEditorRequestedToCreate,
        ChangeSpecSheet = eSpecEditorRequestedToSetFile,
        FindCatalogPart = eSpecEditorOpenFindPartInCatalogDlg,
        EditSelectedParts = eSpecEditorEditPartRequested,
        EditSelectedPartsProperties = eSpecEditorEditPartAsNewRequest,
        EditSelectedPartsAssignments = eSpecEditorOpenOperatorAssignmentsDlg,
        // the names the catalog tools (a switch of the family or part-size view) and the edit parts dialog raise their
        // changes by, which the catalog editor handles under the names above
        PartViewSwitched = CatalogChanged,
        shModifyingCatalogPropertiesComplete = ApplyPropertiesOverSelection
    }

    /// <summary>The data an event carries.</summary>
    public class RootEventArgsData
    {
    }

    public class StringData : RootEventArgsData
    {
        public StringData(string value)
        {
            String = value;
        }

        public string String { get; private set; }
    }

    /// <summary>A panel's chevron state: whether it is minimized.</summary>
    public class ChevronData : RootEventArgsData
    {
        public ChevronData(bool minimize)
        {
            Minimize = minimize;
        }

        public bool Minimize { get; private set; }
    }

    /// <summary>A number an event carries, such as a port index.</summary>
    public class IntData : RootEventArgsData
    {
        public IntData(int value)
        {
            Int = value;
        }

        public int Int { get; private set; }
    }

    public class BooleanData : RootEventArgsData
    {
        public BooleanData(bool flag)
        {
            Flag = flag;
        }

        public bool Flag { get; set; }
    }

    /// <summary>Two lists and a text: parts to add to a spec, their overridden property values and the catalog file.</summary>
    public class DoubleArrayListData : RootEventArgsData
    {
        public DoubleArrayListData(System.Collections.ArrayList arrayList1, System.Collections.ArrayList arrayList2, string utilString)
        {
            ArrayList1 = arrayList1;
            ArrayList2 = arrayList2;
            UtilString = utilString;
        }

        public System.Collections.ArrayList ArrayList1 { get; private set; }
        public System.Collections.ArrayList ArrayList2 { get; private set; }
        public string UtilString { get; private set; }
    }

    /// <summary>Whether properties are to be included with added parts, and their values by name.</summary>
    public class IncludePropertiesData : RootEventArgsData
    {
        public IncludePropertiesData(bool includeProperties, System.Collections.Generic.Dictionary<string, string> propertiesDict)
        {
            IncludeProperties = includeProperties;
            PropertiesDict = propertiesDict;
        }

        public bool IncludeProperties { get; private set; }
        public System.Collections.Generic.Dictionary<string, string> PropertiesDict { get; private set; }
    }

    /// <summary>A row of the spec sheet.</summary>
    public class SpecSheetEditorRowData : RootEventArgsData
    {
        public SpecSheetEditorRowData(SpecSheetEditorRow row)
        {
            Row = row;
        }

        public SpecSheetEditorRow Row { get; private set; }
    }

    /// <summary>A list of objects, such as the selected rows of the spec sheet.</summary>
    public class ArrayListData : RootEventArgsData
    {
        public ArrayListData(System.Collections.ArrayList arrayListOfObjects)
        {
            ArrayListOfObjects = arrayListOfObjects;
        }

        public System.Collections.ArrayList ArrayListOfObjects { get; private set; }
    }

    /// <summary>An event's object: its name and kind.</summary>
    public class ObjectData : RootEventArgsData
    {
        public ObjectData(string name, string type)
        {
            Name = name;
            Type = type;
            US = name;
            O = type;
        }

        /// <summary>An event's object under a name: the name is US, the object O.</summary>
        public ObjectData(string us, object o)
        {
            Name = us;
            US = us;
            O = o;
        }

        public string US { get; private set; }
        public object O { get; private set; }

        public string Name { get; private set; }
        public string Type { get; private set; }
    }

    public class SpecAndCatalog_EventArgs : EventArgs
    {
        public SpecAndCatalog_EventArgs(SnCEventType eventType)
            : this(eventType, null)
        {
        }

        public SpecAndCatalog_EventArgs(SnCEventType eventType, RootEventArgsData data)
        {
            EventType = eventType;
            Data = data;
        }

        public SnCEventType EventType { get; private set; }

        public RootEventArgsData Data { get; private set; }
    }

    public delegate void SpecAndCatalog_EventHandler(object sender, SpecAndCatalog_EventArgs e);

    public class SnCManager
    {
        private event SpecAndCatalog_EventHandler m_handlers;

        public void AddHandler(SpecAndCatalog_EventHandler handler)
        {
            m_handlers += handler;
        }

        public void RemoveHandler(SpecAndCatalog_EventHandler handler)
        {
            m_handlers -= handler;
        }

        // kept as object, so that the manager's type needs no WPF until MainWindow is asked for
        protected object m_mainWindow;

        /// <summary>The window that owns the dialogs the manager's views open (for a window's own manager: that window).</summary>
        public System.Windows.Window MainWindow
        {
            get { return m_mainWindow as System.Windows.Window; }
            set { m_mainWindow = value; }
        }

        public void RaiseEvent(object sender, SpecAndCatalog_EventArgs e)
        {
            SpecAndCatalog_EventHandler handlers = m_handlers;
            if (handlers != null)
                handlers(sender, e);
        }
    }

    /// <summary>A manager made by a window for its own panels.</summary>
    public class SpecAndCatalogManager : SnCManager
    {
        public SpecAndCatalogManager(object owner)
        {
            Owner = owner;
            m_mainWindow = owner;
        }

        public object Owner { get; private set; }
    }
}
