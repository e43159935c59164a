//
// Stand-in for Microsoft SQL Server: a small TDS server with only what System.Data.SqlClient
// uses, handing all SQL to SQLite. Usage: SqlServer DATAFOLDER [PORT] (127.0.0.1, port 1433 by default).
// Each database is the SQLite file DATAFOLDER/NAME.db (made when first connected to), attached as dbo;
// sys.databases lists them. Any login is accepted: sign-in is not rebuilt.
//
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SqlServer {
	static class Program {
		/// <summary>
		/// Collation sent to the client: Latin1_General_CI_AS
		/// </summary>
		static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		static string dataFolder;

		static void Main ( string[] args ) {
			dataFolder = Path.GetFullPath ( args[0] );
			int port = args.Length > 1 ? int.Parse ( args[1] ) : 1433;
			TcpListener listener = new TcpListener ( IPAddress.Loopback, port );
			listener.Start ();
			Console.WriteLine ( "SQL Server stand-in on 127.0.0.1,{0}, databases in {1}", port, dataFolder );
			while ( true ) {
				TcpClient client = listener.AcceptTcpClient ();
				Task.Run ( () => Serve ( client ) );
			}
		}

		#region TDS MESSAGES

		static void Serve ( TcpClient client ) {
			using ( client )
			using ( NetworkStream stream = client.GetStream () )
			using ( SqliteConnection db = new SqliteConnection ( "Data Source=:memory:" ) ) {
				db.Open ();
				try {
					while ( true ) {
						byte type;
						byte[] msg = ReadMessage ( stream, out type );
						// Other message types, attention among them, get no reply here, whereas
						// SQL Server answers an attention with an acknowledging DONE token.
						if ( type == 0x12 ) {
							//
							// PRELOGIN: encryption not supported
							//
							Send ( stream, new byte[] { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 } );
						} else if ( type == 0x10 ) {
							Send ( stream, Login ( db, msg ) );
						} else if ( type == 0x01 ) {
							//
							// SQL batch after ALL_HEADERS
							//
							int start = BitConverter.ToInt32 ( msg, 0 );
							Send ( stream, Run ( db, Encoding.Unicode.GetString ( msg, start, msg.Length - start ) ) );
						} else if ( type == 0x03 ) {
							Send ( stream, Rpc ( db, msg ) );
						}
					}
				} catch ( IOException ) {
					// client gone
				}
			}
		}

		/// <summary>
		/// Reads the packets of one message; only the last has the end-of-message bit
		/// </summary>
		static byte[] ReadMessage ( Stream stream, out byte type ) {
			MemoryStream msg = new MemoryStream ();
			byte[] header = new byte[8];
			do {
				stream.ReadExactly ( header );
				byte[] data = new byte[( header[2] << 8 | header[3] ) - 8];
				stream.ReadExactly ( data );
				msg.Write ( data );
			} while ( ( header[1] & 0x01 ) == 0 );
			type = header[0];
			return msg.ToArray ();
		}

		/// <summary>
		/// Sends a reply in packets of 4096 bytes at most
		/// </summary>
		static void Send ( Stream stream, byte[] data ) {
			int offset = 0;
			do {
				int size = Math.Min ( 4088, data.Length - offset );
				byte last = (byte) ( offset + size == data.Length ? 1 : 0 );
				stream.Write ( new byte[] { 0x04, last, (byte) ( ( size + 8 ) >> 8 ), (byte) ( size + 8 ), 0, 0, 1, 0 } );
				stream.Write ( data, offset, size );
				offset += size;
			} while ( offset < data.Length );
		}

		/// <summary>
		/// LOGIN7: attaches the database named at bytes 68 (offset) and 70 (characters), master when empty
		/// </summary>
		static byte[] Login ( SqliteConnection db, byte[] login ) {
			string database = Encoding.Unicode.GetString ( login, BitConverter.ToUInt16 ( login, 68 ), BitConverter.ToUInt16 ( login, 70 ) * 2 );
			if ( database.Length == 0 )
				database = "master";
			Command ( db, "ATTACH DATABASE @file AS dbo", ( "@file", Path.Combine ( dataFolder, database + ".db" ) ) ).ExecuteNonQuery ();
			Command ( db, "ATTACH DATABASE ':memory:' AS sys; CREATE TABLE sys.databases (name)" ).ExecuteNonQuery ();
			foreach ( string file in Directory.GetFiles ( dataFolder, "*.db" ).Order () )
				Command ( db, "INSERT INTO sys.databases VALUES (@name)", ( "@name", Path.GetFileNameWithoutExtension ( file ) ) ).ExecuteNonQuery ();

			MemoryStream ms = new MemoryStream ();
			BinaryWriter w = new BinaryWriter ( ms );
			Token ( w, 0xE3, t => { t.Write ( (byte) 1 ); VarChar ( t, database ); VarChar ( t, "master" ); } );
			Token ( w, 0xE3, t => { t.Write ( (byte) 7 ); t.Write ( (byte) Collation.Length ); t.Write ( Collation ); t.Write ( (byte) 0 ); } );
			// The packet size is always 4096 here, whatever the client asked for, whereas SQL
			// Server grants the size the client requests.
			Token ( w, 0xE3, t => { t.Write ( (byte) 4 ); VarChar ( t, "4096" ); VarChar ( t, "4096" ); } );
			Token ( w, 0xAD, t => { t.Write ( (byte) 1 ); t.Write ( new byte[] { 0x74, 0x00, 0x00, 0x04 } ); VarChar ( t, "SqlServer stand-in" ); t.Write ( 1 ); } );
			Done ( w, 0x00, 0 );
			return ms.ToArray ();
		}

		/// <summary>
		/// RPC sp_executesql: @stmt, @params, then the parameters (NVARCHAR or INTN)
		/// </summary>
		static byte[] Rpc ( SqliteConnection db, byte[] msg ) {
			int pos = BitConverter.ToInt32 ( msg, 0 ) + 6; // ALL_HEADERS, 0xFFFF, ProcID, option flags
			List<(string, object)> parameters = new List<(string, object)> ();
			while ( pos < msg.Length ) {
				string name = Encoding.Unicode.GetString ( msg, pos + 1, msg[pos] * 2 );
				pos += 2 + msg[pos] * 2; // name, status flags
				object value;
				if ( msg[pos] == 0x26 ) {
					value = msg[pos + 2] == 4 ? BitConverter.ToInt32 ( msg, pos + 3 ) : msg[pos + 2] == 8 ? BitConverter.ToInt64 ( msg, pos + 3 ) : (object) null;
					pos += 3 + msg[pos + 2];
				} else {
					int length = BitConverter.ToUInt16 ( msg, pos + 8 ); // after type, max length, collation
					value = length == 0xFFFF ? null : Encoding.Unicode.GetString ( msg, pos + 10, length );
					pos += 10 + ( length == 0xFFFF ? 0 : length );
				}
				parameters.Add ( ( name, value ) );
			}
			return Run ( db, (string) parameters[0].Item2, parameters.Skip ( 2 ).ToArray () );
		}

		#endregion TDS MESSAGES

		#region SQLITE

		static SqliteCommand Command ( SqliteConnection db, string sql, params (string Name, object Value)[] parameters ) {
			SqliteCommand cmd = db.CreateCommand ();
			cmd.CommandText = sql;
			foreach ( (string Name, object Value) parameter in parameters )
				cmd.Parameters.AddWithValue ( parameter.Name, parameter.Value ?? DBNull.Value );
			return cmd;
		}

		/// <summary>
		/// Runs the SQL on SQLite: its rows as NVARCHAR columns, or its error
		/// </summary>
		static byte[] Run ( SqliteConnection db, string sql, params (string, object)[] parameters ) {
			MemoryStream ms = new MemoryStream ();
			BinaryWriter w = new BinaryWriter ( ms );
			try {
				using ( SqliteDataReader reader = Command ( db, sql, parameters ).ExecuteReader () ) {
					long rows = Math.Max ( reader.RecordsAffected, 0 );
					if ( reader.FieldCount > 0 ) {
						w.Write ( (byte) 0x81 );
						w.Write ( (ushort) reader.FieldCount );
						for ( int i = 0 ; i < reader.FieldCount ; i++ ) {
							w.Write ( 0 ); // user type
							w.Write ( (ushort) 0x01 ); // nullable
							// Every column goes out as NVARCHAR(4000), unlike SQL Server, which
							// sends each column's own type.
							w.Write ( (byte) 0xE7 );
							w.Write ( (ushort) 8000 );
							w.Write ( Collation );
							VarChar ( w, reader.GetName ( i ) );
						}
						for ( rows = 0 ; reader.Read () ; rows++ ) {
							w.Write ( (byte) 0xD1 );
							for ( int i = 0 ; i < reader.FieldCount ; i++ ) {
								if ( reader.IsDBNull ( i ) ) {
									w.Write ( (ushort) 0xFFFF );
								} else {
									byte[] value = Encoding.Unicode.GetBytes ( Convert.ToString ( reader.GetValue ( i ), CultureInfo.InvariantCulture ) );
									w.Write ( (ushort) value.Length );
									w.Write ( value );
								}
							}
						}
					}
					Done ( w, 0x10, rows );
				}
			} catch ( SqliteException e ) {
				//
				// ERROR token of class 16: SqlException in the client
				//
				Token ( w, 0xAA, t => {
					// Every error is number 50000 here, whereas SQL Server gives each error its
					// own number.
					t.Write ( 50000 );
					t.Write ( (byte) 1 );
					t.Write ( (byte) 16 );
					t.Write ( (ushort) e.Message.Length );
					t.Write ( Encoding.Unicode.GetBytes ( e.Message ) );
					VarChar ( t, "" );
					VarChar ( t, "" );
					t.Write ( 0 );
				} );
				Done ( w, 0x02, 0 );
			}
			return ms.ToArray ();
		}

		#endregion SQLITE

		#region TOKENS

		static void Token ( BinaryWriter w, byte token, Action<BinaryWriter> write ) {
			MemoryStream data = new MemoryStream ();
			write ( new BinaryWriter ( data ) );
			w.Write ( token );
			w.Write ( (ushort) data.Length );
			w.Write ( data.ToArray () );
		}

		static void VarChar ( BinaryWriter w, string text ) {
			w.Write ( (byte) text.Length );
			w.Write ( Encoding.Unicode.GetBytes ( text ) );
		}

		static void Done ( BinaryWriter w, ushort status, long rows ) {
			w.Write ( (byte) 0xFD );
			w.Write ( status );
			w.Write ( (ushort) 0 );
			w.Write ( rows );
		}

		#endregion TOKENS
	}
}
