/*
 * Describes one named trigger: the rule to run, the table it watches, the action that fires it and
 * its target. PnPTriggersCollection holds these objects for XML storage, and Clone duplicates one
 * of them.
 */
using System;
using Autodesk.ZenlaTro.Common;
using System.Xml.Serialization;
using Autodesk.ZenlaTro.DataLinks;

namespace Autodesk.ZenlaTro.ProjectManager
{
    [Serializable()]
    public class PnPTrigger : PnPCollectionItem, ICloneable
    {
        #region private members


        private PnPTriggerAction m_action;  // The trigger Action can be on insert/update
        private string m_rule;          // The rule name for this trigger
        private string m_tableName;     // The table name on which this trigger is running
        private PnPTargetObject m_target;


        #endregion private members

        #region constructor

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to rebuild triggers from XML; it
        /// leaves every field unset.
        /// </summary>
        public PnPTrigger()
        {
        }
        #endregion constructor

        #region destructor
        ~PnPTrigger()
        {
        }
        #endregion destructor



        #region public methods

        public virtual void Dispose()
        {
        }


        #region ICloneable implementation

        /// <summary>
        /// The copy gets Name and the four fields. No other state inherited from PnPCollectionItem
        /// is set on it.
        /// </summary>
        public virtual object Clone()
        {
            PnPTrigger newObj = new PnPTrigger();
            newObj.m_action = m_action;
            newObj.Name = Name;
            newObj.m_rule = m_rule;
            newObj.m_tableName = m_tableName;
            newObj.m_target = m_target;

            return newObj;
        }

        #endregion ICloneable implementation


        #endregion public methods

        #region public properties

        public string RuleName
        {
            get
            {
                return m_rule;
            }
            set
            {
                m_rule = value;
            }
        }

        public string TableName
        {
            get
            {
                return m_tableName;
            }
            set
            {
                m_tableName = value;
            }
        }

        public PnPTriggerAction Action
        {
            get
            {
                return m_action;
            }
            set
            {
                m_action = value;
            }
        }


        public PnPTargetObject Target
        {
            get { return m_target; }
            set { m_target = value; }
        }

        #endregion public properties
    }
}
