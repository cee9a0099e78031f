/*
 * Models one row of an attribute query and turns it into text in three forms: display text, a
 * LINQ-style predicate fragment and an SHP filter expression. A row holds an optional And/Or link
 * to the row before it, counts of opening and closing brackets, an attribute name, a comparison
 * operator and a search value. Every form writes these in that order, so rows can simply be
 * concatenated. Parsing runs the other way: GetQueryItemsFromString calls GetQueryFromString
 * repeatedly, and each call strips one row's link word and brackets off the front of the text and
 * hands the remaining comparison to GetQueryInterior and GetQueryOperator.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.Utilities;

namespace AeccSHPImportExportApp.Query
{
    public class QueryItemBase : BaseViewModel
    {
        private Parenthesis _parenthesisRight;
        private Parenthesis _parenthesisLeft;
        private string _attributeName;
        private QueryOperator _queryOp;
        private string _searchValue;
        private Operator _preOperator;

        /// <summary>
        /// Raises a change for Query as well as for its own name, and so does ParenthesisLeft; the
        /// attribute, operator, value and link setters raise only their own name.
        /// </summary>
        public Parenthesis ParenthesisRight
        {
            get { return _parenthesisRight; }
            set
            {
                _parenthesisRight = value;
                NotifyPropertyChanged("ParenthesisRight");
                NotifyPropertyChanged("Query");
            }
        }

        public Parenthesis ParenthesisLeft
        {
            get { return _parenthesisLeft; }
            set
            {
                _parenthesisLeft = value;
                NotifyPropertyChanged("ParenthesisLeft");
                NotifyPropertyChanged("Query");
            }
        }

        public string AttributeName
        {
            get { return _attributeName; }
            set
            {
                _attributeName = value;
                NotifyPropertyChanged("AttributeName");
            }
        }

        public QueryOperator QueryOp
        {
            get { return _queryOp; }
            set
            {
                _queryOp = value;
                NotifyPropertyChanged("QueryOp");
            }
        }

        public string SearchValue
        {
            get { return _searchValue; }
            set
            {
                _searchValue = value;
                NotifyPropertyChanged("SearchValue");
            }
        }

        public Operator PreOperator
        {
            get { return _preOperator; }
            set
            {
                _preOperator = value;
                NotifyPropertyChanged("PreOperator");
            }
        }

        // Reference to parent holder's query operators - will set when query item added to collection in queryholder
        [XmlIgnore]
        public ObservableCollection<QueryOperator> QueryOperators { get; set; }

        /// <summary>
        /// Passes null to the base view model. QueryOperators stays null until a holder or the
        /// parser assigns it.
        /// </summary>
        public QueryItemBase() : base(null)
        {
        }


        /// <summary>
        /// Builds the display text: the link word, one space before the first opening bracket, the
        /// comparison, then one space before the first closing bracket. For link And, an opening
        /// count of 2, NAME = 'A' and a closing count of 1, the result is " And  (( NAME = 'A' )".
        /// A null QueryOp prints as nothing, which leaves two spaces between the attribute and the
        /// value.
        /// </summary>
        public override string ToString()
        {
            string q = "";

            switch (PreOperator)
            {
                case Operator.And:
                    q += " And ";
                    break;
                case Operator.Or:
                    q += " Or ";
                    break;
                case Operator.None:
                    break;
            }

            // The enum is cast to int, and that number is how many brackets are written.
            for (int ptc = 0; ptc < (int) ParenthesisLeft; ptc++)
            {
                if (ptc == 0)
                    q += " (";
                else
                    q += "(";
            }

            q += " " + AttributeName + " " + (QueryOp == null ? "" : QueryOp.Name) + " " + SearchValue;

            for (int ptc = 0; ptc < (int) ParenthesisRight; ptc++)
            {
                if (ptc == 0)
                    q += " )";
                else
                    q += ")";
            }

            return q;
        }

        /// <summary>
        /// Turns And/Or into &amp;&amp; and ||, turns = into ==, and turns LIKE into a string
        /// method call. Every other operator name is copied through unchanged between the attribute
        /// and the value.
        /// </summary>
        public virtual string ToLinqQueryString()
        {
            string q = "";

            switch (PreOperator)
            {
                case Operator.And:
                    q += " && ";
                    break;
                case Operator.Or:
                    q += " || ";
                    break;
                case Operator.None:
                    break;
            }

            for (int ptc = 0; ptc < (int) ParenthesisLeft; ptc++)
            {
                if (ptc == 0)
                    q += " (";
                else
                    q += "(";
            }

            // A null QueryOp becomes an empty name and falls to the default branch.
            var qOperator = QueryOp == null ? "" : QueryOp.Name;
            switch (qOperator)
            {
                // LIKE chooses the method from where the asterisks sit inside double quotes: "*ab"
                // gives EndsWith, "ab*" gives StartsWith, and "*ab*" or no asterisk gives
                // Contains. A single-quoted value never matches these tests, so it always gets
                // Contains. SearchValue must be non-null here, because StartsWith is called on it.
                case "LIKE":
                    if (SearchValue.StartsWith("\"*") && !SearchValue.EndsWith("*\""))
                        q += " " + AttributeName + ".EndsWith(" + SearchValue + ")";
                    else
                    {
                        if (!SearchValue.StartsWith("\"*") && SearchValue.EndsWith("*\""))
                            q += " " + AttributeName + ".StartsWith(" + SearchValue + ")";
                        else
                            q += " " + AttributeName + ".Contains(" + SearchValue + ")";
                    }

                    // Removes every asterisk from the whole fragment built so far, so NAME LIKE
                    // "ab*" ends as " NAME.StartsWith("ab")".
                    q = q.Replace("*", "");
                    break;
                case "=":
                    q += " " + AttributeName + " == " + SearchValue;
                    break;
                default:
                    // Any other operator, including NOT LIKE and IN, is written exactly as its
                    // name reads.
                    q += " " + AttributeName + " " + qOperator + " " + SearchValue;
                    break;
            }


            for (int ptc = 0; ptc < (int) ParenthesisRight; ptc++)
            {
                if (ptc == 0)
                    q += " )";
                else
                    q += ")";
            }


            return q;
        }


        /// <summary>
        /// Builds the text used by the SHP filter. Link words are upper-case, and negated operators
        /// are rewritten with NOT placed in front of the attribute.
        /// </summary>
        public virtual string ToSHPQueryString()
        {
            string q = "";

            switch (PreOperator)
            {
                case Operator.And:
                    q += " AND ";
                    break;
                case Operator.Or:
                    q += " OR ";
                    break;
                case Operator.None:
                    break;
            }

            for (int ptc = 0; ptc < (int) ParenthesisLeft; ptc++)
            {
                if (ptc == 0)
                    q += " (";
                else
                    q += "(";
            }

            var qOperator = QueryOp == null ? "" : QueryOp.Name;

            switch (qOperator)
            {
                case "LIKE":
                    q += " " + AttributeName + " LIKE " + SearchValue;
                    break;

                // NAME NOT LIKE 'a%' becomes " NOT NAME LIKE 'a%'".
                case "NOT LIKE":
                    q += " NOT " + AttributeName + " LIKE " + SearchValue;
                    break;

                // The null tests drop both IS and the search value: X IS NULL becomes " X NULL ",
                // and X IS NOT NULL becomes " NOT X NULL ".
                case "IS NULL":
                    q += " " + AttributeName + " NULL ";
                    break;

                case "IS NOT NULL":
                    q += " NOT " + AttributeName + " NULL ";
                    break;

                // IN and NOT IN put SearchValue inside one added pair of brackets, so value 1,2
                // gives " A IN (1,2)".
                case "IN":
                    q += " " + AttributeName + " IN (" + SearchValue + ")";
                    break;

                case "NOT IN":
                    q += " NOT " + AttributeName + " IN (" + SearchValue + ")";
                    break;

                default:
                    q += " " + AttributeName + " " + qOperator + " " + SearchValue;
                    break;
            }


            for (int ptc = 0; ptc < (int) ParenthesisRight; ptc++)
            {
                if (ptc == 0)
                    q += " )";
                else
                    q += ")";
            }


            return q;
        }


        /// <summary>
        /// Only a leading And/Or, in any case, is treated as the link to the previous row. A text
        /// starting with a word such as "ORDER" does not match Or.
        /// </summary>
        protected static Operator GetPreOperator(string query)
        {
            if (string.IsNullOrEmpty(query))
                return Operator.None;

            // The word must be followed by whitespace or an opening bracket, so "AND(" and "and x"
            // match while "ANDREW" does not.
            if (Regex.IsMatch(query, @"^AND[\s(]", RegexOptions.IgnoreCase))
                return Operator.And;

            if (Regex.IsMatch(query, @"^OR[\s(]", RegexOptions.IgnoreCase))
                return Operator.Or;

            return Operator.None;
        }


        /// <summary>
        /// Splits the query string provided into an observable collection of query items
        /// </summary>
        /// <param name="query"></param>
        /// <param name="useSelectAll"></param>
        /// <returns></returns>
        public static ObservableCollection<QueryItem> GetQueryItemsFromString(string query, out bool useSelectAll)
        {
            var queryItems = new ObservableCollection<QueryItem>();

            // query must not be null, because Trim is called on it. A lone * after trimming means
            // select-all and returns no rows.
            query = query.Trim();
            if (query == "*")
            {
                useSelectAll = true;
                return queryItems;
            }

            useSelectAll = false;

            int qLocation = 0, qStartLocation = 0; // Used with initial query word searching;

            // Query keyword limit here for 50 additional keywords
            int counter = 0;
            // Each pass consumes one row from the front of query. The loop ends when no text is
            // left, when the last row found no comparison operator, or after 50 rows; any text
            // still left is dropped. For example, "(NAME = 'A') OR (TYPE = 1)" yields two rows,
            // the second linked with Or, each with one bracket on either side.
            do
            {
                GetQueryFromString(ref query, queryItems, ref qLocation, ref qStartLocation);
                if (string.IsNullOrEmpty(query))
                    break;
                counter++;
            } while (!string.IsNullOrEmpty(queryItems.Last().QueryOp.Name) && counter != 50);

            return queryItems;
        }


        /// <summary>
        /// Parses one row off the front of query and appends it to queryItems, leaving query
        /// trimmed and starting at the next row's link word.
        /// </summary>
        private static void GetQueryFromString(ref string query, ObservableCollection<QueryItem> queryItems,
            ref int currentLocation, ref int startLocation)
        {
            var queryItem = new QueryItem();

            // Each parsed row gets its own copy of the operator list; QueryItemHolder later swaps
            // these copies for its shared list.
            queryItem.QueryOperators = new ObservableCollection<QueryOperator>(QuerySettings.ComparisonOperators);

            queryItem.PreOperator = GetPreOperator(query);
            switch (queryItem.PreOperator)
            {
                case Operator.And:
                    // Removes the link word by its length, 3 characters for AND and 2 for OR, then
                    // trims the gap before any bracket.
                    query = query.Substring(3).Trim();
                    break;
                case Operator.Or:
                    query = query.Substring(2).Trim();
                    break;
                case Operator.None:
                    break;
            }

            // Counts the leading opening brackets, up to 10. startLocation ends just past the last
            // one counted, so the following Substring drops them.
            queryItem.ParenthesisLeft = (Parenthesis) GetParenthesisCount(query, '(', ref currentLocation,
                ref startLocation);
            query = query.Substring(startLocation);

            var parenPos = query.IndexOf(')', startLocation);
            // A '(' before the first ')' belongs to a bracket inside the value, e.g. IN (a,b), so
            // the next ')' is taken as the row's closing bracket; a row without an opening
            // bracket ends just after the value's ')' instead.
            if (parenPos > -1 && query.Substring(0, parenPos).Contains('('))
                parenPos = queryItem.ParenthesisLeft == Parenthesis.None ? parenPos + 1 : query.IndexOf(')', parenPos + 1);

            string subQuery = ""; // Main query word
            // When a closing bracket is found, the comparison is the text before it, the run of
            // closing brackets becomes ParenthesisRight, and query continues after that run.
            // Example, with one opening bracket already removed from "(A IN (1,2)) OR B = 1": the
            // first ')' at index 9 has a '(' before it, so the next ')' at 10 is used. The closing
            // count is 1, the comparison is "A IN (1,2)" and query becomes " OR B = 1".
            if (parenPos > -1)
            {
                startLocation = parenPos;
                queryItem.ParenthesisRight = (Parenthesis) GetParenthesisCount(query, ')', ref currentLocation,
                    ref startLocation);
                subQuery = query.Substring(0, parenPos).Trim();
                query = query.Substring(parenPos + (int) queryItem.ParenthesisRight);
            }
            else
            {
                // With no closing bracket, the rest of the text is this row's comparison and query
                // becomes empty, which ends the caller's loop.
                queryItem.ParenthesisRight = Parenthesis.None;
                subQuery = query;
                query = "";
            }

            GetQueryInterior(queryItem, subQuery);

            // The row is added even when no operator was found; the caller stops after it.
            queryItems.Add(queryItem);

            query = query.Trim();
            // Both scan indexes are reset so the next row scans from the start of the shortened
            // text.
            currentLocation = 0;
            startLocation = 0;
        }


        // Splits and determines the query operator, value to search for, and field name
        private static void GetQueryInterior(QueryItem queryItm, string subQuery)
        {
            queryItm.QueryOp = GetQueryOperator(subQuery, QuerySettings.ComparisonOperators);

            // A row with no recognised operator keeps a null attribute and value.
            if (!string.IsNullOrEmpty(queryItm.QueryOp.Name))
            {
                // Split the strings into two parts
                string splitVal;

                switch (queryItm.QueryOp.Name)
                {
                    case "IS NOT NULL":
                    case "IS NULL":
                        // Nothing follows the null tests, so their split pattern has no trailing
                        // space; NAME IS NULL splits into NAME and an empty value.
                        splitVal = " " + queryItm.QueryOp.Name;
                        break;
                    default:
                        splitVal = " " + queryItm.QueryOp.Name + " ";
                        break;
                }

                // The operator name is used as a case-insensitive regular-expression pattern. Only
                // the first two parts are kept: NAME = 'A' gives attribute NAME and value 'A'.
                string[] subQueryPair = Regex.Split(subQuery, splitVal, RegexOptions.IgnoreCase);

                if (subQueryPair.Count() > 0)
                    queryItm.AttributeName = subQueryPair[0].Trim();


                if (subQueryPair.Count() > 1)
                    queryItm.SearchValue = subQueryPair[1].Trim();
            }
        }


        private static readonly IList<string> FunctionList = new List<string> // Not Used Currently
        {
            // Aggregate Functions 
            "LOWER", "UPPER", "AVG", "CHECKSUM_AGG", "COUNT", "COUNT_BIG", "GROUPING", "GROUPING_ID", "MAX", "MIN",
            "STDEV", "STDEVP", "SUM", "VAR", "VARP",

            // Analytic Functions
            "CUME_DIST", "FIRST_VALUE", "LAG", "LAST_VALUE", "LEAD", "PERCENTILE_CONT", "PERCENTILE_DISC",
            "PERCENT_RANK", "TERTIARY_WEIGHTS",

            // Conversion Functions
            "COLLATIONPROPERTY", "CAST", "CONVERT", "ENCRYPTBYKEY", "DECRYPTBYKEY", "ENCRYPTBYPASSPHRASE",
            "DECRYPTBYPASSPHRASE",
            "KEY_ID", "KEY_GUID", "DECRYPTBYKEYAUTOASYMKEY", "KEY_NAME", "SYMKEYPROPERTY",

            // Date and Time Functions
            "DATALENGTH", "IDENT_SEED", "IDENT_CURRENT", "IDENTITY", "IDENT_INCR", "DATENAME", "DATEPART", "DAY",
            "MONTH",
            "YEAR", "DATEFROMPARTS", "DATETIME2FROMPARTS", "DATETIMEFROMPARTS",
            "DATETIMEOFFSETFROMPARTS", "SMALLDATETIMEFROMPARTS", "TIMEFROMPARTS", "DATEDIFF", "DATEDIFF_BIG", "DATEADD",
            "EOMONTH", "SWITCHOFFSET", "TODATETIMEOFFSET", "ISDATE",

            // JSON Functions
            "ISJSON", "JSON_VALUE", "JSON_QUERY", "JSON_MODIFY",

            // Logical Functions
            "CHOOSE", "IIF",

            // Math Functions
            "ABS", "DEGREES", "ACOS", "EXP", "ROUND", "ASIN", "FLOOR", "SIGN", "ATAN", "LOG", "SIN", "ATN2", "LOG10",
            "SQRT", "CEILING", "PI", "SQUARE", "COS", "POWER", "TAN", "COT", "RADIANS",

            // Ranking Functions
            "RANK", "NTILE", "DENSE_RANK", "ROW_NUMBER",

            // String Functions
            "ASCII", "LTRIM", "SOUNDEX", "CHAR", "NCHAR", "SPACE", "CHARINDEX", "PATINDEX", "STR", "CONCAT", "QUOTENAME",
            "STRING_ESCAPE", "DIFFERENCE", "REPLACE", "STRING_SPLIT", "FORMAT",
            "REPLICATE", "STUFF", "LEFT", "REVERSE", "SUBSTRING", "LEN", "RIGHT", "UNICODE", "LOWER", "RTRIM", "UPPER",
            "PATINDEX", "TEXTVALID", "TEXTPTR"
        };


        // Gets the query operator from the sub-query
        private static QueryOperator GetQueryOperator(string query, List<QueryOperator> comparisonOperators)
        {
            // Empty text returns a new QueryOperator; callers treat a null or empty Name as no
            // operator.
            if (string.IsNullOrEmpty(query))
                return new QueryOperator();

            // The text is upper-cased and split on whitespace. An operator is therefore found only
            // as a whole, space-separated, upper-case token: "A = 1" finds = if the settings list
            // holds it, while "A=1" finds nothing.
            var queryParts = query.ToUpper().Split(new char[0], System.StringSplitOptions.RemoveEmptyEntries);

            // Get the comparison operators in the query
            List<QueryOperator> foundQOperators =
                comparisonOperators.Where(p => (queryParts.Contains(p.Name))).ToList();

            // Check for the NOT x - operators
            CheckForSpaceComparisonOperators(comparisonOperators, queryParts, foundQOperators);

            // Get the largest found operators such as NOT IN and not partial IN
            if (foundQOperators.Count == 0)
                return new QueryOperator();
            if (foundQOperators.Count == 1)
                return foundQOperators.First();

            // Among several matches the longest name wins, so NOT IN beats a separate IN token.
            // OrderByDescending is stable, so names of equal length keep their settings-list
            // order.
            foundQOperators = foundQOperators.OrderByDescending(x => x.Name.Length).ToList();
            return foundQOperators.First();
        }


        // Checks for x NOT x operators (not, is)
        private static void CheckForSpaceComparisonOperators(List<QueryOperator> comparisonOperators,
            string[] queryParts,
            List<QueryOperator> foundQOperators)
        {
            // Multi-word names can never equal a single token, so they are found by looking ahead;
            // only NOT IN, IS NULL and IS NOT NULL are handled. The first one found is added and
            // the scan stops. First() requires the settings list to hold that exact name.
            for (int i = 0; i < queryParts.Count(); i++)
            {
                switch (queryParts[i])
                {
                    case "NOT":
                        if (i + 1 < queryParts.Count() && queryParts[i + 1] == "IN")
                        {
                            foundQOperators.Add(comparisonOperators.Where(p => p.Name == "NOT IN").First());
                            return;
                        }

                        break;
                    case "IS":
                        if (i + 1 < queryParts.Count())
                        {
                            if (queryParts[i + 1] == "NULL")
                            {
                                foundQOperators.Add(comparisonOperators.Where(p => p.Name == "IS NULL").First());
                                return;
                            }

                            if (queryParts[i + 1] == "NOT" && i + 2 < queryParts.Count() &&
                                queryParts[i + 2] == "NULL")
                            {
                                foundQOperators.Add(comparisonOperators.Where(p => p.Name == "IS NOT NULL").First());
                                return;
                            }
                        }

                        break;
                }
            }
        }


        /// <summary>
        /// Counts consecutive copies of paren as GetNextNonWhiteChar returns them from
        /// startLocation, moving startLocation past each one. A currentLocation of -1 ends the
        /// loop. Counts above 10 are reported as 10.
        /// </summary>
        private static int GetParenthesisCount(string query, char paren, ref int currentLocation,
            ref int startLocation)
        {
            int parenCount = 0;


            while (query.GetNextNonWhiteChar(startLocation, ref currentLocation) == paren)
            {
                parenCount++;
                startLocation = currentLocation + 1;
                if (currentLocation == -1)
                    break;
            }

            if (parenCount < 11)
                return parenCount;
            return 10;
        }


        /// <summary>
        /// Maps a run of 1 to 10 brackets of either kind to a name from OneParen to TenParen. Any
        /// other text, including an empty or mixed run, gives an empty string.
        /// </summary>
        public string ConvertRightParen(string selectedVal)
        {
            var selStr = "";

            switch (selectedVal)
            {
                case "(":
                case ")":
                    selStr = "OneParen";
                    break;
                case "((":
                case "))":
                    selStr = "TwoParen";
                    break;
                case "(((":
                case ")))":
                    selStr = "ThreeParen";
                    break;
                case "((((":
                case "))))":
                    selStr = "FourParen";
                    break;
                case "(((((":
                case ")))))":
                    selStr = "FiveParen";
                    break;
                case "((((((":
                case "))))))":
                    selStr = "SixParen";
                    break;
                case "(((((((":
                case ")))))))":
                    selStr = "SevenParen";
                    break;
                case "((((((((":
                case "))))))))":
                    selStr = "EightParen";
                    break;
                case "(((((((((":
                case ")))))))))":
                    selStr = "NineParen";
                    break;
                case "((((((((((":
                case "))))))))))":
                    selStr = "TenParen";
                    break;
            }

            return selStr;
        }


        /// <summary>
        /// Uses the same mapping as ConvertRightParen, for the left bracket choice.
        /// </summary>
        public string ConvertLeftParen(string selectedVal)
        {
            var selStr = "";

            switch (selectedVal)
            {
                case "(":
                case ")":
                    selStr = "OneParen";
                    break;
                case "((":
                case "))":
                    selStr = "TwoParen";
                    break;
                case "(((":
                case ")))":
                    selStr = "ThreeParen";
                    break;
                case "((((":
                case "))))":
                    selStr = "FourParen";
                    break;
                case "(((((":
                case ")))))":
                    selStr = "FiveParen";
                    break;
                case "((((((":
                case "))))))":
                    selStr = "SixParen";
                    break;
                case "(((((((":
                case ")))))))":
                    selStr = "SevenParen";
                    break;
                case "((((((((":
                case "))))))))":
                    selStr = "EightParen";
                    break;
                case "(((((((((":
                case ")))))))))":
                    selStr = "NineParen";
                    break;
                case "((((((((((":
                case "))))))))))":
                    selStr = "TenParen";
                    break;
            }

            return selStr;
        }
    }
}
