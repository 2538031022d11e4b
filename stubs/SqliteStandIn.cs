// Stand-in, not the real engines: the part that the SQL Server Compact (System.Data.SqlServerCe) and
// Jet OLE DB (System.Data.OleDb) stand-ins share. Both engines run on Windows only; here a .sdf or .mdb
// file is a SQLite file, and the database work is handed on to Microsoft.Data.Sqlite.
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace DatabaseStandIns
{
    /// <summary>
    /// The connection string builder that both stand-ins build on.
    /// </summary>
    public class StandInConnectionStringBuilder : DbConnectionStringBuilder
    {
        /// <summary>
        /// Gets or sets the database file.
        /// </summary>
        public string DataSource
        {
            get
            {
                return (string)this["Data Source"];
            }
            set
            {
                this["Data Source"] = value;
            }
        }
    }

    /// <summary>
    /// A connection to a SQLite file that checks the password kept in it, as both engines do.
    /// </summary>
    public class StandInConnection : SqliteConnection
    {
        /// <summary>
        /// The password given in the connection string.
        /// </summary>
        private readonly string password;

        /// <summary>
        /// Creates a connection from the engine's connection string; passwordKey names its password.
        /// </summary>
        protected StandInConnection(string connectionString, string passwordKey)
            : base(ToSqlite(connectionString, Setting(connectionString, "File Mode") == "Read Only" ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWrite))
        {
            this.password = Setting(connectionString, passwordKey);
        }

        /// <summary>
        /// Creates an empty database file that keeps a hash of the password, if one is given.
        /// </summary>
        public static void CreateDatabase(string connectionString, string passwordKey)
        {
            using (SqliteConnection connection = new SqliteConnection(ToSqlite(connectionString, SqliteOpenMode.ReadWriteCreate)))
            {
                connection.Open();
                string password = Setting(connectionString, passwordKey);
                int hash = password.Length == 0 ? 0 : PasswordHash(password);
                using (SqliteCommand command = new SqliteCommand("PRAGMA user_version = " + hash, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Opens the file, and refuses it when it keeps the hash of another password.
        /// </summary>
        public override void Open()
        {
            base.Open();
            long stored;
            using (SqliteCommand command = new SqliteCommand("PRAGMA user_version", this))
            {
                stored = (long)command.ExecuteScalar();
            }

            if (stored != 0 && stored != PasswordHash(this.password))
            {
                this.Close();
                throw new InvalidOperationException("The specified password does not match the database password.");
            }
        }

        /// <summary>
        /// Lists the user tables, the name of each in column 2.
        /// </summary>
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            DataTable tables = new DataTable(collectionName);
            tables.Columns.Add("TABLE_CATALOG");
            tables.Columns.Add("TABLE_SCHEMA");
            tables.Columns.Add("TABLE_NAME");
            tables.Columns.Add("TABLE_TYPE");

            string query = "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\'";
            using (SqliteCommand command = new SqliteCommand(query, this))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    tables.Rows.Add(null, null, reader.GetString(0), "TABLE");
                }
            }

            return tables;
        }

        /// <summary>
        /// Gives a hash of the password that stays the same from one run to the next.
        /// </summary>
        private static int PasswordHash(string password)
        {
            return BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(password)), 0) | 1;
        }

        /// <summary>
        /// Gets a value of the connection string, empty when it is not there.
        /// </summary>
        private static string Setting(string connectionString, string key)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            object value;
            return builder.TryGetValue(key, out value) ? value.ToString() : string.Empty;
        }

        /// <summary>
        /// Builds the SQLite connection string for the file.
        /// </summary>
        private static string ToSqlite(string connectionString, SqliteOpenMode mode)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = Setting(connectionString, "Data Source");
            builder.Mode = mode;
            builder.Pooling = false;
            return builder.ConnectionString;
        }
    }

    /// <summary>
    /// A command that reads tables directly and gives values as the .NET types of the declared SQL types.
    /// </summary>
    public class StandInCommand : SqliteCommand
    {
        /// <summary>
        /// Microsoft.Data.Sqlite's GetFieldValue, made generic for each column's type.
        /// </summary>
        private static readonly MethodInfo GetFieldValue = typeof(SqliteDataReader).GetMethod("GetFieldValue");

        /// <summary>
        /// How CommandText is read.
        /// </summary>
        private CommandType commandType = CommandType.Text;

        /// <summary>
        /// Creates the command.
        /// </summary>
        protected StandInCommand(string commandText, SqliteConnection connection)
            : base(commandText, connection)
        {
        }

        /// <summary>
        /// Gets or sets how CommandText is read: TableDirect takes it as a table's name.
        /// </summary>
        public override CommandType CommandType
        {
            get
            {
                return this.commandType;
            }
            set
            {
                this.commandType = value;
            }
        }

        /// <summary>
        /// Maps a declared SQL type to its .NET type, the signed one where two share a name.
        /// </summary>
        private static Type ClrType(string declaredType)
        {
            SqlDbType sqlType;
            if (!Enum.TryParse(declaredType.Split('(', ' ')[0], true, out sqlType))
            {
                return typeof(string);
            }

            switch (sqlType)
            {
                case SqlDbType.Char: return typeof(sbyte);
                case SqlDbType.TinyInt: return typeof(byte);
                case SqlDbType.SmallInt: return typeof(short);
                case SqlDbType.Int: return typeof(int);
                case SqlDbType.BigInt: return typeof(long);
                case SqlDbType.Real: return typeof(float);
                case SqlDbType.Float: return typeof(double);
                case SqlDbType.Money: return typeof(decimal);
                case SqlDbType.Bit: return typeof(bool);
                case SqlDbType.UniqueIdentifier: return typeof(Guid);
                case SqlDbType.Image: return typeof(byte[]);
                case SqlDbType.DateTime: return typeof(DateTime);
                case SqlDbType.NChar: return typeof(char);
                default: return typeof(string);
            }
        }

        /// <summary>
        /// Runs the command; SET IDENTITY_INSERT and ALTER COLUMN ... IDENTITY have no SQLite counterpart and do nothing.
        /// </summary>
        public override int ExecuteNonQuery()
        {
            if (this.CommandText.StartsWith("SET IDENTITY_INSERT") || (this.CommandText.StartsWith("ALTER TABLE") && this.CommandText.Contains(" IDENTITY ")))
            {
                return 0;
            }

            return base.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs the query and gives its values as the .NET types of the declared SQL types, DBNull for NULL.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            DataTable data = new DataTable();
            using (SqliteDataReader reader = base.ExecuteReader(behavior))
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    data.Columns.Add(reader.GetName(i), ClrType(reader.GetDataTypeName(i)));
                }

                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        values[i] = reader.IsDBNull(i) ? DBNull.Value : GetFieldValue.MakeGenericMethod(data.Columns[i].DataType).Invoke(reader, new object[] { i });
                    }

                    data.Rows.Add(values);
                }
            }

            return data.CreateDataReader();
        }

        /// <summary>
        /// Describes the columns of the table named by CommandText, a row a column. The SQL Server Compact
        /// loader reads [0] name, [6] is-key and [9] .NET type; the Jet loader reads them by name.
        /// </summary>
        protected DataTable GetSchemaTable()
        {
            DataTable schema = new DataTable("SchemaTable");
            schema.Columns.Add("ColumnName", typeof(string));
            schema.Columns.Add("ColumnOrdinal", typeof(int));
            schema.Columns.Add("ColumnSize", typeof(int));
            schema.Columns.Add("AllowDBNull", typeof(bool));
            schema.Columns.Add("BaseTableName", typeof(string));
            schema.Columns.Add("BaseColumnName", typeof(string));
            schema.Columns.Add("IsKey", typeof(bool));
            schema.Columns.Add("DataTypeName", typeof(string));
            schema.Columns.Add("IsAutoIncrement", typeof(bool));
            schema.Columns.Add("DataType", typeof(Type));

            using (SqliteCommand command = new SqliteCommand("SELECT cid, name, type, \"notnull\", pk FROM pragma_table_info(@table)", this.Connection))
            {
                command.Parameters.AddWithValue("@table", this.CommandText);
                SqliteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    string name = reader.GetString(1);
                    string declaredType = reader.GetString(2);
                    Match size = Regex.Match(declaredType, @"\((\d+)\)");
                    schema.Rows.Add(
                        name,
                        reader.GetInt32(0),
                        size.Success ? int.Parse(size.Groups[1].Value) : int.MaxValue,
                        !reader.GetBoolean(3),
                        this.CommandText,
                        name,
                        reader.GetInt32(4) > 0,
                        declaredType,
                        declaredType.ToUpperInvariant().Contains(" IDENTITY"),
                        ClrType(declaredType));
                }
            }

            return schema;
        }
    }

    /// <summary>
    /// What a reader opened for a table's key information gives: its schema table.
    /// </summary>
    public class StandInSchemaReader
    {
        /// <summary>
        /// The schema table.
        /// </summary>
        private readonly DataTable schema;

        /// <summary>
        /// Creates the reader over a schema table.
        /// </summary>
        protected StandInSchemaReader(DataTable schema)
        {
            this.schema = schema;
        }

        /// <summary>
        /// Gets whether the reader is closed.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// Gives a row for each column of the table.
        /// </summary>
        public DataTable GetSchemaTable()
        {
            return this.schema;
        }

        /// <summary>
        /// Closes the reader.
        /// </summary>
        public void Close()
        {
            this.IsClosed = true;
        }
    }
}
