/*
 * Builds shared, static catalogs of query-expression pieces, operators and functions, each holding
 * a display name, a description, signature text and an example. It also answers which comparison
 * operators fit a given FDO property data type. The static constructor first creates ten empty
 * lists and then fills each one through its own Create method, so every catalog is full before any
 * static member is first read. GetQuerysByType passes a data type to GetApplicableExpressions,
 * which keeps only the ComparisonOperators entries whose DataTypes list contains that type, in
 * catalog order. The function catalogs and the other operator lists are only built and exposed
 * here; nothing in this class filters them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AeccSHPImportExportApp.Properties;
using OSGeo.FDO.Schema;
using System;
using System.Linq;

namespace AeccSHPImportExportApp.Query
{
    /// <summary>
    /// All members are static, so the process has one set of catalogs. Any code that appends to a
    /// list, edits an entry or replaces a list through a setter changes what every later reader
    /// sees, GetQuerysByType included.
    /// </summary>
    public class QuerySettings
    {
        /// <summary>
        /// Runs once, before the first access to any static member. Callers such as GetQuerysByType
        /// therefore always see filled lists, unless other code has replaced or cleared them
        /// through the public setters afterwards.
        /// </summary>
        static QuerySettings()
        {
            // All ten lists are assigned before any Create call because each Create method calls
            // Add on its property. A Create call moved above its list's assignment would run
            // against a null property.
            MathOperators = new List<QueryOperator>();
            ComparisonOperators = new List<QueryOperator>();
            LogicalOperators = new List<QueryOperator>();
            OthersOperators = new List<QueryOperator>();
            ConversionFunctions = new List<QueryFunctions>();
            MathFunctions = new List<QueryFunctions>();
            TextFunctions = new List<QueryFunctions>();
            DateFunctions = new List<QueryFunctions>();
            GeometricFunctions = new List<QueryFunctions>();
            LocationFunctions = new List<QueryFunctions>();
            // The Create methods don't depend on one another and may run in any order. Each one
            // only appends, so running one a second time would put duplicate entries in its list,
            // and in GetQuerysByType results for ComparisonOperators.
            CreateMathOperators();
            CreateComparisonOperators();
            CreateLogicalOperators();
            CreateOthersOperators();
            CreateConversionFunctions();
            CreateMathFunctions();
            CreateTextFunctions();
            CreateDateFunctions();
            CreateGeometricFunctions();
            CreateLocationFunctions();
        }      

        /// <summary>
        /// Holds +, -, *, / in that order. Each has QueryObjectType set to double and no DataTypes
        /// assigned here, so GetQuerysByType never returns them.
        /// </summary>
        public static List<QueryOperator> MathOperators { get; set; }

        /// <summary>
        /// The only list GetApplicableExpressions reads. The order of the Add calls in
        /// CreateComparisonOperators is the order of every GetQuerysByType result, and replacing
        /// this list through the setter changes all later results.
        /// </summary>
        public static List<QueryOperator> ComparisonOperators { get; set; }

        /// <summary>
        /// Holds AND and OR. Only the text fields are set on these entries.
        /// </summary>
        public static List<QueryOperator> LogicalOperators { get; set; }

        /// <summary>
        /// Holds the single grouping entry ().
        /// </summary>
        public static List<QueryOperator> OthersOperators { get; set; }

        /// <summary>
        /// Holds NullValue followed by the To... conversions, in insertion order.
        /// </summary>
        public static List<QueryFunctions> ConversionFunctions { get; set; }

        /// <summary>
        /// Holds the numeric and trigonometric functions in insertion order. Most descriptions
        /// state which data type each function returns.
        /// </summary>
        public static List<QueryFunctions> MathFunctions { get; set; }

        /// <summary>
        /// Holds string functions, from Concat to Upper, in insertion order.
        /// </summary>
        public static List<QueryFunctions> TextFunctions { get; set; }

        /// <summary>
        /// Holds date functions, from AddMonths to MonthsBetween.
        /// </summary>
        public static List<QueryFunctions> DateFunctions { get; set; }

        /// <summary>
        /// Holds the two measurement functions, Area2D and Length2D.
        /// </summary>
        public static List<QueryFunctions> GeometricFunctions { get; set; }

        /// <summary>
        /// Holds spatial selection entries that carry DisplayText and a shape-based Signature
        /// rather than a call form, and have no Example.
        /// </summary>
        public static List<QueryFunctions> LocationFunctions { get; set; }

        /// <summary>
        /// Returns a new ObservableCollection on each call, so a caller can bind to or edit the
        /// collection without changing ComparisonOperators. The QueryOperator objects inside are
        /// the shared catalog instances, though, so editing one of them changes it for every later
        /// call.
        /// </summary>
        public static ObservableCollection<QueryOperator> GetQuerysByType(DataType dataTyp)
        {
            // Starts as an empty collection, so a value that matches no case still gets an empty,
            // non-null result.
            var expressionItems = new ObservableCollection<QueryOperator>();
            // Each case passes its own label straight to GetApplicableExpressions, so every listed
            // type is filtered the same way and the result equals a direct call with that type.
            switch (dataTyp)
            {
                // String is added to =, <>, LIKE, IS NULL and IS NOT NULL. Among the typed
                // entries, a text property gets those five in catalog order, and the range
                // operators <, >, <= and >= are left out.
                case DataType.DataType_String:
                    expressionItems = GetApplicableExpressions(DataType.DataType_String);
                    break;
                // Among the typed entries, Boolean appears only in = and <>. This case returns
                // those two in that order, with neither the range operators nor the null tests.
                case DataType.DataType_Boolean:
                    expressionItems = GetApplicableExpressions(DataType.DataType_Boolean);
                    break;
                // Byte is added by hand to every operator that also takes the number types. It
                // gets the same eight operators as Int32: =, <, >, <=, >=, <>, IS NULL, IS NOT
                // NULL.
                case DataType.DataType_Byte:
                    expressionItems = GetApplicableExpressions(DataType.DataType_Byte);
                    break;
                // No operator here puts BLOB or CLOB into its DataTypes. These two cases can match
                // only LIKE, IN or NOT IN, whose starting lists this file doesn't assign, and only
                // if those lists already hold the type.
                case DataType.DataType_BLOB:
                    expressionItems = GetApplicableExpressions(DataType.DataType_BLOB);
                    break;
                case DataType.DataType_Int16:
                    expressionItems = GetApplicableExpressions(DataType.DataType_Int16);
                    break;
                // The numeric types come from GetNumberDataTypes. Int32, like Int16, Int64,
                // Double, Single and Decimal, gets =, <, >, <=, >=, <>, IS NULL and IS NOT NULL.
                case DataType.DataType_Int32:
                    expressionItems = GetApplicableExpressions(DataType.DataType_Int32);
                    break;
                case DataType.DataType_Int64:
                    expressionItems = GetApplicableExpressions(DataType.DataType_Int64);
                    break;
                case DataType.DataType_Double:
                    expressionItems = GetApplicableExpressions(DataType.DataType_Double);
                    break;
                case DataType.DataType_Single:
                    expressionItems = GetApplicableExpressions(DataType.DataType_Single);
                    break;
                // DateTime is added to <, >, <=, >=, <>, IS NULL and IS NOT NULL but not to =.
                // This case returns those seven in that order, with no plain equality test.
                case DataType.DataType_DateTime:
                    expressionItems = GetApplicableExpressions(DataType.DataType_DateTime);
                    break;
                case DataType.DataType_Decimal:
                    expressionItems = GetApplicableExpressions(DataType.DataType_Decimal);
                    break;
                case DataType.DataType_CLOB:
                    expressionItems = GetApplicableExpressions(DataType.DataType_CLOB);
                    break;
            }
            return expressionItems;
        }

        /// <summary>
        /// Filters ComparisonOperators with LINQ Where, which keeps the source order, and copies
        /// the matches into a fresh collection. Each entry must have a non-null DataTypes list,
        /// because Contains is called on every entry. Example: for DataType_Boolean, = and &lt;&gt;
        /// pass the test, while &lt; fails because its list holds only numbers, DateTime and Byte.
        /// </summary>
        private static ObservableCollection<QueryOperator> GetApplicableExpressions(DataType dataType) {
            return new ObservableCollection<QueryOperator>(ComparisonOperators.Where(c => c.DataTypes.Contains(dataType)).ToList());
        }

        /// <summary>
        /// Builds the arithmetic operators. Each one's Name and Signature are the same symbol and
        /// its Example is empty. Every entry is a new object, so changing one doesn't affect the
        /// others.
        /// </summary>
        private static void CreateMathOperators()
        {
            var queryOperator = new QueryOperator();
            queryOperator.Name = "+";
            queryOperator.Description = Resources.Add;
            queryOperator.Signature = "+";
            queryOperator.Example = "";
            // QueryObjectType is double for all four. No DataTypes list is assigned, and only
            // ComparisonOperators is filtered by type, so these never reach GetQuerysByType.
            queryOperator.QueryObjectType = typeof(double);
            MathOperators.Add(queryOperator);

            var queryOperator2 = new QueryOperator();
            queryOperator2.Name = "-";
            queryOperator2.Description = Resources.Subtract;
            queryOperator2.Signature = "-";
            queryOperator2.Example = "";
            queryOperator2.QueryObjectType = typeof(double);
            MathOperators.Add(queryOperator2);


            var queryOperator3 = new QueryOperator();
            queryOperator3.Name = "*";
            queryOperator3.Description = Resources.Multiply;
            queryOperator3.Signature = "*";
            queryOperator3.Example = "";
            queryOperator3.QueryObjectType = typeof(double);
            MathOperators.Add(queryOperator3);

            var queryOperator4 = new QueryOperator();
            queryOperator4.Name = "/";
            queryOperator4.Description = Resources.Divide;
            queryOperator4.Signature = "/";
            queryOperator4.Example = "";
            queryOperator4.QueryObjectType = typeof(double);
            MathOperators.Add(queryOperator4);
        }

        /// <summary>
        /// The order of the Add calls here fixes the order of every GetQuerysByType result. Most
        /// entries start from a fresh GetNumberDataTypes list and append extra types to it, while
        /// LIKE, IN and NOT IN keep the DataTypes list a new QueryOperator already holds.
        /// </summary>
        private static void CreateComparisonOperators()
        {
            // Equality accepts the six number types plus String, Boolean and Byte but not
            // DateTime. A date property is offered <> and the range tests but not =.
            var queryOperatorEqual = new QueryOperator();
            queryOperatorEqual.Name = "=";
            queryOperatorEqual.Description = Resources.Equal_to;
            queryOperatorEqual.Signature = "=";
            queryOperatorEqual.Example = "";
            // GetNumberDataTypes returns a new list on each call, so the Adds below change only
            // this operator's types. One shared list would leak String, Boolean and Byte into
            // every other operator built from it.
            queryOperatorEqual.DataTypes = GetNumberDataTypes();
            queryOperatorEqual.DataTypes.Add(DataType.DataType_String);
            queryOperatorEqual.DataTypes.Add(DataType.DataType_Boolean);
            queryOperatorEqual.DataTypes.Add(DataType.DataType_Byte);
            queryOperatorEqual.QueryObjectType = typeof(object);
            ComparisonOperators.Add(queryOperatorEqual);

            // The range operators add DateTime and Byte to the number list but never String or
            // Boolean. Text and Boolean properties are therefore not offered <, >, <= or >=.
            var queryOperatorLess = new QueryOperator();
            queryOperatorLess.Name = "<";
            queryOperatorLess.Description = Resources.Less_than;
            queryOperatorLess.Signature = "<";
            queryOperatorLess.Example = "";
            queryOperatorLess.DataTypes = GetNumberDataTypes();
            queryOperatorLess.DataTypes.Add(DataType.DataType_DateTime);
            queryOperatorLess.DataTypes.Add(DataType.DataType_Byte);
            queryOperatorLess.QueryObjectType = typeof(double);
            ComparisonOperators.Add(queryOperatorLess);


            // Built with the same type set as <: the six numeric types, DateTime and Byte.
            var queryOperatorMore = new QueryOperator();
            queryOperatorMore.Name = ">";
            queryOperatorMore.Description = Resources.Greater_than;
            queryOperatorMore.Signature = ">";
            queryOperatorMore.Example = "";
            queryOperatorMore.DataTypes = GetNumberDataTypes();
            queryOperatorMore.DataTypes.Add(DataType.DataType_DateTime);
            queryOperatorMore.DataTypes.Add(DataType.DataType_Byte);
            queryOperatorMore.QueryObjectType = typeof(double);
            ComparisonOperators.Add(queryOperatorMore);

            // Same type set as <, from its own fresh list, so later changes to one operator's
            // DataTypes don't reach this one.
            var queryOperatorLessOrEqual = new QueryOperator();
            queryOperatorLessOrEqual.Name = "<=";
            queryOperatorLessOrEqual.Description = Resources.Less_than_or_equal_to;
            queryOperatorLessOrEqual.Signature = "<=";
            queryOperatorLessOrEqual.Example = "";
            queryOperatorLessOrEqual.DataTypes = GetNumberDataTypes();
            queryOperatorLessOrEqual.DataTypes.Add(DataType.DataType_DateTime);
            queryOperatorLessOrEqual.DataTypes.Add(DataType.DataType_Byte);
            queryOperatorLessOrEqual.QueryObjectType = typeof(double);
            ComparisonOperators.Add(queryOperatorLessOrEqual);

            // Same type set as the other range operators. It is the last of the four range tests
            // in catalog order.
            var queryOperatorMoreOrEqual = new QueryOperator();
            queryOperatorMoreOrEqual.Name = ">=";
            queryOperatorMoreOrEqual.Description = Resources.Greater_than_or_equal_to;
            queryOperatorMoreOrEqual.Signature = ">=";
            queryOperatorMoreOrEqual.Example = "";
            queryOperatorMoreOrEqual.DataTypes = GetNumberDataTypes();
            queryOperatorMoreOrEqual.DataTypes.Add(DataType.DataType_DateTime);
            queryOperatorMoreOrEqual.DataTypes.Add(DataType.DataType_Byte);
            queryOperatorMoreOrEqual.QueryObjectType = typeof(double);
            ComparisonOperators.Add(queryOperatorMoreOrEqual);

            // <> is the broadest entry: numbers plus String, DateTime, Boolean and Byte. It
            // appears in the result for every type the switch handles except BLOB and CLOB.
            var queryOperatorNotEqual = new QueryOperator();
            queryOperatorNotEqual.Name = "<>";
            queryOperatorNotEqual.Description = Resources.Not_equal_to ;
            queryOperatorNotEqual.Signature = "<>";
            queryOperatorNotEqual.Example = ""; 
            queryOperatorNotEqual.DataTypes = GetNumberDataTypes();
            queryOperatorNotEqual.DataTypes.Add(DataType.DataType_String);
            queryOperatorNotEqual.DataTypes.Add(DataType.DataType_DateTime);
            queryOperatorNotEqual.DataTypes.Add(DataType.DataType_Boolean);
            queryOperatorNotEqual.DataTypes.Add(DataType.DataType_Byte);
            queryOperatorNotEqual.QueryObjectType = typeof(double);
            ComparisonOperators.Add(queryOperatorNotEqual);

            // LIKE is the only comparison here that takes String alone from this file.
            var queryOperatorLike = new QueryOperator();
            queryOperatorLike.Name = "LIKE";
            queryOperatorLike.Description = Resources.Text_matches_pattern;
            queryOperatorLike.Signature = "LIKE";
            queryOperatorLike.Example = "";
            // Appends String to the list the new QueryOperator already holds instead of assigning
            // a new one, so LIKE gets no number types. This Add needs that starting list to be
            // non-null.
            queryOperatorLike.DataTypes.Add(DataType.DataType_String);
            queryOperatorLike.QueryObjectType = typeof(string);
            ComparisonOperators.Add(queryOperatorLike);

            // IN has no DataTypes assigned here, so whether GetQuerysByType returns it depends
            // only on the list a new QueryOperator starts with. Its Signature, "[Property] IN",
            // differs from its Name, unlike most entries here.
            var queryOperatorIN = new QueryOperator();
            queryOperatorIN.Name = "IN";
            queryOperatorIN.Description = Resources.Test_if_given_property_is_contained_in_specified_set;
            queryOperatorIN.Signature = "[Property] IN";
            queryOperatorIN.Example = "ID IN (10, 15, 20)";
            queryOperatorIN.QueryObjectType = typeof(string);
            ComparisonOperators.Add(queryOperatorIN);

            // Like IN, NOT IN gets no DataTypes here, so its presence in typed results rests on
            // the starting list. It uses typeof(object), whereas IN uses typeof(string).
            var queryOperatorNotIN = new QueryOperator();
            queryOperatorNotIN.Name = "NOT IN";
            queryOperatorNotIN.Description = Resources.Test_if_given_property_is_not__contained_in_specified_set;
            queryOperatorNotIN.Signature = "NOT IN";
            queryOperatorNotIN.Example = "ID NOT IN (10, 15, 20)";
            queryOperatorNotIN.QueryObjectType = typeof(object);
            ComparisonOperators.Add(queryOperatorNotIN);

            // The null test covers numbers, String, DateTime and Byte but not Boolean. Boolean
            // properties are therefore not offered IS NULL or IS NOT NULL through GetQuerysByType.
            var queryOperatorISNULL = new QueryOperator();
            queryOperatorISNULL.Name = "IS NULL";
            queryOperatorISNULL.Description = Resources.Test_if_given_property_is_null;
            queryOperatorISNULL.Signature = "[Property] NULL";
            // The Example comes from the Resources class, while the Signature is a fixed literal.
            // Only the Example follows the resource files.
            queryOperatorISNULL.Example = Resources.Roof_Height_NULL;
            queryOperatorISNULL.DataTypes = GetNumberDataTypes();
            queryOperatorISNULL.DataTypes.Add(DataType.DataType_String);
            queryOperatorISNULL.DataTypes.Add(DataType.DataType_DateTime);
            queryOperatorISNULL.DataTypes.Add(DataType.DataType_Byte);
            queryOperatorISNULL.QueryObjectType = typeof(object);
            ComparisonOperators.Add(queryOperatorISNULL);

            // Holds the same type set as IS NULL, built from its own fresh list, so the two
            // entries can't affect each other's DataTypes.
            var queryOperatorISNOTNULL = new QueryOperator();
            queryOperatorISNOTNULL.Name = "IS NOT NULL";
            queryOperatorISNOTNULL.Description = "";
            queryOperatorISNOTNULL.Signature = "NOT [Property] NULL";
            queryOperatorISNOTNULL.Example = Resources.NOT_Roof_Height_NULL;
            queryOperatorISNOTNULL.DataTypes = GetNumberDataTypes();
            queryOperatorISNOTNULL.DataTypes.Add(DataType.DataType_String);
            queryOperatorISNOTNULL.DataTypes.Add(DataType.DataType_DateTime);
            queryOperatorISNOTNULL.DataTypes.Add(DataType.DataType_Byte);
            queryOperatorISNOTNULL.QueryObjectType = typeof(object);
            ComparisonOperators.Add(queryOperatorISNOTNULL);
        }

        /// <summary>
        /// Gives AND and OR only their text fields. Neither gets DataTypes or QueryObjectType, and
        /// they live outside ComparisonOperators, so GetApplicableExpressions never considers them.
        /// </summary>
        private static void CreateLogicalOperators()
        {
            var queryOperatorAnd = new QueryOperator();
            queryOperatorAnd.Name = "AND";
            queryOperatorAnd.Description = Resources.Logical_AND;
            queryOperatorAnd.Signature = "AND";
            queryOperatorAnd.Example = "";
            LogicalOperators.Add(queryOperatorAnd);

            var queryOperatorOr = new QueryOperator();
            queryOperatorOr.Name = "OR";
            queryOperatorOr.Description = Resources.Logical_Or;
            queryOperatorOr.Signature = "OR";
            queryOperatorOr.Example = "";
            LogicalOperators.Add(queryOperatorOr);
        }

        /// <summary>
        /// Holds the single grouping entry. Its Description and Example come from resources and its
        /// Signature is the literal pair of parentheses.
        /// </summary>
        private static void CreateOthersOperators()
        {
            var queryOperatorParentheses = new QueryOperator();
            queryOperatorParentheses.Name = "()";
            queryOperatorParentheses.Description = Resources.Grouping_of_expressions;
            queryOperatorParentheses.Signature = "()";
            queryOperatorParentheses.Example = Resources.WidthOffsetWidthOffset;
            OthersOperators.Add(queryOperatorParentheses);
        }

        /// <summary>
        /// Only NullValue's Description and Example and ToDate's Description come from Resources.
        /// The other descriptions here are fixed English literals and don't change with the
        /// resource files. Resource values are read once, when the type initializes, so later
        /// changes to the resource culture don't update these entries.
        /// </summary>
        private static void CreateConversionFunctions()
        {
            var queryFunctionNullValue = new QueryFunctions();

            queryFunctionNullValue.Name = "NullValue";
            queryFunctionNullValue.Description = Resources.Evaluates_two_properties_If_the_first_one_is_not_null_NullValue_returns_the_value_for_that_property_Otherwise_NullValue_returns_the_second_property_value_;
            // Both arguments are written as Text_Property. Per its Description, the second value
            // is returned when the first is null.
            queryFunctionNullValue.Signature = "NullValue(Text_Property, Text_Property)";            
            queryFunctionNullValue.Example = Resources.NullValueParcel_OwnerNo_Owner_Listed;
            ConversionFunctions.Add(queryFunctionNullValue);

            // The Example shows a quoted literal passed as the argument, whereas the Signature
            // names a property.
            var queryFunctionToDate = new QueryFunctions();            
            queryFunctionToDate.Name = "ToDate";
            queryFunctionToDate.Description = Resources.Converts_a_Text_string;
            queryFunctionToDate.Signature = "ToDate(Text_Property)";
            queryFunctionToDate.Example = "ToDate('2013-05-03')";
            ConversionFunctions.Add(queryFunctionToDate);

            var queryFunctionToDouble = new QueryFunctions();            
            queryFunctionToDouble.Name = "ToDouble";
            queryFunctionToDouble.Description = "Converts a numeric or Text string to a double-precision, floating-point number.";
            queryFunctionToDouble.Signature = "ToDouble(Text_Property)";
            queryFunctionToDouble.Example = "ToDouble(Parcel_Value)";
            ConversionFunctions.Add(queryFunctionToDouble);

            var queryFunctionToFloat = new QueryFunctions();
            queryFunctionToFloat.Name = "ToFloat";
            queryFunctionToFloat.Description = "Converts a numeric or Text string to a single-precision floating-point number.";
            queryFunctionToFloat.Signature = "ToFloat(Text_Property)";
            queryFunctionToFloat.Example = "ToFloat(Parcel_Value)";
            ConversionFunctions.Add(queryFunctionToFloat);

            var queryFunctionToInt32 = new QueryFunctions();
            queryFunctionToInt32.Name = "ToInt32";
            queryFunctionToInt32.Description = "Converts a numeric or string expression to an int32.";
            queryFunctionToInt32.Signature = "ToInt32(Text_Property)";
            queryFunctionToInt32.Example = "ToInt32(Parcel_Value)";
            ConversionFunctions.Add(queryFunctionToInt32);

            var queryFunctionToInt64 = new QueryFunctions();
            queryFunctionToInt64.Name = "ToInt64";
            queryFunctionToInt64.Description = "Converts a numeric or string expression to an int64.";                        
            queryFunctionToInt64.Signature = "ToInt64(Text_Property)";
            queryFunctionToInt64.Example = "ToInt64(Parcel_Value)";
            ConversionFunctions.Add(queryFunctionToInt64);

            // ToString's Signature takes a general Property rather than Text_Property, because per
            // its Description it also accepts date/time values.
            var queryFunctionToString = new QueryFunctions();
            queryFunctionToString.Name = "ToString";
            queryFunctionToString.Description = "Converts a property to a string If the property is a date/time the returned string  is is datetime in ISO8601 format.";
            queryFunctionToString.Signature = "ToString(Property) ";
            queryFunctionToString.Example = "ToString(Pipe_Diameter)";
            ConversionFunctions.Add(queryFunctionToString);


        }

        /// <summary>
        /// Math functions set only Name, Description, Signature and Example. Nothing in this class
        /// filters them by data type, so a reader of MathFunctions always gets the whole list in
        /// insertion order.
        /// </summary>
        private static void CreateMathFunctions()
        {
            var queryFunctionAbs = new QueryFunctions();
            queryFunctionAbs.Name = "Abs";
            queryFunctionAbs.Description = "Returns the absolute value of a number (without its sign) using the input data type.";
            queryFunctionAbs.Signature = "Abs(Numeric_Property)";            
            queryFunctionAbs.Example = "Abs(Pipe_Angle)";
            MathFunctions.Add(queryFunctionAbs);

            var queryFunctionAcos = new QueryFunctions();
            queryFunctionAcos.Name = "Acos";
            queryFunctionAcos.Description = "This isn't BIM!, or inverse cosine, of a number between or equal to -1 and 1. (Arccosine is the angle that has a cosine equal to a given number.) The returned value is in radians with a Double data type.";
            queryFunctionAcos.Signature = "Acos(Numeric_Property)";
            queryFunctionAcos.Example = "Acos(Pipe_Property)";
            MathFunctions.Add(queryFunctionAcos);

            var queryFunctionAsin = new QueryFunctions();
            queryFunctionAsin.Name = "Asin";
            queryFunctionAsin.Description = "Returns the arcsine, or inverse sine, of a number between or equal to -1 and 1. (Asin is the angle that has a sine equal to a given number.) The returned value is in radians with a Double data type.";
            queryFunctionAsin.Signature = "Asin(Numeric_Property)";
            queryFunctionAsin.Example = "Asin(Pipe_Property)";
            MathFunctions.Add(queryFunctionAsin);

            var queryFunctionAtan = new QueryFunctions();
            queryFunctionAtan.Name = "Atan";
            queryFunctionAtan.Description = "Returns the arctangent, or inverse tangent, of any number. (Atan is the angle that has a tangent equal to a given number.) The returned value is in radians with a Double data type.";            
            queryFunctionAtan.Signature = "Atan(Numeric Property)";
            queryFunctionAtan.Example = "Atan(Pipe_Property)";
            MathFunctions.Add(queryFunctionAtan);

            // Atan2 is one of the two-argument math entries, with x first and then y in both
            // Signature and Example.
            var queryFunctionAtan2 = new QueryFunctions();
            queryFunctionAtan2.Name = "Atan2";
            queryFunctionAtan2.Description = "Returns the arctangent, or inverse tangent, of X and Y coordinates of a point. Each coordinate can be any real number. The returned value is in radians with a Double data type.";
            queryFunctionAtan2.Signature = "Atan2(x_Numeric_Property, y_Numeric_Property)";
            queryFunctionAtan2.Example = "Atan2(NS_Street_Property, EW_Street_Property)";
            MathFunctions.Add(queryFunctionAtan2);

            var queryFunctionCeil = new QueryFunctions();
            queryFunctionCeil.Name = "Ceil";
            queryFunctionCeil.Description = "Rounds a number up to the next highest integer. The return value uses the input data type.";
            queryFunctionCeil.Signature = "Ceil(Numeric_Property)";
            queryFunctionCeil.Example = "Ceil(Part_Cost)";
            MathFunctions.Add(queryFunctionCeil);

            var queryFunctionCos = new QueryFunctions();
            queryFunctionCos.Name = "Cos";
            queryFunctionCos.Description = "Returns the cosine of an angle. The returned value has a Double data type. (In a right triangle, the cosine of an angle is the ratio of the adjacent side to the hypotenuse.)";
            queryFunctionCos.Signature = "Cos(Angle_Property)";
            queryFunctionCos.Example = "Cos(Pipe_Angle)";
            MathFunctions.Add(queryFunctionCos);

            var queryFunctionExp = new QueryFunctions();
            queryFunctionExp.Name = "Exp";
            queryFunctionExp.Description = "Returns e raised to the specified power, where e = 2.71828183, as a Double data type.";
            queryFunctionExp.Signature = "Exp(Numeric_Property)";
            queryFunctionExp.Example = "Exp(Street_Length_Property)";
            MathFunctions.Add(queryFunctionExp);

            var queryFunctionFloor = new QueryFunctions();
            queryFunctionFloor.Name = "Floor";
            queryFunctionFloor.Description = "Rounds a number down to the next lowest integer. The return value uses the input data type.";
            queryFunctionFloor.Signature = "Floor(Numeric_Property)";
            queryFunctionFloor.Example = "Floor(Part_Cost)";
            MathFunctions.Add(queryFunctionFloor);

            var queryFunctionLn = new QueryFunctions();
            queryFunctionLn.Name = "Ln";
            queryFunctionLn.Description = "Returns the natural logarithm of a positive number. The returned value has a Double data type. The natural log is often used to determine how long it will take to achieve a stated level.";
            queryFunctionLn.Signature = "Ln(Numeric Property)";
            queryFunctionLn.Example = "Ln(Desired_Level_Property)";
            MathFunctions.Add(queryFunctionLn);

            // Log takes the base as its first argument, so Log(10,Cost_Property) is a base-10
            // logarithm of Cost_Property.
            var queryFunctionLog = new QueryFunctions();
            queryFunctionLog.Name = "Log";
            queryFunctionLog.Description = "Returns the logarithm, to the base specified, of a number. The returned value has a Double data type. The base can be any positive value other than 1 and the number can be any positive value.";
            queryFunctionLog.Signature = "Log(Base, Numeric_Property)";
            queryFunctionLog.Example = "Log(10,Cost_Property)";
            MathFunctions.Add(queryFunctionLog);

            var queryFunctionMod = new QueryFunctions();
            queryFunctionMod.Name = "Mod";
            queryFunctionMod.Description = "Returns the remainder of a number (the dividend) after being divided by another number (the divisor).";
            queryFunctionMod.Signature = "Mod(Dividend, Divisor)";
            queryFunctionMod.Example = "Mod(Parcel_Value, Parcel_Area)";
            MathFunctions.Add(queryFunctionMod);


            // Power takes the base first and the exponent second. Power(Parcel_Cost,2) squares
            // Parcel_Cost.
            var queryFunctionPower = new QueryFunctions();
            queryFunctionPower.Name = "Power";
            queryFunctionPower.Description = "Returns the result of one number raised to the power of a second number. The returned value has a Double data type.  The base and the exponent can be any numbers, but if the base is negative, then the power must be an integer.";
            queryFunctionPower.Signature = "Power(Base_number,Power_number)";
            queryFunctionPower.Example = "Power(Parcel_Cost,2)";
            MathFunctions.Add(queryFunctionPower);

            // The second argument is marked optional in the Signature, and the Example calls Round
            // with one argument.
            var queryFunctionRound = new QueryFunctions();
            queryFunctionRound.Name = "Round";
            queryFunctionRound.Description = "Rounds a number to the specified decimal places. The return value uses the input data type.";
            queryFunctionRound.Signature = "Round(Numeric_Property, (optional) Number of decimal places)";
            queryFunctionRound.Example = "Round(Part_Cost)";
            MathFunctions.Add(queryFunctionRound);

            var queryFunctionSign = new QueryFunctions();
            queryFunctionSign.Name = "Sign";
            queryFunctionSign.Description = "Finds the sign of a number. Returns 1 if the number is positive 0 if the number is 0 -1 if the number is negative. The return value uses an Int16 data type.";
            queryFunctionSign.Signature = "Sign(Numeric_Property)";
            queryFunctionSign.Example = "Sign(Parcel_Sale_Profit)";
            MathFunctions.Add(queryFunctionSign);

            var queryFunctionSin = new QueryFunctions();
            queryFunctionSin.Name = "Sin";
            queryFunctionSin.Description = "Returns the sine of an angle. The returned value has a Double data type. In a right triangle, the sine of an angle is the ratio of the opposite side to the hypotenuse.";
            queryFunctionSin.Signature = "Sin(Numeric_Property)";
            queryFunctionSin.Example = "Sin(Pipe_Angle)";
            MathFunctions.Add(queryFunctionSin);

            var queryFunctionSqrt = new QueryFunctions();
            queryFunctionSqrt.Name = "Sqrt";
            queryFunctionSqrt.Description = "Returns the square root of a positive number. The returned value has a Double data type. ";
            queryFunctionSqrt.Signature = "Sqrt(Numeric_Property)";
            queryFunctionSqrt.Example = "Sqrt(Parcel_Area)";
            MathFunctions.Add(queryFunctionSqrt);

            var queryFunctionTan = new QueryFunctions();
            queryFunctionTan.Name = "Tan";
            queryFunctionTan.Description = "Returns the tangent of an angle. The returned value has a Double data type. In a right triangle, Tan is the ratio of the opposite side to the adjacent side.";
            queryFunctionTan.Signature = "Tan(Angle_Property)";
            queryFunctionTan.Example = "Tan(Pipe_Angle)";
            MathFunctions.Add(queryFunctionTan);

            // Trunc, like Round, takes an optional decimal-places argument. Trunc(ROOF_HEIGHT, 2)
            // keeps two decimals of ROOF_HEIGHT.
            var queryFunctionTrunc = new QueryFunctions();
            queryFunctionTrunc.Name = "Trunc";
            queryFunctionTrunc.Description = "Returns a number with truncated decimals. If 'The entire fractional part is truncated,  if 'Number of decimal places' is not set.";
            queryFunctionTrunc.Signature = "Trunc(Numeric_Property,  (optional)Number of decimal places)";
            queryFunctionTrunc.Example = "Trunc(ROOF_HEIGHT, 2)";
            MathFunctions.Add(queryFunctionTrunc);
        }

        /// <summary>
        /// Text functions use Text_Property for string arguments in their signatures, and most
        /// descriptions state the String return type.
        /// </summary>
        private static void CreateTextFunctions()
        {
            var queryFunctionConcat = new QueryFunctions();
            queryFunctionConcat.Name = "Concat";
            queryFunctionConcat.Description = "Joins multiple strings into one. ";
            // The trailing "..." marks Concat as taking any number of arguments. The Example mixes
            // property names with quoted literal separators.
            queryFunctionConcat.Signature = "Concat(Text_Property, Text_Property, ...)";
            queryFunctionConcat.Example = "Concat(First_Name, ' ', Last_Name, 'Address: ', Street_number, ' ', Street_name, ' ', Suffix)";
            TextFunctions.Add(queryFunctionConcat);


            var queryFunctionInstr = new QueryFunctions();
            queryFunctionInstr.Name = "Instr";
            queryFunctionInstr.Description = "Finds the position of the first occurrence of a substring in another string. Specify the source string as the first argument and the string you are searching for as the second argument. Returns an integer with the data type Int64.";
            queryFunctionInstr.Signature = "Instr(Text_Property , Text_Property) ";
            queryFunctionInstr.Example = "Instr(Parcel_Owner,'field')";
            TextFunctions.Add(queryFunctionInstr);

            var queryFunctionLength = new QueryFunctions();
            queryFunctionLength.Name = "Length";
            queryFunctionLength.Description = "Returns the number of characters of the specified string as an integer with the data type Int64. Does not include trailing blank characters. ";
            queryFunctionLength.Signature = "Length(Text_Property)";
            queryFunctionLength.Example = "Length(First_Name)";
            TextFunctions.Add(queryFunctionLength);            

            var queryFunctionLower = new QueryFunctions();
            queryFunctionLower.Name = "Lower";
            queryFunctionLower.Description = "Converts Text to lowercase. The return value uses the String data type.";
            queryFunctionLower.Signature = "Lower(Text_Property)";
            queryFunctionLower.Example = "Lower(Product_Name)";
            TextFunctions.Add(queryFunctionLower);

            // Lpad and Rpad take three arguments: the text, the target character count and the pad
            // character.
            var queryFunctionLpad = new QueryFunctions();
            queryFunctionLpad.Name = "Lpad";
            queryFunctionLpad.Description = "Pads the left side of a string with the characters specified. The return value uses the String data type.";
            queryFunctionLpad.Signature = "Lpad(Text_Property, Number of characters,'Text character')"; 
            queryFunctionLpad.Example = "Lpad(High_Prority,3,'*')"; 
            TextFunctions.Add(queryFunctionLpad);

            var queryFunctionLtrim = new QueryFunctions();            
            queryFunctionLtrim.Name = "Ltrim";
            queryFunctionLtrim.Description = "Trims whitespace characters from the left side of a Text string. The return value uses the String data type.";
            queryFunctionLtrim.Signature = "Ltrim(Text_Property)";
            queryFunctionLtrim.Example = "Ltrim(Parcel_ID)";
            TextFunctions.Add(queryFunctionLtrim);

            var queryFunctionRpad = new QueryFunctions();            
            queryFunctionRpad.Name = "Rpad";
            queryFunctionRpad.Description = "Pads the right side of a string with the characters specified. The return value uses the String data type.";
            queryFunctionRpad.Signature = "Rpad(Text_Property, Number of characters,'Text character')";
            queryFunctionRpad.Example = "Rpad(Costly_Repair,3,$)";
            TextFunctions.Add(queryFunctionRpad);

            var queryFunctionRtrim = new QueryFunctions();            
            queryFunctionRtrim.Name = "Rtrim";
            queryFunctionRtrim.Description = "Trims whitespace characters from the right side of a Text string (trailing characters). The return value uses the String data type. To remove leading characters, use Trim.";
            queryFunctionRtrim.Signature = "Rtrim(Text_Property)";
            queryFunctionRtrim.Example = "Rtrim(Parcel_ID)";
            TextFunctions.Add(queryFunctionRtrim);

            // Per its Description, Substr treats a start of 0 as 1, so the Example
            // Substr(Last_Name,0,4) starts at the first character and takes four.
            var queryFunctionSubstr = new QueryFunctions();            
            queryFunctionSubstr.Name = "Substr";
            queryFunctionSubstr.Description = "Extracts a substring from a string. If the start position is 0, it is treated as 1. If you specify a negative value for this position, the expression counts backwards from the end of the string. The return value uses the String data type.";
            queryFunctionSubstr.Signature = "Substr(Text_Property, Starting position, Length of substring) ";
            queryFunctionSubstr.Example = "Substr(Last_Name,0,4)";
            TextFunctions.Add(queryFunctionSubstr);

            var queryFunctionTranslate = new QueryFunctions();            
            queryFunctionTranslate.Name = "Translate";
            queryFunctionTranslate.Description = "Replaces a sequence of characters with another set of characters. The return value uses the String data type.";
            queryFunctionTranslate.Signature = "Translate(Text_Property,'from-Text','to-Text') ";
            queryFunctionTranslate.Example = "Translate(Comment_Property ' ''#', '___')";
            TextFunctions.Add(queryFunctionTranslate);

            var queryFunctionTrim = new QueryFunctions();            
            queryFunctionTrim.Name = "Trim";
            queryFunctionTrim.Description = "Trims whitespace characters from a Text string. The return value uses the String data type. ";
            queryFunctionTrim.Signature = "Trim(Text_Property) ";
            queryFunctionTrim.Example = "Trim(Parcel_ID)";
            TextFunctions.Add(queryFunctionTrim);

            var queryFunctionUpper = new QueryFunctions();            
            queryFunctionUpper.Name = "Upper";
            queryFunctionUpper.Description = "Converts Text to uppercase. The return value uses the String data type.";
            queryFunctionUpper.Signature = "Upper(Text_Property) ";
            queryFunctionUpper.Example = "Upper(Parcel_Owner)";
            TextFunctions.Add(queryFunctionUpper);
        }

        /// <summary>
        /// Date functions take Date_Property arguments. Extract, ExtractToDouble and ExtractToInt
        /// all take a quoted field name as their first argument.
        /// </summary>
        private static void CreateDateFunctions()
        {
            var queryFunctionAddMonths = new QueryFunctions();
            queryFunctionAddMonths.Name = "AddMonths";
            queryFunctionAddMonths.Description = "Finds the result of adding months to a date. The property value provided must have an integer value. Returns a string with a DateTime data type in the format of the original date value.";
            queryFunctionAddMonths.Signature = "AddMonths(Date_Property, Number)";
            queryFunctionAddMonths.Example = "AddMonths(Start_Date,1)";
            DateFunctions.Add(queryFunctionAddMonths);

            var queryFunctionCurrentDate = new QueryFunctions();            
            queryFunctionCurrentDate.Name = "CurrentDate";
            queryFunctionCurrentDate.Description = "Returns the current date as a string with a DateTime data type.";
            queryFunctionCurrentDate.Signature = "CurrentDate()";
            queryFunctionCurrentDate.Example = "CreationDate = CurrentDate()";
            DateFunctions.Add(queryFunctionCurrentDate);

            var queryFunctionExtract = new QueryFunctions();            
            queryFunctionExtract.Name = "Extract";
            queryFunctionExtract.Description = "Extracts a date/time field from a date/time value. Returns a value in the Gregorian calendar with a DateTime data type. The date/time field can be 'YEAR', 'MONTH', 'DAY', 'HOUR', 'MINUTE', or 'SECOND'.";
            queryFunctionExtract.Signature = "Extract(field, Date_Property)";
            queryFunctionExtract.Example = "Extract('MONTH',Start_Date)";
            DateFunctions.Add(queryFunctionExtract);

            // Its Description is joined at compile time from two literals into one constant
            // string.
            var queryFunctionExtractToDouble = new QueryFunctions();            
            queryFunctionExtractToDouble.Name = "ExtractToDouble";
            queryFunctionExtractToDouble.Description = "Extracts a date/time field from a date/time value " +
                                                       " as Double";
            queryFunctionExtractToDouble.Signature = "ExtractToDouble (field, Date_Property)";
            queryFunctionExtractToDouble.Example = "ExtractToDouble('SECOND',Start_Date)";
            DateFunctions.Add(queryFunctionExtractToDouble);

            var queryFunctionExtractToInt = new QueryFunctions();
            queryFunctionExtractToInt.Name = "ExtractToInt";
            queryFunctionExtractToInt.Description = "Extracts a date/time field from a date/time value " +
                                                    " as Int";
            queryFunctionExtractToInt.Signature = "ExtractToInt (field, Date_Property)";
            queryFunctionExtractToInt.Example = "ExtractToInt('YEAR',Start_Date)";
            DateFunctions.Add(queryFunctionExtractToInt);

            // Per its Description, MonthsBetween returns a signed Double, positive when the second
            // date is later. Its Example passes Termination_Date first.
            var queryFunctionMonthsBetween = new QueryFunctions();            
            queryFunctionMonthsBetween.Name = "MonthsBetween";
            queryFunctionMonthsBetween.Description = "Returns the number of months between two dates as a Double data type. If the second date is later than the first one, the result is positive. If the first date is later than the second one, the result is negative. If both dates are the same day of a month or are both the last day of a month, the result is an integer. Otherwise, it is the fractional portion of the result based on a 31-day month.";
            queryFunctionMonthsBetween.Signature = "MonthsBetween(Date_Property,Date_Property)";
            queryFunctionMonthsBetween.Example = "MonthsBetween(Termination_Date, Creation_Date)";
            DateFunctions.Add(queryFunctionMonthsBetween);
        }

        /// <summary>
        /// Holds the two geometry measurements. Both take a Geometry_Property and use Geometry in
        /// the Example.
        /// </summary>
        private static void CreateGeometricFunctions()
        {
            var queryFunctionArea2D = new QueryFunctions();
            queryFunctionArea2D.Name = "Area2D";
            queryFunctionArea2D.Description = "Calculates the area of a polygon";
            queryFunctionArea2D.Signature = "Area2D(Geometry_Property)";
            queryFunctionArea2D.Example = "Area2D(Geometry)";
            GeometricFunctions.Add(queryFunctionArea2D);

            var queryFunctionLenght2D = new QueryFunctions();
            queryFunctionLenght2D.Name = "Length2D";
            queryFunctionLenght2D.Description = "Calculates the length of lines and perimeters of polygons";
            queryFunctionLenght2D.Signature = "Length2D(Geometry_Property)";
            queryFunctionLenght2D.Example = "Length2D(Geometry)";
            GeometricFunctions.Add(queryFunctionLenght2D);
        }

        /// <summary>
        /// Location entries set DisplayText to the shape only (Circle, Polygon or Rectangle), so
        /// several share one DisplayText and only Name tells them apart. Signature names the
        /// selection shape rather than a call form, and Example is never set.
        /// </summary>
        private static void CreateLocationFunctions()
        {
            // Inside comes in circle and polygon forms only, while Disjoint, Intersects, Overlaps
            // and Within each come in circle, polygon and rectangle forms.
            var queryFunctionInsideCircle = new QueryFunctions();
            queryFunctionInsideCircle.Name = "InsideCircle";
            queryFunctionInsideCircle.Description = "Selects all features inside a circle on your map.";
            queryFunctionInsideCircle.DisplayText = "Circle";
            queryFunctionInsideCircle.Signature = "Circle Selection";
            LocationFunctions.Add(queryFunctionInsideCircle);

            var queryFunctionInsidePolygon = new QueryFunctions();
            queryFunctionInsidePolygon.Name = "InsidePolygon";
            queryFunctionInsidePolygon.Description = "Selects all features inside a polygon on your map.";
            queryFunctionInsidePolygon.DisplayText = "Polygon";
            queryFunctionInsidePolygon.Signature = "Polygon Selection";
            LocationFunctions.Add(queryFunctionInsidePolygon);

            // Disjoint selects features that don't overlap the drawn shape, as its Description
            // says.
            var queryFunctionDisjointCircle = new QueryFunctions();            
            queryFunctionDisjointCircle.Name = "DisjointCircle";
            queryFunctionDisjointCircle.Description = "Selects all features nonoverlapping a circle on your map.";
            queryFunctionDisjointCircle.DisplayText = "Circle";
            queryFunctionDisjointCircle.Signature = "Circle Selection";
            LocationFunctions.Add(queryFunctionDisjointCircle);

            var queryFunctionDisjointPolygon = new QueryFunctions();            
            queryFunctionDisjointPolygon.Name = "DisjointPolygon";
            queryFunctionDisjointPolygon.Description = "Selects all features nonoverlapping a polygon on your map.";
            queryFunctionDisjointPolygon.DisplayText = "Polygon";
            queryFunctionDisjointPolygon.Signature = "Polygon Selection";
            LocationFunctions.Add(queryFunctionDisjointPolygon);

            var queryFunctionDisjointRectangle = new QueryFunctions();            
            queryFunctionDisjointRectangle.Name = "DisjointRectangle";
            queryFunctionDisjointRectangle.Description = "Selects all features nonoverlapping a rectangle on your map.";
            queryFunctionDisjointRectangle.DisplayText = "Rectangle";
            queryFunctionDisjointRectangle.Signature = "Rectangle Selection";
            LocationFunctions.Add(queryFunctionDisjointRectangle);

            // The Intersects entries follow the same pattern as Disjoint, one for each of the
            // three shapes.
            var queryFunctionIntersectsCircle = new QueryFunctions();            
            queryFunctionIntersectsCircle.Name = "IntersectsCircle";
            queryFunctionIntersectsCircle.Description = "Selects all features intersecting a circle on your map.";
            queryFunctionIntersectsCircle.DisplayText = "Circle";
            queryFunctionIntersectsCircle.Signature = "Circle Selection";
            LocationFunctions.Add(queryFunctionIntersectsCircle);

            var queryFunctionIntersectsPolygon = new QueryFunctions();            
            queryFunctionIntersectsPolygon.Name = "IntersectsPolygon";
            queryFunctionIntersectsPolygon.Description = "Selects all features intersecting a polygon on your map.";
            queryFunctionIntersectsPolygon.DisplayText = "Polygon";
            queryFunctionIntersectsPolygon.Signature = "Polygon Selection";
            LocationFunctions.Add(queryFunctionIntersectsPolygon);

            var queryFunctionIntersectsRectangle = new QueryFunctions();            
            queryFunctionIntersectsRectangle.Name = "IntersectsRectangle";
            queryFunctionIntersectsRectangle.Description = "Selects all features intersecting a rectangle on your map.";
            queryFunctionIntersectsRectangle.DisplayText = "Rectangle";
            queryFunctionIntersectsRectangle.Signature = "Rectangle Selection";
            LocationFunctions.Add(queryFunctionIntersectsRectangle);

            // The Overlaps entries repeat the pattern, each pairing its shape name in DisplayText
            // with the matching Signature.
            var queryFunctionOverlapsCircle = new QueryFunctions();            
            queryFunctionOverlapsCircle.Name = "OverlapsCircle";
            queryFunctionOverlapsCircle.Description = "Selects all features overlapping a circle on your map.";
            queryFunctionOverlapsCircle.DisplayText = "Circle";
            queryFunctionOverlapsCircle.Signature = "Circle Selection";
            LocationFunctions.Add(queryFunctionOverlapsCircle);

            var queryFunctionOverlapsPolygon = new QueryFunctions();            
            queryFunctionOverlapsPolygon.Name = "OverlapsPolygon";
            queryFunctionOverlapsPolygon.Description = "Selects all features overlapping a polygon on your map.";
            queryFunctionOverlapsPolygon.DisplayText = "Polygon";
            queryFunctionOverlapsPolygon.Signature = "Polygon Selection";
            LocationFunctions.Add(queryFunctionOverlapsPolygon);

            var queryFunctionOverlapsRectangle = new QueryFunctions();
            queryFunctionOverlapsRectangle.Name = "OverlapsRectangle";
            queryFunctionOverlapsRectangle.Description = "Selects all features overlapping a rectangle on your map.";
            queryFunctionOverlapsRectangle.DisplayText = "Rectangle";
            queryFunctionOverlapsRectangle.Signature = "Rectangle Selection";
            LocationFunctions.Add(queryFunctionOverlapsRectangle);

            // The Within entries come last, so readers walking LocationFunctions in order meet
            // them after the Overlaps group.
            var queryFunctionWithinCircle = new QueryFunctions();            
            queryFunctionWithinCircle.Name = "WithinCircle";
            queryFunctionWithinCircle.Description = "Selects all features within a circle on your map.";
            queryFunctionWithinCircle.DisplayText = "Circle";
            queryFunctionWithinCircle.Signature = "Circle Selection";
            LocationFunctions.Add(queryFunctionWithinCircle);

            var queryFunctionWithinPolygon = new QueryFunctions();            
            queryFunctionWithinPolygon.Name = "WithinPolygon";
            queryFunctionWithinPolygon.Description = "Selects all features within a polygon on your map.";
            queryFunctionWithinPolygon.DisplayText = "Polygon";
            queryFunctionWithinPolygon.Signature = "Polygon Selection";
            LocationFunctions.Add(queryFunctionWithinPolygon);

            var queryFunctionWithinRectangle = new QueryFunctions();
            queryFunctionWithinRectangle.Name = "WithinRectangle";
            queryFunctionWithinRectangle.Description = "Selects all features within a rectangle on your map.";
            queryFunctionWithinRectangle.DisplayText = "Rectangle";
            queryFunctionWithinRectangle.Signature = "Rectangle Selection";
            LocationFunctions.Add(queryFunctionWithinRectangle);
        }

        /// <summary>
        /// Returns a new list of the six numeric FDO types on each call. Callers append to the
        /// returned list, so caching or sharing one instance would mix one operator's extra types
        /// into another's. Byte isn't included here; each operator that wants it adds it
        /// separately.
        /// </summary>
        private static List<DataType> GetNumberDataTypes()
        {
            return new List<DataType>
            {
                DataType.DataType_Decimal,
                DataType.DataType_Double,
                DataType.DataType_Int16, 
                DataType.DataType_Int32,
                DataType.DataType_Int64,
                DataType.DataType_Single
            };
        }
    }
}
