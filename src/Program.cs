/*
 * Starts the program with a modal login; the main window opens only when the login returns OK, and
 * closing it any other way ends the program.
 */
using System;
using System.Windows.Forms;

namespace ObveZa
{
    static class Program
    {
        /// <summary>
        /// 先登录，登录成功后进入主窗口
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            using (FrmLogin login = new FrmLogin())
            {
                if (login.ShowDialog() != DialogResult.OK)
                    return;
            }
            Application.Run(new FrmMain());
        }
    }
}
