/*
 * Holds settings shared across the program: meter-model and alarm-type codes, a callback contract
 * taking an address, a channel and a message, the serial port name and baud rate read once from
 * the app's config, and a helper that shows an OK message box captioned ObveZa.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace ObveZa
{
    internal interface IWarm
    {
        void GetWarm(int addr, int channel, string mesg);
    }
}

namespace ObveZa.app
{
    /// <summary>
    /// 仪表型号
    /// </summary>
    public enum METERID
    {
        KCM8GT = 98, KCM8 = 99, KCM7 = 100,
        SYL53X1S = 103, KCMXJ4M = 104, KCMXJ4A = 105, KCMXJ16W = 106, KCMXJ16A = 107, KCMXJ21M = 108, KCMXJ4W = 109,
        KCMXJ2W = 110, KCMXJ4WA = 111, KCMXM2 = 112, KCMGXJ2 = 113, KCMLCD16 = 114,
        SYL53X2S = 200, SYL53X2RSS = 201, SYL53X2PS = 202,
    }
    /// <summary>
    /// 报警类型
    /// </summary>
    public enum PvType
    {
        ERROR = 1, TIMEOUT = 2, HH = 10, LL = 11, NUMB = 100
    }
    /// <summary>
    /// 全局配置：仪表型号，串口名称和波特率（读自程序的.config）
    /// </summary>
    public static class Cinf
    {
        public static METERID MeterID { get; set; } = METERID.SYL53X2PS;
        public static string PortName { get; set; } = ConfigurationManager.AppSettings["PortName"] ?? "COM1";
        /// <summary>
        /// A missing BaudRate key falls back to 9600, but a present non-numeric value makes
        /// Convert.ToInt32 throw when the class is first initialized.
        /// </summary>
        public static int BaudRate { get; set; } = Convert.ToInt32(ConfigurationManager.AppSettings["BaudRate"] ?? "9600");
    }
    /// <summary>
    /// 消息框
    /// </summary>
    public static class CMessageBox
    {
        public static void ShowMsg(string msg, MessageBoxIcon icon)
        {
            MessageBox.Show(msg, "ObveZa", MessageBoxButtons.OK, icon);
        }
    }
}
