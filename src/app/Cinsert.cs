using System;

namespace ObveZa.app
{
    /// <summary>
    /// One queued reading for storage; Pv is kept as text, not a number.
    /// </summary>
    public class Cinsert
    {
        /// <summary>
        /// 要插入的实际值
        /// </summary>
        public string Pv { get; set; }
        /// <summary>
        /// 仪表地址
        /// </summary>
        public int Addr { get; set; }
        /// <summary>
        /// 仪表通道
        /// </summary>
        public int Channel { get; set; }
        /// <summary>
        /// 存储的ID值，用于优化读取存储
        /// </summary>
        public int MeterID { get; set; }
        /// <summary>
        /// 正常的仪表名称，会对名称进行合法化
        /// </summary>
        public string Uname { get; set; }
        /// <summary>
        /// 插入表的时间
        /// </summary>
        public DateTime PvDate { get; set; }
    }
}
