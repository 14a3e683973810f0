/*
 * Holds the live state of one meter channel, keyed by root address and channel. It carries process
 * values for up to three loops, set points, eight alarm flags and output and error counters.
 */
using System;

namespace ObveZa.app
{
    public class CMeterAttrib
    {
        public CMeterAttrib(int addr, int channel, string unit, string uname)
        {
            this.Addr = addr;
            this.Channel = channel;
            // A newly built meter is marked as online.
            this.meterPD = true;
            this.Unit = unit;
            this.Uname = uname;
        }
        public PvType PVIsNum { get; set; }
        public Boolean meterPD { get; set; }//是否上线
        public int Addr { get; set; }//根地址
        public int Channel { get; set; }//通道
        public float Pv { get; set; }//实际值
        public float Pv1 { get; set; }//次回路实际值
        public float Pv2 { get; set; }//再次回路实际值
        public bool DrSeries { get; set; }//设定值开关状态
        public string Unit { get; set; }
        public string Uname { get; set; }
        /// <summary>
        /// malm1 to malm8 are separate boolean alarm flags, and each starts as false.
        /// </summary>
        public Boolean malm1 { get; set; }
        public Boolean malm2 { get; set; }
        public Boolean malm3 { get; set; }
        public Boolean malm4 { get; set; }
        public Boolean malm5 { get; set; }
        public Boolean malm6 { get; set; }
        public Boolean malm7 { get; set; }
        public Boolean malm8 { get; set; }
        public int mout { get; set; }
        public float msv { get; set; }
        public float msv1 { get; set; }
        /// <summary>
        /// outtimes and errortimes start at zero, and this class never changes them.
        /// </summary>
        public int outtimes { get; set; }
        public int errortimes { get; set; }
    }
}
