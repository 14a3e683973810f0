/*
 * Shows a fixed dialog that lists the users from userdb in a drop-down, then either checks the
 * typed password or changes it. A successful login sets DialogResult to OK, which closes the modal
 * dialog and lets the caller go on. A failed check only shows an error, so the dialog stays open
 * for another try. Changing a password never closes the dialog, so the user logs in afterwards
 * with the new one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ObveZa.app;

namespace ObveZa
{
    /// <summary>
    /// 登录窗口：用户，密码，新密码
    /// </summary>
    class FrmLogin : Form
    {
        #region//控件
        Cdata data = new Cdata();
        ComboBox cbUser = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        TextBox txtPass = new TextBox() { PasswordChar = '*', Width = 160 };
        TextBox txtNewPass = new TextBox() { PasswordChar = '*', Width = 160 };
        #endregion

        public FrmLogin()
        {
            Text = "Login";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 150);
            // DisplayMember names the one column the query returns, so cbUser.Text is the user
            // name passed to the checks below.
            cbUser.DataSource = data.bddata("select Uname from userdb");
            cbUser.DisplayMember = "Uname";
            Button btnLogin = new Button() { Text = "Login" };
            Button btnChange = new Button() { Text = "Change" };
            btnLogin.Click += btnLogin_Click;
            btnChange.Click += btnChange_Click;
            TableLayoutPanel panel = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[] { new Label() { Text = "User" }, cbUser, new Label() { Text = "Password" }, txtPass,
                new Label() { Text = "New password" }, txtNewPass, btnLogin, btnChange });
            Controls.Add(panel);
            // Pressing Enter in any box presses Login.
            AcceptButton = btnLogin;
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            // An empty password is refused here, before the lookup runs.
            if (txtPass.Text == "" || !data.CheckUserPass(cbUser.Text, txtPass.Text))
            {
                CMessageBox.ShowMsg("Wrong user or password.", MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
        }

        private void btnChange_Click(object sender, EventArgs e)
        {
            if (txtPass.Text == "" || txtNewPass.Text == "" || !data.EditUserPass(cbUser.Text, txtPass.Text, txtNewPass.Text))
            {
                CMessageBox.ShowMsg("Wrong user or password, or no new password.", MessageBoxIcon.Error);
                return;
            }
            CMessageBox.ShowMsg("Password changed.", MessageBoxIcon.Information);
        }
    }
}
