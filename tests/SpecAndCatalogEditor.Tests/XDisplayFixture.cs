using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SpecAndCatalogEditor.Tests
{
    /// <summary>
    /// Windows Forms under Mono needs an X display: when DISPLAY is not set, a virtual one (Xvfb) is started for the
    /// tests and stopped after them.
    /// </summary>
    public sealed class XDisplayFixture : IDisposable
    {
        private readonly Process m_xvfb;

        public XDisplayFixture()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")) || !File.Exists("/usr/bin/Xvfb"))
                return;
            string display = ":" + (90 + Process.GetCurrentProcess().Id % 100);
            m_xvfb = Process.Start(new ProcessStartInfo("/usr/bin/Xvfb", display + " -nolisten tcp") { UseShellExecute = false });
            for (int i = 0; i < 50 && !File.Exists("/tmp/.X11-unix/X" + display.Substring(1)); i++)
                Thread.Sleep(100);
            Environment.SetEnvironmentVariable("DISPLAY", display);
        }

        public void Dispose()
        {
            if (m_xvfb != null && !m_xvfb.HasExited)
                m_xvfb.Kill();
        }
    }
}

namespace SpecAndCatalogEditor.Tests
{
    /// <summary>The tests that use Windows Forms share one display.</summary>
    [Xunit.CollectionDefinition("X display")]
    public class XDisplayCollection : Xunit.ICollectionFixture<XDisplayFixture>
    {
    }
}
