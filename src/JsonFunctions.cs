/*
 * Converts a DataTable into a dictionary that JavaScriptSerializer writes as {"data":[...]} text,
 * and reads such text back into a table. On the way back, column names and nulls are kept but
 * column types are not, and the columns are the union of the keys found across all rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.Script.Serialization;

namespace JsonFunctions
{
    public class JsonFunctions
    {
        // What JavaScriptSerializer writes as {"data":[{column: value, ...}, ...]}, or {"data":null} for a table without rows
        public static Dictionary<string, object> ToJson(DataTable dt)
        {
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            List<Dictionary<string, object>> lstRows = new List<Dictionary<string, object>>();
            try
            {
                foreach (DataRow dr in dt.Rows)
                {
                    Dictionary<string, object> dicRow = new Dictionary<string, object>();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // DBNull becomes a plain null, so the row holds values the serializer can
                        // write.
                        dicRow[dc.ColumnName] = (dr[dc] == DBNull.Value) ? null : dr[dc];
                    }
                    lstRows.Add(dicRow);
                }
            }
            catch (Exception exc)
            {
                LogWriter.WriteLog("Error : JsonFunctions: ToJson() : " + exc.Message);
            }
            // A table with no rows gives data null, not an empty list; if a row fails, the rows
            // read before it are still returned.
            dicResult["data"] = (lstRows.Count > 0) ? lstRows : null;
            return dicResult;
        }

        // The table back from that text, every column kept, values as text
        public static DataTable JsonToDataTable(string strJson)
        {
            DataTable dtResult = new DataTable();
            try
            {
                Dictionary<string, object> dicJson = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(strJson);
                // A missing "data" key throws and is logged, leaving an empty table; a null "data"
                // returns the empty table directly.
                IEnumerable arRows = dicJson["data"] as IEnumerable;
                if (arRows == null)
                {
                    return dtResult;
                }
                // This first pass gives a column to every key of every row, so a key that appears
                // only in a later row is still covered; e.g. rows {a:1} and {a:2,b:3} give columns
                // a and b.
                foreach (IDictionary<string, object> dicRow in arRows)
                {
                    foreach (string strKey in dicRow.Keys)
                    {
                        if (!dtResult.Columns.Contains(strKey))
                        {
                            dtResult.Columns.Add(strKey, typeof(string));
                        }
                    }
                }
                foreach (IDictionary<string, object> dicRow in arRows)
                {
                    DataRow dr = dtResult.NewRow();
                    foreach (KeyValuePair<string, object> kvp in dicRow)
                    {
                        // Keys that a row lacks stay DBNull; other values are stored as their
                        // text, e.g. the number 3 becomes "3".
                        dr[kvp.Key] = (kvp.Value == null) ? (object)DBNull.Value : kvp.Value.ToString();
                    }
                    dtResult.Rows.Add(dr);
                }
            }
            catch (Exception exc)
            {
                LogWriter.WriteLog("Error : JsonFunctions: JsonToDataTable() : " + exc.Message);
            }
            return dtResult;
        }
    }
}
