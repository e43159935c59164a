/*
 * Gives each test class a private server: a new temporary data folder and a free loopback port, on
 * which the server DLL is launched through dotnet. The constructor waits for the server's first
 * output line, then creates the Shop and Library tables through SqlClient. Dispose kills the
 * process and removes the folder.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace SearchInDB.Tests {
	/// <summary>
	/// Starts the SQL Server stand-in on a free port with two databases: Shop and Library
	/// </summary>
	public class SqlServerFixture : IDisposable {
		private Process server;
		private string dataFolder;

		public string ServerName { get; private set; }

		public SqlServerFixture () {
			dataFolder = Path.Combine ( Path.GetTempPath (), Guid.NewGuid ().ToString () );
			Directory.CreateDirectory ( dataFolder );
			// Binding to port 0 makes the OS choose a free port, which is read and then released
			// so the server can bind it.
			TcpListener free = new TcpListener ( IPAddress.Loopback, 0 );
			free.Start ();
			ServerName = "127.0.0.1," + ( (IPEndPoint) free.LocalEndpoint ).Port;
			free.Stop ();

			// Four levels up from the test output folder leads to the repository root.
			string serverDll = Path.Combine ( AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" );
			ProcessStartInfo start = new ProcessStartInfo ( "dotnet", string.Format ( "\"{0}\" \"{1}\" {2}", serverDll, dataFolder, ServerName.Split ( ',' )[1] ) );
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			server = Process.Start ( start );
			// The server prints this line only after its listener has started, so the connections
			// below can succeed.
			server.StandardOutput.ReadLine (); // listening

			Execute ( "Shop",
				"CREATE TABLE [dbo].[Customer] (Id INT PRIMARY KEY, Name NVARCHAR(50), Code CHAR(10), Notes TEXT, Photo VARBINARY(50));" +
				"INSERT INTO [dbo].[Customer] VALUES (1, 'John Smith', 'C1', NULL, 'smith');" +
				"INSERT INTO [dbo].[Customer] VALUES (2, 'Ann Lee', 'C2', 'ask Mr. SMITH', NULL);" +
				"CREATE TABLE [dbo].[OrderLine] (OrderId INT, Line INT, Item VARCHAR(20), PRIMARY KEY (OrderId, Line));" +
				"INSERT INTO [dbo].[OrderLine] VALUES (7, 2, 'Smithson hammer');" +
				"INSERT INTO [dbo].[OrderLine] VALUES (7, 3, 'nails');" +
				"CREATE TABLE [dbo].[Log] (Message NTEXT, Level NCHAR(5));" +
				"INSERT INTO [dbo].[Log] VALUES ('called smith', 'info');" );
			Execute ( "Library", "CREATE TABLE [dbo].[Book] (Title NVARCHAR(100));" );
		}

		/// <summary>
		/// Login sa with no password. An empty database name leaves InitialCatalog empty.
		/// </summary>
		public SqlConnectionStringBuilder Builder ( string database ) {
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder ();
			builder.DataSource = ServerName;
			builder.InitialCatalog = database;
			builder.UserID = "sa";
			return builder;
		}

		private void Execute ( string database, string sql ) {
			using ( SqlConnection conn = new SqlConnection ( Builder ( database ).ConnectionString ) ) {
				conn.Open ();
				new SqlCommand ( sql, conn ).ExecuteNonQuery ();
			}
		}

		public void Dispose () {
			server.Kill ();
			Directory.Delete ( dataFolder, true );
		}
	}
}
