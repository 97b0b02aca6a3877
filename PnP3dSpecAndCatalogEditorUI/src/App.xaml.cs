/*
 * Prepares the process before any window opens. It installs the assembly resolve handler, reads
 * the product, language and file names from the command line, and sets the thread and resource
 * cultures from the installed UI language. It then loads the end-condition configuration. The file
 * names are kept in Properties["FileNames"] for later use. base.OnStartup, and with it every
 * Startup handler, runs only when TimeBomb.CHECK_TIME_BOMB returns true. On exit,
 * RuntimeSystem.Terminate runs before base.OnExit.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.P3dSpecAndCatalogEditorMgd;
using System.Windows.Controls;
using Autodesk.ZenlaTro.PartsRepository;
using System.Collections.Specialized;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using Autodesk.ZenlaTro.PnPAcExeBrandRes;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            // The resolve handler is installed first so it is in place before ContinueStartup
            // first reaches the library types. UpdateEnvironmentVariable runs both before and
            // after startup.
            PnPAssemblyLoader.AddAssemblyResolveHandler();
            PnPAssemblyLoader.UpdateEnvironmentVariable();
            ContinueStartup(e);
            PnPAssemblyLoader.UpdateEnvironmentVariable();
        }

        private void ContinueStartup(System.Windows.StartupEventArgs e)
        {
            string product = null;
            string language = null;
            StringCollection fileNames = null;
            // The product and language are passed on unchecked, so null values reach Helper and
            // InitProductParams unchanged.
            HelperUtils.ProcessCommandLineArguments(e.Args, out product, out language, out fileNames);
            Helper.CurrentProduct = product;
            Helper.CurrentLang = language;
            try
            {
                P3dSpecAndCatalogEditorUtils.InitProductParams(product, language);
            }
            catch
            {
                //if no params are initialized, use the default exe name for the help
            }
            this.Properties["FileNames"] = fileNames;
            
            // This must come before the number culture is captured and before the fallback config
            // path is built, because both read the thread culture that UpdateLanguage sets.
            UpdateLanguage();

            GlobalizationService.NumberDisplayCultrulInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            
            try
            {
                // The roaming Support folder is tried first. Otherwise the path is built from the
                // base directory and the culture name, so "de-DE" gives
                // UserDataCache\de-DE\Support\EndCodesConfig.xml under the base directory. If
                // either load fails, the empty catch leaves the end conditions unloaded without
                // reporting it.
                string fileName = Path.Combine(Path.Combine(P3dSpecAndCatalogEditorUtils.GetRoamingRootFolderPath(), "Support"), "EndCodesConfig.xml");

                if (File.Exists(fileName))
                {
                    P3dEndConditionsUtils.LoadAndSetInstance(fileName);
                }
                else
                {
                    string rootFolder = AppDomain.CurrentDomain.BaseDirectory;
                    string cultureName = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                    fileName = rootFolder + @"\UserDataCache\" + cultureName + @"\Support\EndCodesConfig.xml";
                    P3dEndConditionsUtils.LoadAndSetInstance(fileName);
                }
            }
            catch
            {
            }

            // An expired time bomb returns early and skips base.OnStartup, so Startup event
            // handlers do not run.
            if(!TimeBomb.CHECK_TIME_BOMB())
                return;

            base.OnStartup(e);
        }

        /// <summary>
        /// Terminates the runtime before the base exit logic runs.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            RuntimeSystem.Terminate();
            base.OnExit(e);
        }

        /// <summary>
        /// An empty or null culture name changes nothing. Otherwise the UI culture, the formatting
        /// culture and the resource lookup culture are switched together, so they never disagree. A
        /// string that is not a valid culture name makes the CultureInfo constructor throw here,
        /// and nothing in this class catches it.
        /// </summary>
        private void UpdateLanguage()
        {
            string curCulture = GetCurrentCulture();
            if (!String.IsNullOrEmpty(curCulture))
            {
                var ci = new CultureInfo(curCulture);
                Thread.CurrentThread.CurrentUICulture = ci;
                Thread.CurrentThread.CurrentCulture = ci;
                Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties.Resources.Culture = ci;
            }
        }

        /// <summary>
        /// There are three sources in order: the HKLM InstalledUILanguages value, the OS installed
        /// UI culture, then "en-US". Only null moves on to the next source, so an empty registry
        /// string is returned as it is and UpdateLanguage then leaves the culture unchanged.
        /// </summary>
        private string GetCurrentCulture()
        {
            // Get the installed language from registry
            string installedUILang = null;
            try
            {
                installedUILang = RegUtils.GetHKLMAcadRegKeyValueString("InstalledUILanguages", "");
            }
            catch (System.Exception ex)
            {
                Trace.TraceError(String.Format("Failed retrieving InstalledUILanguages: {0}", ex.ToString()));
            }

            // If step 1 failed, try another source...
            if (installedUILang == null)
            {
                try 
                {
                    installedUILang = System.Globalization.CultureInfo.InstalledUICulture.Name;
                }
                catch (System.Exception ex)
                {
                    Trace.TraceError(String.Format("Failed InstalledUICulture.Name: {0}", ex.ToString()));
                }
            }

            // Step 3, failing back to assume en-US
            if (installedUILang == null)
            {
                installedUILang = "en-US";
                Trace.TraceWarning(String.Format("Silently switching to language: {0}", installedUILang));
            }

            return installedUILang;
        }

    }
}
