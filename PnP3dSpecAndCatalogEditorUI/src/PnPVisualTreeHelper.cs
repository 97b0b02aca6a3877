/*
 * Searches a WPF visual tree for FrameworkElements that a pluggable matcher accepts. A matcher
 * decides three things: whether an element matches, whether the first hit ends the search, and
 * whether only descendants are searched or the search also climbs through logical and templated
 * parents. SingleFindInTree drives either path and returns the first hit or null. FindDownInTree
 * recurses depth-first over visual children, and FindUpInTree searches down first, then moves to
 * the parent, passing the element just left as the one not to descend into again.
 */
using System;
using System.Collections.Generic;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public  class PnPVisualTreeHelper
    {
        public interface IFinderMatchVisualHelper
        {
            bool IsMatch(Visual item);
            /// <summary>
            /// Setters may ignore the value: both matchers here return fixed values, so the
            /// assignment in SingleFindInTree does not change them.
            /// </summary>
            bool StopAfterFirst { get; set; }
            bool IsOnlySearchChildren { get; set; }
        }

        /// <summary>
        /// Looks only below parent, since FinderMatchFocused restricts the search to children, and
        /// returns the first element whose IsFocused is true, or null.
        /// </summary>
        public static FrameworkElement FindFocusedElement(Visual parent)
        {
            return SingleFindInTree(parent, new FinderMatchFocused());
        }

        public class FinderMatchFocused : IFinderMatchVisualHelper
        {
            public bool IsMatch(Visual item)
            {
                bool match = false;

                if (item is FrameworkElement && (item as FrameworkElement).IsFocused)
                {
                    match = true;
                }
                return match;
            }

            public bool StopAfterFirst
            {
                get { return true; }
                set { }
            }

            public bool IsOnlySearchChildren
            {
                get { return true; }
                set { }
            }
        }

        public class FinderMatchTag : IFinderMatchVisualHelper
        {
            public bool IsMatch(Visual item)
            {
                bool match = false;

                if (item is FrameworkElement)
                {
                    object tag = (item as FrameworkElement).Tag;

                    if(tag == null)
                    {
                        return false;
                    }

                    PartPortProperty ppp = tag as PartPortProperty;

                    if(ppp == null)
                    {
                        return false;
                    }

                    // Matches only elements whose Tag is a PartPortProperty named as
                    // HelperUtils.WeightUnit or HelperUtils.LinearWeightUnit; any other Tag, or
                    // none, is no match.
                    if (ppp.Name.Equals(HelperUtils.WeightUnit) || ppp.Name.Equals(HelperUtils.LinearWeightUnit))
                    {
                        match = true;
                    }
                    
                    
                }
                return match;
            }

            /// <summary>
            /// Fixed at false with an ignored setter, so even SingleFindInTree walks the whole
            /// subtree and collects every match before returning the first.
            /// </summary>
            public bool StopAfterFirst
            {
                get { return false; }
                set { }
            }

            public bool IsOnlySearchChildren
            {
                get { return true; }
                set { }
            }
        }

        public static FrameworkElement SingleFindInTree(Visual parent, IFinderMatchVisualHelper helper)
        {
            // Takes effect only for matchers whose setter stores the value.
            helper.StopAfterFirst = true;
            List<FrameworkElement> m_FoundElements = null;

            if (helper.IsOnlySearchChildren)
            {
                m_FoundElements = new List<FrameworkElement>();
                FindDownInTree(m_FoundElements, parent, null, helper);
            }
            else
            {
                m_FoundElements = FindInTree(parent, helper);
            }

            FrameworkElement element = null;

            // An empty result gives null.
            if (m_FoundElements.Count > 0)
            {
                element = m_FoundElements[0];
            }
            return element;            
        }

        public static List<FrameworkElement> FindInTree(Visual parent, IFinderMatchVisualHelper helper)
        {
            List<FrameworkElement> m_FoundElements = new List<FrameworkElement>();
            FindUpInTree(m_FoundElements, parent, null, helper);
            return m_FoundElements;
        }

        /// <summary>
        /// Find controls below the parent that the helper matches.
        /// </summary>
        /// <param name="lst">Returned list of controls</param>
        /// <param name="parent">The parent control to start search</param>
        public static void FindDownInTree(List<FrameworkElement> lst, Visual parent, Visual ignore, IFinderMatchVisualHelper helper)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                // Checked both before and after matching, so a hit found in an earlier sibling's
                // subtree, or on this child, ends the loop without visiting more siblings.
                if(lst.Count > 0 && helper.StopAfterFirst)
                {
                    break;
                }

                Visual child = (Visual)VisualTreeHelper.GetChild(parent, i);

                // Applying the template first lets template-generated children appear in the
                // visual tree before the recursion counts them.
                if (child is FrameworkElement)
                {
                    (child as FrameworkElement).ApplyTemplate();
                }

                if (helper.IsMatch(child))
                {
                    lst.Add(child as FrameworkElement);
                }

                if (lst.Count > 0 && helper.StopAfterFirst)
                {
                    break;
                }

                
                // Skips the subtree of ignore, which FindUpInTree sets to the element it climbed
                // from, so that branch is not searched twice.
                if (child != ignore)
                {
                    FindDownInTree(lst, child, ignore, helper);
                }
            }
        }

        /// <summary>
        /// Find controls that the helper matches, below the parent and then up through its ancestors.
        /// </summary>
        /// <param name="lst">Returned list of controls</param>
        /// <param name="parent">The control to start search</param>
        /// <param name="ignore">A child that is not searched again</param>
        /// <param name="helper">The matching helper</param>
        public static void FindUpInTree(List<FrameworkElement> lst, Visual parent, Visual ignore, IFinderMatchVisualHelper helper)
        {
            FindDownInTree(lst, parent, ignore, helper);

            if (lst.Count > 0 && helper.StopAfterFirst)
            {
                return;
            }

            FrameworkElement thisControl = parent as FrameworkElement;
            if (thisControl != null)
            {
                FrameworkElement parentElement = thisControl.Parent as FrameworkElement;
                // Falls back to TemplatedParent when there is no logical parent, so the climb can
                // leave a control template. It stops when neither is a FrameworkElement other than
                // this control.
                if ((parentElement == null) || (parentElement == thisControl))
                {
                    parentElement = thisControl.TemplatedParent as FrameworkElement;
                }
                if ((parentElement != null) && (parentElement != thisControl))
                {
                    FindUpInTree(lst, parentElement, thisControl, helper);
                }
            }            
        }
    }
}
