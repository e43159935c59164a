/*
 * A fixed-size modal dialog that asks for a server name, a login and a password, and hands them
 * back as a SqlConnectionStringBuilder. The constructor runs InitializeComponent, which creates
 * the text boxes that every property reads, so nothing else works before it. OK and Cancel only
 * set DialogResult, so ShowDialog returns OK or Cancel and the caller decides whether to read
 * ConnectionStringBuilder. Enter and Escape press these two buttons.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace AlleVel.Common {
	/// <summary>
	/// Connection dialog: server name and SQL Server authentication
	/// </summary>
	public class Connector : Form {

		#region FORM FIELDS, PROPERTIES

		/// <summary>
		/// Nothing here assigns this container, so it stays null and Dispose skips it.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private Label lblServer;
		private TextBox txtServer;
		private Label lblLogin;
		private TextBox txtLogin;
		private Label lblPassword;
		private TextBox txtPassword;
		private Button btnOK;
		private Button btnCancel;

		/// <summary>
		/// Server name
		/// </summary>
		public string ServerName {
			// Reads and writes the text box directly, so a name set before the dialog is shown
			// becomes its starting text, and the user's edit is what is read back.
			get { return txtServer.Text; }
			set { txtServer.Text = value; }
		}

		/// <summary>
		/// Connection string builder of the entered server and login
		/// </summary>
		public SqlConnectionStringBuilder ConnectionStringBuilder {
			get {
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder ();
				builder.DataSource = txtServer.Text;
				builder.UserID = txtLogin.Text;
				builder.Password = txtPassword.Text;
				return builder;
			}
		}

		#endregion FORM FIELDS, PROPERTIES

		#region DISPOSE CLASS

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose ( bool disposing )
		{
			// disposing is false when called from the finalizer, and managed objects must not be
			// touched then.
			if ( disposing && ( components != null ) )
				components.Dispose ();

			// The base Form disposes the window and the child controls in Controls.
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
			this.lblServer = new System.Windows.Forms.Label();
			this.txtServer = new System.Windows.Forms.TextBox();
			this.lblLogin = new System.Windows.Forms.Label();
			this.txtLogin = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			// Layout is held off while the properties below are set, then run once by ResumeLayout
			// and PerformLayout at the end.
			this.SuspendLayout();
			// 
			// lblServer
			// 
			this.lblServer.AutoSize = true;
			this.lblServer.Location = new System.Drawing.Point(12, 15);
			this.lblServer.Name = "lblServer";
			this.lblServer.Size = new System.Drawing.Size(69, 13);
			// TabIndex 0 to 7 follows the controls from top to bottom, so Tab moves from server to
			// login, password, OK and Cancel.
			this.lblServer.TabIndex = 0;
			this.lblServer.Text = "Server name";
			// 
			// txtServer
			// 
			this.txtServer.Location = new System.Drawing.Point(87, 12);
			// Other code finds this box by this Name through Controls["txtServer"].
			this.txtServer.Name = "txtServer";
			this.txtServer.Size = new System.Drawing.Size(200, 20);
			this.txtServer.TabIndex = 1;
			// 
			// lblLogin
			// 
			this.lblLogin.AutoSize = true;
			this.lblLogin.Location = new System.Drawing.Point(12, 41);
			this.lblLogin.Name = "lblLogin";
			this.lblLogin.Size = new System.Drawing.Size(33, 13);
			this.lblLogin.TabIndex = 2;
			this.lblLogin.Text = "Login";
			// 
			// txtLogin
			// 
			this.txtLogin.Location = new System.Drawing.Point(87, 38);
			this.txtLogin.Name = "txtLogin";
			this.txtLogin.Size = new System.Drawing.Size(200, 20);
			this.txtLogin.TabIndex = 3;
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(12, 67);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(53, 13);
			this.lblPassword.TabIndex = 4;
			this.lblPassword.Text = "Password";
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(87, 64);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.Size = new System.Drawing.Size(200, 20);
			this.txtPassword.TabIndex = 5;
			// The password is shown with the system mask character.
			this.txtPassword.UseSystemPasswordChar = true;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(131, 96);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(212, 96);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// Connector
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(299, 131);
			this.Controls.Add(this.lblServer);
			this.Controls.Add(this.txtServer);
			this.Controls.Add(this.lblLogin);
			this.Controls.Add(this.txtLogin);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			// Application.OpenForms["Connector"] finds the open dialog by this name.
			this.Name = "Connector";
			// The dialog is centred on its owner when it is shown with ShowDialog(owner).
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Connect to Server";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		#region INIT CLASS

		/// <summary>
		/// Default ctor
		/// </summary>
		public Connector ()
		{
			// Init UI controls
			InitializeComponent ();
		}

		#endregion INIT CLASS

	}
}
