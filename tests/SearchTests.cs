/*
 * xUnit tests that use one SqlServerFixture for the whole class, so its server and its Shop and
 * Library data are created once and shared by every test. Some tests call DBSearch directly.
 * Others drive mainForm and the Connector dialog through their named controls, which ties the
 * tests to those control names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SearchInDB.Tests {
	public class SearchTests : IClassFixture<SqlServerFixture> {
		private SqlServerFixture fixture;

		public SearchTests ( SqlServerFixture fixture ) {
			this.fixture = fixture;
		}

		[Fact]
		public void Start_ShowsMainWindowNotConnected () {
			using ( mainForm form = new mainForm () ) {
				form.Show ();
				Assert.Equal ( "Search Text in Database", form.Text );
				Assert.Equal ( "Not connected", form.Controls["txtServer"].Text );
				Assert.False ( form.Controls["btnGo"].Enabled );
				StatusStrip strip = (StatusStrip) form.Controls["statusStrip1"];
				Assert.Equal ( " SearchInDB v1.0 ", strip.Items["toolStripVersion"].Text );
			}
		}

		[Fact]
		public void Connect_ListsServerDatabases () {
			using ( AlleVel.Common.Connector connector = new AlleVel.Common.Connector () ) {
				connector.ServerName = fixture.ServerName;
				// The Connector is never shown. Only its ServerName is set, so the builder has an
				// empty login and password.
				DBSearch dbSearch = new DBSearch ( connector.ConnectionStringBuilder );
				// master appears next to the two databases the fixture creates, and the names are
				// expected in case-insensitive alphabetical order.
				Assert.Equal ( new[] { "Library", "master", "Shop" }, dbSearch.GetDatabaseNames () );
			}
		}

		[Fact]
		public void Search_FindsTextInCharacterColumnsOfUserTables () {
			DBSearch dbSearch = new DBSearch ( fixture.Builder ( "" ) );
			dbSearch.ChangeDatabase ( "Shop" );
			List<SearchResult> results;
			dbSearch.SearchData ( "Shop", "smith", out results );

			// "smith" has to match in any case ("SMITH", "Smithson"). Customer's Code and its
			// VARBINARY Photo, which also holds 'smith', give no result. A composite key is
			// written as OrderId=7/Line=2, and Log, which has no primary key, gives an empty key.
			Assert.Equal ( new[] {
				"dbo.Customer|Name|Id=1|John Smith",
				"dbo.Customer|Notes|Id=2|ask Mr. SMITH",
				"dbo.OrderLine|Item|OrderId=7/Line=2|Smithson hammer",
				"dbo.Log|Message||called smith" },
				results.Select ( r => string.Join ( "|", r.Table, r.Column, r.PrimaryKey, r.Value ) ) );
		}

		[Fact]
		public void Search_WhileRunning_KeepsDatabaseAndGoLocked () {
			using ( mainForm form = new mainForm () ) {
				form.Show ();
				// The Tick handler fills in and confirms the Connector it finds through
				// Application.OpenForms, so that form must be open by the time the timer fires
				// after the click below.
				Timer login = new Timer ();
				login.Tick += ( sender, e ) => {
					login.Stop ();
					Form connector = Application.OpenForms["Connector"];
					connector.Controls["txtServer"].Text = fixture.ServerName;
					connector.Controls["txtLogin"].Text = "sa";
					( (Button) connector.Controls["btnOK"] ).PerformClick ();
				};
				login.Start ();
				( (Button) form.Controls["btnConnToServer"] ).PerformClick ();

				ComboBox databases = (ComboBox) form.Controls["cboDatabases"];
				databases.SelectedItem = "Shop";
				form.Controls["txtSearchText"].Text = "smith";
				( (Button) form.Controls["btnGo"] ).PerformClick ();

				// These checks run while the search is still going.
				Assert.False ( databases.Enabled );
				form.Controls["txtSearchText"].Text = "smit";
				Assert.False ( form.Controls["btnGo"].Enabled );

				while ( !databases.Enabled )
					Application.DoEvents ();
				Assert.True ( form.Controls["btnGo"].Enabled );
			}
		}

		[Fact]
		public void Search_NoMatch_GivesEmptyList () {
			// The database comes from InitialCatalog here, with no ChangeDatabase call.
			DBSearch dbSearch = new DBSearch ( fixture.Builder ( "Shop" ) );
			List<SearchResult> results;
			dbSearch.SearchData ( "Shop", "nothing like it", out results );
			Assert.Empty ( results );
		}
	}
}
