// Stand-in for the CAD host's drawing file format (Autodesk.AutoCAD.DatabaseServices): a drawing file is any file, plus a data trailer.
using System;
using System.IO;
using System.Text;

namespace Autodesk.AutoCAD.DatabaseServices
{
    // A saved drawing is the bytes of the file it was read from (empty for a new drawing), followed
    // by a trailer that holds the database's own data (fingerprint and objects) as base64 XML. A file
    // without a trailer is read as a drawing with no data of its own yet.
    internal static class DrawingFile
    {
        private static readonly byte[] s_startMarker = Encoding.ASCII.GetBytes("\n#CADHOST-DRAWING-DATA#");
        private static readonly byte[] s_endMarker = Encoding.ASCII.GetBytes("#CADHOST-DRAWING-END#\n");

        // data is null when the file has no trailer; base64 has no '#', so the last start marker is the trailer's.
        internal static void Split(byte[] file, out byte[] content, out string data)
        {
            content = file;
            data = null;
            if (!EndsWith(file, s_endMarker))
            {
                return;
            }
            int start = LastIndexOf(file, s_startMarker, file.Length - s_endMarker.Length);
            if (start < 0)
            {
                return;
            }
            int dataStart = start + s_startMarker.Length;
            string base64 = Encoding.ASCII.GetString(file, dataStart, file.Length - s_endMarker.Length - dataStart);
            content = new byte[start];
            Buffer.BlockCopy(file, 0, content, 0, start);
            try
            {
                data = Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            }
            catch (FormatException)
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.DwgNeedsRecovery,
                    "The drawing data of the file is damaged.");
            }
        }

        internal static byte[] Join(byte[] content, string data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(content, 0, content.Length);
                ms.Write(s_startMarker, 0, s_startMarker.Length);
                byte[] base64 = Encoding.ASCII.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(data)));
                ms.Write(base64, 0, base64.Length);
                ms.Write(s_endMarker, 0, s_endMarker.Length);
                return ms.ToArray();
            }
        }

        private static bool EndsWith(byte[] bytes, byte[] tail)
        {
            if (bytes.Length < tail.Length)
            {
                return false;
            }
            for (int i = 0; i < tail.Length; i++)
            {
                if (bytes[bytes.Length - tail.Length + i] != tail[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static int LastIndexOf(byte[] bytes, byte[] pattern, int end)
        {
            for (int i = end - pattern.Length; i >= 0; i--)
            {
                int j = 0;
                while (j < pattern.Length && bytes[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
