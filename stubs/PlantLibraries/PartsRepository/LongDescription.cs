// Stand-in for the product's parts repository (Autodesk.ZenlaTro.PartsRepository): long-description styles. A style holds
// one formula per part class, such as LDItem ('', "Size", ' ') || LDItem ('', "PartFamilyLongDesc", ''); a part class
// without a formula of its own uses that of the nearest base class. Styles are kept in XML files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataObjects.Expression;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>The formula of a part class.</summary>
    public class LongDescriptionFormula
    {
        public LongDescriptionFormula(string name, string formulaText)
        {
            Name = name;
            FormulaText = formulaText;
        }

        /// <summary>The part class the formula is for.</summary>
        public string Name { get; set; }

        public string FormulaText { get; set; }

        public PnPQryNode ParseFormula()
        {
            PnPQryParser parser = new PnPQryParser();
            parser.SetProduction(new PartProduction());
            return parser.ParseExpression(FormulaText);
        }

        /// <summary>The long description of the part by this formula.</summary>
        public string Execute(Part part)
        {
            PnPQryNode node = ParseFormula();
            Type type = null;
            node.prepareSExpr(ref type, part);
            return Convert.ToString(node.executeSExpr(part));
        }

        private class PartProduction : PnPQryProduction
        {
            public override PnPQryObjectRef makeObjectRef()
            {
                return new PartPropertyRef();
            }

            public override PnPQryFunction makeFunction()
            {
                return new LDItemFunction();
            }
        }

        /// <summary>A property of the part, else of its first port; a database null when neither has it.</summary>
        private class PartPropertyRef : PnPQryObjectRef
        {
            public override object Clone()
            {
                return new PartPropertyRef { Name = Name };
            }

            public override object executeSExpr(object arg)
            {
                Part part = (Part)arg;
                string name = Name.Name.Body;
                if (part.PropertyNames.Contains(name))
                    return part[name];
                if (part.Ports.Count > 0 && part.Ports[0].PropertyNames.Contains(name))
                    return part.Ports[0][name];
                return DBNull.Value;
            }
        }

        /// <summary>LDItem (prefix, property, suffix): prefix, value and suffix, or nothing when the value is empty.</summary>
        private class LDItemFunction : PnPQryFunction
        {
            public override object Clone()
            {
                return new LDItemFunction { Qualifier = Qualifier, ArgumentList = ArgumentList };
            }

            public override void prepareSExpr(ref Type type, object arg)
            {
                if (string.Compare(Qualifier.Name.Body, "LDItem", true) != 0)
                    throw new PnPExpressionException(EQryError.eUnknownFunctionName);
                if (ArgumentList.Count != 3)
                    throw new PnPExpressionException(EQryError.eWrongNumberOfArgs);
                type = typeof(string);
            }

            public override object executeSExpr(object arg)
            {
                string value = Convert.ToString(((PnPQryNode)ArgumentList[1]).executeSExpr(arg));
                if (string.IsNullOrEmpty(value))
                    return string.Empty;
                return Convert.ToString(((PnPQryNode)ArgumentList[0]).executeSExpr(arg)) + value
                    + Convert.ToString(((PnPQryNode)ArgumentList[2]).executeSExpr(arg));
            }
        }
    }

    /// <summary>The formulas of a style, by part class name (case ignored).</summary>
    public class LongDescriptionFormulas : IEnumerable
    {
        private readonly List<LongDescriptionFormula> m_formulas = new List<LongDescriptionFormula>();

        public int Count
        {
            get { return m_formulas.Count; }
        }

        public LongDescriptionFormula this[string name]
        {
            get { return m_formulas.Find(f => string.Compare(f.Name, name, true) == 0); }
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        public void Add(LongDescriptionFormula formula)
        {
            m_formulas.Add(formula);
        }

        public void Remove(string name)
        {
            m_formulas.Remove(this[name]);
        }

        public IEnumerator GetEnumerator()
        {
            return m_formulas.GetEnumerator();
        }
    }

    public class LongDescriptionStyle
    {
        private readonly LongDescriptionFormulas m_formulas = new LongDescriptionFormulas();

        public LongDescriptionStyle(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public LongDescriptionFormulas Formulas
        {
            get { return m_formulas; }
        }

        /// <summary>The formula of the part class, else of its nearest base class in the repository; null when none has one.</summary>
        public LongDescriptionFormula FindFormulaForPartType(PartsRepository repository, string partType)
        {
            LongDescriptionFormula formula = m_formulas[partType];
            if (formula != null)
                return formula;
            PnPTable table = repository.GetPartTable(partType);
            for (table = table == null ? null : table.BaseTable; table != null; table = table.BaseTable)
            {
                formula = m_formulas[table.Name];
                if (formula != null)
                    return formula;
            }
            return null;
        }
    }

    /// <summary>Styles by name (case ignored), read from and written to an XML file.</summary>
    public class LongDescriptionStyles
    {
        private readonly List<LongDescriptionStyle> m_styles = new List<LongDescriptionStyle>();

        public int Count
        {
            get { return m_styles.Count; }
        }

        public LongDescriptionStyle this[int index]
        {
            get { return m_styles[index]; }
        }

        public LongDescriptionStyle this[string name]
        {
            get { return m_styles.Find(s => string.Compare(s.Name, name, true) == 0); }
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        public void Add(LongDescriptionStyle style)
        {
            m_styles.Add(style);
        }

        public void Remove(string name)
        {
            m_styles.Remove(this[name]);
        }

        public static LongDescriptionStyles FromXmlFile(string fileName)
        {
            LongDescriptionStyles styles = new LongDescriptionStyles();
            foreach (XElement styleElement in XDocument.Load(fileName).Root.Elements("LongDescriptionStyle"))
            {
                LongDescriptionStyle style = new LongDescriptionStyle((string)styleElement.Attribute("Name"));
                foreach (XElement formula in styleElement.Elements("Formula"))
                    style.Formulas.Add(new LongDescriptionFormula((string)formula.Attribute("Name"), formula.Value));
                styles.Add(style);
            }
            return styles;
        }

        public void ToXmlFile(string fileName)
        {
            XElement root = new XElement("LongDescriptionStyles");
            foreach (LongDescriptionStyle style in m_styles)
            {
                XElement styleElement = new XElement("LongDescriptionStyle", new XAttribute("Name", style.Name));
                foreach (LongDescriptionFormula formula in style.Formulas)
                    styleElement.Add(new XElement("Formula", new XAttribute("Name", formula.Name), formula.FormulaText));
                root.Add(styleElement);
            }
            new XDocument(root).Save(fileName);
        }
    }
}
