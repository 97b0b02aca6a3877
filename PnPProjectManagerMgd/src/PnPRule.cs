/*
 * Models rules as trees of operators that are checked against an execution context and then
 * evaluated, each node returning an object, with DBNull.Value when nothing applies. PnPClassRule
 * pairs a class name with a root operator; operators include literals, switches on a computed
 * value, assignments, and variable kinds that pass every read, write and check to the context.
 * Rules and rule collections round-trip through XmlSerializer. The collection serializer also
 * takes rule types enlisted at runtime in a shared static list, and a type must be enlisted before
 * it is written or read. Each rule and operator deep-clones, and a small manager maps picklist
 * types to providers.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Autodesk.ZenlaTro.ProjectManager;
using Autodesk.ZenlaTro.Common;

namespace Autodesk.ZenlaTro.ProjectManager
{
	/// <summary>
	/// Named collection of rules that reads and writes itself as XML. Each serializer is built from
	/// typeof(PnPRulesCollection) plus the enlisted extra types, so a rule subclass not listed by
	/// XmlInclude on PnPRule can appear as an item only after it is enlisted.
	/// </summary>
	[Serializable]
	public class PnPRulesCollection : PnPGenericNamedCollection<PnPRule>
	{
		/// <summary>
		/// These are rule types beyond those named by XmlInclude, which the collection serializer
		/// must be told about to write or read them. The list is empty until the first type is
		/// enlisted.
		/// </summary>
		private static System.Collections.Generic.List<System.Type> s_extraRuleType = new System.Collections.Generic.List<System.Type>();

		public PnPRulesCollection()
		{
		}

		/// <summary>
		/// Adds a type at most once, so enlisting the same type again changes nothing. The list is
		/// static, so one call affects every collection in the process, and each later serialize or
		/// deserialize call picks it up because the serializer is rebuilt every time.
		/// </summary>
		internal static void EnlistRuleForSerialization(System.Type ruletype)
		{
			if ( ! s_extraRuleType.Contains(ruletype) )
			{
				s_extraRuleType.Add(ruletype);
			}
		}

		/// <summary>
		/// StreamWriter creates the file or overwrites it, and the writer is closed after writing
		/// so the XML is flushed to the file.
		/// </summary>
		public void ToXmlFile(string filename)
		{
			System.IO.StreamWriter writer = new System.IO.StreamWriter(filename);
			this.ToXmlStreamWriter(writer);
			writer.Close();
		}

		/// <summary>
		/// The stream belongs to the caller and is not closed here.
		/// </summary>
		public void ToXmlStream(System.IO.Stream stream)
		{
			System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
			this.ToXmlStreamWriter(writer);
		}

		public void ToXmlStreamWriter(System.IO.StreamWriter writer)
		{
			// Until EnlistRuleForSerialization has run, no extra types are passed. The serializer
			// is rebuilt on every call with the types enlisted so far.
			Type [] extratypes = s_extraRuleType.ToArray();
			System.Xml.Serialization.XmlSerializer serializer =
				new System.Xml.Serialization.XmlSerializer(typeof(PnPRulesCollection), extratypes);
			serializer.Serialize(writer, this);
		}

		/// <summary>
		/// The reader is closed on both paths: before a deserialization failure is rethrown and
		/// before the result is returned.
		/// </summary>
		public static PnPRulesCollection FromXmlFile(string filename)
		{
			System.IO.StreamReader reader = new System.IO.StreamReader(filename);
			PnPRulesCollection coll = null;
			try
			{
				coll = PnPRulesCollection.FromXmlStreamReader(reader);
			}
			catch(Exception e)
			{
				reader.Close();
				throw e;
			}
			reader.Close();
			return coll;
		}

		/// <summary>
		/// Closing the StreamReader also closes the stream passed in, unlike ToXmlStream, which
		/// leaves its stream open.
		/// </summary>
		public static PnPRulesCollection FromXmlStream(System.IO.Stream stream)
		{
			System.IO.StreamReader reader = new System.IO.StreamReader(stream);
			PnPRulesCollection coll = null;
			try
			{
				coll = PnPRulesCollection.FromXmlStreamReader(reader);
			}
			catch(Exception e)
			{
				reader.Close();
				throw e;
			}
			reader.Close();
			return coll;
		}

		/// <summary>
		/// Only types named by XmlInclude or already enlisted are recognized; XML holding an
		/// unknown derived type makes Deserialize throw InvalidOperationException.
		/// </summary>
		public static PnPRulesCollection FromXmlStreamReader(System.IO.StreamReader reader)
		{
			Type [] extratypes = s_extraRuleType.ToArray();
			System.Xml.Serialization.XmlSerializer serializer =
				new System.Xml.Serialization.XmlSerializer(typeof(PnPRulesCollection), extratypes);
			object obj = serializer.Deserialize(reader);
			return (PnPRulesCollection)obj;
		}

	}

	/// <summary>
	/// Base of every rule. The XmlInclude lets a serializer built for PnPRule write and read
	/// PnPClassRule. Validated is marked XmlIgnore, so a rule read from XML starts unvalidated and
	/// is checked again on first use.
	/// </summary>
	[Serializable]
	[System.Xml.Serialization.XmlInclude(typeof(PnPClassRule))]
	public abstract class PnPRule : PnPCollectionItem, ICloneable
	{
		[System.Xml.Serialization.XmlIgnore]
		public bool Validated
		{
			get
			{
				return m_Validated;
			}
		}

		/// <summary>
		/// Set to true by a subclass's Validate once all of its checks pass; no member here sets it
		/// back to false.
		/// </summary>
		protected bool m_Validated;

		public PnPRule()
		{
			m_Validated = false;
		}

		public PnPRule(string name) 
			: base (name)
		{
		}

		/// <summary>
		/// The base returns DBNull.Value, the same no-result marker that PnPClassRule and PnPSwitch
		/// return when no operator applies.
		/// </summary>
		public virtual object Execute(PnPExecuteContext ctx)
		{
			return DBNull.Value;
		}

		public virtual void Validate(PnPExecuteContext ctx)
		{
		}

		public void ToXmlFile(string filename)
		{
			System.IO.StreamWriter writer = new System.IO.StreamWriter(filename);
			this.ToXmlStreamWriter(writer);
			writer.Close();
		}

		public void ToXmlStream(System.IO.Stream stream)
		{
			System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
			this.ToXmlStreamWriter(writer);
		}

		/// <summary>
		/// This serializer knows only typeof(PnPRule) and its XmlInclude types, not the types
		/// enlisted with PnPRulesCollection, so writing a rule of an enlisted-only type makes
		/// Serialize throw InvalidOperationException.
		/// </summary>
		public void ToXmlStreamWriter(System.IO.StreamWriter writer)
		{
			System.Xml.Serialization.XmlSerializer serializer =
				new System.Xml.Serialization.XmlSerializer(typeof(PnPRule));
			serializer.Serialize(writer, this);
		}


		public static PnPRule FromXmlFile(string filename)
		{
			System.IO.StreamReader reader = new System.IO.StreamReader(filename);
			PnPRule rule = null;
			try
			{
				rule = PnPRule.FromXmlStreamReader(reader);
			}
			catch(Exception e)
			{
				reader.Close();
				throw e;
			}
			reader.Close();
			return rule;
		}

		/// <summary>
		/// As with the collection, closing the reader also closes the stream passed in.
		/// </summary>
		public static PnPRule FromXmlStream(System.IO.Stream stream)
		{
			System.IO.StreamReader reader = new System.IO.StreamReader(stream);
			PnPRule rule = null;
			try
			{
				rule = PnPRule.FromXmlStreamReader(reader);
			}
			catch(Exception e)
			{
				reader.Close();
				throw e;
			}
			reader.Close();
			return rule;
		}

		/// <summary>
		/// The same known-type limit as ToXmlStreamWriter applies when reading.
		/// </summary>
		public static PnPRule FromXmlStreamReader(System.IO.StreamReader reader)
		{
			System.Xml.Serialization.XmlSerializer serializer =
				new System.Xml.Serialization.XmlSerializer(typeof(PnPRule));
			object obj = serializer.Deserialize(reader);
			return (PnPRule)obj;
		}

		/// <summary>
		/// Each subclass must return a deep copy; PnPClassRule copies the operator tree, so edits
		/// to the copy leave the original alone.
		/// </summary>
		public abstract object Clone();

	}

	[Serializable]
	public class PnPClassRule : PnPRule
	{
		/// <summary>
		/// Name of the class whose table Validate checks through ctx.ValidateTable.
		/// </summary>
		protected string m_classname;
		/// <summary>
		/// Root of the operator tree that Execute evaluates. A rule without it returns DBNull.Value
		/// from Execute but fails Validate.
		/// </summary>
		protected PnPOperator m_operator;

		public PnPClassRule()
		{
		}

		public PnPClassRule(string name, string classname)
			 :base(name)
		{
			m_classname = classname;
		}

		public string Classname
		{
			get
			{
				return m_classname;
			}
			set
			{
				m_classname = value;
			}
		}

		public PnPOperator Operator
		{
			get
			{
				return m_operator;
			}
			set
			{
				m_operator = value;
			}
		}

		/// <summary>
		/// A missing operator returns DBNull.Value at once, before any validation. Otherwise
		/// validation runs only on the first call. Because the flag stays set, later changes to
		/// Classname or Operator are not checked again by Execute.
		/// </summary>
		public override object Execute(PnPExecuteContext ctx)
		{
			if ( Operator == null )
			{
				return DBNull.Value;
			}
			if ( ! Validated )
			{
				Validate(ctx);
			}
			return Operator.Execute(ctx);
		}

		/// <summary>
		/// Order matters: the table is checked first, then whether an operator exists, then the
		/// operator tree. m_Validated is set only after all three pass, so any throw leaves the
		/// rule unvalidated and the next Execute tries again.
		/// </summary>
		public override void Validate(PnPExecuteContext ctx)
		{
			ctx.ValidateTable(Classname);
			if (Operator == null)
			{
				throw new Exception(LocalResources.IDS_ERR_INCOMPLETE_RULE);
			}
			Operator.Validate(ctx);
			m_Validated = true;
		}

		/// <summary>
		/// The copy gets a new operator tree from Operator.Clone and, being a new instance, starts
		/// unvalidated.
		/// </summary>
		public override object Clone()
		{
			PnPClassRule newrule = new PnPClassRule();
			newrule.Name = Name;
			newrule.Classname = Classname;
			if (Operator != null)
			{
				newrule.Operator = (PnPOperator)Operator.Clone();
			}
			return newrule;
		}
	}

	/// <summary>
	/// Base of every node in a rule's expression tree. The XmlInclude list names each operator
	/// kind, abstract ones included, so a serializer built for a rule can write and read any of
	/// them wherever a PnPOperator is declared.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(PnPDrawingProperty))]
	[XmlInclude(typeof(PnPLiteral))]
	[XmlInclude(typeof(PnPTableColumn))]
	[XmlInclude(typeof(PnPProjectProperty))]
	[XmlInclude(typeof(PnPSwitch))]
	[XmlInclude(typeof(PnPAssignment))]
	[XmlInclude(typeof(PnPAnyRelatedTableColumn))]
	[XmlInclude(typeof(PnPRelatedTableColumn))]
	[XmlInclude(typeof(PnPVariable))]
	[XmlInclude(typeof(PnPObjectProperty))]
	[XmlInclude(typeof(PnPCategoryProperty))]
	public abstract class PnPOperator : ICloneable
	{
		public PnPOperator()
		{
		}

		/// <summary>
		/// Returns DBNull.Value unless a subclass overrides it.
		/// </summary>
		public virtual object Execute(PnPExecuteContext ctx)
		{
			return DBNull.Value;
		}

		public virtual void Validate(PnPExecuteContext ctx)
		{
		}

		public abstract object Clone();
	}

	/// <summary>
	/// Pairs a switch key with the operator that runs when the switch value equals that key.
	/// </summary>
	public class PnPCase : ICloneable
	{
		protected object m_key;
		protected PnPOperator m_action;

		public PnPCase()
		{
		}

		public PnPCase(object key, PnPOperator action)
		{
			m_key = key;
			m_action = action;
		}

		public object Key
		{
			get
			{
				return m_key;
			}
			set
			{
				m_key = value;
			}
		}

		public PnPOperator Action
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

		/// <summary>
		/// The key is copied by reference while the action is cloned, so a mutable key object is
		/// shared between the two cases.
		/// </summary>
		public object Clone()
		{
			PnPCase newCase = new PnPCase();
			newCase.Key = Key;
			if (Action != null)
			{
				newCase.Action = (PnPOperator)Action.Clone();
			}
			return newCase;
		}
	}

	/// <summary>
	/// Evaluates one operand and runs the action of the case whose key equals the result, falling
	/// back to Default. Cases are held in two forms: m_cases, the ordered list exposed through
	/// CaseItems, and m_casemap, a lookup rebuilt from that list.
	/// </summary>
	[Serializable]
	public class PnPSwitch : PnPOperator
	{

		protected PnPOperator m_swop;
        protected System.Collections.Generic.List<PnPCase> m_cases;
		protected PnPOperator m_defop;
        /// <summary>
        /// Index from key to action, derived from m_cases. SyncCaseMap rebuilds it whenever its
        /// count differs from the list's, which happens when items are added straight to the list
        /// returned by CaseItems, as Clone does.
        /// </summary>
        protected System.Collections.Generic.Dictionary<object, PnPOperator> m_casemap;

		public PnPSwitch()
		{
			m_cases = new System.Collections.Generic.List<PnPCase>();
			m_swop = null;
			m_defop = null;
            m_casemap = new System.Collections.Generic.Dictionary<object,PnPOperator>();
		}

		public PnPSwitch(PnPOperator swop, PnPOperator defop)
		{
			m_cases = new System.Collections.Generic.List<PnPCase>();
			m_swop = swop;
			m_defop = defop;
            m_casemap = new System.Collections.Generic.Dictionary<object, PnPOperator>();
		}

		public PnPOperator SwitchOperand
		{
			get
			{
				return m_swop;
			}
			set
			{
				m_swop = value;
			}
		}

		public System.Collections.Generic.List<PnPCase> CaseItems
		{
			get 
			{
				return m_cases;
			}
			set
			{
				// Each item goes through AddCase, so a key repeated in the list throws. The list
				// passed in is not kept.
				m_cases = new System.Collections.Generic.List<PnPCase>();
				m_casemap = new System.Collections.Generic.Dictionary<object, PnPOperator>();
				foreach(PnPCase ci in value)
				{
					AddCase(ci);
				}
			}
		}

		/// <summary>
		/// Keys are compared with Equals and GetHashCode, so a boxed int 1 and a boxed long 1 count
		/// as different keys. A null key makes the dictionary throw ArgumentNullException. The map
		/// is synced first, so a key that was added straight to the list is still caught as a
		/// duplicate.
		/// </summary>
		public void AddCase(PnPCase ci)
		{
			SyncCaseMap();
			if ( m_casemap.ContainsKey(ci.Key) )
			{
				throw new Exception(LocalResources.IDS_ERR_CASE_EXISTS);
			}
			m_cases.Add(ci);
			m_casemap.Add(ci.Key, ci.Action);
		}

		public bool HasCase(object caseval)
		{
			SyncCaseMap();
			return m_casemap.ContainsKey(caseval);
		}

		/// <summary>
		/// Compares only the counts, so a list edit that keeps the count equal, such as changing a
		/// case's key in place, is not picked up. On duplicate keys the first case wins: for keys
		/// A, B, A the map holds A and B, with A bound to the first action, and because 2 differs
		/// from 3 the map is rebuilt on every call.
		/// </summary>
		private void SyncCaseMap()
		{
			if (m_casemap == null || m_cases.Count != m_casemap.Count)
			{
				m_casemap = new System.Collections.Generic.Dictionary<object, PnPOperator>();
				foreach (PnPCase ci in m_cases)
				{
					if (!m_casemap.ContainsKey(ci.Key))
					{
						m_casemap.Add(ci.Key, ci.Action);
					}
				}
			}
		}

		/// <summary>
		/// Scans the list rather than the map and returns the first case whose key Equals the
		/// value, or null when none does.
		/// </summary>
		public PnPCase FindCase(object caseval)
		{
			foreach(PnPCase ci in m_cases)
			{
				if ( ci.Key.Equals(caseval) )
				{
					return ci;
				}
			}
			return null;
		}

		/// <summary>
		/// The break ends the loop right after Remove, because continuing to enumerate a List that
		/// was changed during foreach would throw InvalidOperationException. Only the first
		/// matching list entry is removed.
		/// </summary>
		public void RemoveCase(object caseval)
		{
			SyncCaseMap();
			if ( ! m_casemap.ContainsKey(caseval) )
			{
				throw new Exception(LocalResources.IDS_ERR_CASE_EXISTS);
			}
			foreach(PnPCase ci in m_cases)
			{
				if ( ci.Key.Equals(caseval) )
				{
					m_cases.Remove(ci);
					break;
				}
			}
			m_casemap.Remove(caseval);
		}

		public PnPOperator Default
		{
			get
			{
				return m_defop;
			}
			set 
			{
				m_defop = value;
			}
		}

        /// <summary>
        /// SwitchOperand must be set. Example: a case with key "A" maps to a literal 1, and Default
        /// is a literal 0. If the operand yields "B", no key matches and 0 is returned; with no
        /// Default the result would be DBNull.Value. An operand result of null makes TryGetValue
        /// throw ArgumentNullException.
        /// </summary>
        public override object Execute(PnPExecuteContext ctx)
        {
            SyncCaseMap();
            object val = m_swop.Execute(ctx);
            PnPOperator action = null;
            if (m_casemap.TryGetValue(val,out action))
            {
                return action.Execute(ctx);
            }
            else if (m_defop != null)
            {
                return m_defop.Execute(ctx);
            }
            return DBNull.Value;
        }



		/// <summary>
		/// SwitchOperand and every case action must be non-null. Keys are not checked, and Default
		/// is optional.
		/// </summary>
		public override void Validate(PnPExecuteContext ctx)
		{
			m_swop.Validate(ctx);
			foreach(PnPCase ci in m_cases)
			{
				ci.Action.Validate(ctx);
			}
			if (m_defop != null)
			{
					m_defop.Validate(ctx);
			}
		}

		/// <summary>
		/// Cases go straight into the new list without AddCase, leaving the copy's map empty until
		/// its first SyncCaseMap sees the counts differ.
		/// </summary>
		public override object Clone()
		{
			PnPSwitch newswitch = new PnPSwitch();
			if ( SwitchOperand != null )
			{
				newswitch.SwitchOperand = (PnPOperator)SwitchOperand.Clone();
			}
			if ( Default != null )
			{
				newswitch.Default = (PnPOperator)Default.Clone();
			}
			foreach(PnPCase ci in CaseItems)
			{
				newswitch.CaseItems.Add((PnPCase)ci.Clone());
			}
			return newswitch;
		}

	}

	/// <summary>
	/// Evaluates Source and stores the value into the Target variable through the context.
	/// </summary>
	[Serializable]
	public class PnPAssignment : PnPOperator
	{
		protected PnPVariable m_target;
		protected PnPOperator m_source;

		public PnPAssignment()
		{
			m_target = null;
			m_source = null;
		}

		public PnPAssignment(PnPVariable target, PnPOperator source)
		{
			m_target = target;
			m_source = source;
		}

		public PnPVariable Target
		{
			get
			{
				return m_target;
			}
			set
			{
				m_target = value;
			}
		}

		public PnPOperator Source
		{
			get
			{
				return m_source;
			}
			set
			{
				m_source = value;
			}
		}

		/// <summary>
		/// The stored value is also returned, so an assignment can serve as a case action or as the
		/// source of another assignment. Source runs before the write, so a source that reads the
		/// target sees its old value.
		/// </summary>
		public override object Execute(PnPExecuteContext ctx)
		{
			object val = m_source.Execute(ctx);
			ctx.SetVariableValue(m_target,val);
			return val;
		}

		/// <summary>
		/// Both Source and Target must be set; the source tree is checked before the target.
		/// </summary>
		public override void Validate(PnPExecuteContext ctx)
		{
			m_source.Validate(ctx);
			ctx.ValidateVariable(m_target);
		}

		public override object Clone()
		{
			PnPAssignment newassign = new PnPAssignment();
			if (Target != null)
			{
				newassign.Target = (PnPVariable)Target.Clone();
			}
			if (Source != null)
			{
				newassign.Source = (PnPOperator)Source.Clone();
			}
			return newassign;
		}
	}

	/// <summary>
	/// Constant operator; a literal built without a value holds DBNull.Value.
	/// </summary>
	[Serializable]
	public class PnPLiteral : PnPOperator
	{
		protected object m_value;

		public PnPLiteral()
		{
			m_value = DBNull.Value;
		}

		public PnPLiteral(object val)
		{
			m_value = val;
		}

		public object Value
		{
			get
			{
				return m_value;
			}
			set
			{
				m_value = value;
			}
		}

		public override object Execute(PnPExecuteContext ctx)
		{
			return Value;
		}

		public override void Validate(PnPExecuteContext ctx)
		{
		}

		/// <summary>
		/// The new literal holds the same Value reference, so a mutable value object is shared
		/// between the two.
		/// </summary>
		public override object Clone()
		{
			return new PnPLiteral(Value);
		}
	}

	/// <summary>
	/// Base for operators that name a storage place; PnPAssignment accepts only this type as a
	/// target. The concrete kinds hold names only and pass themselves to the context's
	/// GetVariableValue and ValidateVariable.
	/// </summary>
	[Serializable]
	public abstract class PnPVariable : PnPOperator
	{
		public PnPVariable()
		{
		}
	}

	/// <summary>
	/// Identifies a column by its name alone; the default constructor sets the name to the empty
	/// string.
	/// </summary>
	[Serializable]
	public class PnPTableColumn : PnPVariable
	{
		protected string m_colname;

		public PnPTableColumn()
		{
			m_colname = string.Empty;
		}

		public PnPTableColumn(string propertyname)
		{
			m_colname = propertyname;
		}

		public string ColumnName
		{
			get
			{
				return m_colname;
			}
			set
			{
				m_colname = value;
			}
		}

		public override object Execute(PnPExecuteContext ctx)
		{
			return ctx.GetVariableValue(this);
		}

		public override void Validate(PnPExecuteContext ctx)
		{
			ctx.ValidateVariable(this);
		}

		public override object Clone()
		{
			return new PnPTableColumn(ColumnName);
		}
	}

	/// <summary>
	/// Identifies a column by table name and column name.
	/// </summary>
	[Serializable]
	public class PnPAnyRelatedTableColumn : PnPVariable
	{
		protected string m_tabname;
		protected string m_colname;

		public PnPAnyRelatedTableColumn()
		{
			m_tabname = string.Empty;
			m_colname = string.Empty;
		}

		public PnPAnyRelatedTableColumn(string tabname, string propertyname)
		{
			m_tabname = tabname;
			m_colname = propertyname;
		}

		public string TableName
		{
			get
			{
				return m_tabname;
			}
			set
			{
				m_tabname = value;
			}
		}

		public string ColumnName
		{
			get
			{
				return m_colname;
			}
			set
			{
				m_colname = value;
			}
		}

		public override object Execute(PnPExecuteContext ctx)
		{
			return ctx.GetVariableValue(this);
		}

		public override void Validate(PnPExecuteContext ctx)
		{
			ctx.ValidateVariable(this);
		}

		public override object Clone()
		{
			return new PnPAnyRelatedTableColumn(TableName,ColumnName);
		}
	}

	/// <summary>
	/// Identifies a column reached through a relationship, given by the relationship type name, the
	/// source and target roles, and the table and column names; Clone copies all five.
	/// </summary>
	[Serializable]
	public class PnPRelatedTableColumn : PnPVariable
	{
		protected string m_rtname;
		protected string m_srole;
		protected string m_trole;
		protected string m_tabname;
		protected string m_colname;

		public PnPRelatedTableColumn()
		{
			m_rtname = string.Empty;
			m_srole = string.Empty;
			m_trole = string.Empty;
			m_tabname = string.Empty;
			m_colname = string.Empty;
		}

		public PnPRelatedTableColumn(string rtype, string srole, string trole, string tabname, string propertyname)
		{
			m_rtname = rtype;
			m_srole = srole;
			m_trole = trole;
			m_tabname = tabname;
			m_colname = propertyname;
		}

		public string RelationshipTypeName 
		{
			get
			{
				return m_rtname;
			}
			set
			{
				m_rtname = value;
			}
		}

		public string SourceRole
		{
			get
			{
				return m_srole;
			}
			set
			{
				m_srole = value;
			}
		}

		public string TargetRole
		{
			get
			{
				return m_trole;
			}
			set
			{
				m_trole = value;
			}
		}

		public string TableName
		{
			get
			{
				return m_tabname;
			}
			set
			{
				m_tabname = value;
			}
		}

		public string ColumnName
		{
			get
			{
				return m_colname;
			}
			set
			{
				m_colname = value;
			}
		}

		public override object Execute(PnPExecuteContext ctx)
		{
			return ctx.GetVariableValue(this);
		}

		public override void Validate(PnPExecuteContext ctx)
		{
			ctx.ValidateVariable(this);
		}

		public override object Clone()
		{
			return new PnPRelatedTableColumn(RelationshipTypeName,SourceRole,TargetRole,TableName,ColumnName);
		}
	}

	/// <summary>
	/// Unlike the table-column kinds, the default constructor here leaves both names null.
	/// </summary>
	[Serializable]
	public class PnPObjectProperty : PnPVariable
	{
		/// <summary>
		/// Public static fields that are not readonly, so any code can reassign them.
		/// </summary>
		public static string Styles = "Styles";
		public static string GraphicalStyle = "GraphicalStyle";

		private string m_propname;
		private string m_category;

		public PnPObjectProperty()
		{
		}

		public PnPObjectProperty(string category, string propertyname)
		{
			m_category = category;
			m_propname = propertyname;
		}

		public string CategoryName
		{
			get
			{
				return m_category;
			}
			set
			{
				m_category = value;
			}
		}

		public string PropertyName
		{
			get
			{
				return m_propname;
			}
			set
			{
				m_propname = value;
			}
		}

		public override object Execute(PnPExecuteContext ctx)
		{
			return ctx.GetVariableValue(this);
		}

		public override void Validate(PnPExecuteContext ctx)
		{
			ctx.ValidateVariable(this);
		}

		public override object Clone()
		{
			return new PnPObjectProperty(CategoryName,PropertyName);
		}
	}

	/// <summary>
	/// Shared category and property pair for PnPProjectProperty and PnPDrawingProperty, which
	/// differ only in type. Each Clone keeps its own concrete type, so the context receives the
	/// same kind from the copy.
	/// </summary>
	[Serializable]
	public abstract class PnPCategoryProperty : PnPVariable
	{
		private string m_propname;
		private string m_category;

		public PnPCategoryProperty()
		{
		}

		public PnPCategoryProperty(string category, string propertyname)
		{
			m_category = category;
			m_propname = propertyname;
		}

		public string CategoryName
		{
			get
			{
				return m_category;
			}
			set
			{
				m_category = value;
			}
		}

		public string PropertyName
		{
			get
			{
				return m_propname;
			}
			set
			{
				m_propname = value;
			}
		}
		public override object Execute(PnPExecuteContext ctx)
		{
			return ctx.GetVariableValue(this);
		}

		public override void Validate(PnPExecuteContext ctx)
		{
			ctx.ValidateVariable(this);
		}
	}

	[Serializable]
	public class PnPProjectProperty : PnPCategoryProperty
	{
		public PnPProjectProperty()
		{
		}

		public PnPProjectProperty(string category, string propertyname) : base (category,propertyname)
		{
		}

		public override object Clone()
		{
			return new PnPProjectProperty(CategoryName,PropertyName);
		}
	}

	[Serializable]
	public class PnPDrawingProperty : PnPCategoryProperty
	{
		public PnPDrawingProperty()
		{
		}

		public PnPDrawingProperty(string category, string propertyname) : base (category,propertyname)
		{
		}

		public override object Clone()
		{
			return new PnPDrawingProperty(CategoryName,PropertyName);
		}
	}

    /// <summary>
    /// Maps picklist type names to providers, ignoring case under the invariant culture, so
    /// "regular" finds the provider registered as Regular. The constructor registers one provider
    /// for PicklistRegular and one for PicklistSymbol.
    /// </summary>
    public class PnPPicklistProvidersManager
    {
        Project m_prj;

        System.Collections.Generic.Dictionary<string, PicklistProvider> 
            m_picklistproviders;

        internal PnPPicklistProvidersManager(Project prj)
        {
            m_prj = prj;
            m_picklistproviders = new System.Collections.Generic.Dictionary<string, PicklistProvider>(System.StringComparer.InvariantCultureIgnoreCase);
            Register(Project.PicklistRegular, new RegularPicklistProvider(prj));
            Register(Project.PicklistSymbol, new SymbolPicklistProvider(prj));
        }

        /// <summary>
        /// Registering a type that already exists replaces its provider rather than throwing.
        /// </summary>
        public void Register(string picklisttype, PicklistProvider provider)
        {
            m_picklistproviders[picklisttype] = provider;
        }

        /// <summary>
        /// Returns false when no provider was registered for the type.
        /// </summary>
        public bool Unregister(string picklisttype)
        {
            return m_picklistproviders.Remove(picklisttype);
        }

        /// <summary>
        /// Returns null for an unknown type; a null type name makes the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public PicklistProvider Find(string picklisttype)
        {
            PicklistProvider provider = null;
            m_picklistproviders.TryGetValue(picklisttype, out provider);
            return provider;
        }
    }
}
