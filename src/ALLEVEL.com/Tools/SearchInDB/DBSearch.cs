/*
 * Searches every character column of every user table in one SQL Server database for a substring,
 * and reports each matching value with its table, its column and the row's primary-key values. The
 * constructor keeps the caller's connection string builder. ChangeDatabase edits that builder's
 * InitialCatalog in place, so every connection opened afterwards targets that database. SearchData
 * reads table and column metadata through SMO and builds one parameterised LIKE query per text
 * column. GetData runs each of those queries on a connection of its own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

namespace SearchInDB {
	public class DBSearch {
		/// <summary>
		/// Connection string builder
		/// </summary>
		private SqlConnectionStringBuilder sqlConnectionStringBuilder;

		/// <summary>
		/// Default ctor
		/// </summary>
		/// <param name="connBuiler"></param>
		public DBSearch ( SqlConnectionStringBuilder connBuiler ) {
			// The builder is kept by reference, so ChangeDatabase also changes the object the
			// caller passed in.
			sqlConnectionStringBuilder = connBuiler;
		}

		public void ChangeDatabase ( string databaseName ) {
			sqlConnectionStringBuilder.InitialCatalog = databaseName;
		}

		/// <summary>
		/// Gets the names of the databases on server
		/// </summary>
		/// <returns></returns>
		public string[] GetDatabaseNames () {
			// sys.databases is a server-wide catalog view, so the list does not depend on which
			// database InitialCatalog names.
			string sqlDBs = "select name from sys.databases";

			DataSet ds = GetData ( sqlDBs );
			string[] names = new string[ds.Tables[0].Rows.Count];
			for ( int i = 0 ; i < ds.Tables[0].Rows.Count ; i++ ) {
				names[i] = ds.Tables[0].Rows[i][0].ToString ();
			}
			return names;
		}

		#region GENERATE QUERIES AND RUN FOR ALL DATATABLES

		/// <summary>
		/// Search entire db
		/// </summary>
		/// <param name="targetDatabase"></param>
		/// <param name="searchText"></param>
		/// <param name="results"></param>
		public void SearchData ( string targetDatabase, string searchText, out List<SearchResult> results  ) {

			//
			// Init connection
			//
			SqlConnection conn = new SqlConnection ( sqlConnectionStringBuilder.ConnectionString );
			// SMO is used only to read metadata; the row searches themselves go through GetData.
			ServerConnection serverConn = new ServerConnection ( conn );
			Server dbServer = new Server ( serverConn );

			//
			// Get database
			//
			Database db = dbServer.Databases[targetDatabase];

			// Starts empty, so a database with no matching text yields an empty list rather than
			// null.
			results = new List<SearchResult> ();

			//
			// Loop tables
			//
			foreach ( Table dataTable in db.Tables ) {
				//
				// Only user tables
				//
				if ( !dataTable.IsSystemObject ) {

					//
					// Generate PK columns name
					//
					string pkColumns = string.Empty;
					// For a key on Id and Line this builds "[Id],[Line]," and the last comma is
					// cut below.
					foreach ( Column col in dataTable.Columns ) {
						if ( col.InPrimaryKey ) {
							pkColumns += string.Format ( "{0}" , EscapeObjectName ( col.Name ) ) + ",";
						}
					}
					if ( !string.IsNullOrEmpty ( pkColumns ) ) {
						pkColumns = pkColumns.Substring ( 0 , pkColumns.Length - 1 );
					}

					//
					// Generate query for character columns
					//
					foreach ( Column col in dataTable.Columns ) {
						//
						// Escape column name
						//
						string columnName = EscapeObjectName ( col.Name );
						string queryColumnDataType = col.DataType.Name;
						// Only these six type names are searched; columns of any other type are
						// skipped.
						if ( queryColumnDataType.Equals ( "nvarchar", StringComparison.Ordinal ) ||
							 queryColumnDataType.Equals ( "nchar", StringComparison.Ordinal ) ||
							 queryColumnDataType.Equals ( "varchar", StringComparison.Ordinal ) ||
							 queryColumnDataType.Equals ( "char", StringComparison.Ordinal ) ||
							 queryColumnDataType.Equals ( "ntext", StringComparison.Ordinal ) ||
							 queryColumnDataType.Equals ( "text", StringComparison.Ordinal )
						   ) {
							string sql;
							if ( string.IsNullOrEmpty ( pkColumns ) ) {
								// The table is named without a database prefix, so the query runs
								// in the InitialCatalog database, which must be the same as
								// targetDatabase.
								sql = string.Format ( "SELECT {0} FROM {1}.{2} WHERE {0} LIKE @search",
								columnName, EscapeObjectName ( dataTable.Schema ), EscapeObjectName ( dataTable.Name ) );
							} else {
								// The searched column is listed first, so row[0] is always the
								// matched value and any key columns start at index 1.
								sql = string.Format ( "SELECT {0},{1} FROM {2}.{3} WHERE {0} LIKE @search",
								columnName, pkColumns, EscapeObjectName ( dataTable.Schema ), EscapeObjectName ( dataTable.Name ) );
							}

							// Searching abc sends %abc%, which matches abc anywhere in the value;
							// a % or _ typed by the user keeps its LIKE meaning.
							DataSet ds = GetData ( sql, "%" + searchText + "%" );
							if ( ds != null ) {
								if ( ds.Tables.Count > 0 ) {
									if ( ds.Tables[0].Rows.Count > 0 ) {
										foreach ( DataRow row in ds.Tables[0].Rows ) {
											//
											// Save match
											//
											SearchResult rslt = new SearchResult ();
											rslt.Table = string.Format ( "{0}.{1}", dataTable.Schema, dataTable.Name );
											rslt.Column = col.Name;
											rslt.Value = row[0].ToString ();

											//
											// Build primary key string
											//
											if ( !string.IsNullOrEmpty ( pkColumns ) ) {
												string pk = string.Empty;
												// Index 0 is the matched value, so the key columns
												// start at 1; with Id=5 and Line=2 the result is
												// "Id=5/Line=2".
												for ( int i = 1 ; i < ds.Tables[0].Columns.Count ; i++ ) {
													pk += string.Format ( "{0}={1}" , ds.Tables[0].Columns[i].ColumnName, row[i] );
													if ( i != ds.Tables[0].Columns.Count - 1 ){
														pk += "/";
													}
												}
												rslt.PrimaryKey = pk;
											}

											results.Add ( rslt );

										} //end of foreach MATCH
									}
								} // end of if DATASET valid
							}
						}
					}
				}
			}
		}

		private string EscapeObjectName ( string name ) {
			// Doubling ] keeps a name such as a]b valid inside brackets, as [a]]b].
			return string.Format ( "[{0}]", name == null ? name : name.Replace ( "]", "]]" ) );
		}

		#endregion GENERATE QUERIES AND RUN FOR ALL DATATABLES

		#region FETCHING DATA

		/// <summary>
		/// Run sql and return result in a table
		/// </summary>
		private DataSet GetData ( string sql, string searchPattern = null ) {
			DataSet ds = new DataSet ();
			// Each call opens a new connection, and the using block closes it even if Fill throws.
			using ( SqlConnection conn = new SqlConnection ( sqlConnectionStringBuilder.ConnectionString ) ) {
				conn.Open ();
				SqlCommand cmd = new SqlCommand ( sql , conn );
				// The parameter is added only when a pattern is given, because the sys.databases
				// query has no @search in it.
				if ( searchPattern != null )
					cmd.Parameters.AddWithValue ( "@search", searchPattern );
				SqlDataAdapter adpt = new SqlDataAdapter ( cmd );
				adpt.Fill ( ds );
			}
			return ds;
		}

		#endregion FETCHING DATA
	}
}
