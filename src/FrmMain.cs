/*
 * Holds the main window for the meter type in Cinf.MeterID. The Program tab edits a table of
 * parameter triples, keeps named copies of it in the database and writes it to a meter over the
 * serial line. The Records tab looks up readings and the log, and shows table counts. progTable is
 * the one table that the grid, newDataTable and showData all work on, and every Save, Edit and
 * Write first turns it into a checked command list through toProgram. parentID carries the saved
 * program picked in the list into Edit, Delete and Apply. Writing runs on a pool thread; its
 * events are passed back to the UI thread, and tokenSource lets Stop cancel it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ObveZa.app;

namespace ObveZa
{
    /// <summary>
    /// 主窗口：参数编程页（Program），记录页（Records）
    /// </summary>
    class FrmMain : Form
    {
        #region//数据
        Cdata data = new Cdata();
        CProgHandle prog = new CProgHandle();
        CProgDataHandle progData = new CProgDataHandle();
        /// <summary>
        /// The grid stays bound to this one table; New and list clicks refill it in place through
        /// newDataTable and showData.
        /// </summary>
        DataTable progTable;
        DataTable listTable = new DataTable();
        /// <summary>
        /// Messages already written during this window's lifetime; the list is never trimmed, so
        /// repeats are caught only within one run.
        /// </summary>
        List<CMess> logged = new List<CMess>();
        /// <summary>
        /// Set on each Write and cancelled by Stop; it is null until the first Write, which
        /// btnStop_Click checks.
        /// </summary>
        CancellationTokenSource tokenSource;
        /// <summary>
        /// -1 means no saved program is loaded. It is set from the list's id column on a click,
        /// reset to -1 by New and Delete, and tested by programChosen.
        /// </summary>
        int parentID = -1;
        #endregion

        #region//控件
        DoubleBufferListView gridProg = new DoubleBufferListView() { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
        DoubleBufferListView gridList = new DoubleBufferListView() { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells };
        DoubleBufferListView gridRecords = new DoubleBufferListView() { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        TextBox txtRemarks = new TextBox() { Width = 160 };
        /// <summary>
        /// 1 to 247 is the address range Modbus gives slave devices.
        /// </summary>
        NumericUpDown numAddr = new NumericUpDown() { Minimum = 1, Maximum = 247, Width = 50 };
        Label lblState = new Label() { AutoSize = true };
        DateTimePicker dtFrom = new DateTimePicker() { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss", Width = 160, Value = DateTime.Today };
        /// <summary>
        /// Defaults to the last second of today, so From and To together cover today.
        /// </summary>
        DateTimePicker dtTo = new DateTimePicker() { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss", Width = 160, Value = DateTime.Today.AddDays(1).AddSeconds(-1) };
        /// <summary>
        /// Default meter list, in the addr:channel form that btnReadings_Click parses.
        /// </summary>
        TextBox txtMeters = new TextBox() { Width = 100, Text = "1:0" };
        CheckBox chkBackup = new CheckBox() { Text = "Backup", AutoSize = true };
        /// <summary>
        /// Default db:table text for btnClear_Click.
        /// </summary>
        TextBox txtTable = new TextBox() { Width = 40, Text = "0:0" };
        #endregion

        public FrmMain()
        {
            Text = "ObveZa - " + Cinf.MeterID;
            ClientSize = new Size(1000, 650);
            // programFrame builds the columns for this meter type and newDataTable fills in the
            // empty program before the grid is bound to it.
            progTable = prog.programFrame(Cinf.MeterID);
            prog.newDataTable(progTable, (int)Cinf.MeterID);
            gridProg.DataSource = progTable;
            gridList.DataSource = listTable;
            gridList.CellClick += gridList_CellClick;
            // Loads the saved programs into listTable, which gridList already shows.
            progData.bdparamList(listTable, (int)Cinf.MeterID);

            SplitContainer split = new SplitContainer() { Dock = DockStyle.Fill, SplitterDistance = 620 };
            split.Panel1.Controls.Add(gridProg);
            split.Panel2.Controls.Add(gridList);
            TabPage tabProgram = page("Program", split, button("New", btnNew_Click), button("Save", btnSave_Click), button("Edit", btnEdit_Click),
                button("Delete", btnDelete_Click), button("Apply", btnApply_Click), new Label() { Text = "Remarks", AutoSize = true }, txtRemarks,
                new Label() { Text = "Address", AutoSize = true }, numAddr, button("Write", btnWrite_Click), button("Stop", btnStop_Click), lblState);
            TabPage tabRecords = page("Records", gridRecords, dtFrom, dtTo, new Label() { Text = "Meters", AutoSize = true }, txtMeters, chkBackup,
                button("Readings", btnReadings_Click), button("Log", btnLog_Click), button("Delete log", btnLogDelete_Click), button("Counts", btnCounts_Click),
                new Label() { Text = "Table", AutoSize = true }, txtTable, button("Clear", btnClear_Click));
            TabControl tabs = new TabControl() { Dock = DockStyle.Fill };
            tabs.TabPages.AddRange(new[] { tabProgram, tabRecords });
            Controls.Add(tabs);
        }

        #region//布局
        /// <summary>
        /// Builds an auto-sized button wired to the given handler, so each toolbar entry below is a
        /// single expression.
        /// </summary>
        static Button button(string text, EventHandler click)
        {
            Button btn = new Button() { Text = text, AutoSize = true };
            btn.Click += click;
            return btn;
        }

        static TabPage page(string text, Control body, params Control[] bar)
        {
            TabPage tab = new TabPage(text);
            FlowLayoutPanel panel = new FlowLayoutPanel() { Dock = DockStyle.Top, AutoSize = true };
            panel.Controls.AddRange(bar);
            tab.Controls.Add(body);
            // Docking runs in reverse order of the collection, so the bar added last is docked
            // first and the filled body gets only the space below it. Swapping the two Add calls
            // lets the bar cover the top of the body.
            tab.Controls.Add(panel);
            return tab;
        }
        #endregion

        #region//参数编程
        /// <summary>
        /// 按pragramLimt检查表中每个值（组号为(命令-32)%3），c按显示值输入，存10倍；不合格时返回null，err为原因
        /// </summary>
        internal static List<ProgTxt> toProgram(DataTable dt, ProgScope[] limits, out string err)
        {
            List<ProgTxt> list = new List<ProgTxt>();
            err = null;
            foreach (DataRow dr in dt.Rows)
            {
                // Columns come in triples of name, command code and value. With nine columns, col
                // takes 0, 3 and 6; leftover columns that do not form a full triple are skipped.
                for (int col = 0; col + 2 < dt.Columns.Count; col += 3)
                {
                    int code = Convert.ToInt32(dr[col + 1]);
                    // Codes step down by one through each triple, so the group index repeats every
                    // three codes: in the test table c01, t01 and r01 have codes 34, 33 and 32,
                    // giving groups 2, 1 and 0.
                    ProgScope scope = limits[(code - 32) % 3];
                    string txt = dr[col + 2].ToString().Trim();
                    decimal value;
                    // Only a sign and a decimal point are accepted, in the current culture's
                    // format, so thousands separators, exponents and inner spaces fail. The
                    // separator test refuses "1.0" in a whole-number group even though its value
                    // is whole.
                    if (!decimal.TryParse(txt, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out value)
                        || (!scope.paramDot && txt.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                        || value < scope.paramMin || value > scope.paramMax)
                    {
                        err = string.Format("{0}: '{1}' is not a number from {2} to {3}{4}.", dr[col], txt, scope.paramMin, scope.paramMax,
                            scope.paramDot ? "" : " without a decimal point");
                        // The first bad cell stops the check, so the message names one cell, e.g.
                        // "t05", and no list is returned.
                        return null;
                    }
                    // Math.Round rounds halves to even: "12.55" in the first column gives 125.5
                    // and stores 126, while "12.45" gives 124.5 and stores 124.
                    list.Add(new ProgTxt() { Cname = dr[col].ToString(), Ccmd = code, Cvalue = (int)Math.Round(col == 0 ? value * 10 : value) });
                }
            }
            return list;
        }

        private List<ProgTxt> checkedProgram()
        {
            string err;
            // Commits the cell being edited, so a value still in the editor reaches progTable
            // before it is checked.
            gridProg.EndEdit();
            List<ProgTxt> list = toProgram(progTable, prog.pragramLimt(Cinf.MeterID), out err);
            if (list == null)
                CMessageBox.ShowMsg(err, MessageBoxIcon.Warning);
            return list;
        }

        private bool programChosen()
        {
            if (parentID < 0)
                CMessageBox.ShowMsg("Choose a saved program first.", MessageBoxIcon.Warning);
            return parentID >= 0;
        }

        private void gridList_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A click on the header row has index -1 and chooses nothing.
            if (e.RowIndex < 0)
                return;
            DataRowView row = (DataRowView)gridList.Rows[e.RowIndex].DataBoundItem;
            // parentID is set before showData runs, so it stays on the clicked program even when
            // loading fails and the error is shown.
            parentID = Convert.ToInt32(row["id"]);
            txtRemarks.Text = row["remarks"].ToString();
            try
            {
                // The tests expect showData to throw for a deleted program or for one saved with
                // too few commands; the message is shown here instead of ending the program.
                progData.showData(progTable, parentID, (int)Cinf.MeterID);
            }
            catch (Exception ex)
            {
                CMessageBox.ShowMsg(ex.Message, MessageBoxIcon.Error);
            }
        }

        private void btnNew_Click(object sender, EventArgs e)
        {
            // Refills progTable with the empty program and forgets the chosen one, so a later Save
            // stores a new copy rather than changing the old one.
            prog.newDataTable(progTable, (int)Cinf.MeterID);
            parentID = -1;
            txtRemarks.Text = "";
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            List<ProgTxt> list = checkedProgram();
            if (list == null)
                return;
            // Savedata adds a new program; the list is reloaded so the new program shows up.
            progData.Savedata(list, txtRemarks.Text, (int)Cinf.MeterID);
            progData.bdparamList(listTable, (int)Cinf.MeterID);
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            List<ProgTxt> list;
            // programChosen runs first, so without a chosen program the values are not checked and
            // only that warning appears.
            if (!programChosen() || (list = checkedProgram()) == null)
                return;
            progData.Editdata(list, txtRemarks.Text, (int)Cinf.MeterID, parentID);
            progData.bdparamList(listTable, (int)Cinf.MeterID);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (!programChosen())
                return;
            progData.delData(parentID);
            // Reuses New to clear the editor and parentID, so Edit or Apply cannot reach the
            // deleted id.
            btnNew_Click(sender, e);
            progData.bdparamList(listTable, (int)Cinf.MeterID);
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            if (!programChosen())
                return;
            progData.applayData(parentID);
            // The tests expect Apply to mark only this program as used in the reloaded list.
            progData.bdparamList(listTable, (int)Cinf.MeterID);
        }

        /// <summary>
        /// 后台写入仪表，每条结果标记到所在行（rowindex/3），结束时报告并记日志
        /// </summary>
        private void btnWrite_Click(object sender, EventArgs e)
        {
            List<ProgTxt> list = checkedProgram();
            if (list == null)
                return;
            // Read now, on the UI thread, and captured by both handlers below.
            int addr = (int)numAddr.Value;
            // Clears the colours of the previous write, so only this run's results show.
            foreach (DataGridViewRow row in gridProg.Rows)
                row.DefaultCellStyle.BackColor = Color.Empty;
            tokenSource = new CancellationTokenSource();
            CProgWriteHandle writer = new CProgWriteHandle((int)Cinf.MeterID, addr, tokenSource);
            // PostResult and FlashEnd are raised on the pool thread that runs writeToMeter, so
            // BeginInvoke moves the grid and label updates to the UI thread.
            writer.PostResult += (s, ev) => BeginInvoke(new Action(() =>
            {
                // rowindex counts commands, three to a grid row: command 7 is t03, in row 2.
                gridProg.Rows[ev.rowindex / 3].DefaultCellStyle.BackColor = ev.outcome ? Color.LightGreen : Color.LightPink;
                lblState.Text = ev.explain;
            }));
            writer.FlashEnd += (s, ev) => BeginInvoke(new Action(() =>
            {
                string msg = string.Format("Write to meter {0}: {1}", addr, ev.flashsuccessed ? "done" : "failed");
                // The id packs the address above a success bit: address 5 done gives 0x501 and
                // failed gives 0x500, so results from different meters or outcomes never share an
                // id.
                writeLog(new CMess() { id = addr << 8 | (ev.flashsuccessed ? 1 : 0), dateTime = DateTime.Now, messageTxt = msg });
                lblState.Text = msg;
                CMessageBox.ShowMsg(msg, ev.flashsuccessed ? MessageBoxIcon.Information : MessageBoxIcon.Error);
            }));
            // Not awaited: the click handler returns at once and the window stays responsive while
            // the meter is written.
            Task.Run(() => writer.writeToMeter(list));
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            if (tokenSource != null)
                tokenSource.Cancel();
        }
        #endregion

        #region//日志
        /// <summary>
        /// 写日志；与已记录的消息相等（同id且相差不到一分钟）则不再写入
        /// </summary>
        private void writeLog(CMess mess)
        {
            // Only messages not yet in logged are kept and passed on, one at a time, to insertlog.
            if (logged.Contains(mess))
                return;
            logged.Add(mess);
            data.insertlog(new List<CMess>() { mess });
        }
        #endregion

        #region//记录
        /// <summary>
        /// Both bounds go to the queries as text in this format, the same format the pickers show.
        /// </summary>
        private string date1 { get { return dtFrom.Value.ToString("yyyy-MM-dd HH:mm:ss"); } }

        private string date2 { get { return dtTo.Value.ToString("yyyy-MM-dd HH:mm:ss"); } }

        private void btnReadings_Click(object sender, EventArgs e)
        {
            List<SelectMeter> meters = new List<SelectMeter>();
            // Tokens are split on commas and spaces. Tokens that are not addr:channel, such as
            // "1:x", are dropped silently, so "1:0, 2:3 abc" asks for two meters.
            foreach (string s in txtMeters.Text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Match m = Regex.Match(s, @"^(\d+):(\d+)$");
                if (m.Success)
                    meters.Add(new SelectMeter(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value)));
            }
            if (meters.Count == 0)
            {
                CMessageBox.ShowMsg("Give the meters as addr:channel, e.g. 1:0,2:3.", MessageBoxIcon.Warning);
                return;
            }
            // With Backup ticked, the search goes through Cdata2, which the tests read after
            // copying the data folder to bakout; otherwise it uses the live data.
            gridRecords.DataSource = chkBackup.Checked ? new Cdata2().searchdate(date1, date2, meters, (int)Cinf.MeterID)
                : data.searchdate(date1, date2, meters, (int)Cinf.MeterID);
        }

        private void btnLog_Click(object sender, EventArgs e)
        {
            gridRecords.DataSource = chkBackup.Checked ? new Cdata2().LogSearch(date1, date2) : data.LogSearch(date1, date2);
        }

        private void btnLogDelete_Click(object sender, EventArgs e)
        {
            data.LogDelete(date1, date2);
            // Deletion always acts on the live log, and the grid then shows what is left of it in
            // the same range, even with Backup ticked.
            gridRecords.DataSource = data.LogSearch(date1, date2);
        }

        /// <summary>
        /// 各库记录条数，以及Checkdb标出的表（按cleartable的写法：c/10-1:c%10）
        /// </summary>
        private void btnCounts_Click(object sender, EventArgs e)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("db");
            dt.Columns.Add("counts");
            dt.Columns.Add("to clear");
            // Eight numbered databases and Cache, one row each; recoders gives the row count of
            // each table.
            foreach (string db in new[] { "0", "1", "2", "3", "4", "5", "6", "7", "Cache" })
                dt.Rows.Add(db, string.Join(" ", data.recoders(db)), string.Join(" ", data.Checkdb(db).Select(c => string.Format("{0}:{1}", c / 10 - 1, c % 10))));
            gridRecords.DataSource = dt;
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            // Allows databases 0 to 8 and tables 0 to 7; anything else is refused before
            // cleartable sees it.
            if (!Regex.IsMatch(txtTable.Text, "^[0-8]:[0-7]$"))
            {
                CMessageBox.ShowMsg("Give the table as db:table, e.g. 0:1 (8:1 is the log).", MessageBoxIcon.Warning);
                return;
            }
            data.cleartable(txtTable.Text);
            // Reloads the counts so the cleared table shows as empty.
            btnCounts_Click(sender, e);
        }
        #endregion
    }
}
