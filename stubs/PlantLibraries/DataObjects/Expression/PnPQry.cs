// Stand-in for the product's data layer expressions (Autodesk.ZenlaTro.DataObjects.Expression): an expression parser
// for literals ('text', numbers), names ("quoted", [bracketed] or bare), function calls name(arg, ...), + - * /, parentheses
// and concatenation (||), giving a tree of nodes that callers prepare and execute; a production lets callers supply their own names and functions.
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Text;

namespace Autodesk.ZenlaTro.DataObjects.Expression
{
    public enum EQryNodeType
    {
        enQryLiteral,
        enQryObjectRef,
        enQryFunction,
        enQryConcat,
        enQryArithmetic
    }

    public enum EQryError
    {
        eSyntaxError,
        eWrongNumberOfArgs,
        eUnknownFunctionName,
        eUnknownName,
        eTypeMismatch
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

    public class PnPQryIdentifier
    {
        public PnPQryIdentifier(string body)
        {
            Body = body;
        }

        public string Body { get; private set; }
    }

    /// <summary>The name of a reference or function.</summary>
    public class PnPQryName
    {
        public PnPQryName(string body)
        {
            Name = new PnPQryIdentifier(body);
        }

        public PnPQryIdentifier Name { get; private set; }
    }

    public abstract class PnPQryNode : ICloneable
    {
        public abstract EQryNodeType Type();

        public abstract object Clone();

        public virtual void prepareSExpr(ref Type type, object arg)
        {
        }

        public virtual void prepareBExpr(object arg)
        {
            Type type = null;
            prepareSExpr(ref type, arg);
        }

        public abstract object executeSExpr(object arg);

        public virtual bool executeBExpr(object arg)
        {
            object value = executeSExpr(arg);
            if (value == null || value is DBNull)
                return false;
            if (value is bool)
                return (bool)value;
            double d;
            if (double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d != 0;
            return !string.IsNullOrEmpty(value.ToString());
        }
    }

    public class PnPQryLiteral : PnPQryNode
    {
        public PnPQryLiteral(object data)
        {
            Data = data;
        }

        public object Data { get; private set; }

        public override EQryNodeType Type()
        {
            return EQryNodeType.enQryLiteral;
        }

        public override object Clone()
        {
            return new PnPQryLiteral(Data);
        }

        public override void prepareSExpr(ref Type type, object arg)
        {
            type = Data.GetType();
        }

        public override object executeSExpr(object arg)
        {
            return Data;
        }
    }

    /// <summary>A name; by itself it reads the column of that name of the row it is executed on.</summary>
    public class PnPQryObjectRef : PnPQryNode
    {
        public PnPQryName Name { get; set; }

        public override EQryNodeType Type()
        {
            return EQryNodeType.enQryObjectRef;
        }

        public override object Clone()
        {
            return new PnPQryObjectRef { Name = Name };
        }

        public override object executeSExpr(object arg)
        {
            DataRow row = arg as DataRow;
            if (row == null || !row.Table.Columns.Contains(Name.Name.Body))
                throw new PnPExpressionException(EQryError.eUnknownName);
            return row[Name.Name.Body];
        }
    }

    /// <summary>A function call; the function itself is given by a production's subclass.</summary>
    public class PnPQryFunction : PnPQryNode
    {
        public PnPQryName Qualifier { get; set; }

        public ArrayList ArgumentList { get; set; }

        public override EQryNodeType Type()
        {
            return EQryNodeType.enQryFunction;
        }

        public override object Clone()
        {
            return new PnPQryFunction { Qualifier = Qualifier, ArgumentList = ArgumentList };
        }

        public override void prepareSExpr(ref Type type, object arg)
        {
            throw new PnPExpressionException(EQryError.eUnknownFunctionName);
        }

        public override object executeSExpr(object arg)
        {
            throw new PnPExpressionException(EQryError.eUnknownFunctionName);
        }
    }

    /// <summary>Left || Right: the text of both sides joined; a database null counts as empty text.</summary>
    public class PnPQryConcat : PnPQryNode
    {
        public PnPQryConcat(PnPQryNode left, PnPQryNode right)
        {
            Left = left;
            Right = right;
        }

        public PnPQryNode Left { get; private set; }

        public PnPQryNode Right { get; private set; }

        public override EQryNodeType Type()
        {
            return EQryNodeType.enQryConcat;
        }

        public override object Clone()
        {
            return new PnPQryConcat((PnPQryNode)Left.Clone(), (PnPQryNode)Right.Clone());
        }

        public override void prepareSExpr(ref Type type, object arg)
        {
            Type t = null;
            Left.prepareSExpr(ref t, arg);
            t = null;
            Right.prepareSExpr(ref t, arg);
            type = typeof(string);
        }

        public override object executeSExpr(object arg)
        {
            return Convert.ToString(Left.executeSExpr(arg)) + Convert.ToString(Right.executeSExpr(arg));
        }
    }

