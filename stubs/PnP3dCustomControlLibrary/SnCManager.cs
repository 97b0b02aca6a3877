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
        CreateFirst,
        RefreshSpec,
        SnC_OpenSpec,
        SnC_CreateSpec,
        SnC_NewFromExisting_Spec,
        SnC_OpenCatalog,
        SnC_NewFromExisting_Catalog,
        SnC_File,
        SnC_LogonForOnlineHelp,
        SnC_LogonForSampleFiles,
        SnC_LogonForPlantExchange,
        // the branch table editor's events
        CellEditedEvent,
        BranchTableSaveSpecFileEvent,
        BranchTableUpdateSymbolRowEvent,
        BranchTableSaveSymbolRowEvent,
        BranchTableRemoveSymbolRowEvent,
        BranchTableTitleNameChangedEvent,
        BranchTableOpenSpecFileEvent,
        BranchTableNewSpecFileEvent,
        BranchTableSetCurrentSpecFileEvent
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

        /// <summary>The window that owns the dialogs the manager's views open.</summary>
        public System.Windows.Window MainWindow { get; set; }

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
        }

        public object Owner { get; private set; }
    }
}
