using System.Collections.ObjectModel;
using System.ComponentModel;
using Autodesk.ZenlaTro.Common;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// A class map as the mapping editors edit it: a copy of the map's name, native class and property pairs, written
    /// back to the map by ClassMappingDataContext.UpdateDataContext.
    /// </summary>
    public class PnPClassMapWrapper
    {
        private PnPPropertyPairCollection m_pairs = new PnPPropertyPairCollection();

        public PnPClassMapWrapper()
        {
            Name = string.Empty;
            NativeClassName = string.Empty;
        }

        public PnPClassMapWrapper(PnPClassMap classMap)
        {
            Name = classMap.Name;
            NativeClassName = classMap.NativeClassName;
            foreach (PnPPropertyPair pair in classMap.PropertyPairCollection)
            {
                m_pairs.Add(Copy(pair));
            }
        }

        public string Name { get; set; }
        public string NativeClassName { get; set; }

        public PnPPropertyPairCollection PropertyPairCollection
        {
            get { return m_pairs; }
        }

        internal static PnPPropertyPair Copy(PnPPropertyPair pair)
        {
            PnPPropertyPair copy = new PnPPropertyPair();
            copy.Name = pair.Name;
            copy.ExternalPropertyName = pair.ExternalPropertyName;
            copy.SyncExtProperty = pair.SyncExtProperty;
            return copy;
        }
    }

    /// <summary>
    /// The data context of a mapping editor: the map's class maps in order and the selected one. Edits stay in the
    /// wrappers until UpdateDataContext writes them into the map.
    /// </summary>
    public class ClassMappingDataContext : INotifyPropertyChanged
    {
        private PnPMap m_baseMap;
        private ObservableCollection<PnPClassMapWrapper> m_classMaps = new ObservableCollection<PnPClassMapWrapper>();
        private PnPClassMapWrapper m_selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public ClassMappingDataContext(PnPMap baseMap)
        {
            m_baseMap = baseMap;
            foreach (PnPClassMap classMap in baseMap.ClassMaps)
            {
                m_classMaps.Add(new PnPClassMapWrapper(classMap));
            }
        }

        public ObservableCollection<PnPClassMapWrapper> ClassMaps
        {
            get { return m_classMaps; }
        }

        public PnPClassMapWrapper SelectedClassMap
        {
            get { return m_selected; }
            set
            {
                m_selected = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedClassMap"));
                }
            }
        }

        /// <summary>Names are compared without case.</summary>
        public bool IsClassNameUnique(string name)
        {
            return Find(name) == null;
        }

        public void AddClassMap(PnPClassMapWrapper classMap)
        {
            m_classMaps.Add(classMap);
        }

        public void RemoveClassMap(PnPClassMapWrapper classMap)
        {
            m_classMaps.Remove(classMap);
        }

        public void MoveUp()
        {
            int index = m_classMaps.IndexOf(m_selected);
            if (index > 0)
            {
                m_classMaps.Move(index, index - 1);
            }
        }

        public void MoveDown()
        {
            int index = m_classMaps.IndexOf(m_selected);
            if (index >= 0 && index < m_classMaps.Count - 1)
            {
                m_classMaps.Move(index, index + 1);
            }
        }

        /// <summary>The destination map gets copies of the source map's native class and pairs.</summary>
        public void CopyDetailsOver(string sourceName, string destName)
        {
            PnPClassMapWrapper source = Find(sourceName);
            PnPClassMapWrapper dest = Find(destName);
            if (source == null || dest == null || source == dest)
            {
                return;
            }
            dest.NativeClassName = source.NativeClassName;
            dest.PropertyPairCollection.Clear();
            foreach (PnPPropertyPair pair in source.PropertyPairCollection)
            {
                dest.PropertyPairCollection.Add(PnPClassMapWrapper.Copy(pair));
            }
        }

        /// <summary>Writes the class maps, in their order here, into the map.</summary>
        public void UpdateDataContext()
        {
            m_baseMap.ClassMaps.Clear();
            foreach (PnPClassMapWrapper wrapper in m_classMaps)
            {
                PnPClassMap classMap = new PnPClassMap();
                classMap.Name = wrapper.Name;
                classMap.NativeClassName = wrapper.NativeClassName;
                foreach (PnPPropertyPair pair in wrapper.PropertyPairCollection)
                {
                    classMap.PropertyPairCollection.Add(PnPClassMapWrapper.Copy(pair));
                }
                m_baseMap.ClassMaps.Add(classMap);
            }
        }

        private PnPClassMapWrapper Find(string name)
        {
            foreach (PnPClassMapWrapper wrapper in m_classMaps)
            {
                if (string.Compare(wrapper.Name, name, true) == 0)
                {
                    return wrapper;
                }
            }
            return null;
        }
    }
}