    /// <summary>Arithmetic on two operands read as numbers (text in the invariant culture; empty text is 0).</summary>
    public class PnPQryArithmetic : PnPQryNode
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

        public override EQryNodeType Type()
        {
            return EQryNodeType.enQryArithmetic;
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

        public override object executeSExpr(object arg)
        {
            double right = ToNumber(m_right.executeSExpr(arg));
            if (m_left == null)
                return -right;
            double left = ToNumber(m_left.executeSExpr(arg));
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

    /// <summary>Makes the name and function nodes of a parse.</summary>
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
            PnPQryNode node = ParseConcat();
            SkipSpace();
            if (m_pos != m_text.Length)
                throw new PnPExpressionException(EQryError.eSyntaxError);
            return node;
        }

        private PnPQryNode ParseConcat()
        {
            PnPQryNode node = ParseSum();
            while (Accept("||"))
                node = new PnPQryConcat(node, ParseSum());
            return node;
        }

        private PnPQryNode ParseSum()
        {
            PnPQryNode node = ParseProduct();
            for (;;)
            {
                if (Accept("+"))
                    node = new PnPQryArithmetic('+', node, ParseProduct());
                else if (Accept("-"))
                    node = new PnPQryArithmetic('-', node, ParseProduct());
                else
                    return node;
            }
        }

        private PnPQryNode ParseProduct()
        {
            PnPQryNode node = ParseTerm();
            for (;;)
            {
                if (Accept("*"))
                    node = new PnPQryArithmetic('*', node, ParseTerm());
                else if (Accept("/"))
                    node = new PnPQryArithmetic('/', node, ParseTerm());
                else
                    return node;
            }
        }

        private PnPQryNode ParseTerm()
        {
            SkipSpace();
            if (m_pos >= m_text.Length)
                throw new PnPExpressionException(EQryError.eSyntaxError);
            char c = m_text[m_pos];
            if (c == '(')
            {
                m_pos++;
                PnPQryNode inner = ParseConcat();
                Expect(")");
                return inner;
            }
            if (c == '-')
            {
                m_pos++;
                return new PnPQryArithmetic('-', null, ParseTerm());
            }
            if (c == '\'')
                return new PnPQryLiteral(ReadQuoted('\''));
            if (char.IsDigit(c) || c == '.')
                return new PnPQryLiteral(ReadNumber());

            string name = c == '"' ? ReadQuoted('"') : c == '[' ? ReadBracketed() : ReadWord();
            if (Accept("("))
            {
                PnPQryFunction function = m_production.makeFunction();
                function.Qualifier = new PnPQryName(name);
                function.ArgumentList = new ArrayList();
                if (!Accept(")"))
                {
                    do
                    {
                        function.ArgumentList.Add(ParseConcat());
                    }
                    while (Accept(","));
                    Expect(")");
                }
                return function;
            }
            PnPQryObjectRef reference = m_production.makeObjectRef();
            reference.Name = new PnPQryName(name);
            return reference;
        }

        // A quote inside is written doubled: 'it''s'.
        private string ReadQuoted(char quote)
        {
            StringBuilder sb = new StringBuilder();
            m_pos++;
            while (true)
            {
                if (m_pos >= m_text.Length)
                    throw new PnPExpressionException(EQryError.eSyntaxError);
                char c = m_text[m_pos++];
                if (c == quote)
                {
                    if (m_pos < m_text.Length && m_text[m_pos] == quote)
                        m_pos++;
                    else
                        return sb.ToString();
                }
                sb.Append(c);
            }
        }

        private string ReadBracketed()
        {
            int end = m_text.IndexOf(']', m_pos + 1);
            if (end < 0)
                throw new PnPExpressionException(EQryError.eSyntaxError);
            string name = m_text.Substring(m_pos + 1, end - m_pos - 1);
            m_pos = end + 1;
            return name;
        }

        private double ReadNumber()
        {
            int start = m_pos++;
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
            double value;
            if (!double.TryParse(m_text.Substring(start, m_pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw new PnPExpressionException(EQryError.eSyntaxError);
            return value;
        }

        private string ReadWord()
        {
            int start = m_pos;
            while (m_pos < m_text.Length && (char.IsLetterOrDigit(m_text[m_pos]) || m_text[m_pos] == '_' || m_text[m_pos] == '.'))
                m_pos++;
            if (m_pos == start)
                throw new PnPExpressionException(EQryError.eSyntaxError);
            return m_text.Substring(start, m_pos - start);
        }

        private bool Accept(string token)
        {
            SkipSpace();
            if (string.CompareOrdinal(m_text, m_pos, token, 0, token.Length) != 0)
                return false;
            m_pos += token.Length;
            return true;
        }

        private void Expect(string token)
        {
            if (!Accept(token))
                throw new PnPExpressionException(EQryError.eSyntaxError);
        }

        private void SkipSpace()
        {
            while (m_pos < m_text.Length && char.IsWhiteSpace(m_text[m_pos]))
                m_pos++;
        }
    }
}
