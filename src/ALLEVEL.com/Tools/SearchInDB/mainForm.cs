/*
 * Windows Forms front end that connects to a server, lets the user pick a database, searches it
 * for text and shows the matches in a grid. A successful connect dialog creates the DBSearch and
 * fills the database list, and choosing a database points the DBSearch at it. Every text,
 * selection or server change rechecks whether Go may be enabled. Go copies the inputs into fields,
 * locks the controls and starts a BackgroundWorker. Its DoWork runs SearchData off the UI thread,
 * and the completed handler, back on the UI thread, unlocks the controls and binds or reports the
 * results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace SearchInDB {
	public class mainForm : Form {

		#region FORM FIELDS, PROPERTIES

		/// <summary>
		/// Designer container; Dispose releases it only when it has been set.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private Button btnConnToServer;
		private TextBox txtServer;
		private Button btnGo;
		private ComboBox cboDatabases;
		private Label lblDatabase;
		private Label label1;
		private TextBox txtSearchText;
		private Panel panelResult;
		private DataGridView gridResult;
		private StatusStrip statusStrip1;
		private ToolStripStatusLabel toolStripStatusLogo;
		private ToolStripStatusLabel toolStripVersion;
		private ToolStripProgressBar toolStripProgressBar1;
		/// <summary>
		/// Null until a connection dialog returns OK; FillDatabaseNames, btnGo_Click and CheckGo
		/// all test for it.
		/// </summary>
		private DBSearch dbSearch;
		/// <summary>
		/// Created once in the constructor and reused for every search; CheckGo reads IsBusy so a
		/// second search cannot start while one runs.
		/// </summary>
		private BackgroundWorker worker;
		/// <summary>
		/// Copied from the controls in btnGo_Click before the worker starts, so DoWork reads plain
		/// strings instead of touching controls from another thread.
		/// </summary>
		private string database;
		private string searchText;
		/// <summary>
		/// Written by SearchData on the worker thread and read in worker_RunWorkerCompleted; each
		/// search replaces it with a new list.
		/// </summary>
		private List<SearchResult> results;

		#endregion FORM FIELDS, PROPERTIES

		#region DISPOSE CLASS

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose ( bool disposing )
		{
			// Disposes the designer container only on an explicit dispose, then lets the base form
			// release its controls.
			if ( disposing && ( components != null ) )
				components.Dispose ();

			base.Dispose ( disposing );
		}

		#endregion DISPOSE CLASS

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent ()
		{
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			this.btnConnToServer = new System.Windows.Forms.Button();
			this.txtServer = new System.Windows.Forms.TextBox();
			this.btnGo = new System.Windows.Forms.Button();
			this.cboDatabases = new System.Windows.Forms.ComboBox();
			this.lblDatabase = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.txtSearchText = new System.Windows.Forms.TextBox();
			this.panelResult = new System.Windows.Forms.Panel();
			this.gridResult = new System.Windows.Forms.DataGridView();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLogo = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripVersion = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
			this.panelResult.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridResult)).BeginInit();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnConnToServer
			// 
			this.btnConnToServer.Location = new System.Drawing.Point(13, 25);
			this.btnConnToServer.Name = "btnConnToServer";
			this.btnConnToServer.Size = new System.Drawing.Size(128, 23);
			this.btnConnToServer.TabIndex = 0;
			this.btnConnToServer.Text = "Connect to Server";
			this.btnConnToServer.UseVisualStyleBackColor = true;
			// The connect button is the only entry point that creates the DBSearch.
			this.btnConnToServer.Click += new System.EventHandler(this.btnConnToServer_Click);
			// 
			// txtServer
			// 
			this.txtServer.Location = new System.Drawing.Point(147, 27);
			this.txtServer.Name = "txtServer";
			// Read-only, so the user cannot type here; its text changes only when a connection
			// succeeds.
			this.txtServer.ReadOnly = true;
			this.txtServer.Size = new System.Drawing.Size(179, 20);
			this.txtServer.TabIndex = 1;
			this.txtServer.Text = "Not connected";
			// Fires when the server name is written after connecting, which rechecks the Go
			// button.
			this.txtServer.TextChanged += new System.EventHandler(this.txtServer_TextChanged);
			// 
			// btnGo
			// 
			this.btnGo.Enabled = false;
			this.btnGo.Location = new System.Drawing.Point(543, 78);
			this.btnGo.Name = "btnGo";
			this.btnGo.Size = new System.Drawing.Size(60, 23);
			this.btnGo.TabIndex = 4;
			this.btnGo.Text = "Go";
			this.btnGo.UseVisualStyleBackColor = true;
			this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
			// 
			// cboDatabases
			// 
			this.cboDatabases.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDatabases.FormattingEnabled = true;
			this.cboDatabases.Location = new System.Drawing.Point(147, 53);
			this.cboDatabases.Name = "cboDatabases";
			this.cboDatabases.Size = new System.Drawing.Size(179, 21);
			this.cboDatabases.TabIndex = 2;
			// Selection changes move the DBSearch to the chosen database.
			this.cboDatabases.SelectedIndexChanged += new System.EventHandler(this.cboDatabases_SelectedIndexChanged);
			// 
			// lblDatabase
			// 
			this.lblDatabase.AutoSize = true;
			this.lblDatabase.Location = new System.Drawing.Point(54, 56);
			this.lblDatabase.Name = "lblDatabase";
			this.lblDatabase.Size = new System.Drawing.Size(87, 13);
			this.lblDatabase.TabIndex = 4;
			this.lblDatabase.Text = "Target Database";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(76, 83);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(65, 13);
			this.label1.TabIndex = 5;
			this.label1.Text = "Search Text";
			// 
			// txtSearchText
			// 
			this.txtSearchText.Location = new System.Drawing.Point(147, 80);
			this.txtSearchText.Name = "txtSearchText";
			this.txtSearchText.Size = new System.Drawing.Size(390, 20);
			this.txtSearchText.TabIndex = 3;
			this.txtSearchText.TextChanged += new System.EventHandler(this.txtSearchText_TextChanged);
			// KeyDown lets Enter start a search from the text box.
			this.txtSearchText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSearchText_KeyDown);
			// 
			// panelResult
			// 
			this.panelResult.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panelResult.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelResult.Controls.Add(this.gridResult);
			this.panelResult.Location = new System.Drawing.Point(12, 116);
			this.panelResult.Name = "panelResult";
			this.panelResult.Size = new System.Drawing.Size(749, 420);
			this.panelResult.TabIndex = 7;
			// 
			// gridResult
			// 
			this.gridResult.AllowUserToAddRows = false;
			this.gridResult.AllowUserToDeleteRows = false;
			dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.gridResult.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
			this.gridResult.BackgroundColor = System.Drawing.SystemColors.InactiveBorder;
			this.gridResult.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.gridResult.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridResult.Location = new System.Drawing.Point(0, 0);
			this.gridResult.Name = "gridResult";
			this.gridResult.Size = new System.Drawing.Size(747, 418);
			this.gridResult.TabIndex = 0;
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLogo,
            this.toolStripVersion,
            this.toolStripProgressBar1});
			this.statusStrip1.Location = new System.Drawing.Point(0, 550);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(773, 22);
			this.statusStrip1.TabIndex = 9;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// toolStripStatusLogo
			// 
			this.toolStripStatusLogo.IsLink = true;
			this.toolStripStatusLogo.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
			this.toolStripStatusLogo.Name = "toolStripStatusLogo";
			this.toolStripStatusLogo.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
			this.toolStripStatusLogo.Size = new System.Drawing.Size(94, 17);
			this.toolStripStatusLogo.Text = "toolsite.example";
			this.toolStripStatusLogo.Click += new System.EventHandler(this.toolStripStatusLogo_Click);
			// 
			// toolStripVersion
			// 
			this.toolStripVersion.Name = "toolStripVersion";
			this.toolStripVersion.Size = new System.Drawing.Size(0, 17);
			this.toolStripVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// toolStripProgressBar1
			// 
			this.toolStripProgressBar1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.toolStripProgressBar1.AutoSize = false;
			this.toolStripProgressBar1.Name = "toolStripProgressBar1";
			this.toolStripProgressBar1.Size = new System.Drawing.Size(165, 16);
			// Marquee style shows activity without progress values, because the search reports no
			// progress.
			this.toolStripProgressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			// Hidden until a search starts and hidden again when it completes.
			this.toolStripProgressBar1.Visible = false;
			// 
			// mainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(773, 572);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.panelResult);
			this.Controls.Add(this.txtSearchText);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lblDatabase);
			this.Controls.Add(this.cboDatabases);
			this.Controls.Add(this.btnGo);
			this.Controls.Add(this.txtServer);
			this.Controls.Add(this.btnConnToServer);
			this.Name = "mainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Search Text in Database";
			// Load fills in the version text in the status strip.
			this.Load += new System.EventHandler(this.mainForm_Load);
			this.panelResult.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gridResult)).EndInit();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		#region INIT CLASS

		/// <summary>
		/// Default ctor
		/// </summary>
		public mainForm ()
		{
			// Init UI controls
			InitializeComponent ();

			//
			// Worker
			//
			worker = new BackgroundWorker ();
			// DoWork runs on a pool thread. RunWorkerCompleted is raised back on the UI thread
			// because the worker is started from it, so that handler may touch controls.
			worker.DoWork += worker_DoWork;
			worker.RunWorkerCompleted += worker_RunWorkerCompleted;
		}

		#endregion INIT CLASS

		#region FORM EVENTS

		void mainForm_Load ( object sender, EventArgs e )
		{
			//
			// Get executing assembly for version info
			//
			AssemblyName assemblyName = Assembly.GetExecutingAssembly ().GetName ();
			toolStripVersion.Text = string.Format ( " {0} v{1}.{2} ", 
				ProductName, assemblyName.Version.Major, assemblyName.Version.Minor );
		}
		
		private void btnConnToServer_Click ( object sender, EventArgs e )
		{
			//
			// Create connection wizard, set default server name
			//
			AlleVel.Common.Connector connector = new AlleVel.Common.Connector ();
			// Preset as the server name shown when the dialog opens.
			connector.ServerName = "(local)";

			DialogResult result = connector.ShowDialog ();
			// Only OK replaces the DBSearch; on cancel the earlier connection and database list
			// stay as they were.
			if ( result == DialogResult.OK ) {
				//
				// Update server name, 
				//
				txtServer.Text = connector.ServerName;

				//
				// Init connection
				//
				dbSearch = new DBSearch ( connector.ConnectionStringBuilder );

				//
				// Populate the database names
				//
				FillDatabaseNames ();
			}

		}

		private void FillDatabaseNames ()
		{
			// Throws when no connection exists, since there is no server to list.
			if ( dbSearch == null )
				throw new ApplicationException ( SearchInDBResource.NoConnection );

			string[] databaseNames = dbSearch.GetDatabaseNames ();
			// Clearing first stops names from an earlier server staying in the list after a
			// reconnect.
			cboDatabases.Items.Clear ();
			cboDatabases.Items.AddRange ( databaseNames );
			// Selecting the first name raises SelectedIndexChanged, which sets that database as
			// InitialCatalog and rechecks Go.
			if ( cboDatabases.Items.Count > 0 )
				cboDatabases.SelectedIndex = 0;
		}

		private void btnGo_Click ( object sender, EventArgs e )
		{
			//Check
			if ( dbSearch == null )
				throw new ApplicationException ( SearchInDBResource.NoConnection );
			// Throws when no database is selected, since there is nothing to search.
			if ( cboDatabases.SelectedIndex < 0 )
				throw new InvalidOperationException ();

			//Set vars
			database = cboDatabases.SelectedItem.ToString ();
			searchText = txtSearchText.Text;
			// Old results are cleared so the grid never shows stale matches next to a new search.
			gridResult.DataSource = null;
			btnGo.Enabled = false;
			// The list is locked while the search runs, because a selection change would call
			// ChangeDatabase and alter the InitialCatalog that the running queries connect with.
			cboDatabases.Enabled = false;
			toolStripProgressBar1.Visible = true;

			//Run the worker
			worker.RunWorkerAsync ();
		}

		/// <summary>
		/// Search db in background
		/// </summary>
		void worker_DoWork ( object sender, DoWorkEventArgs e )
		{
			// Any exception from SearchData is caught by the BackgroundWorker and handed to the
			// completed handler as e.Error.
			dbSearch.SearchData ( database, searchText, out results );
		}

		/// <summary>
		/// Worker ended
		/// </summary>
		void worker_RunWorkerCompleted ( object sender, RunWorkerCompletedEventArgs e )
		{
			//Hide progress bar
			toolStripProgressBar1.Visible = false;
			// Controls are unlocked first, so they come back even when the search failed.
			btnGo.Enabled = true;
			cboDatabases.Enabled = true;

			// On error the message is shown and results is not read.
			if ( e.Error != null ) {
				MessageBox.Show ( e.Error.Message, Text );
				Focus ();
				return;
			}

			//Check results
			if ( results.Count == 0 ) {
				// The message uses the text box's current contents.
				string msg = string.Format ( "No data found for '{0}'", txtSearchText.Text );
				MessageBox.Show ( msg, Text );
				return;
			}
			// Binding the list makes the grid build its columns from SearchResult's public
			// properties.
			gridResult.DataSource = results;
			gridResult.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader;
		}

		private void CheckGo ()
		{
			// Go is enabled only with a connection, a selected database, non-empty text and no
			// search running; each event below calls this to recompute it.
			btnGo.Enabled = ( dbSearch != null
								&& cboDatabases.SelectedIndex >= 0
								&& !string.IsNullOrEmpty ( txtSearchText.Text )
								&& !worker.IsBusy );
		}

		private void txtSearchText_TextChanged ( object sender, EventArgs e )
		{
			CheckGo ();
		}

		private void cboDatabases_SelectedIndexChanged ( object sender, EventArgs e )
		{
			// An index of -1 means nothing is selected, so there is no database name to pass on.
			if ( cboDatabases.SelectedIndex >= 0 ) {
				// The item count is non-zero only after FillDatabaseNames, which needs a DBSearch,
				// so dbSearch is set here.
				dbSearch.ChangeDatabase ( cboDatabases.SelectedItem.ToString () );
				CheckGo ();
			}
		}

		private void txtServer_TextChanged ( object sender, EventArgs e )
		{
			// The server text changes after a connect, which can make the other Go conditions
			// true.
			CheckGo ();
		}

		#endregion FORM EVENTS

		#region GRID, RESULT HANDLING

		private void txtSearchText_KeyDown ( object sender, KeyEventArgs e )
		{
			// Enter acts as Go only when the button is enabled, so it follows the same rules as
			// CheckGo.
			if ( e.KeyCode == Keys.Return && btnGo.Enabled ) {
				btnGo.PerformClick ();
			}
		}

		private void toolStripStatusLogo_Click ( object sender, EventArgs e )
		{
			// Process.Start with a web address opens it in the system's default handler.
			System.Diagnostics.Process.Start ( "http://www.toolsite.example" );
		}

		#endregion GRID, RESULT HANDLING

	}
}
