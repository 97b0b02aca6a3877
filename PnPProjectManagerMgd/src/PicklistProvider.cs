/*
 * Factories for pick lists. A provider is bound to one Project when it is built and passes that
 * project, together with the caller's type, names, read-only flag and row id, to each pick list it
 * creates. The regular provider makes PnPPicklist objects and the symbol provider makes
 * PnPSymbolPicklist objects.
 */
using Autodesk.ZenlaTro.ProjectManager.SymbolPicklists;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// Makes the pick list objects of one pick list type; registered per type with the project's
    /// PnPPicklistProvidersManager.
    /// </summary>
    public abstract class PicklistProvider
    {
        private Project m_project;

        protected PicklistProvider(Project prj)
        {
            m_project = prj;
        }

        protected Project Project
        {
            get { return m_project; }
        }

        /// <summary>
        /// Implementations build a new object on each call and forward the arguments unchanged.
        /// </summary>
        public abstract PnPPicklist CreateInstance(string type, string name, string displayName, bool readOnly, int rowId);
    }

    public class RegularPicklistProvider : PicklistProvider
    {
        public RegularPicklistProvider(Project prj)
            : base(prj)
        {
        }

        public override PnPPicklist CreateInstance(string type, string name, string displayName, bool readOnly, int rowId)
        {
            return new PnPPicklist(Project, type, name, displayName, readOnly, rowId);
        }
    }

    public class SymbolPicklistProvider : PicklistProvider
    {
        public SymbolPicklistProvider(Project prj)
            : base(prj)
        {
        }

        public override PnPPicklist CreateInstance(string type, string name, string displayName, bool readOnly, int rowId)
        {
            // The symbol list is returned through the base type, so callers always receive a
            // PnPPicklist.
            return new PnPSymbolPicklist(Project, type, name, displayName, readOnly, rowId);
        }
    }
}
