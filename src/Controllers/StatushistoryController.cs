/*
 * Exposes a history lookup: POST takes room and user identifiers from the body and returns the
 * matching v_userhistory rows, newest first, as HistoryPost objects. The two GET actions return
 * fixed strings.
 */
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Text;
using melsafen.Manager;
using System;
using melsafen.Model;

namespace melsafen.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    [ApiController]
    public class StatushistoryController : ControllerBase
    {
        // GET: api/<controller>
        [HttpGet]
        public IEnumerable<string> Get()
        {

            return new string[] { "value_statushistory", "value_statushistory" };
        }

        // GET api/<controller>/5
        [HttpGet("{id}")]
        public string Get(int id)
        {
            return "value";
        }

        // POST api/<controller>
        [HttpPost]
        public List<HistoryPost> Post([FromBody]History history)
        {
            // The body's s_roomID is matched against room_id and s_userID against tb_no.
            string deviceID = history.s_roomID;
            string s_user = history.s_userID;
            return SelectUseHistory(deviceID, s_user);
        }

        private List<HistoryPost> SelectUseHistory(string roomid, string userno)
        {
            List<HistoryPost> lstHistorys = new List<HistoryPost>();
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT * FROM v_userhistory ");
            sb.Append("WHERE room_id = @roomid AND tb_no=@userno ");
            sb.Append("ORDER BY tb_devicetime desc; ");

            string strSQL = sb.ToString();

            // Uses the parameterless connection lookup, with no per-request database id.
            string StrConn = FileManager.GetDatabaseInfo();
            using (MySqlConnection conn = new MySqlConnection( StrConn))
            {
                conn.Open();


                using (MySqlCommand cmd = new MySqlCommand(strSQL, conn))
                {
                    cmd.Parameters.AddWithValue("@roomid", roomid);
                    cmd.Parameters.AddWithValue("@userno", userno);
                    using (MySqlDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            HistoryPost his = new HistoryPost();
                            // Only the date part of tb_devicetime is kept, as yyyy-MM-dd.
                            his.InDate = DateTime.Parse(r["tb_devicetime"].ToString()).ToString("yyyy-MM-dd");
                            his.roomID = r["room_id"].ToString();
                            // int.Parse throws on an empty or non-numeric value and nothing here
                            // catches it, so one such row ends the whole request with an
                            // exception.
                            his.HeartMin = int.Parse(r["heart_min"].ToString());
                            his.HeartMax = int.Parse(r["heart_max"].ToString());
                            his.BreathMin = int.Parse(r["breth_min"].ToString());
                            his.BreathMax = int.Parse(r["breth_max"].ToString());
                            his.Leave = r["time_leave"].ToString();
                            his.SleepStart = r["sleep_start"].ToString();
                            his.SleepEnd = r["sleep_end"].ToString();
                            his.Other1 = r["other_1"].ToString();
                            his.Other2 = r["other_2"].ToString();
                            his.Other3 = r["other_3"].ToString();
                            lstHistorys.Add(his);
                        }
                    }
                }
            }
            // An empty list is returned when no row matches.
            return lstHistorys;
        }

        // PUT api/<controller>/5
        [HttpPut("{id}")]
        public void Put(int id, [FromBody]string value)
        {
        }

        // DELETE api/<controller>/5
        [HttpDelete("{id}")]
        public void Delete(int id)
        {
        }
    }
}
