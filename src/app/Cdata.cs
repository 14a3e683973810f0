/*
 * Works with two kinds of Jet databases. KCCommun.dat, reached through Yginf, holds the user
 * accounts and whatever tables bddata's SQL names. A family of files named data\record plus a
 * suffix plus .mdb is built from Ygdata. Readings are spread over eight files by address modulo 8
 * and, inside each file, over tables cha0 to cha7 by channel modulo 8, and the insert, query,
 * count and clear methods all follow that routing. The suffix Cache names the file that holds the
 * [log] table. Each method opens and disposes its own connection through the shared cn and cmd
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.Data;

namespace ObveZa.app
{
    class Cdata
    {
        #region//连接字符串
        /// <summary>
        /// Full connection string for the password-protected KCCommun.dat file.
        /// </summary>
        string Yginf;
        /// <summary>
        /// Only a path prefix: callers append a suffix (0 to 7, or Cache) and '.mdb', e.g.
        /// data\record3.mdb.
        /// </summary>
        string Ygdata;
        OleDbConnection cn;
        OleDbCommand cmd;
        #endregion

        #region//构造函数 加载连接字符串
        public Cdata()
        {
            Yginf = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + @"KCCommun.dat" + @";Jet OLEDB:Database Password=YOUR_DB_PASSWORD";
            Ygdata = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + @"data\record";
        }
        #endregion

        #region //获取数据表

        /// <summary>
        /// 通过添加sql 获取磁盘的数据源表
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable bddata(string sql)
        {
            // Runs the given SQL text against KCCommun.dat exactly as passed. Fill opens and
            // closes the connection and builds the table's columns from the result.
            DataTable dt = new DataTable("fill");
            using (cn = new OleDbConnection(Yginf))
            {
                cmd = new OleDbCommand(sql, cn);
                OleDbDataAdapter da = new OleDbDataAdapter(cmd);
                da.Fill(dt);
            }
            return dt;
        }
        #endregion

        #region//插入nv
        /// <summary>
        ///批量插入nv 
        /// </summary>
        /// <param name="intable"></param>
        public void addnv(List<Cinsert> intable)
        {
            // Only the last failure is kept. A row that throws stops the remaining rows for that
            // file, the other files are still written, and the last exception is rethrown at the
            // end, so earlier errors are lost.
            Exception err = null;
            for (int i = 0; i < 8; i++)
            {
                var r = (from rx in intable where rx.Addr % 8 == i select rx).ToArray();//分8张表插入数据，使每张表的数据不会太大
                if (r.Count() > 0)
                {
                    try
                    {
                        using (cn = new OleDbConnection(Ygdata + i.ToString() + ".mdb"))
                        {
                            cn.Open();
                            foreach (Cinsert cr in r)
                            {
                                // Example: Addr 13 and Channel 10 go to data\record5.mdb, table
                                // cha2.
                                string sqlStr = "insert into cha" + (cr.Channel % 8).ToString() + " (pv,addr,channel,MeterId,pvdate,uname) values(@pv,@addr,@channel,@MeterId,@pvDate,@uname)";

                                cmd = new OleDbCommand(sqlStr, cn);
                                cmd.Parameters.Add(new OleDbParameter("@pv", cr.Pv));
                                cmd.Parameters.Add(new OleDbParameter("@addr", cr.Addr));
                                cmd.Parameters.Add(new OleDbParameter("@channel", cr.Channel));
                                cmd.Parameters.Add(new OleDbParameter("@MeterId", cr.MeterID));
                                // The reading time is stored as text in 'yyyy-MM-dd HH:mm:ss'
                                // form, on a 24-hour clock.
                                cmd.Parameters.Add(new OleDbParameter("@pvDate", cr.PvDate.ToString("yyyy-MM-dd HH:mm:ss")));
                                cmd.Parameters.Add(new OleDbParameter("@uname", cr.Uname));
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        err = ex;//其余文件照常插入，完毕后再报给调用者
                    }
                }
            }
            if (err != null)
                throw err;
        }
        #endregion

        #region//查询数据
        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="date1">查询起始日期</param>
        /// <param name="date2">查询终止日期</param>
        /// <param name="addlist">查询清单</param>
        /// <param name="meterID">表计型号</param>
        /// <returns></returns>
        public DataTable searchdate(string date1, string date2, List<SelectMeter> addlist, int meterID)
        {
            // Results from every matching file and table are appended to one DataTable. The first
            // Fill creates the columns from that table's schema, so the cha tables are expected to
            // share one layout. Rows come grouped by file and then in addlist order, each group
            // ordered by id.
            DataTable dt2 = new DataTable();
            for (int i = 0; i < 8; i++)
            {
                var r = from rx in addlist where rx.Addr % 8 == i select rx;
                if (r.Any())
                {
                    #region//处理查询
                    using (cn = new OleDbConnection(Ygdata + i.ToString() + ".mdb"))
                    {
                        // Each file is opened once, and all of its address/channel pairs are
                        // queried over that one connection.
                        cn.Open();
                        foreach (var r1 in r)
                        {
                            // Both date bounds are passed as strings, and both ends of the range
                            // are inclusive.
                            string sqlstr = "select * from cha" + (r1.Channel % 8).ToString() +
                                " where channel=@channel " +
                                " and addr=@addr" +
                                " and pvdate>=@date1" +
                                " and pvdate<=@date2" +
                                " order by id ";
                            cmd = new OleDbCommand(sqlstr, cn);
                            cmd.Parameters.Add(new OleDbParameter("@channel", r1.Channel));
                            cmd.Parameters.Add(new OleDbParameter("@addr", r1.Addr));
                            cmd.Parameters.Add(new OleDbParameter("@date1", date1));
                            cmd.Parameters.Add(new OleDbParameter("@date2", date2));
                            OleDbDataAdapter da = new OleDbDataAdapter(cmd);
                            da.Fill(dt2);
                        }
                    }
                    #endregion
                }
            }
            return dt2;
        }

        /// <summary>
        /// Uses the same routing as searchdate, but returns each address/channel pair's readings as
        /// a list of CPv under a packed key. Pairs with no rows in the range get no entry.
        /// </summary>
        public Dictionary<int, List<CPv>> searchdate2(string date1, string date2, List<SelectMeter> addlist, int meterID)
        {
            Dictionary<int, List<CPv>> d = new Dictionary<int, List<CPv>>();
            List<CPv> Pvlist;
            int addr;
            string sqlstr;
            OleDbDataReader rd;
            for (int i = 0; i < 8; i++)
            {
                var r = from rx in addlist where rx.Addr % 8 == i select rx;
                if (r.Any())
                {
                    #region//处理查询
                    using (cn = new OleDbConnection(Ygdata + i.ToString() + ".mdb"))
                    {
                        cn.Open();
                        foreach (var r1 in r)
                        {
                            sqlstr = "select * from cha" + (r1.Channel % 8).ToString() +
                                " where channel=@channel " +
                                " and addr=@addr" +
                                " and pvdate>=@date1" +
                                " and pvdate<=@date2" +
                                " order by id ";
                            cmd = new OleDbCommand(sqlstr, cn);
                            cmd.Parameters.Add(new OleDbParameter("@channel", r1.Channel));
                            cmd.Parameters.Add(new OleDbParameter("@addr", r1.Addr));
                            cmd.Parameters.Add(new OleDbParameter("@date1", date1));
                            cmd.Parameters.Add(new OleDbParameter("@date2", date2));
                            rd = cmd.ExecuteReader();
                            if (rd.HasRows)
                            {
                                Pvlist = new List<CPv>();
                                // Packs the low byte of Addr above the low byte of Channel: Addr 3
                                // and Channel 5 give 0x0305 = 773. Addresses 256 apart, or a pair
                                // listed twice, produce the same key and make d.Add throw
                                // ArgumentException.
                                addr = ((r1.Addr << 8) & 0xff00) | (r1.Channel & 0x00ff);
                                d.Add(addr, Pvlist);
                                while (rd.Read())
                                {
                                    Pvlist.Add(new CPv()
                                    {
                                        Pvdate = Convert.ToDateTime(rd["pvDate"]),
                                        PvValue = Convert.ToSingle(rd["pv"]),
                                        Uname = rd["uname"].ToString()
                                    });
                                }
                            }
                            // Each reader is closed before the next command runs on the same
                            // connection.
                            rd.Close();
                        }
                    }
                    #endregion
                }
            }
            return d;
        }


        #endregion

        #region//查询记录条数
        /// <summary>
        /// 查询各记录的条数
        /// </summary>
        /// <param name="dbname"></param>
        /// <returns></returns>
        public List<int> recoders(string dbname)
        {
            List<int> Countli = new List<int>();
            // 'Cache' returns a single count of [log]. Any other name is taken as a record-file
            // suffix and returns eight counts, for cha0 to cha7 in order.
            if (dbname == "Cache")
            {
                using (cn = new OleDbConnection(Ygdata + "Cache" + ".mdb"))
                {
                    cn.Open();
                    cmd = new OleDbCommand("select count(id) from [log]", cn);
                    Countli.Add(int.Parse(cmd.ExecuteScalar().ToString()));
                }
                return Countli;
            }
            using (cn = new OleDbConnection(Ygdata + dbname + ".mdb"))
            {
                cn.Open();
                for (int i = 0; i < 8; i++)
                {
                    cmd = new OleDbCommand("select count(id) from cha" + i.ToString(), cn);
                    Countli.Add(int.Parse(cmd.ExecuteScalar().ToString()));
                }
            }
            return Countli;
        }
        #endregion

        #region//清空数据表
        public void cleartable(string dtname)
        {
            // dtname has the form 'file:table'. A file part of 8 empties [log] in recordCache.mdb
            // and ignores the rest. Otherwise '3:5' empties cha5 in data\record3.mdb: int.Parse
            // limits the table part to a number, and a missing ':table' part throws
            // IndexOutOfRangeException.
            string[] dt = dtname.Split(':');
            if (dt[0] == "8")
            {
                using (cn = new OleDbConnection(Ygdata + "Cache" + ".mdb"))
                {
                    cn.Open();
                    cmd = new OleDbCommand("delete * from [log]", cn);
                    cmd.ExecuteNonQuery();
                }
            }
            else
            {
                using (cn = new OleDbConnection(Ygdata + dt[0] + ".mdb"))
                {
                    cn.Open();
                    cmd = new OleDbCommand("delete * from  cha" + int.Parse(dt[1]).ToString(), cn);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region//插入日志
        /// <summary>
        /// 插入日志
        /// </summary>
        public void insertlog(List<CMess> lsrt)
        {
            try
            {
                // This full path opens the same file that Ygdata + 'Cache.mdb' gives elsewhere.
                // Every failure is swallowed, so logging never interrupts the caller and lost
                // entries go unreported.
                using (cn = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + @"data\recordCache.mdb"))
                {
                    cn.Open();
                    cmd = new OleDbCommand("insert  into [log] (Message) values(@Message)", cn);
                    // A single typed parameter is created once and reused for every message; only
                    // its Value changes between inserts.
                    OleDbParameter par1 = new OleDbParameter("@Message", OleDbType.VarChar, 100);
                    cmd.Parameters.Add(par1);
                    foreach (CMess lr in lsrt)
                    {
                        par1.Value = lr.messageTxt;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch { }
        }
        #endregion

        #region//日志查询
        /// <summary>
        /// 日志查询
        /// </summary>
        /// <param name="date1"></param>
        /// <param name="date2"></param>
        /// <returns></returns>
        public DataTable LogSearch(string date1, string date2)
        {
            DataTable dt2 = new DataTable();
            using (cn = new OleDbConnection(Ygdata + "Cache" + ".mdb"))
            {
                // Newest entries come first, and the Mdate bounds are inclusive and compared
                // against the string arguments.
                string sqlstr = "select * from [log]" +
                               " where Mdate>=@date1" +
                               " and Mdate<=@date2" +
                               " order by id desc";
                cmd = new OleDbCommand(sqlstr, cn);
                cmd.Parameters.Add(new OleDbParameter("@date1", date1));
                cmd.Parameters.Add(new OleDbParameter("@date2", date2));
                OleDbDataAdapter da = new OleDbDataAdapter(cmd);
                da.Fill(dt2);
            }
            return dt2;
        }
        #endregion

        #region//删除日志
        /// <summary>
        /// 删除日志
        /// </summary>
        /// <param name="date1"></param>
        /// <param name="date2"></param>
        public void LogDelete(string date1, string date2)
        {
            using (cn = new OleDbConnection(Ygdata + "Cache" + ".mdb"))
            {
                cn.Open();
                // Uses the same inclusive Mdate bounds as LogSearch, so deleting with the strings
                // just used for a search removes exactly the rows that search showed.
                string sqlstr = "delete * from [log]" +
                    " where Mdate>=@date1" +
                    " and Mdate<=@date2";
                cmd = new OleDbCommand(sqlstr, cn);
                cmd.Parameters.Add(new OleDbParameter("@date1", date1));
                cmd.Parameters.Add(new OleDbParameter("@date2", date2));
                cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region//查询是否删除记录
        /// <summary>
        /// 查询是否删除记录
        /// </summary>
        /// <param name="dbname"></param>
        /// <returns></returns>
        public List<int> Checkdb(string dbname)
        {
            List<int> Countli = new List<int>();
            if (dbname == "Cache")
            {
                using (cn = new OleDbConnection(Ygdata + "Cache" + ".mdb"))
                {
                    cn.Open();
                    cmd = new OleDbCommand("select count(id) from [log]", cn);
                    // Only tables with more than 200000 rows are reported. The log table gives
                    // code 91. A numbered file gives (file + 1) * 10 + table, so file '2' table 4
                    // gives 34; any dbname other than Cache must therefore parse as an integer.
                    if (int.Parse(cmd.ExecuteScalar().ToString()) > 200000)
                        Countli.Add(91);
                }
                return Countli;
            }
            using (cn = new OleDbConnection(Ygdata + dbname + ".mdb"))
            {
                cn.Open();
                for (int i = 0; i < 8; i++)
                {
                    cmd = new OleDbCommand("select count(id) from cha" + i.ToString(), cn);
                    if (int.Parse(cmd.ExecuteScalar().ToString()) > 200000)
                        Countli.Add((int.Parse(dbname) + 1) * 10 + i);
                }
            }
            return Countli;
        }
        #endregion

        #region//用户管理
        /// <summary>
        /// 用户检查
        /// </summary>
        /// <param name="username"></param>
        /// <param name="userpwd"></param>
        /// <returns></returns>
        public bool CheckUserPass(string username, string userpwd)
        {
            // The stored Upass is the MD5 of the password's bytes in the system default code page,
            // written as 32 uppercase hex digits with BitConverter's dashes removed. Login
            // succeeds only if one row has both that name and that hash.
            byte[] bytepwd = System.Text.Encoding.Default.GetBytes(userpwd);
            System.Security.Cryptography.MD5 md = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] md5ComputedPwd = md.ComputeHash(bytepwd);
            string md5password = BitConverter.ToString(md5ComputedPwd).Replace("-", "");
            using (cn = new OleDbConnection(Yginf))
            {
                cn.Open();
                cmd = new OleDbCommand("select id from userdb where Uname=@Uname and Upass=@Upass", cn);
                cmd.Parameters.Add(new OleDbParameter("@Uname", username));
                cmd.Parameters.Add(new OleDbParameter("@Upass", md5password));
                if (cmd.ExecuteScalar() != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 密码编辑
        /// </summary>
        /// <param name="username"></param>
        /// <param name="userpwd1"></param>
        /// <param name="userpwd2"></param>
        /// <returns></returns>
        public bool EditUserPass(string username, string userpwd1, string userpwd2)
        {
            // Both passwords are hashed the same way as in CheckUserPass. The old hash must match
            // the user's row before the new one is written; otherwise nothing changes and false is
            // returned.
            System.Security.Cryptography.MD5 md = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] pwd1 = System.Text.Encoding.Default.GetBytes(userpwd1);
            byte[] md5ComputedPwd = md.ComputeHash(pwd1);
            string md5pwd1 = BitConverter.ToString(md5ComputedPwd).Replace("-", "");

            pwd1 = System.Text.Encoding.Default.GetBytes(userpwd2);
            md5ComputedPwd = md.ComputeHash(pwd1);
            string md5pwd2 = BitConverter.ToString(md5ComputedPwd).Replace("-", "");
            using (cn = new OleDbConnection(Yginf))
            {
                cn.Open();
                cmd = new OleDbCommand("select id from userdb where Uname=@Uname and Upass=@Upass", cn);
                cmd.Parameters.Add(new OleDbParameter("@Uname", username));
                cmd.Parameters.Add(new OleDbParameter("@Upass", md5pwd1));
                if (cmd.ExecuteScalar() != null)
                {
                    // Upass is added before Uname to match the placeholder order, because OleDb
                    // binds parameters by position.
                    cmd = new OleDbCommand("update userdb set Upass=@Upass where Uname=@Uname", cn);
                    cmd.Parameters.Add(new OleDbParameter("@Upass", md5pwd2));
                    cmd.Parameters.Add(new OleDbParameter("@Uname", username));
                    cmd.ExecuteNonQuery();
                    return true;
                }
            }
            return false;
        }
        #endregion

    }

}
