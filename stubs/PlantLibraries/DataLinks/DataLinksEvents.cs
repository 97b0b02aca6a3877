// Stand-in for the product's data links layer (Autodesk.ZenlaTro.DataLinks): its errors, events and drawing object ids.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.DataLinks
{
    /// <summary>
    /// Declares the status codes for data links errors and an exception that carries one; when no
    /// message or an empty one is given, its message becomes "Data links error: " plus the status
    /// name. The event arguments for reported errors, audit findings and registered tags come with
    /// their handler delegates. A drawing object id (drawing id plus handle) has a list that only
    /// grows and enumerates in insertion order.
    /// </summary>
    public enum DLStatus
    {
        OK,
        NOTSUPPORTED,
        CannotGetLock,
        DLDupInDrawingRelation,
        DrawingNotFound,
        RowNotFound,
        ColumnNotFound,
        DuplicateTag,
        TagRegistryNotFound,
        CacheFileNotFound
    }

    public class DLException : Exception
    {
        private readonly DLStatus m_status;

        public DLException(DLStatus status)
            : this(status, null)
        {
        }

        public DLException(DLStatus status, string message)
            : base(string.IsNullOrEmpty(message) ? "Data links error: " + status : message)
        {
            m_status = status;
        }

        public DLStatus ErrorCode
        {
            get { return m_status; }
        }
    }

    public class ErrorOccurredEventArgs : EventArgs
    {
        private readonly string m_message;
        private readonly Exception m_inner;

        public ErrorOccurredEventArgs(string message, Exception innerException)
        {
            m_message = message;
            m_inner = innerException;
        }

        public string ErrorMessage
        {
            get { return m_message; }
        }

        public Exception InnerException
        {
            get { return m_inner; }
        }
    }

    /// <summary>
    /// One finding of an audit: what was wrong, the row concerned (-1 if none) and whether it was
    /// fixed.
    /// </summary>
    public class AuditionEventArgs : EventArgs
    {
        private readonly string m_message;
        private readonly int m_rowId;
        private readonly bool m_bFixed;

        public AuditionEventArgs(string message, int rowId, bool bFixed)
        {
            m_message = message;
            m_rowId = rowId;
            m_bFixed = bFixed;
        }

        public string Message
        {
            get { return m_message; }
        }

        public int RowId
        {
            get { return m_rowId; }
        }

        public bool Fixed
        {
            get { return m_bFixed; }
        }
    }

    /// <summary>
    /// A tag was registered (set on an enlisted column) for a row.
    /// </summary>
    public class TagRegistryEventArgs : EventArgs
    {
        private readonly string m_registry;
        private readonly string m_tag;
        private readonly int m_rowId;

        public TagRegistryEventArgs(string registry, string tag, int rowId)
        {
            m_registry = registry;
            m_tag = tag;
            m_rowId = rowId;
        }

        public string TagRegistryName
        {
            get { return m_registry; }
        }

        public string Tag
        {
            get { return m_tag; }
        }

        public int RowId
        {
            get { return m_rowId; }
        }
    }

    public delegate void ErrorOccurredEventHandler(object sender, ErrorOccurredEventArgs e);
    public delegate void AuditionEventHandler(object sender, AuditionEventArgs e);
    public delegate void TagRegistryEventHandler(object sender, TagRegistryEventArgs e);

    /// <summary>
    /// A drawing object: the drawing's id and the object's handle in it.
    /// </summary>
    public struct PpObjectId
    {
        private readonly int m_dwgId;
        private readonly long m_handle;

        public PpObjectId(int dwgId, long handle)
        {
            m_dwgId = dwgId;
            m_handle = handle;
        }

        public int DwgId
        {
            get { return m_dwgId; }
        }

        public long Handle
        {
            get { return m_handle; }
        }
    }

    public class PpObjectIdArray : IEnumerable<PpObjectId>
    {
        private readonly List<PpObjectId> m_ids = new List<PpObjectId>();

        public int Count
        {
            get { return m_ids.Count; }
        }

        public PpObjectId this[int index]
        {
            get { return m_ids[index]; }
        }

        public void AddLast(PpObjectId id)
        {
            m_ids.Add(id);
        }

        public IEnumerator<PpObjectId> GetEnumerator()
        {
            return m_ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
