/*
 * Records links between ports of one part as unordered pairs. PortLinkElement names a port and
 * gives its position in its part's port list. PortLinkPair holds two elements and answers lookups
 * by name, ignoring case, or by index, in either order. PortLinkPairCollection keeps pairs in
 * insertion order in a list, skips a new pair whose two names already form a stored pair, and
 * answers every query with a linear scan from the first pair.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    using System.Collections.Generic;

    class PortLinkElement
    {
        /// <summary>
        /// The index is the position of the first port in the owning part's list whose name matches
        /// exactly, including case; for ports S1, S2, S3 and port S2 the index is 1. With a null
        /// port, PortName stays null and PortIndex stays 0. If no name matches, PortIndex also
        /// stays 0, so index 0 can't tell "first port" apart from "not found".
        /// </summary>
        public PortLinkElement(Autodesk.ZenlaTro.PartsRepository.Port port)
        {
            if (port != null)
            {
                this.PortName = port.Name;
                for (int i = 0; i < port.Part.Ports.Count; i++)
                {
                    if (port.Part.Ports[i].Name == port.Name)
                    {
                        this.PortIndex = i;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the name and index as given; it doesn't check them against any part.
        /// </summary>
        public PortLinkElement(string portName, int portIndex)
        {
            this.PortName = portName;
            this.PortIndex = portIndex;
        }
        public string PortName { get; set; }
        public int PortIndex { get; set; }
    }

    class PortLinkPair
    {
        private PortLinkElement m_element1;
        public PortLinkElement Element1
        {
            get { return m_element1; }
        }
        private PortLinkElement m_element2;
        public PortLinkElement Element2
        {
            get { return m_element2; }
        }
        public PortLinkPair(PortLinkElement element1, PortLinkElement element2)
        {            
            m_element1 = element1;
            m_element2 = element2;
        }

        /// <summary>
        /// True when either element's name equals portName, ignoring case.
        /// </summary>
        public bool Contains(string portName)
        {
            bool contains = false;
            contains = Contains(this.m_element1, portName);
            if (contains)
            {
                return contains;
            }

            return Contains(this.m_element2, portName);
        }

        /// <summary>
        /// True when either element's index equals portIndex.
        /// </summary>
        public bool Contains(int portIndex)
        {
            bool contains = false;
            contains = Contains(this.m_element1, portIndex);
            if (contains)
            {
                return contains;
            }

            return Contains(this.m_element2, portIndex);
        }

        /// <summary>
        /// The order of the two names doesn't matter: a pair built from S1 and S2 matches both
        /// ("s2", "S1") and ("S1", "s2").
        /// </summary>
        public bool Contains(string portName1, string portName2)
        {
            bool contains = false;
            if (string.Compare(this.m_element1.PortName, portName1, true) == 0 && string.Compare(this.m_element2.PortName, portName2, true) == 0)
            {
                contains = true;
            }
            else if (string.Compare(this.m_element2.PortName, portName1, true) == 0 && string.Compare(this.m_element1.PortName, portName2, true) == 0)
            {
                contains = true;
            }

            return contains;
        }

        /// <summary>
        /// Order-independent in the same way as the name overload, comparing indexes exactly.
        /// </summary>
        public bool Contains(int portIndex1, int portIndex2)
        {
            bool contains = false;
            if (this.m_element1.PortIndex == portIndex1 && this.m_element2.PortIndex == portIndex2)
            {
                contains = true;
            }
            else if (this.m_element2.PortIndex == portIndex1 && this.m_element1.PortIndex == portIndex2)
            {
                contains = true;
            }

            return contains;
        }
        private bool Contains(PortLinkElement element, int portIndex)
        {
            if (element.PortIndex == portIndex)
            {
                return true;
            }

            return false;
        }

        private bool Contains(PortLinkElement element, string portName)
        {
            if (string.Compare(element.PortName, portName, true) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the element opposite the one named. Element1 is tested first, so if both
        /// elements share the name, element2 is returned. Returns null when neither element
        /// matches.
        /// </summary>
        public PortLinkElement AnotherElement(string portName)
        {
            if (string.Compare(this.m_element1.PortName, portName, true) == 0)
            {
                return this.m_element2;
            }
            else if (string.Compare(this.m_element2.PortName, portName, true) == 0)
            {
                return this.m_element1;
            }

            return null;
        }

        /// <summary>
        /// Same as the name overload, keyed by index; null when neither index matches.
        /// </summary>
        public PortLinkElement AnotherElement(int portIndex)
        {
            if (this.m_element1.PortIndex == portIndex)
            {
                return this.m_element2;
            }
            else if (this.m_element2.PortIndex == portIndex)
            {
                return this.m_element1;
            }

            return null;
        }

        /// <summary>
        /// portIndex: the second-dimension key.
        /// </summary>
        public PortLinkElement this[int portIndex]
        {
            // Returns the element whose index matches, checking element1 first; null when neither
            // does.
            get
            {
                if (this.m_element1.PortIndex == portIndex)
                {
                    return this.m_element1;
                }
                else if (this.m_element2.PortIndex == portIndex)
                {
                    return this.m_element2;
                }

                return null;
            }
        }

        /// <summary>
        /// portName: the second-dimension key.
        /// </summary>
        public PortLinkElement this[string portName]
        {
            // Returns the element whose name matches, ignoring case, checking element1 first; null
            // when neither does.
            get
            {
                if (string.Compare(this.m_element1.PortName, portName, true) == 0)
                {
                    return this.m_element1;
                }
                else if (string.Compare(this.m_element2.PortName, portName, true) == 0)
                {
                    return this.m_element2;
                }

                return null;
            }
        }
    }

    class PortLinkPairCollection
    {
        /// <summary>
        /// Holds pairs in the order they were added; every lookup scans this list from the start.
        /// </summary>
        List<PortLinkPair> m_collection = new List<PortLinkPair>();
        /// <summary>
        /// Duplicates are found by names only, in either order and ignoring case; indexes aren't
        /// compared. So (S1,S2) after (s2,S1) is dropped even if its indexes differ.
        /// </summary>
        public void Add(PortLinkPair pair)
        {
            if (!this.Contains(pair.Element1.PortName, pair.Element2.PortName))
            {
                this.m_collection.Add(pair);
            }
        }

        /// <summary>
        /// Both ports must be non-null, because their names are read before the elements are built.
        /// Each element's index is then taken from that port's own part.
        /// </summary>
        public void Add(Autodesk.ZenlaTro.PartsRepository.Port port1, Autodesk.ZenlaTro.PartsRepository.Port port2)
        {
            if (!this.Contains(port1.Name, port2.Name))
            {
                PortLinkElement element1 = new PortLinkElement(port1);
                PortLinkElement element2 = new PortLinkElement(port2);
                PortLinkPair pair = new PortLinkPair(element1, element2);
                this.m_collection.Add(pair);
            }
        }

        /// <summary>
        /// Removes by name, so a different instance with the same two names removes the stored
        /// pair.
        /// </summary>
        public void Remove(PortLinkPair pair)
        {
            this.Remove(pair.Element1.PortName, pair.Element2.PortName);
        }

        public void Remove(string portName1, string portName2)
        {
            PortLinkPair pair = this.GetPair(portName1, portName2);
            if (pair != null)
            {
                this.m_collection.Remove(pair);
            }
        }

        /// <summary>
        /// Removes the first pair whose two indexes match, in either order.
        /// </summary>
        public void Remove(int portIndex1, int portIndex2)
        {
            PortLinkPair pair = this.GetPair(portIndex1, portIndex2);
            if (pair != null)
            {
                this.m_collection.Remove(pair);
            }
        }

        public void Clear()
        {
            this.m_collection.Clear();
        }

        /// <summary>
        /// False on an empty collection; otherwise true once any pair holds the name.
        /// </summary>
        public bool Contains(string portName)
        {
            bool contains = false;
            foreach (PortLinkPair pair in this.m_collection)
            {
                contains = pair.Contains(portName);
                if (contains)
                {
                    break;
                }
            }

            return contains;
        }

        public bool Contains(int portIndex)
        {
            bool contains = false;
            foreach (PortLinkPair pair in this.m_collection)
            {
                contains = pair.Contains(portIndex);
                if (contains)
                {
                    break;
                }
            }

            return contains;
        }

        /// <summary>
        /// Uses the same order-free, case-insensitive match as Add, so it tells whether Add would
        /// skip a pair.
        /// </summary>
        public bool Contains(string portName1, string portName2)
        {
            bool contains = false;
            foreach (PortLinkPair pair in this.m_collection)
            {
                contains = pair.Contains(portName1, portName2);
                if (contains)
                {
                    break;
                }
            }

            return contains;
        }

        public bool Contains(int portIndex1, int portIndex2)
        {
            bool contains = false;
            foreach (PortLinkPair pair in this.m_collection)
            {
                contains = pair.Contains(portIndex1, portIndex2);
                if (contains)
                {
                    break;
                }
            }

            return contains;
        }

        /// <summary>
        /// Returns the live list. Adding to it directly skips the duplicate check in Add.
        /// </summary>
        public List<PortLinkPair> Pairs
        {
            get
            {
                return this.m_collection;
            }
        }

        /// <summary>
        /// Returns the earliest added pair that holds the port, or null.
        /// </summary>
        public PortLinkPair GetFirstPair(string portName)
        {
            foreach (PortLinkPair pair in this.m_collection)
            {
                if (pair.Contains(portName))
                {
                    return pair;
                }
            }

            return null;
        }

        public PortLinkPair GetFirstPair(int portIndex)
        {
            foreach (PortLinkPair pair in this.m_collection)
            {
                if (pair.Contains(portIndex))
                {
                    return pair;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first stored pair linking the two names in either order, or null.
        /// </summary>
        public PortLinkPair GetPair(string portName1, string portName2)
        {
            foreach (PortLinkPair pair in this.m_collection)
            {
                if (pair.Contains(portName1, portName2))
                {
                    return pair;
                }
            }

            return null;
        }

        public PortLinkPair GetPair(int portIndex1, int portIndex2)
        {
            foreach (PortLinkPair pair in this.m_collection)
            {
                if (pair.Contains(portIndex1, portIndex2))
                {
                    return pair;
                }
            }

            return null;
        }


        /// <summary>
        /// Collects the far end of each pair that holds the port, in insertion order. For pairs
        /// (S1,S2) and (S3,S1), "s1" yields [S2, S3]. A pair that links a port name to itself
        /// yields element2, the port itself.
        /// </summary>
        public List<PortLinkElement> GetLinkedElements(string portName)
        {
            List<PortLinkElement> results = new List<PortLinkElement>();

            foreach (PortLinkPair pair in this.m_collection)
            {
                if (pair.Contains(portName))
                {
                    results.Add(pair.AnotherElement(portName));
                }
            }

            return results;
        }

        public List<PortLinkElement> GetLinkedElements(int portIndex)
        {
            List<PortLinkElement> results = new List<PortLinkElement>();

            foreach (PortLinkPair pair in this.m_collection)
            {
                if (pair.Contains(portIndex))
                {
                    results.Add(pair.AnotherElement(portIndex));
                }
            }

            return results;
        }

        /// <summary>
        /// Returns the matching pairs themselves, in insertion order, instead of their far ends.
        /// </summary>
        public List<PortLinkPair> GetLinkedPairs(string portName)
        {
            List<PortLinkPair> results = new List<PortLinkPair>();

            foreach (PortLinkPair pair in this.m_collection)
            {
                if (pair.Contains(portName))
                {
                    results.Add(pair);
                }
            }

            return results;
        }

        public List<PortLinkPair> GetLinkedPairs(int portIndex)
        {
            List<PortLinkPair> results = new List<PortLinkPair>();

            foreach (PortLinkPair pair in this.m_collection)
            {
                if (pair.Contains(portIndex))
                {
                    results.Add(pair);
                }
            }

            return results;
        }
    }
}
