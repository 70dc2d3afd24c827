// Stand-in for System.Data.OleDb, which Mono does not implement: the members that Program.cs
// calls, each handed on to System.Data.Odbc. The connection string goes on unchanged; its
// "DRIVER=SQL Server" names the ODBC driver that stubs/setup.sh registers.
using System.Data.Odbc;

namespace System.Data.OleDb
{
    /// <summary>
    /// Unlike the real OleDbConnection, this is not IDisposable and has no constructor taking a
    /// connection string.
    /// </summary>
    public class OleDbConnection
    {
        internal OdbcConnection odbcConnection = new OdbcConnection();

        public string ConnectionString
        {
            get
            {
                return odbcConnection.ConnectionString;
            }
            set
            {
                odbcConnection.ConnectionString = value;
            }
        }

        public void Open()
        {
            odbcConnection.Open();
        }

        public void Close()
        {
            odbcConnection.Close();
        }
    }

    public class OleDbCommand
    {
        private OdbcCommand odbcCommand;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            odbcCommand = new OdbcCommand(cmdText, connection.odbcConnection);
        }

        /// <summary>
        /// Returns the ODBC parameter collection, whereas the real OleDbCommand.Parameters is an
        /// OleDbParameterCollection.
        /// </summary>
        public OdbcParameterCollection Parameters
        {
            get
            {
                return odbcCommand.Parameters;
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(odbcCommand.ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            return odbcCommand.ExecuteNonQuery();
        }
    }

    public class OleDbDataReader
    {
        private OdbcDataReader odbcDataReader;

        internal OleDbDataReader(OdbcDataReader reader)
        {
            odbcDataReader = reader;
        }

        public bool HasRows
        {
            get
            {
                return odbcDataReader.HasRows;
            }
        }

        public bool Read()
        {
            return odbcDataReader.Read();
        }

        public void Close()
        {
            odbcDataReader.Close();
        }

        public object this[string name]
        {
            get
            {
                return odbcDataReader[name];
            }
        }
    }
}
