//
// Stand-in for SQL Server Management Objects (SMO), the members that DBSearch calls only.
// It reads a database's catalog through System.Data.SqlClient from the SQL Server stand-in
// (stubs/SqlServer), which runs the SQL on SQLite with the database attached as dbo.
//
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Microsoft.SqlServer.Management.Common {
	public class ServerConnection {
		public ServerConnection ( SqlConnection sqlConnection ) {
			SqlConnectionObject = sqlConnection;
		}

		public SqlConnection SqlConnectionObject { get; private set; }
	}
}

namespace Microsoft.SqlServer.Management.Smo {
	using Microsoft.SqlServer.Management.Common;

	public class Server {
		public Server ( ServerConnection serverConnection ) {
			Databases = new DatabaseCollection ( serverConnection.SqlConnectionObject.ConnectionString );
		}

		public DatabaseCollection Databases { get; private set; }
	}

	public class DatabaseCollection {
		private string connectionString;

		public DatabaseCollection ( string connectionString ) {
			this.connectionString = connectionString;
		}

		public Database this[string name] {
			get {
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder ( connectionString );
				builder.InitialCatalog = name;
				return new Database ( builder.ConnectionString );
			}
		}
	}

	public class Database {
		private string connectionString;

		public Database ( string connectionString ) {
			this.connectionString = connectionString;
		}

		/// <summary>
		/// Tables of the database with their columns
		/// </summary>
		public List<Table> Tables {
			get {
				List<Table> tables = new List<Table> ();
				using ( SqlConnection conn = new SqlConnection ( connectionString ) ) {
					conn.Open ();
					SqlCommand cmd = new SqlCommand ( "SELECT name FROM dbo.sqlite_master WHERE type = 'table'", conn );
					using ( SqlDataReader reader = cmd.ExecuteReader () ) {
						while ( reader.Read () )
							tables.Add ( new Table ( reader.GetString ( 0 ) ) );
					}
					foreach ( Table table in tables ) {
						cmd = new SqlCommand ( "SELECT name, type, pk FROM pragma_table_info(@table, 'dbo')", conn );
						cmd.Parameters.AddWithValue ( "@table", table.Name );
						using ( SqlDataReader reader = cmd.ExecuteReader () ) {
							while ( reader.Read () )
								table.Columns.Add ( new Column ( reader.GetString ( 0 ), reader.GetString ( 1 ), reader.GetString ( 2 ) != "0" ) );
						}
					}
				}
				return tables;
			}
		}
	}

	public class Table {
		public Table ( string name ) {
			Name = name;
			Columns = new List<Column> ();
		}

		public string Name { get; private set; }

		/// <summary>
		/// In this stub the schema is always dbo. In SMO, Table.Schema gives the schema the table
		/// actually belongs to.
		/// </summary>
		public string Schema { get { return "dbo"; } }

		/// <summary>
		/// SQLite's own tables
		/// </summary>
		public bool IsSystemObject { get { return Name.StartsWith ( "sqlite_" ); } }

		public List<Column> Columns { get; private set; }
	}

	public class Column {
		public Column ( string name, string declaredType, bool inPrimaryKey ) {
			Name = name;
			InPrimaryKey = inPrimaryKey;
			//
			// SQL Server's type name: lower case, without its length
			//
			DataType = new DataType ( declaredType.Split ( '(' )[0].Trim ().ToLowerInvariant () );
		}

		public string Name { get; private set; }

		public bool InPrimaryKey { get; private set; }

		public DataType DataType { get; private set; }
	}

	public class DataType {
		public DataType ( string name ) {
			Name = name;
		}

		public string Name { get; private set; }
	}
}
