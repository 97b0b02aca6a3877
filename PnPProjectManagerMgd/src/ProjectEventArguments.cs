/*
 * Event-argument types for plant project events. Error arguments carry the part, a message and an
 * exception, and optionally keep a data-links error they were built from. Drawing arguments share
 * the part and drawing name, and the end variant adds a success flag. The drawing arguments have
 * internal constructors, so only this assembly creates them.
 */
using System;

namespace Autodesk.ZenlaTro.ProjectManager
{
    public class ProjectErrorOccurredEventArgs
    {
        private Project m_prj;
        private string m_msg;
        private Exception m_ex;
        private Autodesk.ZenlaTro.DataLinks.ErrorOccurredEventArgs m_dlargs;

        /// <summary>
        /// DLMErrorArguments stays null when built through this constructor.
        /// </summary>
        public ProjectErrorOccurredEventArgs(Project prj, string msg, Exception ex)
        {
            m_prj = prj;
            m_msg = msg;
            m_ex = ex;
            m_dlargs = null;
        }

        /// <summary>
        /// The message and exception are copied from args, which is also kept. A null args throws
        /// NullReferenceException.
        /// </summary>
        public ProjectErrorOccurredEventArgs(Project prj, Autodesk.ZenlaTro.DataLinks.ErrorOccurredEventArgs args)
        {
            m_prj = prj;
            m_msg = args.ErrorMessage;
            m_ex = args.InnerException;
            m_dlargs = args;
        }

        public Project Project
        {
            get
            {
                return m_prj;
            }
        }

        public string Message
        {
            get
            {
                return m_msg;
            }
        }

        public Exception Exception
        {
            get
            {
                return m_ex;
            }
        }

        public Autodesk.ZenlaTro.DataLinks.ErrorOccurredEventArgs DLMErrorArguments
        {
            get
            {
                return m_dlargs;
            }
        }
    }

    public abstract class ProjectDrawingEventArgs
    {
        private Project m_prj;
        private string m_dwgname;

        internal ProjectDrawingEventArgs(Project prj, string dwgname)
        {
            m_prj = prj;
            m_dwgname = dwgname;
        }

        public Project Project
        {
            get
            {
                return m_prj;
            }
        }

        public string DrawingName
        {
            get
            {
                return m_dwgname;
            }
        }
    }

    public class DrawingBeginAddEventArgs : ProjectDrawingEventArgs
    {
        internal DrawingBeginAddEventArgs(Project prj, string dwgname) :
            base(prj, dwgname)
        {
        }
    }

    public class DrawingEndAddEventArgs : ProjectDrawingEventArgs
    {
        private bool m_bSuccess;

        internal DrawingEndAddEventArgs(Project prj, string dwgname, bool bSuccess) :
            base(prj, dwgname)
        {
            m_bSuccess = bSuccess;
        }

        /// <summary>
        /// Holds the bSuccess value passed to FireDrawingEndAdd.
        /// </summary>
        public bool Added
        {
            get
            {
                return m_bSuccess;
            }
        }
    }
}
