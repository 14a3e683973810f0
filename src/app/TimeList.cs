/*
 * Two plain data holders: a polling time label with its count, and one process value with its time
 * and meter name.
 */
using System;

namespace ObveZa.app
{
    /// <summary>
    /// 轮询时间列表
    /// </summary>
    public class TimeList
    {
        public String Timen { get; set; }
        public int Times { get; set; }
    }
    public class CPv
    {
        public float PvValue { get; set; }
        public DateTime Pvdate { get; set; }
        public string Uname { get; set; }
    }
}
