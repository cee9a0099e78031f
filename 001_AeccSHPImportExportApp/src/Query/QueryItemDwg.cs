/*
 * A query row for drawing objects: the user picks an object type and one of that type's
 * properties, and the property's display name becomes the row's attribute text. The property lists
 * are reached through ParentQueryItemDwgHolder, ParentQueryDwgInfo, ParentQryDwgInfos and
 * ParentSHPIwgInfo.QueryDwgObjs, so FillProperties does nothing until ParentQueryItemDwgHolder is
 * set. ToLinqQueryString is overridden to write the property's PropertyName, double-quoted values
 * and empty-string tests.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using AeccSHPImportExportApp.Palette;

namespace AeccSHPImportExportApp.Query
{
    public class QueryItemDwg : QueryItemBase
    {
        private QueryObjectProperty _queryObjProperty;
        private string _objType;

        [XmlIgnore]
        public QueryItemDwgHolder ParentQueryItemDwgHolder { get; set; }

        /// <summary>
        /// Also sets AttributeName from DisplayPropertyName, or to an empty string for null, and
        /// raises both changes. The inherited display and SHP forms print AttributeName.
        /// </summary>
        public QueryObjectProperty QueryObjProperty
        {
            get { return _queryObjProperty; }
            set
            {
                _queryObjProperty = value;
                if (_queryObjProperty != null)
                    AttributeName = _queryObjProperty.DisplayPropertyName;
                else
                    AttributeName = "";

                NotifyPropertyChanged("QueryObjProperty");
                NotifyPropertyChanged("AttributeName");
            }
        }

        [XmlIgnore]
        public ObservableCollection<string> ObjTypes { get; set; }

        [XmlIgnore]
        public ObservableCollection<QueryObjectProperty> QueryObjProperties { get; set; }

        /// <summary>
        /// QueryObjProperty must be set, because its PropertyName, not the display name, is written
        /// into the expression.
        /// </summary>
        public override string ToLinqQueryString()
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

            var qOperator = QueryOp == null ? "" : QueryOp.Name;
            // A single quote at either end of the value is swapped for a double quote; inner
            // quotes are left alone. Example: 'abc*' becomes "abc*", which LIKE turns into
            // StartsWith, and the asterisk is then stripped to leave "abc".
            var value = SearchValue ?? "";
            if (!string.IsNullOrEmpty(value))
            {
                if (value.StartsWith("'"))
                {
                    value = value.Remove(0, 1);
                    value = "\"" + value;
                }

                if (value.EndsWith("'"))
                {
                    value = value.Remove(value.Length - 1, 1) + "\"";
                }
            }

            switch (qOperator)
            {
                case "LIKE":
                    if (value.StartsWith("\"*") && !value.EndsWith("*\""))
                        q += " " + QueryObjProperty.PropertyName + ".EndsWith(" + value + ")";
                    else
                    {
                        if (!value.StartsWith("\"*") && value.EndsWith("*\""))
                            q += " " + QueryObjProperty.PropertyName + ".StartsWith(" + value + ")";
                        else
                            q += " " + QueryObjProperty.PropertyName + ".Contains(" + value + ")";
                    }

                    q = q.Replace("*", "");
                    break;
                case "=":
                    q += " " + QueryObjProperty.PropertyName + " == " + value;
                    break;
                // The null tests compare against an empty string, not against null.
                case "IS NULL":
                    q += " " + QueryObjProperty.PropertyName + " == \"\"";
                    break;
                case "IS NOT NULL":
                    q += " " + QueryObjProperty.PropertyName + " != \"\"";
                    break;
                default:
                    // Every other operator, including a missing one, is written through by name.
                    q += " " + QueryObjProperty.PropertyName + " " + qOperator + " " + value;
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
        /// Changing the type refills QueryObjProperties. When no property is selected, or the
        /// selected one belongs to another type, it selects the entry at the index FillProperties
        /// returned. foundObj is true on a mismatch; a type outside the four names never triggers a
        /// reselection. The Point list must hold at least four entries for index 3.
        /// </summary>
        public string ObjType
        {
            get { return _objType; }
            set
            {
                _objType = value;

                // Fill the properties
                int objInd = FillProperties();

                // Check if the property's object type differs from the selected object type
                bool foundObj = false;
                if (QueryObjProperty != null)
                {
                    switch (ObjType)
                    {
                        case "Point":
                            foundObj = !(QueryObjProperty.CivilObjType == CivilObjectType.Point);
                            break;
                        case "Feature Line":
                            foundObj = !(QueryObjProperty.CivilObjType == CivilObjectType.FeatureLine);
                            break;
                        case "UDP":
                            foundObj = !(QueryObjProperty.CivilObjType == CivilObjectType.UDP);
                            break;
                        case "Property Set":
                            foundObj = !(QueryObjProperty.CivilObjType == CivilObjectType.PropertySet);
                            break;
                    }
                }
                else
                    foundObj = true;

                if (foundObj)
                {
                    FillProperties();
                    if (QueryObjProperties.Any())
                        QueryObjProperty = QueryObjProperties[objInd];
                }

                NotifyPropertyChanged("ObjType");
            }
        }


        /// <summary>
        /// Returns 0 and leaves the list as it is when any link in the parent chain is null.
        /// Otherwise points QueryObjProperties at the matching collection on QueryDwgObjs and
        /// returns 3 for Point, 0 for the others. Exceptions are swallowed, and the count reached
        /// so far is returned.
        /// </summary>
        public int FillProperties()
        {
            if (ParentQueryItemDwgHolder == null || ParentQueryItemDwgHolder.ParentQueryDwgInfo == null ||
                ParentQueryItemDwgHolder.ParentQueryDwgInfo.ParentQryDwgInfos == null)
                return 0;

            int pCount = 0;

            try
            {
                var shpDwgInfo = ParentQueryItemDwgHolder.ParentQueryDwgInfo.ParentQryDwgInfos.ParentSHPIwgInfo;

                if (shpDwgInfo != null)
                {
                    switch (_objType)
                    {
                        case "Point":
                            QueryObjProperties = shpDwgInfo.QueryDwgObjs.PointProperties;
                            pCount = 3;
                            break;
                        case "Feature Line":
                            QueryObjProperties = shpDwgInfo.QueryDwgObjs.FeatureLineProperties;
                            break;
                        case "UDP":
                            QueryObjProperties = shpDwgInfo.QueryDwgObjs.UDPProperties;
                            break;
                        case "Property Set":
                            QueryObjProperties = shpDwgInfo.QueryDwgObjs.PropertySetProperties;
                            break;
                    }
                    NotifyPropertyChanged("QueryObjProperties");
                }
            }
            catch
            {
            }

            return pCount;
        }


        /// <summary>
        /// ObjType is set before any parent exists, so FillProperties returns 0 and the empty list
        /// made here stays in place. No property is selected until ObjType is set again after
        /// ParentQueryItemDwgHolder is assigned.
        /// </summary>
        public QueryItemDwg()
        {
            this.QueryObjProperties = new ObservableCollection<QueryObjectProperty>();
            ObjTypes = new ObservableCollection<string>
                { "Point", "Feature Line", "UDP", "Property Set" };

            ObjType = "Point";

            this.QueryOperators = new ObservableCollection<QueryOperator>(QuerySettings.ComparisonOperators);
        }
    }
}
