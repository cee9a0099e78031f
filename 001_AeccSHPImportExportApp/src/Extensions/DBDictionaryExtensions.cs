using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Linq;

namespace AeccSHPImportExportApp.Extensions
{
    public static class DBDictionaryExtensions
    {
        /// <summary>
        /// extension method to write a XRecord to a DBObject
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="tr"></param>
        /// <param name="key"></param>
        /// <param name="val"></param>
        public static void WriteValue(this DBDictionary dictionary, Transaction tr, string key, string val)
        {
            Xrecord xRec;
            // An existing Xrecord is overwritten with the new value. Otherwise a new one is added,
            // and it must be registered with the transaction, which means the dictionary has to be
            // open for write.
            if (dictionary.Contains(key))
            {
                xRec = (Xrecord)tr.GetObject(dictionary.GetAt(key), OpenMode.ForWrite);
                // The record always holds exactly one text entry, which is what ReadValue reads
                // back.
                xRec.Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, val));
            }
            else
            {
                xRec = new Xrecord { Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, val)) };
                dictionary.SetAt(key, xRec);
                tr.AddNewlyCreatedDBObject(xRec, true);
            }
        }

        /// <summary>
        /// Exteension method to read a value from XRecord
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="tr"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static string ReadValue(this DBDictionary dictionary, Transaction tr, string key, string defaultValue)
        {
            var returnValue = defaultValue;
            try
            {
                // A missing key, an empty record or a value that is not text all fall back to
                // defaultValue, because the exception is swallowed.
                if (dictionary.Contains(key))
                    returnValue = (string)(((Xrecord)tr.GetObject(dictionary.GetAt(key), OpenMode.ForRead)).Data.AsArray()[0].Value);
            }
            catch { }
            return returnValue;
        }
    }
}
