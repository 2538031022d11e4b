// Stand-in for System.Data.OleDb with the Microsoft.Jet.Oledb.4.0 provider, which work on Windows only:
// a .mdb file is a SQLite file here, and the classes hand the work on to the shared SQLite stand-in
// (SqliteStandIn.cs). Only the members that the converter calls.
using DatabaseStandIns;

namespace System.Data.OleDb
{
    /// <summary>
    /// Builds an OLE DB connection string.
    /// </summary>
    public class OleDbConnectionStringBuilder : StandInConnectionStringBuilder
    {
        /// <summary>
        /// Gets or sets whether the password stays in the connection string.
        /// </summary>
        public bool PersistSecurityInfo
        {
            get
            {
                return Convert.ToBoolean(this["Persist Security Info"]);
            }
            set
            {
                this["Persist Security Info"] = value;
            }
        }
    }

    /// <summary>
    /// A connection to a Jet database file; "Jet OLEDB:Database Password" is its password.
    /// </summary>
    public class OleDbConnection : StandInConnection
    {
        /// <summary>
        /// Creates the connection.
        /// </summary>
        public OleDbConnection(string connectionString)
            : base(connectionString, "Jet OLEDB:Database Password")
        {
        }
    }

    /// <summary>
    /// An OLE DB command.
    /// </summary>
    public class OleDbCommand : StandInCommand
    {
        /// <summary>
        /// Creates a command with no text or connection yet.
        /// </summary>
        public OleDbCommand()
            : base(null, null)
        {
        }

        /// <summary>
        /// Creates a command on a connection.
        /// </summary>
        public OleDbCommand(string commandText, OleDbConnection connection)
            : base(commandText, connection)
        {
        }

        /// <summary>
        /// Opens the table named by CommandText for its schema and key information.
        /// </summary>
        public new OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new OleDbDataReader(this.GetSchemaTable());
        }
    }

    /// <summary>
    /// A reader opened for a table's schema and key information.
    /// </summary>
    public class OleDbDataReader : StandInSchemaReader
    {
        /// <summary>
        /// Creates the reader over a schema table.
        /// </summary>
        internal OleDbDataReader(DataTable schema)
            : base(schema)
        {
        }
    }
}
