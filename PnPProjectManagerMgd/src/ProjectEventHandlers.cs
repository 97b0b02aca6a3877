/*
 * Declares the delegate types for project events and the argument classes several of them carry.
 * The drawing add/remove and removal arguments are fixed by their constructors and read-only. The
 * audit finding is a settable record whose fields start at neutral defaults. The object-property
 * request fixes what is asked at construction and leaves Value and Processed for the handler, with
 * Value starting as DBNull.Value rather than null.
 */
using System;
using Autodesk.ZenlaTro.DataLinks;

namespace Autodesk.ZenlaTro.ProjectManager
{
    public delegate void ProjectErrorEventHandler(object sender, ProjectErrorOccurredEventArgs e);
    public delegate void DrawingBeginAddEventHandler(object sender, DrawingBeginAddEventArgs e);
    public delegate void DrawingEndAddEventHandler(object sender, DrawingEndAddEventArgs e);
    public delegate void AddOrRemoveDrawingEventHandler(object sender, AddOrRemoveDrawingEventArgs e);
    public delegate void DrawingToBeRemovedEventHandler(object sender, DrawingToBeRemovedEventArgs e);
    public delegate void PnPProjectAuditionEventHandler(object sender, PnPProjectAuditionEventArgs e);
    public delegate void PnPObjectPropertyEventHandler(object sender, PnPObjectPropertyEventArgs e);
    public delegate void GetVariableValueFailedHandler(object sender, VariableOperationFailedEventArgs e);

    /// <summary>
    /// Raised after a drawing was added to (Added) or before it is removed from a project part.
    /// </summary>
    public class AddOrRemoveDrawingEventArgs : EventArgs
    {
        private string m_dwgGuid;
        private string m_partName;
        /// <summary>
        /// True when the event follows an addition, false when it comes before a removal.
        /// </summary>
        private bool m_added;

        public AddOrRemoveDrawingEventArgs(string dwgGuid, string projectPartName, bool added)
        {
            m_dwgGuid = dwgGuid;
            m_partName = projectPartName;
            m_added = added;
        }

        public string DrawingGuid
        {
            get { return m_dwgGuid; }
        }

        public string ProjectPartName
        {
            get { return m_partName; }
        }

        public bool Added
        {
            get { return m_added; }
        }
    }

    /// <summary>
    /// Raised before a drawing leaves the project. Drawing is null when the data links manager
    /// could not give the drawing's database.
    /// </summary>
    public class DrawingToBeRemovedEventArgs : EventArgs
    {
        /// <summary>
        /// The numeric id is set in every case, but m_dwg may be null, so handlers must check
        /// Drawing before using the database.
        /// </summary>
        private int m_dwgId;
        private Autodesk.AutoCAD.DatabaseServices.Database m_dwg;

        public DrawingToBeRemovedEventArgs(int dwgId, Autodesk.AutoCAD.DatabaseServices.Database dwg)
        {
            m_dwgId = dwgId;
            m_dwg = dwg;
        }

        public int DrawingId
        {
            get { return m_dwgId; }
        }

        public Autodesk.AutoCAD.DatabaseServices.Database Drawing
        {
            get { return m_dwg; }
        }
    }

    /// <summary>
    /// What an audit finding concerns; eCustom is the value a new PnPProjectAuditionEventArgs
    /// starts with.
    /// </summary>
    public enum PnPAuditObjectType
    {
        eCustom,
        eProjectDrawing,
        eDrawing,
        eTag,
        eTagRegistry,
        eAcquisition
    }

    /// <summary>
    /// The state of a drawing found by an audit; a finding starts at eNone until a status is set.
    /// </summary>
    public enum DrawingAuditStatus
    {
        eNone,
        eDrawingNotFound,
        eDrawingNotConsistent,
        eDrawingNotFoundInProjectXml
    }

    /// <summary>
    /// Overall outcome of an audit step; findings start as OK.
    /// </summary>
    public enum PnPAuditState
    {
        OK,
        Processing,
        FixedErrors,
        Failed
    }

