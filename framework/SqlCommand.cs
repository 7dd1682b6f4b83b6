/*
 * Builds and runs parameterized commands on any ADO.NET DbConnection. CreateCommand rewrites the
 * SQL text and attaches one parameter per dictionary entry. ExecuteDataTable and ExecuteScalar
 * wrap it and dispose the command (and the reader) before they return. The connection must already
 * be open.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace BrariVan.Utility.Common.SqlCommand
{
    /// <summary>
    /// Runs SQL in which @@name marks the parameter name; every value goes in as a parameter.
    /// </summary>
    public static class SqlCommandUtility
    {
        private static readonly Regex ParameterMarker = new Regex(@"@@(\w+)");

        public static DbCommand CreateCommand(DbConnection connection, string sql, IDictionary<string, object> parameters)
        {
            DbCommand command = connection.CreateCommand();
            // Example: "where Id = @@key" becomes "where Id = @key"; \w+ stops at the first
            // non-word character, so "@@key)" keeps the parenthesis.
            command.CommandText = ParameterMarker.Replace(sql, "@$1");
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    DbParameter dbParameter = command.CreateParameter();
                    // Dictionary keys are given without the "@" prefix, so the key "key" matches
                    // the marker @@key; an entry with no marker in the SQL is still added.
                    dbParameter.ParameterName = "@" + parameter.Key;
                    // A null value becomes DBNull.Value, which ADO.NET uses for SQL NULL.
                    dbParameter.Value = parameter.Value ?? System.DBNull.Value;
                    command.Parameters.Add(dbParameter);
                }
            }
            return command;
        }

        public static DataTable ExecuteDataTable(DbConnection connection, string sql, IDictionary<string, object> parameters)
        {
            using (DbCommand command = CreateCommand(connection, sql, parameters))
            using (DbDataReader reader = command.ExecuteReader())
            {
                DataTable table = new DataTable();
                table.Load(reader);
                return table;
            }
        }

        public static object ExecuteScalar(DbConnection connection, string sql, IDictionary<string, object> parameters)
        {
            using (DbCommand command = CreateCommand(connection, sql, parameters))
            {
                return command.ExecuteScalar();
            }
        }
    }
}
