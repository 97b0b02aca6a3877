// Stand-in for the product's plant application instance (Autodesk.ZenlaTro.PlantInstance): the current plant project of the session.
using System;

namespace Autodesk.ZenlaTro.PlantInstance
{
    /// <summary>
    /// The host (or a test) sets CurrentProject when it opens a plant project.
    /// The project types live in the project-manager library, which references this one, so
    /// they are handled as dynamic here: callers assign the values straight to PlantProject and
    /// Project variables.
    /// </summary>
    public static class PlantApplication
    {
        private static object s_currentProject;

        public static dynamic CurrentProject
        {
            get { return s_currentProject; }
            set { s_currentProject = value; }
        }

        /// <summary>
        /// The part of the current project with this name ("PnId", "Ortho", "Misc", ...), the
        /// name compared ignoring case; null when there is no current project or no such part.
        /// </summary>
        public static dynamic ProjectPart(string partName)
        {
            dynamic project = s_currentProject;
            if (project == null || string.IsNullOrEmpty(partName))
            {
                return null;
            }
            foreach (dynamic part in project.ProjectParts)
            {
                if (part == null)
                {
                    continue;
                }
                string name = project.ProjectPartName(part);
                if (string.Equals(name, partName, StringComparison.OrdinalIgnoreCase))
                {
                    return part;
                }
            }
            return null;
        }
    }
}