    /// <summary>
    /// One finding of Project.Audit: what was audited (ObjectType, Name) and what was found.
    /// DataLinkManagerArgs is set for findings reported by the data links manager.
    /// </summary>
    public class PnPProjectAuditionEventArgs : EventArgs
    {
        /// <summary>
        /// These defaults let a reporter set only what applies: a finding built without any setter
        /// reads as a custom object with an empty name, no drawing status and state OK.
        /// </summary>
        private PnPAuditObjectType m_objectType = PnPAuditObjectType.eCustom;
        private string m_name = string.Empty;
        private DrawingAuditStatus m_drawingStatus = DrawingAuditStatus.eNone;
        private PnPAuditState m_state = PnPAuditState.OK;
        /// <summary>
        /// Holds whatever the reporter attaches; it is typed object and null by default, so readers
        /// must cast and check it.
        /// </summary>
        private object m_customObjectValue;
        /// <summary>
        /// Null unless the finding was passed on from the data links manager.
        /// </summary>
        private AuditionEventArgs m_dlmArgs;
        private int m_rowsCount;

        public PnPAuditObjectType ObjectType
        {
            get { return m_objectType; }
            set { m_objectType = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public DrawingAuditStatus DrawingStatus
        {
            get { return m_drawingStatus; }
            set { m_drawingStatus = value; }
        }

        public PnPAuditState State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        public object CustomObjectValue
        {
            get { return m_customObjectValue; }
            set { m_customObjectValue = value; }
        }

        public AuditionEventArgs DataLinkManagerArgs
        {
            get { return m_dlmArgs; }
            set { m_dlmArgs = value; }
        }

        /// <summary>
        /// Number of rows of the drawing being audited.
        /// </summary>
        public int RowsCount
        {
            get { return m_rowsCount; }
            set { m_rowsCount = value; }
        }
    }

    /// <summary>
    /// Direction of a PnPObjectPropertyEventArgs request: GetValue asks the handler for a value,
    /// SetValue passes one to it.
    /// </summary>
    public enum PnPObjectPropertyEventType
    {
        GetValue,
        SetValue
    }

    /// <summary>
    /// Asks the host for (GetValue) or hands it (SetValue) the value of an object property used by
    /// a rule. A handler that answers a GetValue sets Value and Processed.
    /// </summary>
    public class PnPObjectPropertyEventArgs : EventArgs
    {
        /// <summary>
        /// Every field except m_value and m_processed is fixed by the constructor and exposed
        /// read-only, so handlers can answer a request but not change what it asks about.
        /// </summary>
        private Project m_project;
        private int m_rowId;
        private string m_category;
        private string m_property;
        private PnPObjectPropertyEventType m_type;
        private object m_value;
        private bool m_processed;

        public PnPObjectPropertyEventArgs(Project prj, int rowId, string categoryName, string propertyName, PnPObjectPropertyEventType type)
        {
            m_project = prj;
            m_rowId = rowId;
            m_category = categoryName;
            m_property = propertyName;
            m_type = type;
            // A GetValue that no handler answers leaves DBNull.Value here rather than null;
            // Processed is the flag to check.
            m_value = DBNull.Value;
        }

        public Project Project
        {
            get { return m_project; }
        }

        public int RowId
        {
            get { return m_rowId; }
        }

        public string CategoryName
        {
            get { return m_category; }
        }

        public string PropertyName
        {
            get { return m_property; }
        }

        public PnPObjectPropertyEventType EventType
        {
            get { return m_type; }
        }

        /// <summary>
        /// The constructor takes no value, so for a SetValue the raiser must assign Value before
        /// raising; for a GetValue the handler assigns it.
        /// </summary>
        public object Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// False until a handler sets it; for a GetValue it tells the raiser whether Value holds an
        /// answer.
        /// </summary>
        public bool Processed
        {
            get { return m_processed; }
            set { m_processed = value; }
        }
    }
}
