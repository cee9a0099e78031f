using System;
using System.Xml.Serialization;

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

        [XmlIgnore]
        public Type ObjectType { get; set; }

        /// <summary>
        /// ObjectType by its assembly-qualified name, the form saved queries hold (a Type itself
        /// does not go to XML).
        /// </summary>
        public string ObjectTypeName
        {
            get { return ObjectType?.AssemblyQualifiedName; }
            set { ObjectType = value == null ? null : Type.GetType(value); }
        }

        public override string ToString()
        {
            return DisplayPropertyName;
        }
    }
}
