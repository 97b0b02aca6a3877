/*
 * Groups several port sub-properties under one property. It reports itself modified when any child
 * is modified and presents the children's values as a single comma-separated string of name=value
 * pairs.
 */
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    using System;

    /// <summary>
    /// 
    /// </summary>
    internal class CompoundPartPortProperty : PartPortProperty
    {
        /// <summary>
        /// 
        /// </summary>
        System.Collections.Generic.List<PartPortProperty>   m_subProperties = new System.Collections.Generic.List<PartPortProperty>();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="added"></param>
        /// <param name="hidden"></param>
        /// <param name="onlyread"></param>
        /// <param name="dispName"></param>
        public CompoundPartPortProperty(string name, System.Type type, bool added, bool hidden, bool onlyread, string dispName)
            : base(name, type, added, hidden, onlyread, dispName) { }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="prop"></param>
        public CompoundPartPortProperty(PartPortProperty prop)
            : base(prop) { }


        /// <summary>
        /// 
        /// </summary>
        public System.Collections.Generic.List<PartPortProperty> SubProperties
        {
            get { return m_subProperties; }
        }

        /// <summary>
        /// 
        /// </summary>
        public bool IsModified
        {
            get
            {
                bool isModified = false;
                // Stops at the first modified child; with no children the result is false.
                foreach (PartPortProperty prop in m_subProperties)
                {
                    if (prop.IsModified)
                    {
                        isModified = true;
                        break;
                    }
                }
                return isModified;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public object PropertyValue
        {
            get
            {
                System.Text.StringBuilder returnValue = new System.Text.StringBuilder();

                // Null values and values that format to an empty string are skipped, and a comma
                // goes only between pairs that are written. Example: children A = "X", B = null
                // and C = "Y" give "A=X,C=Y", and no children give an empty string.
                foreach (PartPortProperty prop in m_subProperties)
                {
                    if (prop.PropertyValue != null)
                    {
                        string value = null;
                        // Doubles are formatted through GlobalizationService with the display
                        // culture's and the neutral culture's number formats; every other type
                        // uses ToString.
                        if (prop.Type == typeof(double))
                        {
                            value = GlobalizationService.Format(prop.PropertyValue,
                                GlobalizationService.NumberDisplayCultrulInfo.NumberFormat,
                                GlobalizationService.NumericNeutralInfo.NumberFormat);
                        }
                        else
                        {
                            value = prop.PropertyValue.ToString();
                        }
                        if (!string.IsNullOrEmpty(value))
                        {
                            if (returnValue.Length != 0)
                            {
                                returnValue.Append(",");
                            }

                            returnValue.Append(prop.Name);
                            returnValue.Append("=");
                            returnValue.Append(value.ToString());
                        }
                    }
                }
                return returnValue.ToString();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="prop"></param>
        public void addSubProperty(ChildPartPortProperty prop)
        {
            // The child is given a back reference to this compound as its Parent.
            m_subProperties.Add(prop);
            prop.Parent = this;
        }
    }
}
