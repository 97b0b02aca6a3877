// Stand-in for the CAD host's editor (Autodesk.AutoCAD.EditorInput.Editor): a document's command line, here the console.
using System;

namespace Autodesk.AutoCAD.EditorInput
{
    public sealed class Editor
    {
        internal Editor()
        {
        }

        public void WriteMessage(string message)
        {
            Console.Out.Write(message);
        }

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Out.Write(string.Format(message, parameter));
        }
    }
}
