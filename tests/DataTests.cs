/*
 * Checks the data classes end to end against real database files: logins and password changes,
 * saving and applying programs, storing and finding readings, the log, and counting and clearing
 * tables. Each test works in the relative folders data and bakout, and backup() copies the live
 * files across so Cdata2 can be tested on the same rows. The assertions fix behaviour that FrmMain
 * relies on, such as the order of lists and the keys of reading series.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ObveZa.app;
using Xunit;

namespace ObveZa.Tests
{
    /// <summary>
    /// Each test starts from new databases, made from schema.sql in the working folder.
    /// </summary>
    public class DataTests
    {
        Cdata data = new Cdata();
        const int meterID = (int)METERID.SYL53X2PS;
        const string day1 = "2026-01-02 00:00:00", day2 = "2026-01-02 23:59:59";

        public DataTests()
        {
            // xUnit makes a new instance for each test, so this runs before every one. The working
            // folder is set first because the folder and file paths below are relative.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            foreach (string dir in new[] { "data", "bakout" })
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            // File.Delete does nothing when the file is absent, so this also works on the first
            // run.
            File.Delete("KCCommun.dat");
        }

        static void backup()
        {
            Directory.CreateDirectory("bakout");
            foreach (string file in Directory.GetFiles("data"))
                File.Copy(file, Path.Combine("bakout", Path.GetFileName(file)));
        }

        [Fact]
        public void UsersLogInAndChangeTheirPassword()
        {
            Assert.Equal(new[] { "admin" }, data.bddata("select Uname from userdb").Rows.Cast<DataRow>().Select(r => r["Uname"]));
            // Cdata2 also has the admin user, although backup() was not called.
            Assert.Equal(1, new Cdata2().bddata("select Uname from userdb").Rows.Count);
            Assert.True(data.CheckUserPass("admin", "admin"));
            Assert.False(data.CheckUserPass("admin", "wrong"));
            // An empty password fails here too, though FrmLogin already refuses it before asking.
            Assert.False(data.CheckUserPass("admin", ""));
            // A wrong old password leaves the stored one unchanged, as the next line checks.
            Assert.False(data.EditUserPass("admin", "wrong", "new"));
            Assert.True(data.CheckUserPass("admin", "admin"));
            Assert.True(data.EditUserPass("admin", "admin", "new"));
            Assert.False(data.CheckUserPass("admin", "admin"));
            Assert.True(data.CheckUserPass("admin", "new"));
        }

        [Fact]
        public void ProgramsAreSavedListedLoadedChangedAppliedAndDeleted()
        {
            CProgHandle prog = new CProgHandle();
            CProgDataHandle progData = new CProgDataHandle();
            DataTable table = prog.programFrame(METERID.SYL53X2PS), list = new DataTable();
            prog.newDataTable(table, meterID);
            table.Rows[0]["paramCV"] = "12.5";
            string err;
            // The program goes through the same check the window uses before saving. The second
            // save differs in one value, so the list holds two programs in save order.
            progData.Savedata(FrmMain.toProgram(table, prog.pragramLimt(METERID.SYL53X2PS), out err), "first", meterID);
            table.Rows[0]["paramTV"] = "7";
            progData.Savedata(FrmMain.toProgram(table, prog.pragramLimt(METERID.SYL53X2PS), out err), "second", meterID);
            progData.bdparamList(list, meterID);
            Assert.Equal(new[] { "first", "second" }, list.Rows.Cast<DataRow>().Select(r => r["remarks"]));
            int first = Convert.ToInt32(list.Rows[0]["id"]), second = Convert.ToInt32(list.Rows[1]["id"]);

            progData.showData(table, first, meterID);
            // Values come back as the text typed, "12.5", not as the stored tenfold integer.
            Assert.Equal(new object[] { "c01", 34, "12.5", "t01", 33, "0", "r01", 32, "0" }, table.Rows[0].ItemArray);
            table.Rows[31]["paramRV"] = "2000";
            progData.Editdata(FrmMain.toProgram(table, prog.pragramLimt(METERID.SYL53X2PS), out err), "changed", meterID, first);
            progData.showData(table, first, meterID);
            Assert.Equal("2000", table.Rows[31]["paramRV"]);

            // Applying the second program clears the used flag of the other.
            progData.applayData(second);
            progData.bdparamList(list, meterID);
            Assert.Equal(new[] { "changed:0", "second:1" }, list.Rows.Cast<DataRow>().Select(r => r["remarks"] + ":" + r["used"]));
            progData.delData(first);
            progData.bdparamList(list, meterID);
            Assert.Equal(1, list.Rows.Count);
            Assert.ThrowsAny<Exception>(() => progData.showData(table, first, meterID));
            // A program with only one command is saved; the test takes its id to be second + 1 and
            // expects loading it to fail.
            progData.Savedata(new List<ProgTxt>() { new ProgTxt() { Cname = "c01", Ccmd = 34 } }, "short", meterID);
            Assert.ThrowsAny<Exception>(() => progData.showData(table, second + 1, meterID));
        }

        static Cinsert reading(int addr, int channel, string pv, string date)
        {
            return new Cinsert() { Addr = addr, Channel = channel, Pv = pv, PvDate = DateTime.Parse(date), Uname = addr + ":" + channel };
        }

        [Fact]
        public void ReadingsAreStoredAndLookedUpLiveAndFromTheBackup()
        {
            // Of these five readings, the two on meter 1 and the one on 2:3 fall in the day asked
            // for; 9:0 is not asked for, and the last 1:0 is on the next day.
            data.addnv(new List<Cinsert>() { reading(1, 0, "1.5", "2026-01-02 10:00:00"), reading(1, 1, "2.5", "2026-01-02 10:00:00"),
                reading(9, 0, "3.5", "2026-01-02 10:00:00"), reading(2, 3, "4.5", "2026-01-02 11:00:00"), reading(1, 0, "5.5", "2026-01-03 10:00:00") });
            List<SelectMeter> meters = new List<SelectMeter>() { new SelectMeter(1, 0), new SelectMeter(1, 1), new SelectMeter(2, 3), new SelectMeter(2, 4) };
            DataTable dt = data.searchdate(day1, day2, meters, meterID);
            Assert.Equal(new[] { "1 1.5", "1 2.5", "1 4.5" }, dt.Rows.Cast<DataRow>().Select(r => r["id"] + " " + r["pv"]));
            Dictionary<int, List<CPv>> series = data.searchdate2(day1, day2, meters, meterID);
            // Series keys pack address and channel as addr << 8 | channel, so 2:3 gives 0x203; 2:4
            // has no readings and gets no key.
            Assert.Equal(new[] { 0x100, 0x101, 0x203 }, series.Keys.OrderBy(k => k));
            Assert.Equal(4.5f, series[0x203].Single().PvValue);
            Assert.Equal(new DateTime(2026, 1, 2, 11, 0, 0), series[0x203].Single().Pvdate);

            backup();
            Assert.Equal(3, new Cdata2().searchdate(day1, day2, meters, meterID).Rows.Count);
            Assert.Equal(new[] { 0x100, 0x101, 0x203 }, new Cdata2().searchdate2(day1, day2, meters, meterID).Keys.OrderBy(k => k));

            // With one database file damaged, addnv is expected to throw, yet the address-3
            // reading is still expected in db 3's first table.
            File.WriteAllText("data/record2.mdb", "damaged");
            Assert.ThrowsAny<Exception>(() => data.addnv(new List<Cinsert>() { reading(2, 0, "6.5", day1), reading(3, 0, "7.5", day1) }));
            Assert.Equal(1, data.recoders("3")[0]);
        }

        [Fact]
        public void LogIsWrittenLookedUpAndDeleted()
        {
            data.insertlog(new List<CMess>() { new CMess() { id = 1, messageTxt = "older" }, new CMess() { id = 2, messageTxt = "newer" } });
            string from = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss"), to = DateTime.Now.AddMinutes(1).ToString("yyyy-MM-dd HH:mm:ss");
            // The newest message comes first.
            Assert.Equal(new[] { "newer", "older" }, data.LogSearch(from, to).Rows.Cast<DataRow>().Select(r => r["Message"]));
            Assert.Equal(0, data.LogSearch(day1, day2).Rows.Count);
            backup();
            Assert.Equal(2, new Cdata2().LogSearch(from, to).Rows.Count);
            // Deleting a range that holds nothing leaves both messages.
            data.LogDelete(day1, day2);
            Assert.Equal(2, data.LogSearch(from, to).Rows.Count);
            data.LogDelete(from, to);
            Assert.Equal(0, data.LogSearch(from, to).Rows.Count);
        }

        [Fact]
        public void TablesAreCountedAndCleared()
        {
            data.addnv(new List<Cinsert>() { reading(1, 0, "1", day1), reading(1, 0, "2", day1), reading(9, 2, "3", day1) });
            data.insertlog(new List<CMess>() { new CMess() { messageTxt = "x" } });
            // The test expects both addresses in db 1, in tables 0 and 2, and the one log message
            // counted under Cache.
            Assert.Equal(new[] { 2, 0, 1, 0, 0, 0, 0, 0 }, data.recoders("1"));
            Assert.Equal(new[] { 1 }, data.recoders("Cache"));
            Assert.Empty(data.Checkdb("1"));
            data.cleartable("1:0");
            Assert.Equal(new[] { 0, 0, 1, 0, 0, 0, 0, 0 }, data.recoders("1"));
            // 8:1 is the log table, matching the hint in FrmMain's Clear message.
            data.cleartable("8:1");
            Assert.Equal(new[] { 0 }, data.recoders("Cache"));
        }
    }
}
