/*
 * Defines the table layout and value ranges for meter program parameters, and sends a list of
 * parameter commands to a meter. CProgHandle builds a DataTable of name/command/value column
 * triples and fills 32 rows with command numbers. CProgWriteHandle writes each ProgTxt's command
 * and value in list order through CSeraiIOHandle. It raises PostResult for each row and FlashEnd
 * once when done. Cancellation comes through the token of the CancellationTokenSource given to its
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

namespace ObveZa.app
{
    public class PostEventArgs : EventArgs
    {
        public int rowindex { get; set; }

        public string explain { get; set; }

        public bool outcome { get; set; }
    }

    public class FlashEndEventArgs : EventArgs
    {
        public bool flashsuccessed { get; set; }
    }

    /// <summary>
    /// Values are set only by the constructor; the chained this() call initialises the
    /// auto-properties so they can be assigned inside a struct constructor.
    /// </summary>
    struct ProgScope
    {
        public int paramMax { get; private set; }

        public int paramMin { get; private set; }

        public bool paramDot { get; private set; }

        public ProgScope(int paramMin, int paramMax, bool paramDot)
            : this()
        {
            this.paramMax = paramMax;
            this.paramMin = paramMin;
            this.paramDot = paramDot;
        }

    }

    public class ProgTxt
    {
        public int id { get; set; }

        public int Pid { get; set; }

        public string Cname { get; set; }

        public int Ccmd { get; set; }

        public int Cvalue { get; set; }
    }

    class CProgHandle
    {
        public ProgScope[] pragramLimt(METERID meterid)
        {
            // Index 2 is the only range that goes below zero and the only one with paramDot set.
            ProgScope[] paraLim = new ProgScope[3];

            paraLim[0] = new ProgScope(0, 2000, false);
            paraLim[1] = new ProgScope(0, 9999, false);
            paraLim[2] = new ProgScope(-100, 3000, true);

            return paraLim;
        }

        public DataTable programFrame(METERID meterid)
        {
            DataTable tmpTab = new DataTable("newdata");
            tmpTab.Columns.Add("paramC", typeof(String));
            tmpTab.Columns.Add("paramCcmd", typeof(int));
            tmpTab.Columns.Add("paramCV", typeof(String));
            tmpTab.Columns.Add("paramT", typeof(String));
            tmpTab.Columns.Add("paramTcmd", typeof(int));
            tmpTab.Columns.Add("paramTV", typeof(String));

            // Only SYL53X2PS gets the third triple of columns, giving nine columns instead of six.
            if (meterid == METERID.SYL53X2PS)
            {
                tmpTab.Columns.Add("paramR", typeof(String));
                tmpTab.Columns.Add("paramRcmd", typeof(int));
                tmpTab.Columns.Add("paramRV", typeof(String));
            }

            return tmpTab;
        }

        public void newDataTable(DataTable dt, int meterid)
        {
            // Existing rows are cleared first, so a repeated call rebuilds the same 32 rows
            // instead of appending.
            dt.Rows.Clear();
            for (int i = 0; i < 32; i++)
            {
                DataRow dataRow = dt.NewRow();
                // Names are two-digit and one-based: row 0 gets c01 and row 31 gets c32.
                dataRow[0] = string.Format("c{0:d2}", i + 1);
                // Command numbers step by 3 per row and interleave, so no two cells share one: row
                // 0 gets c=34, t=33, r=32 and row 31 gets c=127, t=126, r=125.
                dataRow[1] = 34 + i * 3;
                dataRow[2] = 0;

                dataRow[3] = string.Format("t{0:d2}", i + 1);
                dataRow[4] = 33 + i * 3;
                dataRow[5] = 0;

                // Columns 6 to 8 are filled on every call, so the table needs the nine-column
                // layout.
                dataRow[6] = string.Format("r{0:d2}", i + 1);
                dataRow[7] = 32 + i * 3;
                dataRow[8] = 0;

                dt.Rows.Add(dataRow);
            }
        }
    }

    class CProgWriteHandle
    {
        int meterid, meteraddr;
        public event EventHandler<PostEventArgs> PostResult;

        public event EventHandler<FlashEndEventArgs> FlashEnd;

        CancellationTokenSource tokenSource;
        public CProgWriteHandle(int meterid, int meteraddr, CancellationTokenSource tokenSource)
        {
            this.tokenSource = tokenSource;
            this.meteraddr = meteraddr;
            this.meterid = (int)Cinf.MeterID;
        }

        /// <summary>
        /// Passed to CSeraiIOHandle as its error callback and shows the message in an error box.
        /// </summary>
        private void onerror(string msg)
        {
            CMessageBox.ShowMsg(msg, System.Windows.Forms.MessageBoxIcon.Error);
        }

        public void writeToMeter(List<ProgTxt> cmdList)
        {
            // Counts processed entries, so rowindex in PostResult is the entry's position within
            // cmdList.
            int index = 0;
            // The using block disposes the handle on every exit, including the early return after
            // a failed write.
            using (CSeraiIOHandle meter = new CSeraiIOHandle(onerror, tokenSource.Token))
            {
                meter.Open();
                foreach (var v in cmdList)
                {
                    // Writing stops at the first failure: that row is reported with outcome false,
                    // FlashEnd is raised with false and the remaining entries are never sent.
                    if (!meter.Write(meteraddr, v.Ccmd, v.Cvalue))
                    {
                        if (PostResult != null)
                        {
                            PostResult(this, new PostEventArgs() { rowindex = index, explain = string.Format("Execute:{0}", v.Cname), outcome = false });
                        }
                        if (FlashEnd != null)
                        {
                            FlashEnd(this, new FlashEndEventArgs() { flashsuccessed = false });
                        }
                        return;
                    }
                    else
                    {
                        if (PostResult != null)
                        {
                            PostResult(this, new PostEventArgs() { rowindex = index, explain = string.Format("Execute:{0}", v.Cname), outcome = true });
                        }
                    }
                    index++;
                }
            }
            // Reached only when every write succeeded; an empty list opens the handle, writes
            // nothing and still reports success.
            if (FlashEnd != null)
            {
                FlashEnd(this, new FlashEndEventArgs() { flashsuccessed = true });
            }
        }
    }
}
