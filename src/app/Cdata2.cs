/*
 * Reads meter readings and log rows from Access files through Jet OLE DB. Readings are split over
 * eight files chosen by address modulo 8, each with tables chosen by channel modulo 8. The two
 * search methods therefore group the requested meters by file and open each file once. cn and cmd
 * are reassigned on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Data;

namespace ObveZa.app
{
    class Cdata2
    {
        OleDbConnection cn;
        OleDbCommand cmd;

        string Ygdata;
        /// <summary>
        /// Ygdata is a relative folder and file prefix; a shard digit plus ".mdb", or "Cache.mdb",
        /// is appended to it.
        /// </summary>
        public Cdata2()
        {
            Ygdata = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}record", @"bakout\");
        }

        /// <summary>
        /// Runs any SQL against a separate file; Fill opens and closes the connection itself.
        /// </summary>
        public DataTable bddata(string sql)
        {
            DataTable dt = new DataTable("fill");
            using (cn =
                    new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=KCCommun.dat;Jet OLEDB:Database Password=YOUR_DB_PASSWORD"))
            {
                cmd = new OleDbCommand(sql, cn);
                var da = new OleDbDataAdapter(cmd);
                da.Fill(dt);
            }
            return dt;
        }

        public DataTable searchdate(string date1,string date2, List<SelectMeter> addlist, int meterID)
        {
            DataTable dt;
            OleDbDataAdapter da;
            dt = new DataTable();
            // Each i is one shard file, so a meter with Addr 11 is read from the file ending in
            // 3.mdb. A file with no matching meter is never opened, and a negative Addr matches no
            // i.
            for (int i = 0; i < 8; i++)
            {
                var fd = addlist.Where(b => b.Addr % 8 == i);
                if (fd.Any())
                {
                    using (cn =
                        new OleDbConnection(Ygdata + i.ToString()+".mdb"))
                    {
                        cn.Open();
                        foreach (var adr in fd)
                        {
                            // OLE DB binds parameters by position, so they are added in the order
                            // their placeholders appear.
                            string sql = "select * from cha" + (adr.Channel % 8) .ToString()+ " where channel=@channel and addr=@addr and pvdate>=@date1 and pvdate<=@date2  order by id ";
                            cmd = new OleDbCommand(sql, cn);
                            cmd.Parameters.Add(new OleDbParameter("@channel", adr.Channel));
                            cmd.Parameters.Add(new OleDbParameter("@addr", adr.Addr));
                            cmd.Parameters.Add(new OleDbParameter("@date1", date1));
                            cmd.Parameters.Add(new OleDbParameter("@date2", date2));
                            da = new OleDbDataAdapter(cmd);
                            // All meters' rows land in one table, ordered by id only within each
                            // meter's block.
                            da.Fill(dt);
                        }
                    }
                }
            }
            return dt;
        }
        public Dictionary<int, List<CPv>> searchdate2(string date1, string date2, List<SelectMeter> addlist, int meterID)
        {
            Dictionary<int, List<CPv>> d = new Dictionary<int, List<CPv>>();
            string sql;
            for (int i = 0; i < 8; i++)
            {
                var fd = addlist.Where(b => b.Addr % 8 == i);
                if (fd.Any())
                {
                    using (cn =
                        new OleDbConnection(Ygdata + i.ToString() + ".mdb"))
                    {
                        cn.Open();
                        foreach (var adr in fd)
                        {
                            sql = "select * from cha" + (adr.Channel % 8).ToString() + " where channel=@channel  and addr=@addr and pvdate>=@date1 and pvdate<=@date2 order by id ";
                            cmd = new OleDbCommand(sql, cn);
                            cmd.Parameters.Add(new OleDbParameter("@channel", adr.Channel));
                            cmd.Parameters.Add(new OleDbParameter("@addr", adr.Addr));
                            cmd.Parameters.Add(new OleDbParameter("@date1", date1));
                            cmd.Parameters.Add(new OleDbParameter("@date2", date2));
                            var dr = cmd.ExecuteReader();
                            // A meter with no rows in range gets no entry, so callers must handle
                            // a missing key.
                            if (dr.HasRows)
                            {
                                List<CPv> ListPv = new List<CPv>();
                                // Addr's low byte goes in bits 8–15 and Channel's in bits 0–7, so
                                // Addr 3 and Channel 5 give 768 | 5 = 773. A repeated key makes
                                // Add throw.
                                int key = adr.Addr << 8 & 0xff00 | adr.Channel & 0xff;
                                d.Add(key, ListPv);
                                while (dr.Read())
                                {
                                    ListPv.Add(new CPv() { Pvdate = Convert.ToDateTime(dr["pvDate"]), PvValue = Convert.ToSingle(dr["pv"]) });
                                }
                            }
                            dr.Close();
                        }
                    }
                }
            }
            return d;
        }
        public DataTable LogSearch(string date1, string date2)
        {
            OleDbDataAdapter da;
            DataTable dt = new DataTable();
            using (cn =
                new OleDbConnection(Ygdata + "Cache.mdb"))
            {
                // Returns rows whose Mdate is in the inclusive range, highest id first.
                cmd = new OleDbCommand("select * from [log] where Mdate>=@date1 and Mdate<=@date2 order by id desc", cn);
                cmd.Parameters.Add(new OleDbParameter("@date1", date1));
                cmd.Parameters.Add(new OleDbParameter("@date2", date2));
                da = new OleDbDataAdapter(cmd);
                da.Fill(dt);
            }
            return dt;
        }
    }
}
