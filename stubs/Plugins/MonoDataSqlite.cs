// Stand-in for Mono.Data.Sqlite (the ADO.NET provider shipped with Unity): SqliteConnection, SqliteCommand, SqliteDataReader, SqliteTransaction, handing on to Microsoft.Data.Sqlite.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
    /// <summary>
    /// Derives from Microsoft.Data.Sqlite's connection instead of directly from DbConnection as
    /// Mono's does, so that provider's own members are also reachable through it.
    /// </summary>
    public class SqliteConnection : Ms.SqliteConnection
    {
        private Ms.SqliteTransaction transaction;

        public SqliteConnection(string connectionString) : base(ToMicrosoftConnectionString(connectionString))
        {
        }

        /// <summary>
        /// Reads a Mono connection string (`URI=file:path,Default Timeout=30,...`, pairs split on ',' or ';')
        /// the way Mono's provider does: the URI (or Data Source) gives the file, which is created when
        /// missing; Default Timeout is the command timeout in seconds; other keys (mode, Version) are ignored.
        /// </summary>
        private static string ToMicrosoftConnectionString(string connectionString)
        {
            var builder = new Ms.SqliteConnectionStringBuilder { Mode = Ms.SqliteOpenMode.ReadWriteCreate, Pooling = false };
            foreach (string pair in (connectionString ?? string.Empty).Split(',', ';'))
            {
                int equals = pair.IndexOf('=');
                if (equals < 0) continue;
                string key = pair.Substring(0, equals).Trim();
                string value = pair.Substring(equals + 1).Trim();
                if (key.Equals("URI", StringComparison.OrdinalIgnoreCase))
                {
                    if (value.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) value = value.Substring(7);
                    else if (value.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) value = value.Substring(5);
                    builder.DataSource = value;
                }
                else if (key.Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    builder.DataSource = value;
                }
                else if (key.Equals("Default Timeout", StringComparison.OrdinalIgnoreCase) && int.TryParse(value, out int seconds))
                {
                    builder.DefaultTimeout = seconds;
                }
            }
            return builder.ConnectionString;
        }

        /// <summary>The transaction begun on this connection that is still open, if any.</summary>
        internal Ms.SqliteTransaction ActiveTransaction => transaction?.Connection != null ? transaction : null;

        public new SqliteCommand CreateCommand() => new SqliteCommand { Connection = this };

        protected override DbCommand CreateDbCommand() => CreateCommand();

        public new SqliteTransaction BeginTransaction() => new SqliteTransaction(this, base.BeginTransaction());

        public override Ms.SqliteTransaction BeginTransaction(IsolationLevel isolationLevel, bool deferred)
            => transaction = base.BeginTransaction(isolationLevel, deferred);
    }

    /// <summary>Like Mono's, a command joins its connection's open transaction by itself.</summary>
    public class SqliteCommand : Ms.SqliteCommand
    {
        private void JoinTransaction()
        {
            if (Connection is SqliteConnection connection) Transaction = connection.ActiveTransaction;
        }

        /// <summary>
        /// Only this overload gives the Mono-style reader; ExecuteReader with a CommandBehavior
        /// returns Microsoft's reader type, while Mono's returns its own SqliteDataReader from
        /// both.
        /// </summary>
        public new SqliteDataReader ExecuteReader() => new SqliteDataReader(ExecuteReader(CommandBehavior.Default));

        public override Ms.SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            JoinTransaction();
            return base.ExecuteReader(behavior);
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);

        public override int ExecuteNonQuery()
        {
            JoinTransaction();
            return base.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            JoinTransaction();
            return base.ExecuteScalar();
        }
    }

    public class SqliteTransaction : DbTransaction
    {
        private readonly SqliteConnection connection;
        private readonly Ms.SqliteTransaction inner;

        internal SqliteTransaction(SqliteConnection connection, Ms.SqliteTransaction inner)
        {
            this.connection = connection;
            this.inner = inner;
        }

        protected override DbConnection DbConnection => connection;
        public override IsolationLevel IsolationLevel => inner.IsolationLevel;
        public override void Commit() => inner.Commit();
        public override void Rollback() => inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class SqliteDataReader : DbDataReader
    {
        private readonly Ms.SqliteDataReader inner;

        internal SqliteDataReader(Ms.SqliteDataReader inner)
        {
            this.inner = inner;
        }

        public override int Depth => inner.Depth;
        public override int FieldCount => inner.FieldCount;
        public override bool HasRows => inner.HasRows;
        public override bool IsClosed => inner.IsClosed;
        public override int RecordsAffected => inner.RecordsAffected;
        public override object this[int ordinal] => inner[ordinal];
        public override object this[string name] => inner[name];
        public override bool Read() => inner.Read();
        public override bool NextResult() => inner.NextResult();
        public override void Close() => inner.Close();
        public override bool GetBoolean(int ordinal) => inner.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => inner.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
        public override Type GetFieldType(int ordinal) => inner.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => inner.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => inner.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => inner.GetInt64(ordinal);
        public override string GetName(int ordinal) => inner.GetName(ordinal);
        public override int GetOrdinal(string name) => inner.GetOrdinal(name);
        public override string GetString(int ordinal) => inner.GetString(ordinal);
        public override object GetValue(int ordinal) => inner.GetValue(ordinal);
        public override int GetValues(object[] values) => inner.GetValues(values);
        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
        public override IEnumerator GetEnumerator() => inner.GetEnumerator();

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
