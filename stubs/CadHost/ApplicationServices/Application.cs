// Stand-in for the CAD host's application object (Autodesk.AutoCAD.ApplicationServices.Application): the same members as Core.Application.
namespace Autodesk.AutoCAD.ApplicationServices
{
    public sealed class Application : Core.Application
    {
        private Application()
        {
        }
    }
}
