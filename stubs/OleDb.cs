// Stand-in for System.Data.OleDb, which Mono does not implement and whose ACE/Jet providers do not exist on Linux.
// Only the members that Data.cs calls. The ACE provider (the site's Access database) is served by SQLite through
// Mono.Data.Sqlite on the site's db/db.db3; the few SQL Server forms the pages send are turned into SQLite.
// The Jet provider with "Excel 8.0" reads the workbook's sheet Sheet1 (first row as column names) with ExcelDataReader.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using ExcelDataReader;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal readonly string ExcelPath;
        internal SqliteConnection Sqlite;

        /// <summary>
        /// Unlike the real class, which reads and checks the whole connection string, this
        /// constructor only takes an Excel data source from it. The provider and every other key
        /// are ignored.
        /// </summary>
        public OleDbConnection(string connectionString)
        {
            Match excel = Regex.Match(connectionString, @"Excel[^;]*;\s*Data Source=([^;]+)", RegexOptions.IgnoreCase);
            if (excel.Success) ExcelPath = excel.Groups[1].Value;
        }

        public static string DatabasePath
        {
            get { return Path.Combine(HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory, "db", "db.db3"); }
        }

        /// <summary>
        /// The data source named in the connection string plays no part here, whereas the real Open
        /// connects to the provider and source that the string gives.
        /// </summary>
        public void Open()
        {
            if (ExcelPath != null) return;
            Sqlite = new SqliteConnection("Data Source=" + DatabasePath + ";Version=3;Default Timeout=30");
            Sqlite.Open();
        }

        public void Close()
        {
            if (Sqlite != null) Sqlite.Dispose();
            Sqlite = null;
        }

        #region ToSqlite(string sql) - the SQL Server forms that the pages use, in SQLite.
        internal static string ToSqlite(string sql)
        {
            sql = Regex.Replace(sql, @"\bBridaNix\.dbo\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bISNULL\(", "IFNULL(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
            sql = Regex.Replace(sql, @"\bDELETE\s+(?!FROM\b)(\S+)\s+WHERE\b", "DELETE FROM $1 WHERE", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"IF\s+OBJECT_ID\('tempdb\.\.(\[#[^\]]+\])'\)\s+IS\s+NOT\s+NULL\s+DROP\s+TABLE\s+\[#[^\]]+\]",
                "DROP TABLE IF EXISTS temp.$1;", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"SELECT\s+TOP\s+0\s+(.*?)\s+INTO\s+(\[#[^\]]+\])\s+FROM\s+([^;]*?)\s*(;|$)",
                "CREATE TEMP TABLE $2 AS SELECT $1 FROM $3 LIMIT 0;", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            sql = Regex.Replace(sql, @"\bdrop\s+trigger\s+(?!if\b)", "DROP TRIGGER IF EXISTS ", RegexOptions.IgnoreCase);
            return sql;
        }
        #endregion
    }

    public class OleDbCommand
    {
        private readonly string commandText;
        private readonly OleDbConnection connection;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            this.commandText = commandText;
            this.connection = connection;
        }

        public int ExecuteNonQuery()
        {
            int rows;
            using (SqliteCommand command = new SqliteCommand(Procedure(commandText, connection), connection.Sqlite))
                rows = command.ExecuteNonQuery();
            AfterEdit(connection.Sqlite);
            return rows;
        }

        #region AfterEdit - SQLite triggers cannot make tables or views: after each edit, the statements that the view afterEdit yields are run.
        private static void AfterEdit(SqliteConnection sqlite)
        {
            using (SqliteTransaction transaction = sqlite.BeginTransaction())
            {
                List<string> statements = new List<string>();
                using (SqliteCommand command = new SqliteCommand("SELECT statement FROM afterEdit", sqlite))
                using (IDataReader reader = command.ExecuteReader())
                    while (reader.Read()) statements.Add(reader.GetString(0));
                foreach (string statement in statements)
                    using (SqliteCommand command = new SqliteCommand(statement, sqlite)) command.ExecuteNonQuery();
                transaction.Commit();
            }
        }
        #endregion

        #region Procedure - "execute proc args": the procedure's body from the table procedures, @1.. replaced by the arguments.
        internal static string Procedure(string sql, OleDbConnection connection)
        {
            sql = OleDbConnection.ToSqlite(sql);
            Match exec = Regex.Match(sql.Trim(), @"^exec(?:ute)?\s+(?:dbo\.)?\[?(\w+)\]?\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!exec.Success) return sql;
            string body;
            using (SqliteCommand command = new SqliteCommand("select body from procedures where name=@name", connection.Sqlite))
            {
                command.Parameters.AddWithValue("@name", exec.Groups[1].Value);
                body = (string)command.ExecuteScalar();
            }
            MatchCollection args = Regex.Matches(exec.Groups[2].Value, @"'((?:[^']|'')*)'|([^,\s]+)");
            for (int i = args.Count; i > 0; i--)
            {
                Match arg = args[i - 1];
                body = body.Replace("@" + i, arg.Groups[1].Success ? arg.Groups[1].Value.Replace("''", "'") : arg.Groups[2].Value);
            }
            return body;
        }
        #endregion
    }

    public class OleDbDataAdapter
    {
        private readonly string selectCommandText;
        private readonly OleDbConnection connection;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection connection)
        {
            this.selectCommandText = selectCommandText;
            this.connection = connection;
        }

        /// <summary>
        /// The real Fill opens a closed connection itself and closes it again afterwards, but this
        /// stub needs Open to have been called first. A second Fill into the same DataSet also
        /// differs from the real adapter. The real one appends to the existing Table, while this
        /// stub adds a new table named from the DataSet's table count, such as Table1.
        /// </summary>
        public int Fill(DataSet dataSet)
        {
            if (connection.ExcelPath != null) return FillExcel(dataSet);
            int rows = 0;
            using (SqliteCommand command = new SqliteCommand(OleDbCommand.Procedure(selectCommandText, connection), connection.Sqlite))
            using (IDataReader reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0) continue;
                    DataTable table = dataSet.Tables.Add(dataSet.Tables.Count == 0 ? "Table" : "Table" + dataSet.Tables.Count);
                    List<object[]> values = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        values.Add(row);
                    }
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Access's integers are 32-bit: SQLite's 64-bit integers come back as Int32 where they fit.
                        Type type = reader.GetFieldType(i);
                        if (type == typeof(object) || type == typeof(long))
                        {
                            List<object> column = values.Select(v => v[i]).Where(v => v != DBNull.Value).ToList();
                            type = column.Count == 0 ? (type == typeof(long) ? typeof(int) : typeof(string))
                                : column.All(v => v is long && (long)v >= int.MinValue && (long)v <= int.MaxValue) ? typeof(int)
                                : column.All(v => v.GetType() == column[0].GetType()) ? column[0].GetType() : typeof(string);
                        }
                        string name = reader.GetName(i);
                        for (int n = 1; table.Columns.Contains(name); n++) name = reader.GetName(i) + n;
                        table.Columns.Add(name, type);
                    }
                    foreach (object[] row in values)
                        table.Rows.Add(row.Select((v, i) => v == DBNull.Value ? v : Convert.ChangeType(v, table.Columns[i].DataType)).ToArray());
                    rows += values.Count;
                } while (reader.NextResult());
            }
            if (dataSet.Tables.Count == 0) dataSet.Tables.Add("Table");
            return rows;
        }

        #region FillExcel - the sheet Sheet1, first row as column names.
        /// <summary>
        /// The select text is ignored here, so Sheet1 is read whatever sheet or columns the query
        /// names. Every column is typed as object rather than given a type guessed from its data.
        /// </summary>
        private int FillExcel(DataSet dataSet)
        {
            DataTable table = dataSet.Tables.Add("Table");
            using (FileStream stream = File.Open(connection.ExcelPath, FileMode.Open, FileAccess.Read))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                while (reader.Name != "Sheet1")
                    if (!reader.NextResult()) throw new InvalidOperationException("Sheet1 not found.");
                if (!reader.Read()) return 0;
                for (int i = 0; i < reader.FieldCount; i++)
                    if (reader.GetValue(i) != null) table.Columns.Add(reader.GetValue(i).ToString(), typeof(object));
                while (reader.Read())
                {
                    object[] row = Enumerable.Range(0, table.Columns.Count).Select(i => reader.GetValue(i) ?? DBNull.Value).ToArray();
                    if (row.Any(v => v != DBNull.Value && v.ToString() != "")) table.Rows.Add(row);
                }
            }
            return table.Rows.Count;
        }
        #endregion
    }
}
