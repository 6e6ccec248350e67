/*
 * Returns heart, breath and motion readings for one device as chart strings built from
 * tb_minuteData. POST takes a device id, two date bounds and a selected day, and picks a time
 * window: the last 24 hours when the day is today, otherwise that whole day. Only rows inside both
 * the request bounds and that window are read, in time order. Each series becomes comma-joined
 * [epochMilliseconds,value] pairs, and one Charts item holding the three series is returned in a
 * list.
 */
using System;
using System.Collections.Generic;
using melsafen.Manager;
using melsafen.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;

namespace melsafen.Controllers
{
    /// <summary>
    /// With [ApiController], an empty or unbindable body is answered with 400 before Post runs.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    [ApiController]
    public class Logcharts1Controller : ControllerBase
    {
        // GET: api/Logcharts1
        [HttpGet]
        public IEnumerable<string> Get()
        {
            return new string[] { "value1_charts1", "value2_charts1" };
        }

        // GET: api/Logcharts1/5
        [HttpGet("{id}")]
        public string Get(int id)
        {
            return "value";
        }

        // POST: api/Logcharts1
        [HttpPost]
        public List<Charts> Post([FromBody] In_charts InData)
        {
            // in_in_date becomes the lower bound @in_date and in_out_date the upper bound
            // @out_date; in_s_date picks the window.
            string deviceID = InData.in_deviceID;
            string date = InData.in_in_date;
            string yesterday = InData.in_out_date;
            string s_date = InData.in_s_date;

            return SelectLogCharts1(deviceID, date, yesterday, s_date);
        }

        /// <summary>
        /// The inner and outer WHERE clauses both apply, so only the overlap of [in_date, out_date]
        /// and the computed window is returned.
        /// </summary>
        private List<Charts> SelectLogCharts1(string deviceID, string in_date, string out_date, string s_date)
        {
            int i = 0;
            String heartCharts = "";
            String breathCharts = "";
            String motionCharts = "";
            string _s_date = "";
            string _e_date = "";

            List<Charts> chartsList = new List<Charts>();

            /* Format in params
             * in_deviceID (string)
             * in_in_date (string)
             * in_out_date (string)
             * in_s_date (string)
             */

            DateTime now_time = DateTime.Now;
            //If date is today
            if (s_date == now_time.ToString("yyyy-MM-dd"))
            {
                // When s_date equals the server's local date in exact yyyy-MM-dd form, the window
                // is a rolling 24 hours: at 14:30 it runs from 14:30 the day before to 14:30 now.
                DateTime yesterday = now_time.AddDays(-1);
                _s_date = yesterday.ToString("yyyy-MM-dd HH:mm:ss");
                _e_date = now_time.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                // Any other s_date is treated as a whole day from 00:00:00 to 23:59:59, joined as
                // text.
                _s_date = s_date + " 00:00:00";
                _e_date = s_date + " 23:59:59";
            }

            // Ascending order keeps the points in time order, and the aliases are the column names
            // the loop reads.
            String cQuery = "SELECT tb_devicetime , tb_heart as 'Heart',tb_breath as 'Breath',tb_motion AS 'Motion' ";
            cQuery += "FROM (SELECT * FROM tb_minuteData ";
            cQuery += "WHERE tb_deviceID=@deviceID AND tb_devicetime >= @in_date AND tb_devicetime <= @out_date) AA  ";
            cQuery += "WHERE tb_devicetime >= @s_date AND tb_devicetime <= @e_date  ";
            cQuery += "ORDER BY tb_devicetime; ";

            string memberDBInfo = FileManager.GetDatabaseInfo();

            using (MySqlConnection conn = new MySqlConnection(memberDBInfo))
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(cQuery, conn))
                {
                    // Null request values are bound as "", which matches no device id and gives no
                    // rows.
                    cmd.Parameters.AddWithValue("@deviceID", deviceID ?? "");
                    cmd.Parameters.AddWithValue("@in_date", in_date ?? "");
                    cmd.Parameters.AddWithValue("@out_date", out_date ?? "");
                    cmd.Parameters.AddWithValue("@s_date", _s_date);
                    cmd.Parameters.AddWithValue("@e_date", _e_date);
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        // Created once before the loop and added once after it, so a query with no
                        // rows still returns one item with three empty strings.
                        Charts chartItem = new Charts();
                        while (reader.Read())
                        {
                            DateTime chartTime = DateTime.Parse(reader["tb_devicetime"].ToString());

                            // Seconds since 1970-01-01 are computed from the stored time with no
                            // time-zone conversion, and "000" is appended to get milliseconds:
                            // 1970-01-02 00:00:00 gives 86400 and then "86400000".
                            String tmpTime = Convert.ToInt32(chartTime.Subtract(new DateTime(1970, 1, 1)).TotalSeconds).ToString() + "000";

                            // The first point gets no leading comma, so two rows give
                            // "[t1,72],[t2,75]"; no outer brackets are added.
                            if (i == 0)
                            {
                                heartCharts = "[" + tmpTime + "," + reader["Heart"].ToString() + "]";
                                breathCharts = "[" + tmpTime + "," + reader["Breath"].ToString() + "]";
                                motionCharts = "[" + tmpTime + "," + reader["Motion"].ToString() + "]";
                            }
                            else
                            {
                                heartCharts = heartCharts + ",[" + tmpTime + "," + reader["Heart"].ToString() + "]";
                                breathCharts = breathCharts + ",[" + tmpTime + "," + reader["Breath"].ToString() + "]";
                                motionCharts = motionCharts + ",[" + tmpTime + "," + reader["Motion"].ToString() + "]";
                            }
                            ++i;
                        }
                        // The three series are assigned once, after every row has been read.
                        chartItem.chart_Heart = heartCharts;
                        chartItem.chart_Breath = breathCharts;
                        chartItem.chart_Motion = motionCharts;
                        chartsList.Add(chartItem);
                    }
                }
            }

            return chartsList;
        }

        // PUT: api/Logcharts1/5
        [HttpPut("{id}")]
        public void Put(int id, [FromBody] string value)
        {
        }

        // DELETE: api/Logcharts1/5
        [HttpDelete("{id}")]
        public void Delete(int id)
        {
        }
    }
}
