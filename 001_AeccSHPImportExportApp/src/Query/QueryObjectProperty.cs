using System;

namespace AeccSHPImportExportApp.Query
{
    /// <summary>
    /// A property a drawing query can test: the member, UDP or property-set property it reads
    /// (PropertyName), the kind of object it belongs to and the value type.
    /// </summary>
    public class QueryObjectProperty
    {
        public string PropertyName { get; set; }
        public string DisplayPropertyName { get; set; }
        public CivilObjectType CivilObjType { get; set; }

        /// <summary>
        /// The UDP classification or property-set name; empty for object members.
        /// </summary>
        public string UDPClassificationNameOrPropertySetName { get; set; }

        public Type ObjectType { get; set; }

        public override string ToString()
        {
            return DisplayPropertyName;
        }
    }
}
