/*
 * All SQLite access goes through these helpers. Command opens a fresh connection for each call and
 * binds values positionally as @p0, @p1 and so on. Each public method disposes both the command
 * and its connection. DataSetSQL turns every result value into text. AddDataInfo and
 * UpdateDataInfo build their SQL from table and column names and parameterize only the values.
 * GetJSONString and GridMiniUIListController.write share JsonOptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace DBUtility
{
    /// <summary>
    /// SQLite数据访问，SQL中的@p0、@p1…依次取values的值
    /// </summary>
    public static class SQLCommon
    {
        /// <summary>
        /// Relaxed escaping leaves non-ASCII text, such as the Chinese column names and values,
        /// unescaped in the JSON output.
        /// </summary>
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// The caller owns the returned command and its open connection and must dispose both. That
        /// is why every caller declares a using for cmd.Connection.
        /// </summary>
        private static SqliteCommand Command(string sql, object[] values)
        {
            SqliteConnection conn = new SqliteConnection(GetSetting.ConnectionString);
            conn.Open();
            SqliteCommand cmd = new SqliteCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
            {
                // Index i becomes name @pi, and null becomes SQL NULL; e.g. values {"a", null}
                // bind @p0='a' and @p1=NULL.
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>
        /// 查询，结果的列均为文本；SQL错误时返回null
        /// </summary>
        public static DataSet DataSetSQL(string sql, params object[] values)
        {
            // Only SqliteException is turned into null. This includes a failed Open inside
            // Command. Any other exception still propagates.
            try
            {
                using SqliteCommand cmd = Command(sql, values);
                using SqliteConnection conn = cmd.Connection;
                using SqliteDataReader reader = cmd.ExecuteReader();
                DataTable table = new DataTable();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add(reader.GetName(i));
                }
                while (reader.Read())
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Columns added by name alone are string-typed, so an integer 5 is stored
                        // as "5"; callers such as SWUserList parse numbers back themselves.
                        row[i] = reader.IsDBNull(i) ? DBNull.Value : Convert.ToString(reader.GetValue(i));
                    }
                    table.Rows.Add(row);
                }
                DataSet ds = new DataSet();
                ds.Tables.Add(table);
                return ds;
            }
            catch (SqliteException)
            {
                // Callers must check for null before reading Tables[0].
                return null;
            }
        }

        /// <summary>
        /// 执行SQL（可含多条语句），返回影响行数
        /// </summary>
        public static int ExecuteSQL(string sql, params object[] values)
        {
            using SqliteCommand cmd = Command(sql, values);
            using SqliteConnection conn = cmd.Connection;
            // Unlike DataSetSQL, SQL errors here throw instead of returning a sentinel.
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 插入一行，返回新行的ID
        /// </summary>
        public static long AddDataInfo(string[] columns, string[] values, string table, string idColumn, string other)
        {
            // Placeholders follow column order, e.g. columns {a,b} give "insert into T (a,b)
            // values (@p0,@p1); select last_insert_rowid();". The idColumn and other arguments are
            // not used in the statement.
            string sql = "insert into " + table + " (" + string.Join(",", columns) + ") values ("
                + string.Join(",", columns.Select((c, i) => "@p" + i)) + "); select last_insert_rowid();";
            using SqliteCommand cmd = Command(sql, values);
            using SqliteConnection conn = cmd.Connection;
            // last_insert_rowid() runs on the same connection, so it yields the rowid of the row
            // just inserted.
            return Convert.ToInt64(cmd.ExecuteScalar());
        }

        /// <summary>
        /// 按主键更新，返回影响行数
        /// </summary>
        public static int UpdateDataInfo(string[] columns, string[] values, string table, string keyColumn, string keyValue)
        {
            // The key takes the next free index after the columns. E.g. two columns give "update T
            // set a=@p0,b=@p1 where K=@p2", with values {v0,v1,key}. So values must be exactly as
            // long as columns.
            string sql = "update " + table + " set " + string.Join(",", columns.Select((c, i) => c + "=@p" + i))
                + " where " + keyColumn + "=@p" + columns.Length;
            return ExecuteSQL(sql, values.Append(keyValue).ToArray());
        }

        /// <summary>
        /// Only value is bound; the table, column and order column are put into the SQL text.
        /// Returns null on a SQL error, as DataSetSQL does.
        /// </summary>
        public static DataSet GetDataInfo(string table, string column, string value, string orderColumn)
        {
            return DataSetSQL("select * from " + table + " where " + column + "=@p0 order by " + orderColumn, value);
        }

        /// <summary>
        /// {"表名":[{"列名":"值",…}]}
        /// </summary>
        public static string GetJSONString(DataTable table)
        {
            // Each row becomes a name-to-text dictionary, and DBNull turns into "". The JSON key
            // is the table's TableName.
            var rows = table.Rows.Cast<DataRow>().Select(row => table.Columns.Cast<DataColumn>()
                .ToDictionary(col => col.ColumnName, col => row[col].ToString()));
            return JsonSerializer.Serialize(new Dictionary<string, object> { { table.TableName, rows } }, JsonOptions);
        }
    }
}
