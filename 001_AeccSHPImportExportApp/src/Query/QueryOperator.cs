using System;
using System.Collections.Generic;
using OSGeo.FDO.Schema;

namespace AeccSHPImportExportApp.Query
{
    /// <summary>
    /// An operator or function the query editor offers: its text (Name), help text and the field
    /// types it applies to. A new operator has an empty Name, which the parser reads as "none found".
    /// </summary>
    public class QueryOperator
    {
        public QueryOperator()
        {
            Name = "";
            DataTypes = new List<DataType>();
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Signature { get; set; }
        public string Example { get; set; }
        public string DisplayText { get; set; }

        /// <summary>
        /// The value type a query row with this operator compares.
        /// </summary>
        public Type QueryObjectType { get; set; }

        public List<DataType> DataTypes { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
