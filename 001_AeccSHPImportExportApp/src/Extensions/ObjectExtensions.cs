using System;

namespace AeccSHPImportExportApp.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// A null, unparseable or non-date value all give the current time, so the caller never
        /// gets a failure.
        /// </summary>
        public static DateTime ToDateTime(this object obj)
        {
            if (obj == null) return DateTime.Now;

            DateTime convDate = DateTime.Now;
            // Only strings are parsed, using the current culture; other types are not converted
            // with ToString.
            if (obj is string && DateTime.TryParse(obj.ToString(), out convDate)) return convDate;
            if (obj is DateTime) return (DateTime)obj;
            return DateTime.Now;
        }

        /// <summary>
        /// Determines whether the specified x is numeric.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <returns>
        ///   <c>true</c> if the specified x is numeric; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNumeric(this object x)
        {
            return (x == null ? false : IsNumeric(x.GetType()));
        }

        /// <summary>
        /// Determines whether the specified type is numeric.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        ///   <c>true</c> if the specified type is numeric; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNumeric(Type type)
        {
            return IsNumeric(type, Type.GetTypeCode(type));
        }

        /// <summary>
        /// Determines whether the specified type is numeric.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="typeCode">The type code.</param>
        /// <returns>
        ///   <c>true</c> if the specified type is numeric; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNumeric(Type type, TypeCode typeCode)
        {
            // Decimal counts as numeric even though it is not primitive; bool and char are
            // primitive but excluded; IntPtr and UIntPtr, being primitive, count as numeric.
            return
              type != null && 
              ((typeCode == TypeCode.Decimal) ||
               (type.IsPrimitive && 
               (typeCode != TypeCode.Object && 
                typeCode != TypeCode.Boolean &&
                typeCode != TypeCode.Char)));
        }

    }
}
