using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using Autodesk.AutoCAD.DatabaseServices;
using AeccSHPImportExportApp.Creators;

namespace AeccSHPImportExportApp.Query
{
    /// <summary>
    /// Makes a typed row class from query fields (name and value type), so that rows copied from
    /// ExpandoObjects can be filtered with Dynamic LINQ text.
    /// </summary>
    public class QueryObjectBuilder
    {
        private readonly Type _rowType;
        private readonly Dictionary<string, Type> _fields;

        public QueryObjectBuilder(Dictionary<string, Type> fields)
        {
            _fields = fields.Where(f => !string.IsNullOrEmpty(f.Key)).ToDictionary(f => f.Key, f => f.Value ?? typeof(object));
            _rowType = DynamicClassFactory.CreateType(_fields.Select(f => new DynamicProperty(f.Key, f.Value)).ToList(), false);
        }

        /// <summary>
        /// The fields of the query's properties (the first type given for a name wins), with the
        /// object id every row carries.
        /// </summary>
        public static Dictionary<string, Type> GetQueryFields(List<QueryObjectProperty> queryProperties)
        {
            var fields = new Dictionary<string, Type>();
            foreach (QueryObjectProperty prop in queryProperties.Where(p => p != null && !string.IsNullOrEmpty(p.PropertyName)))
            {
                if (!fields.ContainsKey(prop.PropertyName)) fields.Add(prop.PropertyName, prop.ObjectType ?? typeof(object));
            }
            if (fields.Count > 0) fields[CreatorsCogoPoint.PointObjId] = typeof(ObjectId);
            return fields;
        }

        /// <summary>
        /// An empty typed list of rows.
        /// </summary>
        public IList GetObjectList()
        {
            return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(_rowType));
        }

        /// <summary>
        /// A row with the values of the expando's members that the row type has; a value that can't
        /// be converted to the field's type, or a missing one, leaves the default (strings: "").
        /// </summary>
        public static object CreateQueryObject(QueryObjectBuilder builder, object item)
        {
            object row = Activator.CreateInstance(builder._rowType);
            var values = item as IDictionary<string, object> ?? new Dictionary<string, object>();
            foreach (KeyValuePair<string, Type> field in builder._fields)
            {
                values.TryGetValue(field.Key, out object value);
                object converted = Convert(value, field.Value);
                if (converted != null) builder._rowType.GetProperty(field.Key).SetValue(row, converted);
            }
            return row;
        }

        private static object Convert(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null) return type == typeof(string) ? "" : null;
            if (target.IsInstanceOfType(value)) return value;
            try
            {
                return target == typeof(string) ? value.ToString() : System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
