using C3DReportPointAlignTable.Utilities;
using System;

namespace C3DReportPointAlignTable.Points
{
    /// <summary>
    /// Equality and hashing use DisplayPropertyName alone. PropertyName, ObjType and the set name
    /// are ignored, so two entries shown under the same name compare equal even when they come from
    /// different sources.
    /// </summary>
    public class ObjectProperty : BaseViewModel, IEquatable<ObjectProperty>
    {
        public string PropertyName { get; set; }
        public string DisplayPropertyName { get; set; }
        public ObjectType ObjType { get; set; }
        //UDP Classification name and Property Set name are the same.
        public string UDPClassificationNameOrPropertySetName { get; set; }

        public ObjectProperty()
        {
            this.PropertyName = "";
            this.DisplayPropertyName = "";
            this.ObjType = ObjectType.Point;
            this.UDPClassificationNameOrPropertySetName = "";
        }

        public override string ToString()
        {
            return DisplayPropertyName;
        }

        public bool Equals(ObjectProperty other)
        {
            //Check whether the compared other is null.
            if (Object.ReferenceEquals(other, null)) return false;

            //Check whether the products' properties are equal.
            if (this.DisplayPropertyName == other.DisplayPropertyName) { return true; }
            else
            {
                return false;
            }
        }

        // If Equals() returns true for a pair of objects  
        // then GetHashCode() must return the same value for these objects.

        // If Equals returns false, then it is unknown whether the hash codes are different or not
        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if (obj == null) return false;
            ObjectProperty other = obj as ObjectProperty;
            if (Object.ReferenceEquals(other, null)) return false;

            //Check whether the products' properties are equal.
            if (this.DisplayPropertyName == other.DisplayPropertyName) { return true; }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // DisplayPropertyName must not be null here. The constructor starts it as an empty
            // string.
            return (this.DisplayPropertyName.GetHashCode());
        }

        public static bool operator ==(ObjectProperty objProp1, ObjectProperty objProp2)
        {
            // The casts to object test for null by reference, so this operator is not called
            // again. Two nulls compare equal, and one null compares unequal.
            if (((object)objProp1 == null) || ((object)objProp2 == null))
                return Object.Equals(objProp1, objProp2);

            return objProp1.Equals(objProp2);
        }

        public static bool operator !=(ObjectProperty objProp1, ObjectProperty objProp2)
        {
            if (((object)objProp1 == null) || ((object)objProp2 == null))
                return !Object.Equals(objProp1, objProp2);

            return !(objProp1.Equals(objProp2));
        }
    }
}
