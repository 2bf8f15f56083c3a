/*
 * Maps Revit parameter types to and from their enum names, and runs SQLite queries whose results
 * come back as one flat list. RevitTypes keeps two parallel lists that the static constructor
 * builds once, so a name's position in StringList is also the position of the matching
 * ParameterType in List. SQLiteReader opens its connection in the constructor and keeps it open
 * until Dispose. sendListQuery reads every row of a result, column by column, into a single list.
 */
using Autodesk.Revit.DB;

using System;
using System.Data.SQLite;
using System.Collections.Generic;

namespace RevitSyncProp
{       
    internal static class RevitTypes
    {
        /// <summary>
        /// Order matters: StringList is filled from this list in the same order, and getTypeByName
        /// depends on the indices matching.
        /// </summary>
        public static List<ParameterType> List = new List<ParameterType>
            {
                ParameterType.Text, ParameterType.Integer, ParameterType.Number,
                ParameterType.Length, ParameterType.Area, ParameterType.Volume, ParameterType.Angle,
                ParameterType.Currency, ParameterType.MultilineText, ParameterType.URL, ParameterType.YesNo, ParameterType.Material
            };
        public static List<string> StringList = new List<string>();
        static RevitTypes()
        {
            foreach (ParameterType pt in List)
                StringList.Add(pt.ToString());
        }

        /// <summary>
        /// Lookup is an exact, case-sensitive string match. For example, "Length" is at index 3 of
        /// StringList, so it returns List[3], ParameterType.Length. Any name not in the list gives
        /// ParameterType.Invalid.
        /// </summary>
        public static ParameterType getTypeByName(string typeName)
        {
            if (!StringList.Contains(typeName))
                return ParameterType.Invalid;
            else
                return List[StringList.IndexOf(typeName)];
        }
    }

    public class SQLiteReader : IDisposable
    {
        private SQLiteConnection connection;
        public SQLiteReader(string datasource)
        {
            connection = new SQLiteConnection();

            connection.ConnectionString = "Data Source=" + datasource;
            connection.Open();
        }
        public void Dispose()
        {
            connection.Close();
            connection.Dispose();
        }
        /// <summary>
        /// Rows are flattened. A query with 3 columns that returns 2 rows gives 6 entries, and row
        /// r, column c sits at index r*3+c, so the caller must know the column count. A database
        /// NULL is stored as null, which keeps positions aligned.
        /// </summary>
        public List<object> sendListQuery(string cmd)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                command.CommandText = cmd;
                using (SQLiteDataReader r = command.ExecuteReader())
                {
                    List<object> retList = new List<object>();

                    while (r.Read())
                    {
                        for (int i = 0; i < r.FieldCount; i++)
                        {
                            if(!r.IsDBNull(i)) retList.Add(r.GetValue(i));
                            else retList.Add(null);
                        }
                    }
                    return retList;
                }
            }
        }
    }
}
