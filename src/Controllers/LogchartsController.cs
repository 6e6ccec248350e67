/*
 * Serves chart data for one device's minute readings. The POST action passes the four request
 * fields to SelectLogCharts, which reads heart, breath and motion values from tb_minuteData. It
 * turns them into three series strings plus two y-axis maxima. Rows are kept only when they fall
 * inside both the caller's in/out range and a one-day window chosen from s_date. The GET, PUT and
 * DELETE actions return fixed values or do nothing, and none of them reads data.
 */
using melsafen.Manager;
using melsafen.Model;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace melsafen.Controllers
{
    /// <summary>
    /// 圖表相關的資料
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    [ApiController]
    public class LogchartsController : ControllerBase
    {
        // GET: api/Logcharts
        [HttpGet]
        public IEnumerable<string> Get()
        {
            return new string[] { "value1_charts", "value2_charts" };
        }

        // GET: api/Logcharts/5
        [HttpGet("{id}")]
        public string Get(int id)
        {
            return "value";
        }

        // POST: api/Logcharts
        [HttpPost]
        public List<Charts> Post([FromBody] In_charts InData)
        {
            // The four fields are passed on unchanged, with no format check here, so the date
            // strings reach the SQL parameters exactly as the client sent them.
            string deviceID, in_date, out_date, s_date;

            deviceID = InData.in_deviceID;
            in_date = InData.in_in_date;
            out_date = InData.in_out_date;
            s_date = InData.in_s_date;

            return SelectLogCharts(deviceID, in_date, out_date, s_date);
        }

        /// <summary>
        /// Returns a list with one Charts entry whenever the query runs without error. When no row
        /// matches, that entry's three series are empty strings and both maxima stay 0.
        /// </summary>
        private List<Charts> SelectLogCharts(string deviceID, string in_date, string out_date, string s_date)
        {
            // Running maxima start at 0 and only grow as rows are read.
            int heart_breath_Y = 0, motion_Y = 0;
            // Counts the rows read. Only its zero test matters: it lets each series start without
            // a leading comma.
            int checkFirst = 0;
            string motion = "";
            string breath = "";
            string minuteDateString = "";
            string yesterDayFirst = "";
            string todayDateFirst = "";
            List<Charts> listCharts = new List<Charts>();

            DateTime now = DateTime.Now;

            // When s_date is today's date, the window is the 24 hours ending now (at 09:30 it runs
            // from 09:30 yesterday to 09:30 today). Any other s_date gives that whole calendar
            // day, from 00:00:00 to 23:59:59. s_date must use the yyyy-MM-dd form to match today.
            if (s_date == now.ToString("yyyy-MM-dd"))
            {
                DateTime dtYestday = now.AddDays(-1);

                yesterDayFirst = dtYestday.ToString("yyyy-MM-dd HH:mm:ss");
                todayDateFirst = now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                yesterDayFirst = s_date + " 00:00:00";
                todayDateFirst = s_date + " 23:59:59";
            }

            StringBuilder sb = new StringBuilder();


            // The inner query applies the caller's in_date/out_date range and the outer one
            // applies the day window, so only readings inside both are returned. They are sorted
            // by time so each series comes out in order.
            sb.Append("SELECT tb_devicetime , tb_heart as 'Heart',tb_breath as 'Breath',tb_motion AS 'Motion' ");
            sb.Append("FROM (SELECT * FROM tb_minuteData ");
            sb.Append("WHERE tb_deviceID=@deviceID AND tb_devicetime >= @in_date AND tb_devicetime <= @out_date) AA  ");
            sb.Append("WHERE tb_devicetime >= @yesterDayFirst AND tb_devicetime <= @todayDateFirst  ");
            sb.Append("ORDER BY tb_devicetime; ");
            string strCmd = sb.ToString();

            // The device data is read with the connection string from FileManager.GetDatabaseInfo.
            string sqlInfo = FileManager.GetDatabaseInfo();
            using (MySqlConnection MySqlconn = new MySqlConnection(sqlInfo))
            {
                MySqlconn.Open();
                using (MySqlCommand MySqlcomm = new MySqlCommand(strCmd, MySqlconn))
                {
                    MySqlcomm.Parameters.AddWithValue("@deviceID", deviceID);
                    MySqlcomm.Parameters.AddWithValue("@in_date", in_date);
                    MySqlcomm.Parameters.AddWithValue("@out_date", out_date);
                    MySqlcomm.Parameters.AddWithValue("@yesterDayFirst", yesterDayFirst);
                    MySqlcomm.Parameters.AddWithValue("@todayDateFirst", todayDateFirst);
                    using (MySqlDataReader dr = MySqlcomm.ExecuteReader())
                    {
                        Charts ChartsModel = new Charts();
                        while (dr.Read())
                        {
                            DateTime dt = DateTime.Parse(dr["tb_devicetime"].ToString());

                            // Takes seconds since 1970-01-01 of the stored clock time as it is,
                            // with no time-zone shift. Appending "000" turns seconds into
                            // milliseconds: 1970-01-02 00:00:00 gives 86400, then "86400000".
                            double second = dt.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                            long timeStamp = Convert.ToInt32(second);
                            string milSecond = timeStamp.ToString() + "000";


                            // Each series is a comma-joined list of [time,value] pairs without
                            // outer brackets, so two rows give "[86400000,72],[86460000,70]". The
                            // first row starts the string and each later row appends ",[...]".
                            if (checkFirst == 0)
                            {
                                minuteDateString = "[" + milSecond + "," + dr["Heart"].ToString() + "]";
                                breath = "[" + milSecond + "," + dr["Breath"].ToString() + "]";
                                motion = "[" + milSecond + "," + dr["Motion"].ToString() + "]";
                                // heart_breath_Y tracks the largest heart or breath value seen so
                                // far, and motion_Y the largest motion value. Values are read as
                                // text and converted, so text that is not an integer makes
                                // Convert.ToInt32 throw.
                                int[] A = { heart_breath_Y, Convert.ToInt32(dr["Heart"].ToString()), Convert.ToInt32(dr["Breath"].ToString()) };
                                int[] B = { motion_Y, Convert.ToInt32(dr["Motion"].ToString()) };
                                heart_breath_Y = A.Max();
                                motion_Y = B.Max();
                            }
                            else
                            {
                                minuteDateString = minuteDateString + ",[" + milSecond + "," + dr["Heart"].ToString() + "]";
                                breath = breath + ",[" + milSecond + "," + dr["Breath"].ToString() + "]";
                                motion = motion + ",[" + milSecond + "," + dr["Motion"].ToString() + "]";
                                int[] A = { heart_breath_Y, Convert.ToInt32(dr["Heart"].ToString()), Convert.ToInt32(dr["Breath"].ToString()) };
                                int[] B = { motion_Y, Convert.ToInt32(dr["Motion"].ToString()) };
                                heart_breath_Y = A.Max();
                                motion_Y = B.Max();
                            }
                            checkFirst++;
                        }
                        // The single model is filled after the loop, so it holds the complete
                        // series and the final maxima.
                        ChartsModel.chart_Heart = minuteDateString;
                        ChartsModel.chart_Breath = breath;
                        ChartsModel.chart_Motion = motion;
                        ChartsModel.chart_heart_breathMax_Y = heart_breath_Y;
                        ChartsModel.chart_motionMax_Y = motion_Y;
                        listCharts.Add(ChartsModel);

                    }
                }
            }
            return listCharts;
        }

        // PUT: api/Logcharts/5
        [HttpPut("{id}")]
        public void Put(int id, [FromBody] string value)
        {
        }

        // DELETE: api/Logcharts/5
        [HttpDelete("{id}")]
        public void Delete(int id)
        {
        }
    }
}
