// Stand-in for the product's shape browser (Autodesk.ZenlaTro.PnP3dShapeBrowser): the data contexts of the group tree and
// the shape list. The shapes are the parametric scripts of the content folder; the list filters them like a DataView
// (GroupFilter and TextFilter, e.g. "(Group LIKE '*Valve*')", on the columns ScriptName, Group and FirstPortEndtypes).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using Autodesk.ZenlaTro.PnP3dContentMgd;

namespace Autodesk.ZenlaTro.PnP3dShapeBrowser
{
    public delegate string GroupDisplayNameDelegate(string groupName);

    /// <summary>A shape of the list: a parametric script and the adapter that reads it.</summary>
    public class ShapeDataContext
    {
        public ShapeDataContext(PnP3dACPAdapter adapter, PnP3dACPScript script, string group, string firstPortEndtypes)
        {
            ACPAdapter = adapter;
            Script = script;
            Group = group;
            FirstPortEndtypes = firstPortEndtypes;
        }

        public PnP3dACPAdapter ACPAdapter { get; private set; }
        public PnP3dACPScript Script { get; private set; }
        public string Group { get; private set; }
        public string FirstPortEndtypes { get; private set; }

        public string ScriptName
        {
            get { return Script.ScriptName; }
        }

        public override string ToString()
        {
            return ScriptName;
        }
    }

    /// <summary>The group tree's data: its groups and the selected one.</summary>
    public class GroupBrowserDataContext : INotifyPropertyChanged
    {
        private object m_selectedGroup;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<string> Groups { get; } = new ObservableCollection<string>();

        public object SelectedGroup
        {
            get { return m_selectedGroup; }
            set
            {
                m_selectedGroup = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedGroup"));
            }
        }
    }

    /// <summary>The groups of the content's shapes under a root group, shown by the given display names.</summary>
    public class RepositoryGroupBrowserDataContext : GroupBrowserDataContext
    {
        public RepositoryGroupBrowserDataContext(string rootGroup, GroupDisplayNameDelegate displayName)
        {
            RootGroup = rootGroup;
            DisplayName = displayName;
            SortedSet<string> groups = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string script in PnP3dACPAdapter.getScriptNames())
            {
                if (PnP3dACPAdapter.ReadShapeInfo(script).TryGetValue("Group", out string group) && group.Length > 0)
                    groups.Add(group);
            }
            foreach (string group in groups)
                Groups.Add(group);
        }

        public string RootGroup { get; private set; }
        public GroupDisplayNameDelegate DisplayName { get; private set; }
    }

    /// <summary>The shape list's data: the shapes that pass both filters, and the selected one.</summary>
    public class ShapeBrowserDataContext : INotifyPropertyChanged
    {
        private readonly DataTable m_table = new DataTable("Shapes");
        private readonly List<ShapeDataContext> m_all = new List<ShapeDataContext>();
        private string m_groupFilter;
        private string m_textFilter;

        public event PropertyChangedEventHandler PropertyChanged;

        public ShapeBrowserDataContext()
        {
            m_table.Columns.Add("ScriptName", typeof(string));
            m_table.Columns.Add("Group", typeof(string));
            m_table.Columns.Add("FirstPortEndtypes", typeof(string));
            PnP3dACPAdapter adapter = new PnP3dACPAdapter();
            foreach (string name in PnP3dACPAdapter.getScriptNames())
            {
                PnP3dACPScript script = adapter.getMetaData(name);
                Dictionary<string, string> info = PnP3dACPAdapter.ReadShapeInfo(name);
                info.TryGetValue("Group", out string group);
                info.TryGetValue("FirstPortEndtypes", out string endTypes);
                m_all.Add(new ShapeDataContext(adapter, script, group ?? string.Empty, endTypes ?? string.Empty));
                m_table.Rows.Add(name, group ?? string.Empty, endTypes ?? string.Empty);
            }
            Refilter();
        }

        public int ImageSize { get; set; }

        public ObservableCollection<ShapeDataContext> Shapes { get; } = new ObservableCollection<ShapeDataContext>();

        public object SelectedShape { get; set; }

        public string GroupFilter
        {
            get { return m_groupFilter; }
            set { m_groupFilter = value; Refilter(); }
        }

        public string TextFilter
        {
            get { return m_textFilter; }
            set { m_textFilter = value; Refilter(); }
        }

        private void Refilter()
        {
            List<string> parts = new List<string>();
            if (!string.IsNullOrEmpty(m_groupFilter))
                parts.Add(m_groupFilter);
            if (!string.IsNullOrEmpty(m_textFilter))
                parts.Add(m_textFilter);
            Shapes.Clear();
            foreach (DataRow row in m_table.Select(string.Join(" AND ", parts)))
                Shapes.Add(m_all[m_table.Rows.IndexOf(row)]);
            if (SelectedShape != null && !Shapes.Contains(SelectedShape as ShapeDataContext))
                SelectedShape = null;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Shapes"));
        }
    }
}
