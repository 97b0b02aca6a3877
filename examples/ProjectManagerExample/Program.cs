/*
 * Runs a plant project's whole life from the command line. It checks the arguments and registers
 * the Misc part factory. It then either builds a new project from a template or loads an existing
 * one; Create loads the template, gives each template part a drawing folder and a cache link, and
 * closes the template again. The project is made current, printed part by part and saved. A
 * finally block then closes it and clears the current project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.ProjectManager;

namespace ProjectManagerExample
{
    /// <summary>
    /// Does the CAD host's part for the project-manager library: registers the part factory of the
    /// library's own Misc part, creates a plant project from a template or opens one, makes it the
    /// current project, prints what it holds, saves and closes it.
    ///   ProjectManagerExample create TEMPLATE_PROJECT_XML NEW_FOLDER NAME [DESCRIPTION]
    ///   ProjectManagerExample open PROJECT_XML
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // Exit code 2 covers three cases: fewer than two arguments, a create without NAME (for
            // example "create t.xml dir", which is three arguments), and any verb other than
            // create or open.
            if (args.Length < 2 || (args[0] == "create" && args.Length < 4) || (args[0] != "create" && args[0] != "open"))
            {
                Console.Error.WriteLine("usage: ProjectManagerExample create TEMPLATE_PROJECT_XML NEW_FOLDER NAME [DESCRIPTION]");
                Console.Error.WriteLine("       ProjectManagerExample open PROJECT_XML");
                return 2;
            }
            // The factory is registered before either branch, so creating and loading both run
            // with it in place.
            PnPProjectPartFactoryRegistry.Register(MiscProject.PartName, new MiscProjectFactory());

            PlantProject project;
            if (args[0] == "create")
            {
                // Paths are made absolute against the working folder, and DESCRIPTION is an empty
                // string when exactly four arguments are given.
                project = Create(Path.GetFullPath(args[1]), Path.GetFullPath(args[2]), args[3], args.Length > 4 ? args[4] : string.Empty);
            }
            else
            {
                project = PlantProject.LoadProject(Path.GetFullPath(args[1]));
            }
            PlantApplication.CurrentProject = project;
            // Close and the clearing of the current project run even when Print or Save throws. If
            // Create or LoadProject throws, there is no project yet and the method never gets
            // here.
            try
            {
                Print(project);
                project.Save();
            }
            finally
            {
                project.Close();
                PlantApplication.CurrentProject = null;
            }
            return 0;
        }

        /// <summary>
        /// A new project from a template project: each part starts from the template part's cache.
        /// </summary>
        static PlantProject Create(string templateXml, string folder, string name, string description)
        {
            PlantProject template = PlantProject.LoadProject(templateXml);
            // The template stays open until CreateProject has returned, because the finally block
            // runs only after the return value has been computed.
            try
            {
                Dictionary<string, string> dwgDirs = new Dictionary<string, string>();
                Dictionary<string, PnPDatabaseLink> caches = new Dictionary<string, PnPDatabaseLink>();
                foreach (Project part in template.ProjectParts)
                {
                    string partName = template.ProjectPartName(part);
                    // A part named P gets the folder "P DWG" inside the new project folder. Keys
                    // are part names, so a repeated name would keep only its last entry.
                    dwgDirs[partName] = Path.Combine(folder, partName + " DWG");
                    // The new part's cache starts from the template part's cache file.
                    caches[partName] = new PnPDatabaseLink(part.DataCacheFile);
                }
                // CreateDirectory also makes any missing parent folders and does nothing when the
                // folder already exists.
                Directory.CreateDirectory(folder);
                return PlantProject.CreateProject(name, description, folder, dwgDirs, caches, template);
            }
            finally
            {
                template.Close();
            }
        }

        static void Print(PlantProject project)
        {
            Console.WriteLine("Project {0} - {1} (version {2})", project.Name, project.Description, project.Version);
            Console.WriteLine("  file: {0}", project.FileName);
            foreach (Project part in project.ProjectParts)
            {
                Console.WriteLine("Part {0}: {1}", project.ProjectPartName(part), part.ProjectXmlFile);
                // Project properties are printed with their values, while the drawing properties
                // below are printed by name only.
                foreach (ProjectCategory cat in part.GetProjectCategoryMetadata())
                {
                    Console.WriteLine("  project category {0}", cat.Name);
                    foreach (ProjectProperty prop in part.GetProjectPropertyMetadata(cat.Name))
                        Console.WriteLine("    {0} = {1}", prop.Name, part.GetProjectPropertyValue(prop));
                }
                foreach (DrawingCategory cat in part.GetDrawingCategoryMetadata())
                {
                    Console.WriteLine("  drawing category {0}", cat.Name);
                    foreach (DrawingProperty prop in part.GetDrawingPropertyMetadata(cat.Name))
                        Console.WriteLine("    {0}", prop.Name);
                }
                foreach (PnPProjectDrawing dwg in part.GetPnPDrawingFiles())
                    Console.WriteLine("  drawing {0}", dwg.AbsoluteFileName);
                foreach (string format in part.GetTagFormats(PnPDatabase.PnPBase, true))
                    Console.WriteLine("  tag format {0}", format);
                foreach (PnPPicklist list in part.Picklists)
                {
                    Console.Write("  picklist {0}:", list.Name);
                    foreach (PnPPicklistItem item in list)
                        Console.Write(" {0}", item.Value);
                    Console.WriteLine();
                }
                foreach (KeyValuePair<string, string> var in part.GetProjectVariables("%"))
                    Console.WriteLine("  variable {0} = {1}", var.Key, var.Value);
            }
        }
    }
}
