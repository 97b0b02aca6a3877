// Stand-in for the CAD host's database services (Autodesk.AutoCAD.DatabaseServices): the services a host program
// gives the drawing database (finding support files, its registry roots), and the kinds of files asked for.
namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum FindFileHint
    {
        Default = 0,
        FontFile,
        CompiledShapeFile,
        TrueTypeFontFile,
        EmbeddedImageFile,
        XRefDrawing,
        PatternFile,
        ARXApplication,
        FontMapFile
    }

    public enum FileOpenMode
    {
        OpenForReadAndReadShare = 1,
        OpenForReadAndWriteNoShare = 2,
        OpenForReadAndAllShare = 3,
        OpenTryForReadShare = 4
    }

    public abstract class HostApplicationServices
    {
        private static HostApplicationServices s_current;

        /// <summary>The services of the running host: the last one made.</summary>
        protected HostApplicationServices()
        {
            s_current = this;
        }

        public static HostApplicationServices Current
        {
            get { return s_current; }
        }

        public abstract string FindFile(string fileName, Database database, FindFileHint hint);

        public virtual string UserRegistryProductRootKey
        {
            get { return string.Empty; }
        }

        public virtual string MachineRegistryProductRootKey
        {
            get { return string.Empty; }
        }
    }
}
