// Stand-in for the product's data layer (Autodesk.ZenlaTro.DataObjects.Expression): the expression parser and the nodes
// of a parsed expression. A production makes the column-reference and function nodes, so a caller decides what a name
// or a function call means; numbers, quoted strings, + - * / and parentheses are built in.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace Autodesk.ZenlaTro.DataObjects.Expression
{
    public enum EQryError
    {
        eSyntaxError,
        eWrongNumberOfArgs,
        eUnknownFunctionName,
        eUnknownIdentifier,
        eTypeMismatch,
    }

    public class PnPExpressionException : Exception
    {
        public PnPExpressionException(EQryError error)
            : base(error.ToString())
        {
            Error = error;
        }

        public EQryError Error { get; private set; }
    }

    /// <summary>A name as written in an expression.</summary>
    public class PnPQryIdentifier
    {
        public PnPQryIdentifier(string body)
        {
            Body = body;
        }

        public string Body { get; private set; }
    }

    /// <summary>A (possibly dotted) name; Name is its last part.</summary>
    public class PnPQryQualifiedName
    {
        public PnPQryQualifiedName(string body)
        {
            Name = new PnPQryIdentifier(body);
        }

        public PnPQryIdentifier Name { get; private set; }
    }

    /// <summary>A node of a parsed expression: prepared once, then executed on each argument (e.g. a row).</summary>
    public abstract class PnPQryNode : ICloneable
    {
        public virtual void prepareSExpr(ref Type type, object arg)
        {
        }

        public abstract object executeSExpr(object o);

        public virtual void prepareBExpr(object o)
        {
            Type t = null;
            prepareSExpr(ref t, o);
        }

        public virtual bool executeBExpr(object o)
        {
            object value = executeSExpr(o);
            if (value == null || value is DBNull)
                return false;
            if (value is bool)
                return (bool)value;
            double d;
            if (double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d != 0;
            return !string.IsNullOrEmpty(value.ToString());
        }

        public abstract object Clone();
    }

    /// <summary>A reference to a named value (a column); the production's subclass says what it reads.</summary>
    public class PnPQryObjectRef : PnPQryNode
    {
        public PnPQryQualifiedName Name { get; set; }

        public override object executeSExpr(object o)
        {
            throw new PnPExpressionException(EQryError.eUnknownIdentifier);
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>A function call; the production's subclass says what the function does.</summary>
    public class PnPQryFunction : PnPQryNode
    {
        public PnPQryQualifiedName Qualifier { get; set; }

        public ArrayList ArgumentList { get; set; }

        public override void prepareSExpr(ref Type type, object arg)
        {
            throw new PnPExpressionException(EQryError.eUnknownFunctionName);
        }

        public override object executeSExpr(object o)
        {
            throw new PnPExpressionException(EQryError.eUnknownFunctionName);
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>Makes the nodes for names and function calls.</summary>
    public class PnPQryProduction
    {
        public virtual PnPQryObjectRef makeObjectRef()
        {
            return new PnPQryObjectRef();
        }

        public virtual PnPQryFunction makeFunction()
        {
            return new PnPQryFunction();
        }
    }

    /// <summary>A number or a quoted string.</summary>
    internal class PnPQryLiteral : PnPQryNode
    {
        private readonly object m_value;

        public PnPQryLiteral(object value)
        {
            m_value = value;
        }

        public override void prepareSExpr(ref Type type, object arg)
        {
            type = m_value.GetType();
        }

        public override object executeSExpr(object o)
        {
            return m_value;
        }

        public override object Clone()
        {
            return new PnPQryLiteral(m_value);
        }
    }

    /// <summary>Arithmetic on two operands read as numbers (text in the invariant culture; empty text is 0).</summary>
    internal class PnPQryArithmetic : PnPQryNode
    {
        private readonly char m_op;
        private readonly PnPQryNode m_left;
        private readonly PnPQryNode m_right;

        public PnPQryArithmetic(char op, PnPQryNode left, PnPQryNode right)
        {
            m_op = op;
            m_left = left;
            m_right = right;
        }

        public override void prepareSExpr(ref Type type, object arg)
        {
            Type t = null;
            if (m_left != null)
                m_left.prepareSExpr(ref t, arg);
            t = null;
            m_right.prepareSExpr(ref t, arg);
            type = typeof(double);
        }

        private static double ToNumber(object value)
        {
            if (value == null || value is DBNull)
                return 0;
            if (value is double)
                return (double)value;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            if (text.Length == 0)
                return 0;
            double d;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                throw new PnPExpressionException(EQryError.eTypeMismatch);
            return d;
        }

        public override object executeSExpr(object o)
        {
            double right = ToNumber(m_right.executeSExpr(o));
            if (m_left == null)
                return -right;
            double left = ToNumber(m_left.executeSExpr(o));
            switch (m_op)
            {
                case '+': return left + right;
                case '-': return left - right;
                case '*': return left * right;
                default: return left / right;
            }
        }

        public override object Clone()
        {
            return new PnPQryArithmetic(m_op, m_left == null ? null : (PnPQryNode)m_left.Clone(), (PnPQryNode)m_right.Clone());
        }
    }

    /// <summary>
    /// Parses expressions: numbers, 'strings' or "strings", names (or [bracketed names]), NAME(arg, ...), + - * / and
    /// parentheses. Names become the production's object references and calls its functions.
    /// </summary>
    public class PnPQryParser
    {
        private PnPQryProduction m_production = new PnPQryProduction();
        private string m_text;
        private int m_pos;

        public void SetProduction(PnPQryProduction production)
        {
            m_production = production;
        }

        public PnPQryNode ParseExpression(string text)
        {
            m_text = text ?? string.Empty;
            m_pos = 0;
            PnPQryNode node = ParseSum();
            SkipBlanks();
            if (m_pos != m_text.Length)
                throw new PnPExpressionException(EQryError.eSyntaxError);
            return node;
        }

        private void SkipBlanks()
        {
            while (m_pos < m_text.Length && char.IsWhiteSpace(m_text[m_pos]))
                m_pos++;
        }

        private bool Take(char c)
        {
            SkipBlanks();
            if (m_pos < m_text.Length && m_text[m_pos] == c)
            {
                m_pos++;
                return true;
            }
            return false;
        }

        private PnPQryNode ParseSum()
        {
            PnPQryNode node = ParseProduct();
            for (;;)
            {
                if (Take('+'))
                    node = new PnPQryArithmetic('+', node, ParseProduct());
                else if (Take('-'))
                    node = new PnPQryArithmetic('-', node, ParseProduct());
                else
                    return node;
            }
        }

        private PnPQryNode ParseProduct()
        {
            PnPQryNode node = ParseFactor();
            for (;;)
            {
                if (Take('*'))
                    node = new PnPQryArithmetic('*', node, ParseFactor());
                else if (Take('/'))
                    node = new PnPQryArithmetic('/', node, ParseFactor());
                else
                    return node;
            }
        }

        private PnPQryNode ParseFactor()
        {
            SkipBlanks();
            if (m_pos >= m_text.Length)
                throw new PnPExpressionException(EQryError.eSyntaxError);
            char c = m_text[m_pos];
            if (Take('-'))
                return new PnPQryArithmetic('-', null, ParseFactor());
            if (Take('('))
            {
                PnPQryNode inner = ParseSum();
                if (!Take(')'))
                    throw new PnPExpressionException(EQryError.eSyntaxError);
                return inner;
            }
            if (c == '\'' || c == '"')
                return new PnPQryLiteral(ReadQuoted(c));
            if (char.IsDigit(c) || c == '.')
            {
                int start = m_pos;
                while (m_pos < m_text.Length && (char.IsDigit(m_text[m_pos]) || m_text[m_pos] == '.'))
                    m_pos++;
                if (m_pos < m_text.Length && (m_text[m_pos] == 'e' || m_text[m_pos] == 'E'))
                {
                    m_pos++;
                    if (m_pos < m_text.Length && (m_text[m_pos] == '+' || m_text[m_pos] == '-'))
                        m_pos++;
                    while (m_pos < m_text.Length && char.IsDigit(m_text[m_pos]))
                        m_pos++;
                }
                double d;
                if (!double.TryParse(m_text.Substring(start, m_pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    throw new PnPExpressionException(EQryError.eSyntaxError);
                return new PnPQryLiteral(d);
            }
            string name;
            if (c == '[')
            {
                int end = m_text.IndexOf(']', m_pos + 1);
                if (end < 0)
                    throw new PnPExpressionException(EQryError.eSyntaxError);
                name = m_text.Substring(m_pos + 1, end - m_pos - 1);
                m_pos = end + 1;
            }
            else if (char.IsLetter(c) || c == '_')
            {
                int start = m_pos;
                while (m_pos < m_text.Length && (char.IsLetterOrDigit(m_text[m_pos]) || m_text[m_pos] == '_' || m_text[m_pos] == '.'))
                    m_pos++;
                name = m_text.Substring(start, m_pos - start);
            }
            else
                throw new PnPExpressionException(EQryError.eSyntaxError);

            if (Take('('))
            {
                PnPQryFunction function = m_production.makeFunction();
                function.Qualifier = new PnPQryQualifiedName(name);
                function.ArgumentList = new ArrayList();
                if (!Take(')'))
                {
                    do
                    {
                        function.ArgumentList.Add(ParseSum());
                    }
                    while (Take(','));
                    if (!Take(')'))
                        throw new PnPExpressionException(EQryError.eSyntaxError);
                }
                return function;
            }
            PnPQryObjectRef reference = m_production.makeObjectRef();
            reference.Name = new PnPQryQualifiedName(name);
            return reference;
        }

        private string ReadQuoted(char quote)
        {
            StringBuilder value = new StringBuilder();
            m_pos++;
            while (m_pos < m_text.Length)
            {
                char c = m_text[m_pos++];
                if (c == quote)
                {
                    if (m_pos < m_text.Length && m_text[m_pos] == quote)
                    {
                        value.Append(quote);
                        m_pos++;
                        continue;
                    }
                    return value.ToString();
                }
                value.Append(c);
            }
            throw new PnPExpressionException(EQryError.eSyntaxError);
        }
    }
}
