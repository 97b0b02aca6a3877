using System;
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.ProjectManager.SymbolPicklists
{
    /// <summary>
    /// A pick list whose values select a graphical style. Each value maps to a style (object)
    /// name through a case of the switch rule named like the list, made by
    /// Project.AddSymbolSelectPicklist; the second argument of Add is that style name. The
    /// database row keeps the value with an empty description.
    /// </summary>
    public class PnPSymbolPicklist : PnPPicklist
    {
        private Dictionary<string, string> m_objectNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public PnPSymbolPicklist(Project prj, string type, string name, string displayName, bool readOnly, int rowId)
            : base(prj, type, name, displayName, readOnly, rowId)
        {
        }

        /// <summary>
        /// The style name the value selects, or an empty string.
        /// </summary>
        public string GetObjectName(string value)
        {
            string objectName;
            return m_objectNames.TryGetValue(value, out objectName) ? objectName : string.Empty;
        }

        public override PnPPicklistItem Add(string value, string objectName, bool bLocalOnly)
        {
            if (bLocalOnly)
            {
                m_objectNames[value] = objectName;
                return base.Add(value, objectName, true);
            }

            CheckWritable();
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException("A pick list value cannot be empty.");
            if (Contains(value))
                throw new ArgumentException(string.Format("The value '{0}' is already in the pick list '{1}'.", value, Name));
            PnPSwitch styleSwitch = FindStyleSwitch();
            if (styleSwitch == null)
                throw new InvalidOperationException(string.Format("The symbol pick list '{0}' has no style rule.", Name));
            int rowId = Project.AddPickListValue(Name, value, string.Empty);
            if (rowId < 0)
                throw new InvalidOperationException(string.Format("The value '{0}' could not be added to the pick list '{1}'.", value, Name));
            if (styleSwitch.HasCase(value))
                styleSwitch.RemoveCase(value);
            styleSwitch.AddCase(new PnPCase(value, new PnPAssignment(
                new PnPObjectProperty(PnPObjectProperty.Styles, PnPObjectProperty.GraphicalStyle), new PnPLiteral(objectName))));
            PnPPicklistItem item = Add(value, objectName, true);
            item.RowId = rowId;
            return item;
        }

        public override bool Remove(string value)
        {
            PnPPicklistItem item = this[value];
            if (item == null || !base.Remove(value))
                return false;
            // The case is keyed by the stored value text.
            PnPSwitch styleSwitch = FindStyleSwitch();
            if (styleSwitch != null && styleSwitch.HasCase(item.Value))
                styleSwitch.RemoveCase(item.Value);
            m_objectNames.Remove(item.Value);
            return true;
        }

        private PnPSwitch FindStyleSwitch()
        {
            if (!Project.Rules.Contains(Name))
                return null;
            PnPClassRule rule = Project.Rules[Name] as PnPClassRule;
            return rule == null ? null : rule.Operator as PnPSwitch;
        }
    }
}
