// Stand-in for the geodata access API: the filter text a select takes (ISelect.SetFilter), parsed and
// tested on each feature: AND, OR, NOT, brackets, comparisons (= <> != < > <= >=), LIKE (% or *
// any text, _ one character), NULL, IN (...), and Geometry INTERSECTS GeomFromText('wkt'). Values
// are numbers or text in single or double quotes; an empty filter passes every feature.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using NetTopologySuite.IO;

namespace OSGeo.FDO
{
    internal class ShpFilter
    {
        private readonly List<string> _tokens = new List<string>();
        private readonly Func<ShpFeature, bool> _test;
        private int _position;

        public ShpFilter(string text)
        {
            foreach (Match match in Regex.Matches(text ?? "", @"\s*('(?:[^']|'')*'|""[^""]*""|<>|!=|<=|>=|[-+]?\d+(?:\.\d+)?(?:[eE][-+]?\d+)?|[A-Za-z_][\w.]*|\S)"))
            {
                _tokens.Add(match.Groups[1].Value);
            }
            if (_tokens.Count == 0)
            {
                _test = f => true;
                return;
            }
            _test = ParseOr();
            if (_position < _tokens.Count)
            {
                throw new Common.Exception("Invalid filter near '" + _tokens[_position] + "': " + text);
            }
        }

        public bool Matches(ShpFeature feature)
        {
            return _test(feature);
        }

        private string Peek => _position < _tokens.Count ? _tokens[_position] : "";

        private bool Accept(string token)
        {
            if (!Peek.Equals(token, StringComparison.OrdinalIgnoreCase)) return false;
            _position++;
            return true;
        }

        private string Next()
        {
            if (_position >= _tokens.Count) throw new Common.Exception("Filter ends too early.");
            return _tokens[_position++];
        }

        private void Expect(string token)
        {
            if (!Accept(token)) throw new Common.Exception("Filter expects '" + token + "' near '" + Peek + "'.");
        }

        private Func<ShpFeature, bool> ParseOr()
        {
            Func<ShpFeature, bool> left = ParseAnd();
            while (Accept("OR"))
            {
                Func<ShpFeature, bool> l = left, r = ParseAnd();
                left = f => l(f) || r(f);
            }
            return left;
        }

        private Func<ShpFeature, bool> ParseAnd()
        {
            Func<ShpFeature, bool> left = ParseNot();
            while (Accept("AND"))
            {
                Func<ShpFeature, bool> l = left, r = ParseNot();
                left = f => l(f) && r(f);
            }
            return left;
        }

        private Func<ShpFeature, bool> ParseNot()
        {
            if (Accept("NOT"))
            {
                Func<ShpFeature, bool> inner = ParseNot();
                return f => !inner(f);
            }
            if (Accept("("))
            {
                Func<ShpFeature, bool> inner = ParseOr();
                Expect(")");
                return inner;
            }
            return ParseCondition();
        }

        private Func<ShpFeature, bool> ParseCondition()
        {
            string name = Next();
            if (Accept("NULL")) return f => Value(f, name) == null;
            if (Accept("LIKE"))
            {
                string pattern = "^" + Regex.Escape(Literal(Next())).Replace("%", ".*").Replace(@"\*", ".*").Replace("_", ".") + "$";
                return f => Value(f, name) is object v && Regex.IsMatch(Text(v), pattern, RegexOptions.Singleline);
            }
            if (Accept("IN"))
            {
                Expect("(");
                var values = new List<string> { Literal(Next()) };
                while (Accept(",")) values.Add(Literal(Next()));
                Expect(")");
                return f => values.Any(v => Compare(Value(f, name), v) == 0);
            }
            if (Accept("INTERSECTS"))
            {
                Expect("GeomFromText");
                Expect("(");
                var area = new WKTReader().Read(Literal(Next()));
                Expect(")");
                return f => f.Geometry != null && f.Geometry.Intersects(area);
            }
            string op = Next();
            string literal = Literal(Next());
            switch (op)
            {
                case "=": return f => Compare(Value(f, name), literal) == 0;
                case "<>":
                case "!=": return f => Compare(Value(f, name), literal) is int c && c != 0;
                case "<": return f => Compare(Value(f, name), literal) < 0;
                case ">": return f => Compare(Value(f, name), literal) > 0;
                case "<=": return f => Compare(Value(f, name), literal) <= 0;
                case ">=": return f => Compare(Value(f, name), literal) >= 0;
                default: throw new Common.Exception("Filter operator not supported: " + op);
            }
        }

        /// <summary>
        /// Text in double quotes is taken as a value here. In FDO filter text, double quotes
        /// enclose a property name and single quotes enclose a value. A double-quoted name before
        /// an operator is looked up with its quotes still on, so it is reported as not found.
        /// </summary>
        private static string Literal(string token)
        {
            if (token.Length >= 2 && (token[0] == '\'' || token[0] == '"') && token[token.Length - 1] == token[0])
            {
                return token.Substring(1, token.Length - 2).Replace("''", "'");
            }
            return token;
        }

        private static object Value(ShpFeature feature, string name)
        {
            if (!feature.Values.TryGetValue(name, out object value))
            {
                throw new Common.Exception("Property not found: " + name);
            }
            return value;
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Numbers compare as numbers, dates as dates, anything else as text; null compares with nothing.</summary>
        private static int? Compare(object value, string literal)
        {
            if (value == null) return null;
            if (!(value is string) && !(value is bool) && !(value is DateTime)
                && double.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture).CompareTo(number);
            }
            if (value is DateTime date && DateTime.TryParse(literal, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime other))
            {
                return date.CompareTo(other);
            }
            return string.Compare(Text(value), literal, value is bool ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
    }
}
