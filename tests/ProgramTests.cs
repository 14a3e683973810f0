using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using ObveZa.app;
using Xunit;

namespace ObveZa.Tests
{
    public class ProgramTests
    {
        CProgHandle prog = new CProgHandle();

        DataTable newProgram()
        {
            DataTable dt = prog.programFrame(METERID.SYL53X2PS);
            prog.newDataTable(dt, (int)METERID.SYL53X2PS);
            return dt;
        }

        [Fact]
        public void ProgramTableHas32SegmentsOfCTR()
        {
            DataTable dt = newProgram();
            Assert.Equal(32, dt.Rows.Count);
            // Each row holds one c, t and r triple, with codes falling by one per column and by
            // three per row: row 0 has 34, 33 and 32, and row 31 has 127, 126 and 125.
            Assert.Equal(new object[] { "c01", 34, "0", "t01", 33, "0", "r01", 32, "0" }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { "c32", 127, "0", "t32", 126, "0", "r32", 125, "0" }, dt.Rows[31].ItemArray);
            // The other meter type has a two-triple frame, and filling it with newDataTable is
            // expected to throw.
            DataTable other = prog.programFrame(METERID.SYL53X2S);
            Assert.Equal(6, other.Columns.Count);
            Assert.ThrowsAny<Exception>(() => prog.newDataTable(other, (int)METERID.SYL53X2S));
        }

        [Theory]
        [InlineData("paramCV", "12.5", true)]
        [InlineData("paramCV", "-100", true)]
        [InlineData("paramCV", "-100.1", false)]
        [InlineData("paramCV", "3000.1", false)]
        [InlineData("paramTV", "9999", true)]
        [InlineData("paramTV", "10000", false)]
        [InlineData("paramTV", "1.0", false)]
        [InlineData("paramRV", "2000", true)]
        [InlineData("paramRV", "2001", false)]
        [InlineData("paramRV", "-1", false)]
        [InlineData("paramRV", "", false)]
        [InlineData("paramRV", "ten", false)]
        public void LimitsGuardSaveEditAndWrite(string column, string value, bool ok)
        {
            DataTable dt = newProgram();
            dt.Rows[4][column] = value;
            string err;
            List<ProgTxt> list = FrmMain.toProgram(dt, prog.pragramLimt(METERID.SYL53X2PS), out err);
            Assert.Equal(ok, list != null);
            Assert.Equal(ok, err == null);
            if (ok)
            {
                // 32 rows of three commands each.
                Assert.Equal(96, list.Count);
                // The name column sits two columns left of its value column, so paramCV in row 4
                // gives c05.
                ProgTxt cmd = list.Single(p => p.Cname == dt.Rows[4][dt.Columns.IndexOf(column) - 2].ToString());
                // c is stored at ten times its value, so "12.5" must come back as 125.
                Assert.Equal(column == "paramCV" ? (int)(decimal.Parse(value) * 10) : int.Parse(value), cmd.Cvalue);
            }
        }

        /// <summary>
        /// Through the meter stand-in on the line of stubs/line.sh, which answers address 1 only.
        /// </summary>
        List<string> write(int addr, bool cancel)
        {
            Cinf.PortName = Environment.GetEnvironmentVariable("METER_PORT");
            string err;
            // Only the first six commands, c01 to r02, are sent, to keep the run short.
            List<ProgTxt> list = FrmMain.toProgram(newProgram(), prog.pragramLimt(METERID.SYL53X2PS), out err).Take(6).ToList();
            CancellationTokenSource source = new CancellationTokenSource();
            // A source cancelled before writing makes the first write fail at once.
            if (cancel)
                source.Cancel();
            List<string> events = new List<string>();
            CProgWriteHandle writer = new CProgWriteHandle(0, addr, source);
            writer.PostResult += (s, e) => events.Add(string.Format("{0} {1} {2}", e.rowindex, e.explain, e.outcome));
            writer.FlashEnd += (s, e) => events.Add("end " + e.flashsuccessed);
            writer.writeToMeter(list);
            return events;
        }

        [Fact]
        public void WriteToAnsweringMeterPostsEveryCommand()
        {
            Assert.Equal(new[] { "0 Execute:c01 True", "1 Execute:t01 True", "2 Execute:r01 True",
                "3 Execute:c02 True", "4 Execute:t02 True", "5 Execute:r02 True", "end True" }, write(1, false));
        }

        [Fact]
        public void WriteStopsAtASilentMeterOrACancel()
        {
            // A meter that never answers fails the first command, and the run ends there with
            // failure.
            Assert.Equal(new[] { "0 Execute:c01 False", "end False" }, write(9, false));
            Assert.Equal(new[] { "0 Execute:c01 False", "end False" }, write(1, true));
        }
    }
}
