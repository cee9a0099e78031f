/*
 * Wraps the attributes of AutoCAD objects in the active document's database so that each one's
 * tag, value and prompt can be read and its value written back. Attribute reads one
 * AttributeReference or AttributeDefinition by ObjectId inside its own transaction, and writes a
 * new value through a transaction that it commits. Attributes holds the ObjectId of either a
 * BlockReference or a BlockTableRecord. On first access it walks that object's attributes into two
 * lists that must stay in step: one of Attribute objects and one of their tags. Most of its
 * accessors call GetAttTags first unless that has already run.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.DatabaseServices;
using AApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AeccSHPImportExportApp.Blocks
{
    //Provides a list class to manage a list(collection) of attributes.

    public class Attribute
    {

        private ObjectId m_ObjId;
        private string m_AttTag;
        private string m_AttValue;
        private string m_AttPrompt;

        /// <summary>
        /// Reads the tag, value and (for a definition) the prompt from the active document's
        /// database straight away, so the id must belong to that database.
        /// </summary>
        public Attribute(ObjectId attObjId)
        {
            m_ObjId = attObjId;
            GetAttTagAndValue();
        }

        /// <summary>
        /// Builds the object from the given tag and value without opening the database, so the
        /// prompt stays null and ToString returns the tag followed by one space.
        /// </summary>
        public Attribute(ObjectId attObjId, string attTag, string attValue)
        {
            m_ObjId = attObjId;
            m_AttTag = attTag;
            m_AttValue = attValue;
        }

        /// <summary>
        /// An id that is not an AttributeReference is treated as an AttributeDefinition. The
        /// transaction is disposed without a commit, which is enough for read-only access.
        /// </summary>
        private void GetAttTagAndValue()
        {

            using (Transaction tr = AApp.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                // ObjectId.GetObject runs inside the transaction started just above.
                if (m_ObjId.GetObject(OpenMode.ForRead) as Entity is AttributeReference)
                {
                    AttributeReference attRef;

                    attRef = m_ObjId.GetObject(OpenMode.ForRead) as AttributeReference;
                    m_AttTag = attRef.Tag;
                    m_AttValue = attRef.TextString;
                }
                else
                {
                    AttributeDefinition attDef;

                    attDef = m_ObjId.GetObject(OpenMode.ForRead) as AttributeDefinition;
                    m_AttTag = attDef.Tag;
                    m_AttValue = attDef.TextString;
                    m_AttPrompt = attDef.Prompt;
                }
            }
        }


        public ObjectId ObjId
        {
            get { return m_ObjId; }
        }

        public string AttTag
        {
            get
            {
                // A null cached tag causes a reread from the database. For a definition this also
                // refreshes the prompt.
                if (m_AttTag == null)
                    GetAttTagAndValue();
                return m_AttTag;
            }
        }

        public string AttValue
        {
            get
            {
                if (m_AttValue == null)
                    GetAttTagAndValue();
                return m_AttValue;
            }
            // The cached value is set before the database write, so it holds the new text even
            // when SetAttValue returns false.
            set
            {
                m_AttValue = value;
                SetAttValue(value);
            }
        }

        /// <summary>
        /// Opens the id for write as an AttributeReference and commits. Any exception, including
        /// the null that an AttributeDefinition gives from the cast, returns false without
        /// committing.
        /// </summary>
        public bool SetAttValue(string NewAttValue)
        {
            try
            {

                using (Transaction tr = AApp.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    (tr.GetObject(m_ObjId, OpenMode.ForWrite) as AttributeReference).TextString = NewAttValue;
                    m_AttValue = NewAttValue;
                    tr.Commit();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        public string AttPrompt
        {
            get { return m_AttPrompt; }
        }

        /// <summary>
        /// With tag "NAME" and prompt "NAME:" the result is "NAME:". With prompt "Enter name" it is
        /// "NAME Enter name".
        /// </summary>
        public override string ToString()
        {

            string s = null;
            if (AttPrompt != null && (AttTag == AttPrompt.Replace(":", "")))
            {
                s = AttPrompt;
            }
            else
            {
                s = AttTag + " " + AttPrompt;
            }
            return s;
        }

        /// <summary>
        /// Compares the display text from ToString, so a plain string equal to that text also
        /// counts as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null | obj is DBNull)
            {
                return false;
            }
            return Convert.ToString(obj) == ToString();
        }

        public override int GetHashCode()
        {
            return AttTag.GetHashCode();
        }
    }

    public class Attributes
    {
        /// <summary>
        /// Set once GetAttTags has run, so accessors don't enumerate again even when no attributes
        /// were found.
        /// </summary>
        private bool m_AlreadyGotAtts = false;
        private List<Attribute> m_AttList = new List<Attribute>();
        private string m_FirstAttTag;
        private string m_FirstAttValue;
        private ObjectId m_BlkTableRecObjId;
        private bool m_OnlyFirst;
        private bool m_SearchForAtt;
        private string m_SearchAttValue;
        private List<string> m_AttTags = new List<string>();

        public Attributes(ObjectId blkTableRecObjId)
        {
            m_BlkTableRecObjId = blkTableRecObjId;

        }
        /// <summary>
        /// The index found in m_AttTags is used on m_AttList, which relies on both lists being
        /// filled in the same order. With a duplicate tag the first one wins, and a missing tag
        /// returns null.
        /// </summary>
        public Attribute Item(string AttTag)
        {
            if (m_AttTags.Count == 0 & !m_AlreadyGotAtts)
            {
                GetAttTags();
            }
            int index = m_AttTags.IndexOf(AttTag);
            if ((index < 0))
            {
                return null;
            }
            else
            {
                return m_AttList[index];
            }
        }

        /// <summary>
        /// Nothing is read from the database here. Because m_AlreadyGotAtts stays false, a later
        /// AttList or SetAttValue call still enumerates the database and appends after these
        /// entries.
        /// </summary>
        public void AddAtt(ObjectId attRefObjId, string attTag, string attVal)
        {
            Attribute att = new Attribute(attRefObjId, attTag, attVal);
            m_AttList.Add(att);
            m_AttTags.Add(att.AttTag);
        }

        /// <summary>
        /// Only the first attribute with a matching tag is written. Whether the write succeeded is
        /// not reported.
        /// </summary>
        public void SetAttValue(string attTag, string NewAttValue)
        {
            if (!m_AlreadyGotAtts)
                GetAttTags();

            foreach (Attribute att in m_AttList)
            {
                if ((att.AttTag == attTag))
                {
                    att.SetAttValue(NewAttValue);
                    break;
                }
            }

        }



        /// <summary>
        /// The runtime class name picks the branch. A block reference yields its attribute
        /// references, while a block table record yields every entity, and ProcessAtt skips those
        /// that are not attribute definitions. Entries are appended without clearing the lists
        /// first.
        /// </summary>
        public void GetAttTags()
        {
            Database acCurDb;
            acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                if (this.m_BlkTableRecObjId.ObjectClass.Name == "AcDbBlockReference")
                {

                    foreach (ObjectId AttObjId in (m_BlkTableRecObjId.GetObject(OpenMode.ForRead) as BlockReference).AttributeCollection)
                    {
                        ProcessAtt(AttObjId);
                        // The loop stops after the first attribute is collected when m_OnlyFirst
                        // is set.
                        if (m_AttList.Count > 0 & m_OnlyFirst)
                        {
                            break;
                        }

                    }
                }
                else
                {
                    foreach (ObjectId ObjId in m_BlkTableRecObjId.GetObject(OpenMode.ForRead) as BlockTableRecord)
                    {
                        ProcessAtt(ObjId);
                    }

                }
                m_AlreadyGotAtts = true;

                // Caches the first attribute for FirstAttTag and FirstAttValue. With no attributes
                // both stay null.
                if (m_AttList.Count > 0)
                {
                    m_FirstAttTag = m_AttList[0].AttTag;
                    m_FirstAttValue = m_AttList[0].AttValue;
                }

            }
        }

        /// <summary>
        /// Returns the new Attribute, or null for an entity that is neither kind of attribute. Only
        /// the lists are updated by the caller's loop.
        /// </summary>
        private Attribute ProcessAtt(ObjectId AttObjId)
        {

            if ((AttObjId.GetObject(OpenMode.ForRead) as Entity is AttributeReference))
            {
                var att = new Attribute((AttObjId.GetObject(OpenMode.ForRead) as AttributeReference).ObjectId);
                m_AttTags.Add(att.AttTag);
                m_AttList.Add(att);
                return att;

            }
            else if ((AttObjId.GetObject(OpenMode.ForRead) as Entity is AttributeDefinition))
            {
                var att = new Attribute((AttObjId.GetObject(OpenMode.ForRead) as AttributeDefinition).ObjectId);
                m_AttTags.Add(att.AttTag);
                m_AttList.Add(att);
                return att;

            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Treats the stored id as a BlockReference and compares each attribute's text to attValue
        /// exactly.
        /// </summary>
        public bool BlkRefHasAtt(string attValue)
        {
            Database acCurDb;
            acCurDb = AApp.DocumentManager.MdiActiveDocument.Database;

            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {


                foreach (ObjectId AttObjId in (m_BlkTableRecObjId.GetObject(OpenMode.ForRead) as BlockReference).AttributeCollection)
                {
                    if (((AttObjId.GetObject(OpenMode.ForRead) as AttributeReference).TextString == attValue))
                    {
                        return true;
                    }
                    else if ((this.m_OnlyFirst))
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        public List<Attribute> AttList
        {
            get
            {
                if (!this.m_AlreadyGotAtts)
                {
                    this.GetAttTags();
                }
                return this.m_AttList;
            }
        }

        public string FirstAttValue
        {
            get
            {
                // Once GetAttTags has run, a null value means the object had no attributes, and it
                // is not looked up again.
                if (m_FirstAttValue == null & !m_AlreadyGotAtts)
                {
                    GetAttTags();
                }
                return m_FirstAttValue;
            }
        }

        public string FirstAttTag
        {
            get
            {
                if (m_FirstAttTag == null & !m_AlreadyGotAtts)
                {
                    GetAttTags();
                }
                return m_FirstAttTag;
            }
        }

        private static bool AttIndex(string p)
        {
            if (p != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public List<string> AttTags
        {
            get
            {
                if (m_AttTags.Count == 0 & !m_AlreadyGotAtts)
                {
                    GetAttTags();
                }
                return m_AttTags;
            }
            // Item finds an index in whatever list is assigned here and reads m_AttList at that
            // same index.
            set
            {
                m_AttTags = value;
            }
        }

        public string SearchAttValue
        {
            get { return m_SearchAttValue; }
            set { m_SearchAttValue = value; }
        }

        public bool SearchForAtt
        {
            get { return m_SearchForAtt; }
            set { m_SearchForAtt = value; }
        }



    }

}
