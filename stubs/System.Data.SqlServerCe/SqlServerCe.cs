// Stand-in for SQL Server Compact (assembly System.Data.SqlServerCe), which does not run here. Its
// classes wrap Mono.Data.Sqlite's and hand the work on to SQLite. SqlCeCommand rewrites, just before a
// statement runs, the T-SQL that SQLite lacks: IDENTITY keys, @@IDENTITY, CONVERT and TOP; and it makes
// the text columns of CREATE TABLE compare without case, as SQL Server Compact does.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine
    {
        private string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Writes a new, empty database file, and fails when the file is there already.
        /// </summary>
        public void CreateDatabase()
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = _connectionString;
            // Only an empty file is created here, which SQLite opens as an empty database, whereas
            // SQL Server Compact writes its own database format. An existing file makes this stub
            // throw an IOException; SQL Server Compact throws a SqlCeException instead.
            File.Open((string)builder["Data Source"], FileMode.CreateNew).Dispose();
        }
    }

    public sealed class SqlCeConnection : DbConnection
    {
        internal readonly SqliteConnection Inner;

        public SqlCeConnection(string connectionString)
        {
            Inner = new SqliteConnection(connectionString);
        }

        public override string ConnectionString
        {
            get { return Inner.ConnectionString; }
            set { Inner.ConnectionString = value; }
        }

        /// <summary>
        /// Database, DataSource and ServerVersion report SQLite's values, not SQL Server Compact's.
        /// </summary>
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void Open()
        {
            Inner.Open();
        }

        public override void Close()
        {
            Inner.Close();
        }

        public override void ChangeDatabase(string databaseName)
        {
            Inner.ChangeDatabase(databaseName);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlCeTransaction(this, Inner.BeginTransaction());
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCeCommand(null, this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;
        internal readonly SqliteTransaction Inner;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection { get { return _connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }

        public override void Commit()
        {
            Inner.Commit();
        }

        public override void Rollback()
        {
            Inner.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeCommand : DbCommand
    {
        private static readonly Regex IdentityKey = new Regex(@"\bbigint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY", RegexOptions.IgnoreCase);
        private static readonly Regex TextColumn = new Regex(@"\b(nvarchar\s*\(\s*\d+\s*\)|ntext)", RegexOptions.IgnoreCase);
        private static readonly Regex Convert = new Regex(@"\bCONVERT\s*\(", RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
        private static readonly Regex Top = new Regex(@"\bSELECT\s+(DISTINCT\s+)?TOP\s*\(\s*(\d+|@\w+)\s*\)", RegexOptions.IgnoreCase | RegexOptions.RightToLeft);

        private SqlCeConnection _connection;
        private SqlCeTransaction _transaction;
        private readonly SqlCeParameterCollection _parameters = new SqlCeParameterCollection();

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            _connection = connection;
        }

        public override string CommandText { get; set; }
        /// <summary>
        /// CommandTimeout and CommandType are stored but never read. SQL Server Compact supports
        /// CommandType.TableDirect, which this stub would run as plain SQL text.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (SqlCeConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set { _transaction = (SqlCeTransaction)value; }
        }

        public new SqlCeParameterCollection Parameters
        {
            get { return _parameters; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _parameters; }
        }

        public override void Cancel()
        {
        }

        /// <summary>
        /// Prepare does nothing here, whereas SQL Server Compact prepares the command. In this stub
        /// every execution builds a new SQLite command from the text instead.
        /// </summary>
        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlCeParameter();
        }

        public override int ExecuteNonQuery()
        {
            using (SqliteCommand command = ToSqlite())
            {
                return command.ExecuteNonQuery();
            }
        }

        public override object ExecuteScalar()
        {
            using (SqliteCommand command = ToSqlite())
            {
                return command.ExecuteScalar();
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            SqliteCommand command = ToSqlite();
            return new SqlCeDataReader(command.ExecuteReader(behavior), command);
        }

        private SqliteCommand ToSqlite()
        {
            SqliteCommand command = new SqliteCommand(Rewrite(CommandText), _connection.Inner);
            if (_transaction != null)
            {
                command.Transaction = _transaction.Inner;
            }
            foreach (SqlCeParameter parameter in _parameters)
            {
                // Only each parameter's name and value reach SQLite. DbType, SqlDbType, Size and
                // Direction, which SQL Server Compact uses to type and size the value, are
                // dropped.
                command.Parameters.Add(new SqliteParameter(parameter.ParameterName, parameter.Value ?? DBNull.Value));
            }
            return command;
        }

        /// <summary>
        /// SQL Server Compact's dialect in SQLite's. CONVERT and TOP are rewritten from the last one
        /// back, so that one nested in another is done first.
        /// </summary>
        internal static string Rewrite(string sql)
        {
            if (sql.TrimStart().StartsWith("CREATE TABLE", StringComparison.OrdinalIgnoreCase))
            {
                // Only CREATE TABLE statements are rewritten here, and only the exact form "bigint
                // IDENTITY(1,1) PRIMARY KEY". An ALTER TABLE that adds such a column, or an
                // IDENTITY with another type or seed, reaches SQLite unchanged.
                sql = IdentityKey.Replace(sql, "INTEGER PRIMARY KEY AUTOINCREMENT");
                // SQLite keeps the declared nvarchar length only as part of the column's type
                // text, so a longer value is stored whole, where SQL Server Compact rejects it.
                sql = TextColumn.Replace(sql, "$1 COLLATE NOCASE");
            }
            sql = sql.Replace("@@IDENTITY", "last_insert_rowid()");
            for (Match m = Convert.Match(sql); m.Success; m = Convert.Match(sql))
            {
                int typeStart = m.Index + m.Length;
                int comma = Scan(sql, typeStart, ',');
                int end = Scan(sql, comma + 1, ')');
                // For example, CONVERT(nvarchar(10), x) becomes CAST(x AS nvarchar(10)): the type
                // is the text before the first top-level comma, and the value is the text up to
                // the matching parenthesis.
                sql = sql.Substring(0, m.Index) + "CAST(" + sql.Substring(comma + 1, end - comma - 1).Trim() + " AS " + sql.Substring(typeStart, comma - typeStart).Trim() + ")" + sql.Substring(end + 1);
            }
            for (Match m = Top.Match(sql); m.Success; m = Top.Match(sql))
            {
                int bodyStart = m.Index + m.Length;
                int end = Scan(sql, bodyStart, ')');
                // For example, SELECT TOP (5) a FROM t becomes SELECT a FROM t LIMIT 5. Because
                // SQLite's LIMIT goes where the TOP clause's body ends, the body is scanned up to
                // the enclosing ')' or the end of the statement.
                sql = sql.Substring(0, m.Index) + "SELECT " + m.Groups[1].Value + sql.Substring(bodyStart, end - bodyStart).Trim() + " LIMIT " + m.Groups[2].Value + sql.Substring(end);
            }
            return sql;
        }

        /// <summary>
        /// The index of the first stop character at the level of start, outside any parentheses
        /// opened after it, or the end of sql when there is none.
        /// </summary>
        private static int Scan(string sql, int start, char stop)
        {
            int depth = 0;
            for (int i = start; i < sql.Length; i++)
            {
                if (depth == 0 && sql[i] == stop)
                {
                    return i;
                }
                if (sql[i] == '(')
                {
                    depth++;
                }
                else if (sql[i] == ')')
                {
                    depth--;
                }
            }
            return sql.Length;
        }
    }

    public sealed class SqlCeParameter : DbParameter
    {
        public override DbType DbType { get; set; }
        public SqlDbType SqlDbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.String;
        }
    }

    public sealed class SqlCeParameterCollection : DbParameterCollection
    {
        private readonly List<SqlCeParameter> _items = new List<SqlCeParameter>();

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            SqlCeParameter parameter = new SqlCeParameter { ParameterName = parameterName, Value = value };
            _items.Add(parameter);
            return parameter;
        }

        public override int Count { get { return _items.Count; } }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }
        public override object SyncRoot { get { return _items; } }

        public override int Add(object value)
        {
            _items.Add((SqlCeParameter)value);
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
            {
                Add(value);
            }
        }

        public override void Clear()
        {
            _items.Clear();
        }

        public override bool Contains(object value)
        {
            return IndexOf(value) >= 0;
        }

        public override bool Contains(string value)
        {
            return IndexOf(value) >= 0;
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)_items).CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        protected override DbParameter GetParameter(int index)
        {
            return _items[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            return _items[IndexOf(parameterName)];
        }

        public override int IndexOf(object value)
        {
            return _items.IndexOf(value as SqlCeParameter);
        }

        public override int IndexOf(string parameterName)
        {
            return _items.FindIndex(p => p.ParameterName == parameterName);
        }

        public override void Insert(int index, object value)
        {
            _items.Insert(index, (SqlCeParameter)value);
        }

        public override void Remove(object value)
        {
            _items.Remove((SqlCeParameter)value);
        }

        public override void RemoveAt(int index)
        {
            _items.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            RemoveAt(IndexOf(parameterName));
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            _items[index] = (SqlCeParameter)value;
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            SetParameter(IndexOf(parameterName), value);
        }
    }

    /// <summary>
    /// LINQ to SQL reads rows through this type, found beside SqlCeConnection; it hands each call on
    /// to SQLite's reader and disposes the command with it.
    /// </summary>
    public sealed class SqlCeDataReader : DbDataReader
    {
        private readonly SqliteDataReader _inner;
        private readonly SqliteCommand _command;

        internal SqlCeDataReader(SqliteDataReader inner, SqliteCommand command)
        {
            _inner = inner;
            _command = command;
        }

        public override int Depth { get { return _inner.Depth; } }
        public override int FieldCount { get { return _inner.FieldCount; } }
        public override bool HasRows { get { return _inner.HasRows; } }
        public override bool IsClosed { get { return _inner.IsClosed; } }
        public override int RecordsAffected { get { return _inner.RecordsAffected; } }
        public override object this[int ordinal] { get { return _inner[ordinal]; } }
        public override object this[string name] { get { return _inner[name]; } }

        public override void Close()
        {
            _inner.Close();
            _command.Dispose();
        }

        public override bool GetBoolean(int ordinal) { return _inner.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return _inner.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return _inner.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return _inner.GetDataTypeName(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return _inner.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return _inner.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return _inner.GetDouble(ordinal); }
        public override IEnumerator GetEnumerator() { return _inner.GetEnumerator(); }
        public override Type GetFieldType(int ordinal) { return _inner.GetFieldType(ordinal); }
        public override float GetFloat(int ordinal) { return _inner.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return _inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return _inner.GetInt16(ordinal); }
        public override int GetInt32(int ordinal) { return _inner.GetInt32(ordinal); }
        public override long GetInt64(int ordinal) { return _inner.GetInt64(ordinal); }
        public override string GetName(int ordinal) { return _inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return _inner.GetOrdinal(name); }
        public override DataTable GetSchemaTable() { return _inner.GetSchemaTable(); }
        public override string GetString(int ordinal) { return _inner.GetString(ordinal); }
        public override object GetValue(int ordinal) { return _inner.GetValue(ordinal); }
        public override int GetValues(object[] values) { return _inner.GetValues(values); }
        public override bool IsDBNull(int ordinal) { return _inner.IsDBNull(ordinal); }
        public override bool NextResult() { return _inner.NextResult(); }
        public override bool Read() { return _inner.Read(); }
    }
}
