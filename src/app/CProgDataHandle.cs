/*
 * Stores and loads meter parameter sets in the Jet database data\recordProgram.mdb. ProgList holds
 * one header row per set (meter type, save time, remarks, used flag), and ProgTxt holds that set's
 * entries keyed by pid. Each method opens its own connection in a using block and keeps it in the
 * shared cn and cmd fields, so one instance should not run two calls at once. OleDb binds
 * parameters by position, not by name, so every command adds them in the order their placeholders
 * appear in the SQL. Errors are rethrown unchanged to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Data;


namespace ObveZa.app
{
    class CProgDataHandle
    {
        #region
        /// <summary>
        /// The 'data\record' prefix joined to 'Program.mdb' gives data\recordProgram.mdb, the same
        /// prefix convention Cdata uses for its record files.
        /// </summary>
        string cnstr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + @"data\record" + "Program.mdb";
        OleDbCommand cmd;
        OleDbConnection cn;
        #endregion


        /// <summary>
        /// 设置所有参数表used=0,将当前选择的参数表used,=1
        /// </summary>
        public void SelectParamTable(int pid)
        {
            using (cn = new OleDbConnection(cnstr))
            {
                cn.Open();
                try
                {
                    // Marking the chosen row first and then clearing every other row leaves
                    // exactly one set with used=1 when pid exists; if it does not exist, every row
                    // ends at 0.
                    cmd = new OleDbCommand("update  ProgList set used=1 where id=@id", cn);
                    cmd.Parameters.AddWithValue("@id", pid);
                    cmd.ExecuteNonQuery();

                    cmd = new OleDbCommand("update ProgList set used=0 where id<>@id", cn);
                    cmd.Parameters.AddWithValue("@id", pid);
                    cmd.ExecuteNonQuery();

                }
                catch { throw; }
            }
        }

        /// <summary>
        /// 填充参数列表
        /// </summary>
        public void bdparamList(DataTable dt, int meterid)
        {
            // Clearing the rows keeps the grid's columns. Fill then appends the ProgList rows for
            // this meter type in id order, and opens and closes the connection itself because it
            // is not opened here.
            dt.Rows.Clear();
            using (cn = new OleDbConnection(cnstr))
            {
                cmd = new OleDbCommand("select * from ProgList where metertype=@metertype order by id", cn);
                cmd.Parameters.AddWithValue("@metertype", meterid);
                OleDbDataAdapter da = new OleDbDataAdapter(cmd);
                da.Fill(dt);
            }

        }

        /// <summary>
        /// 显示数据列表
        /// </summary>
        public void showData(DataTable dt, int parentID, int meterid)
        {
            dt.Rows.Clear();
            using (cn = new OleDbConnection(cnstr))
            {
                cn.Open();
                try
                {
                    // Entries are read in id order, and their position alone decides which grid
                    // column each one fills.
                    cmd = new OleDbCommand("select * from ProgTxt where pid=@pid order by id", cn);
                    cmd.Parameters.AddWithValue("@pid", parentID);
                    OleDbDataReader rd = cmd.ExecuteReader();

                    #region


                    // Each group of three consecutive entries becomes one grid row, filled as C,
                    // then T, then R. Exactly 32 rows are built, so a set needs at least 96
                    // entries: fewer raises the 'Unrecognized project' error, and entries past the
                    // 96th are never read.
                    for (int i = 0; i < 32; i++)
                    {
                        if (!rd.Read())
                        {
                            throw (new Exception("Unrecognized project,please delete  this project."));
                        }
                        DataRow dr = dt.NewRow();
                        dr["paramC"] = rd["Cname"];
                        dr["paramCcmd"] = rd["Ccmd"];
                        // Only the C value is stored in tenths, so a stored 235 shows as 23.5; the
                        // T and R values are copied as read.
                        dr["paramCV"] = Convert.ToInt32(rd["Cvalue"]) / 10.0;
                        if (!rd.Read())
                        {
                            throw (new Exception("Unrecognized project,please delete  this project."));
                        }
                        dr["paramT"] = rd["Cname"];
                        dr["paramTcmd"] = rd["Ccmd"];
                        dr["paramTV"] = rd["Cvalue"];

                        if (!rd.Read())
                        {
                            throw (new Exception("Unrecognized project,please delete  this project."));
                        }
                        dr["paramR"] = rd["Cname"];
                        dr["paramRcmd"] = rd["Ccmd"];
                        dr["paramRV"] = rd["Cvalue"];
                        dt.Rows.Add(dr);
                    }
                }
                catch { throw; }
                #endregion
            }
        }

        /// <summary>
        /// 保存参数
        /// </summary>
        public void Savedata(List<ProgTxt> bodys, string marks, int meterid)
        {
            int did;
            using (cn = new OleDbConnection(cnstr))
            {
                cn.Open();
                try
                {

                    // The header row gets the meter type, the current time as text and the
                    // remarks; its id is an autonumber read back below.
                    cmd = new OleDbCommand("insert into ProgList(metertype,prodate,remarks)values(@metertype,@prodate,@remarks)", cn);
                    cmd.Parameters.AddWithValue("@metertype", meterid);
                    cmd.Parameters.AddWithValue("@prodate", DateTime.Now.ToString());

                    cmd.Parameters.AddWithValue("@remarks", marks);
                    cmd.ExecuteNonQuery();

                    // @@IDENTITY returns the last autonumber created on this connection, so it
                    // must run on the same open cn right after the header insert to get the new
                    // set's id.
                    cmd = new OleDbCommand("SELECT @@IDENTITY", cn);
                    did = Convert.ToInt32(cmd.ExecuteScalar());

                    // One command is prepared and reused for every entry. @Pid is fixed and added
                    // first, then three unnamed parameters in Cname, Ccmd, Cvalue order to match
                    // the VALUES list by position; each loop pass only swaps their values. An
                    // empty list leaves a header with no entries.
                    cmd = new OleDbCommand("insert into ProgTxt(Pid,Cname,Ccmd,Cvalue)values(@Pid,@Cname,@Ccmd,@Cvalue)", cn);
                    cmd.Parameters.AddWithValue("@Pid", did);

                    OleDbParameter par1 = new OleDbParameter();
                    OleDbParameter par2 = new OleDbParameter();
                    OleDbParameter par3 = new OleDbParameter();

                    cmd.Parameters.Add(par1);
                    cmd.Parameters.Add(par2);
                    cmd.Parameters.Add(par3);
                    foreach (ProgTxt bd in bodys)
                    {
                        par1.Value = bd.Cname;
                        par2.Value = bd.Ccmd;
                        par3.Value = bd.Cvalue;
                        cmd.ExecuteNonQuery();
                    }

                }
                catch { throw; }
            }
        }

        /// <summary>
        /// 保存参数
        /// </summary>
        public void Editdata(List<ProgTxt> bodys, string marks, int meterid, int parentID)
        {
            using (cn = new OleDbConnection(cnstr))
            {
                cn.Open();
                try
                {

                    // Parameters are added in placeholder order (metertype, prodate, remarks, id)
                    // because OleDb matches them by position; prodate is reset to the current
                    // time.
                    cmd = new OleDbCommand("update  ProgList set metertype=@metertype,prodate=@prodate,remarks=@remarks where id=@id", cn);
                    cmd.Parameters.AddWithValue("@metertype", meterid);
                    cmd.Parameters.AddWithValue("@prodate", DateTime.Now.ToString());

                    cmd.Parameters.AddWithValue("@remarks", marks);
                    cmd.Parameters.AddWithValue("@id", parentID);
                    cmd.ExecuteNonQuery();


                    // The old entries are deleted and the whole list is inserted again under the
                    // same pid, so the stored entries end up exactly as in bodys, but with new
                    // ids.
                    cmd = new OleDbCommand("delete * from ProgTxt where pid=@id", cn);
                    cmd.Parameters.AddWithValue("@id", parentID);
                    cmd.ExecuteNonQuery();


                    cmd = new OleDbCommand("insert into ProgTxt(Pid,Cname,Ccmd,Cvalue)values(@Pid,@Cname,@Ccmd,@Cvalue)", cn);
                    cmd.Parameters.AddWithValue("@Pid", parentID);

                    OleDbParameter par1 = new OleDbParameter();
                    OleDbParameter par2 = new OleDbParameter();
                    OleDbParameter par3 = new OleDbParameter();

                    cmd.Parameters.Add(par1);
                    cmd.Parameters.Add(par2);
                    cmd.Parameters.Add(par3);
                    foreach (ProgTxt bd in bodys)
                    {
                        par1.Value = bd.Cname;
                        par2.Value = bd.Ccmd;
                        par3.Value = bd.Cvalue;
                        cmd.ExecuteNonQuery();
                    }

                }
                catch { throw; }
            }
        }

        /// <summary>
        /// 删除一组参数
        /// </summary>
        public void delData(int parentID)
        {
            using (cn = new OleDbConnection(cnstr))
            {
                cn.Open();
                try
                {
                    // The header goes first and its ProgTxt entries follow, both matched by the
                    // same parentID.
                    cmd = new OleDbCommand("delete * from  ProgList where id=@id", cn);
                    cmd.Parameters.AddWithValue("@id", parentID);

                    cmd.ExecuteNonQuery();

                    cmd = new OleDbCommand("delete * from ProgTxt  where pid=@pid", cn);
                    cmd.Parameters.AddWithValue("@pid", parentID);

                    cmd.ExecuteNonQuery();
                }
                catch { throw; }
            }

        }

        /// <summary>
        /// 应用参数记录，设置used=1
        /// </summary>
        public void applayData(int parentID)
        {
            using (cn = new OleDbConnection(cnstr))
            {
                cn.Open();
                try
                {
                    // Clearing used on every row and then setting it on parentID leaves at most
                    // one set in use. The result is the same as SelectParamTable, with the two
                    // steps in the other order.
                    cmd = new OleDbCommand("update ProgList set used=0 ", cn);
                    cmd.Parameters.AddWithValue("@id", parentID);

                    cmd.ExecuteNonQuery();
                    cmd = new OleDbCommand("update ProgList set used=1 where  id=@id ", cn);
                    cmd.Parameters.AddWithValue("@id", parentID);

                    cmd.ExecuteNonQuery();
                }
                catch { throw; }
            }
        }
    }
}
