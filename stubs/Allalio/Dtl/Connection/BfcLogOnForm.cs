// Stand-in for the maker's framework: the log-on dialog the connection shows (user name and password for one database).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Allalio.Bf.Client.Connection
{
	internal sealed class BfcLogOnForm : Form
	{
		readonly TextBox userBox = new TextBox();
		readonly TextBox passwordBox = new TextBox { UseSystemPasswordChar = true };
		readonly Label errorLabel = new Label { ForeColor = Color.Firebrick, AutoSize = false };

		public BfcLogOnForm(string databaseName, string userName)
		{
			Text = "UserAuthentication";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(320, 170);
			var databaseLabel = new Label { Text = databaseName ?? string.Empty, Location = new Point(12, 10), Size = new Size(296, 18), Font = new Font(Font, FontStyle.Bold) };
			var userLabel = new Label { Text = "UserName", Location = new Point(12, 40), Size = new Size(90, 18) };
			userBox.SetBounds(108, 37, 200, 20);
			userBox.Text = userName ?? string.Empty;
			var passwordLabel = new Label { Text = "Password", Location = new Point(12, 70), Size = new Size(90, 18) };
			passwordBox.SetBounds(108, 67, 200, 20);
			errorLabel.SetBounds(12, 96, 296, 32);
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 134), Size = new Size(75, 25) };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(233, 134), Size = new Size(75, 25) };
			Controls.AddRange(new Control[] { databaseLabel, userLabel, userBox, passwordLabel, passwordBox, errorLabel, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
			Shown += (s, e) => (string.IsNullOrEmpty(userBox.Text) ? userBox : passwordBox).Focus();
		}

		public string UserName { get { return userBox.Text; } }
		public string Password { get { return passwordBox.Text; } }

		public string ErrorText
		{
			get { return errorLabel.Text; }
			set
			{
				errorLabel.Text = value;
				passwordBox.Clear();
			}
		}
	}
}
