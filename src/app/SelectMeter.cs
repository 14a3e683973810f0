/*
 * Identifies a meter channel chosen for polling, and is marked serializable so it can be stored or
 * copied whole.
 */
using System;

namespace ObveZa.app
{
    /// <summary>
    /// 根据选择表改变轮询方式
    /// </summary>
    [Serializable]
    public class SelectMeter
    {
        public SelectMeter(int addr, int channel, string unit = "0", string uname = "")
        {
            this.Addr = addr;
            this.Channel = channel;
            this.Unit = unit;
            // An empty name falls back to address:channel, so address 3 and channel 2 give "3:2",
            // while a null name stays null.
            if (uname == String.Empty)
                this.Uname = String.Format("{0}:{1}", addr, channel);
            else
                this.Uname = uname;
        }
        public int Addr { get; set; }
        public int Channel { get; set; }
        public string Unit { get; set; }
        public string Info { get; set; }
        public string Uname { get; set; }
    }
}
