// Stand-in for the CAD host's runtime exception (Autodesk.AutoCAD.Runtime): the error the host API throws, with its status.
namespace Autodesk.AutoCAD.Runtime
{
    public enum ErrorStatus
    {
        OK = 0,
        InvalidInput,
        FileNotFound,
        FileAccessErr,
        KeyNotFound,
        NullObjectId,
        WrongDatabase,
        WasErased,
        NotOpenForWrite,
        NotInDatabase,
        // The callers test this value as a number: a drawing file whose data cannot be read back.
        DwgNeedsRecovery = 190
    }

    public class Exception : System.Exception
    {
        private readonly ErrorStatus m_errorStatus;

        public Exception(ErrorStatus errorStatus)
            : this(errorStatus, errorStatus.ToString())
        {
        }

        public Exception(ErrorStatus errorStatus, string message)
            : base(message)
        {
            m_errorStatus = errorStatus;
        }

        public ErrorStatus ErrorStatus
        {
            get { return m_errorStatus; }
        }
    }
}
