/*
 * Serves a POST endpoint that builds a seven-day sleep-stage summary for one user. SelectData
 * reads the user's device usage periods and uses them to pull daily report rows. It cleans those
 * rows and takes the sleep interval from the report for the selected day, or the latest earlier
 * one. For each of seven windows ending on that day it reads per-minute samples and walks them
 * through a Wake/REM/Light/Deep state machine kept in instance fields, one minute per check call.
 * Failures land in errorMessage, which Post reads after SelectData returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using melsafen.Manager;
using melsafen.Model;

namespace melsafen.Controllers
{
    /// <summary>
    /// Hidden from API description and routed at api/SleepAnalysis through the [controller] token.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    [ApiController]
    public class SleepAnalysisController : ControllerBase
    {

        /// <summary>
        /// Minute counts per sleep stage for the window being analysed. SelectData resets them and
        /// each *_chk call adds exactly one, so Wake+REM+Light+Deep ends equal to int_all.
        /// </summary>
        int int_all,int_Wake, int_REM, int_Light, int_Deep;
        /// <summary>
        /// Length in hours of the sleep window, used to scale a window's minute count up to 24
        /// hours.
        /// </summary>
        double time_range;
        /// <summary>
        /// Rounded-up averages of the window's motion, heart and breath samples; the state checks
        /// compare each minute against them.
        /// </summary>
        int average_motion,average_heart, average_breath;
        /// <summary>
        /// Per-minute samples for the current window, in the order the query returned them; the
        /// checks read index row_no+j and row_no+j-1.
        /// </summary>
        int[] now_motion;
        int[] now_heart;
        int[] now_breath;
        string[] now_dtime;
        /// <summary>
        /// Current stage name; the switch in SelectData dispatches on it and the checks overwrite
        /// it when a transition fires.
        /// </summary>
        string str_status;
        /// <summary>
        /// Holds the last exception message; Post treats an empty string as success, so any message
        /// here marks the response as failed.
        /// </summary>
        string errorMessage = "";

        /// <summary>
        /// Seven-day average percentages set near the end of SelectData: str_* keep two decimals,
        /// txt_* are one tenth of that with the decimal point removed.
        /// </summary>
        public string str_wake_per, str_rem_per, str_light_per, str_deep_per, txt_wake_per, txt_rem_per, txt_light_per, txt_deep_per;


        /// <summary>
        /// SelectData must run before the envelope is built, because success is read from
        /// errorMessage, which SelectData sets on failure; dicResult can then be empty or null.
        /// </summary>
        [HttpPost]
        public IActionResult Post([FromBody] SleepAnalysis all)
        {

            List<SleepAnalysisData> dicResult = SelectData(all.tb_id, all.daltalor_userID, all.selectTime);
            APIResult result = new APIResult()
            {
                success = errorMessage.Length == 0,
                errorMessage = errorMessage,
                result = new { dicResult }
            };
            return Ok(new { result });
        }

        /// <summary>
        /// Carries one stage's comma-separated daily percentages, with null for days whose value
        /// was zero.
        /// </summary>
        public class SleepAnalysisData2
        {
            public string value { get; set; }
        }

        /// <summary>
        /// Three phases share one connection string: usage periods decide which devices and days to
        /// query, the daily report supplies the sleep interval, and seven per-day windows of minute
        /// data produce the stage percentages. Returns an empty list when no usage period was
        /// found, null when a later step throws, and otherwise a single-element list.
        /// </summary>
        private List<SleepAnalysisData> SelectData(string tb_id, string ipuser_id, string selectTime)
        {
            string StrConn = FileManager.GetDatabaseInfoID(tb_id);

            string str_deviceid = "";
            List<MySqlParameter> deviceParams = new List<MySqlParameter>();
            DataTable dt = new DataTable();
            // Closed usage periods (status N with an out_date) plus open ones (status Y), ordered
            // by tb_no; dt is kept and scanned again later to map each day's window to a device.
            string strSQL = "SELECT tb_ipuserid, tb_deviceid, in_date, out_date FROM tb_usagelist WHERE (tb_ipuserid = @ipuser_id AND out_date IS NOT NULL AND tb_status = 'N') OR (tb_ipuserid = @ipuser_id AND tb_status = 'Y') ORDER BY tb_no";
            try
            {
                using (MySqlConnection conn = new MySqlConnection(StrConn))
                {
                    conn.Open();

                    using (MySqlCommand cmd = new MySqlCommand(strSQL, conn))
                    using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                    {
                        cmd.Parameters.AddWithValue("@ipuser_id", ipuser_id);
                        da.Fill(dt);

                        for (int i = 0; i < dt.Rows.Count; i++)
                        {

                            DateTime intime, outtime;
                            // An empty out_date means the period is still open, so it runs up to
                            // the current time.
                            if (dt.Rows[i]["out_date"].ToString().Length == 0)
                            {
                                intime = DateTime.Parse(dt.Rows[i]["in_date"].ToString());
                                outtime = DateTime.Now;
                            }
                            else
                            {
                                intime = DateTime.Parse(dt.Rows[i]["in_date"].ToString());
                                outtime = DateTime.Parse(dt.Rows[i]["out_date"].ToString());
                            }

                            // Builds one OR-joined clause per usage row, with parameter names
                            // suffixed by the row index so they stay unique: two rows give '
                            // (...@deviceid0...@outdate0) OR (...@deviceid1...@outdate1) OR'. Only
                            // the day part of each period is compared against datelist.
                            str_deviceid = str_deviceid + " (tb_deviceid = @deviceid" + i + " AND date(datelist) >=@indate" + i + " AND date(datelist)<=@outdate" + i + ") OR";
                            deviceParams.Add(new MySqlParameter("@deviceid" + i, dt.Rows[i]["tb_deviceid"].ToString()));
                            deviceParams.Add(new MySqlParameter("@indate" + i, intime.ToString("yyyy-MM-dd")));
                            deviceParams.Add(new MySqlParameter("@outdate" + i, outtime.ToString("yyyy-MM-dd")));


                        }                        

                    }
                    // Drops the final OR and leaves a trailing space; Math.Max keeps an empty
                    // string empty when the user had no usage rows.
                    str_deviceid = str_deviceid.Substring(0, Math.Max(str_deviceid.Length - 2, 0));

                    

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            // No usage rows, or a failure in the query above, leaves no clause to query with, so
            // an empty list is returned; errorMessage tells the two cases apart.
            if (str_deviceid.Length == 0)
            {
                return new List<SleepAnalysisData>();
            }

            try
            {


                //選取某裝置ID及日報表資料
                DataTable dt1 = new DataTable();
                // The select order matters: the copy loop below fills new rows by position 0 to 11
                // in exactly this order (date, pst_name, heart range, breath range, time_leave,
                // sleep interval, other_1 to other_3, count, device, pst_id). Rows with a null
                // tb_ipuserid are accepted alongside the user's own.
                string strSQL1 = @"SELECT datelist AS 日期, pst_name AS 床號, 
                            CONCAT(heart_min,'~',heart_max) AS 心律範圍,
						    CONCAT(breth_min,'~',breth_max) AS 呼吸範圍,
                            time_leave AS 離床時間,
                            CONCAT(sleep_start,'~',sleep_end) AS 睡眠區間,
                            other_1 AS 翻身,
                            other_2 AS 拍痰,
                            other_3 AS 其他,                            
                            count,
                            tb_deviceid,
                            pst_id
										 FROM v_userhistory WHERE (" + str_deviceid + ") AND (tb_ipuserid = @ipuser_id OR tb_ipuserid IS NULL)";



                
                using (MySqlConnection conn = new MySqlConnection(StrConn))
                {
                    conn.Open();

                    using (MySqlCommand cmd = new MySqlCommand(strSQL1, conn))
                    using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                    {
                        // The parameters built in the first phase were never attached to a
                        // command, so they can be added here to match the placeholders inside
                        // str_deviceid.
                        foreach (MySqlParameter p in deviceParams)
                        {
                            cmd.Parameters.Add(p);
                        }
                        cmd.Parameters.AddWithValue("@ipuser_id", ipuser_id);
                        da.Fill(dt1);
                    }                    
                    conn.Close();
                }


                //換日調整
                DataTable dt1_1 = dt1.Clone();
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    DataRow dr1_1 = dt1_1.NewRow();
                    // A row with no pst_name keeps its own date and count but takes every other
                    // field from the first row at or after it that has one.
                    if (dt1.Rows[i]["床號"].ToString().Trim().Length == 0)
                    {
                        // ======= 無需顯示的日期出現更動調整 ======
                        for (int j = i; j < dt1.Rows.Count; j++)
                        {
                            if (dt1.Rows[j]["床號"].ToString().Trim().Length > 0)
                            {
                                dr1_1[0] = dt1.Rows[i]["日期"].ToString().Trim();           //日期
                                dr1_1[1] = dt1.Rows[j]["床號"].ToString().Trim();           //床號
                                dr1_1[2] = dt1.Rows[j]["心律範圍"].ToString().Trim();       //心律範圍
                                dr1_1[3] = dt1.Rows[j]["呼吸範圍"].ToString().Trim();       //呼吸範圍
                                dr1_1[4] = dt1.Rows[j]["離床時間"].ToString().Trim();       //離床時間
                                dr1_1[5] = dt1.Rows[j]["睡眠區間"].ToString().Trim();       //睡眠區間
                                dr1_1[6] = dt1.Rows[j]["翻身"].ToString().Trim();           //翻身
                                dr1_1[7] = dt1.Rows[j]["拍痰"].ToString().Trim();           //拍痰
                                dr1_1[8] = dt1.Rows[j]["其他"].ToString().Trim();           //其他
                                dr1_1[9] = int.Parse(dt1.Rows[i]["count"].ToString());          //count
                                dr1_1[10] = dt1.Rows[j]["tb_deviceid"].ToString().Trim();   //裝置ID
                                dr1_1[11] = dt1.Rows[j]["pst_id"].ToString().Trim();           //PST_ID
                                break;
                            }
                        }
                        // If no later row has a pst_name, the new row is still added with all
                        // other fields left empty.
                        dt1_1.Rows.Add(dr1_1);
                    }
                    else
                    {
                        dt1_1.ImportRow(dt1.Rows[i]);
                    }
                }

                //清除雷同日期
                DataTable dt1_2 = dt1.Clone();
                // The first row is copied unconditionally, so at least one report row is needed;
                // with none, the index throws and the catch below reports it.
                dt1_2.ImportRow(dt1_1.Rows[0]);
                for (int i = 1; i < dt1_1.Rows.Count; i++)
                {
                    // Rows after the first that have no pst_name are dropped here.
                    if (dt1_1.Rows[i]["床號"].ToString().Trim().Length > 0)
                    {
                        bool iIgnore = false;
                        for (int j = 0; j < dt1_1.Columns.Count; j++)
                        {
                            // Compares every column as trimmed text with the previous row and
                            // skips the row only when all columns match, so two consecutive rows
                            // with the same date and values keep just the first.
                            if (dt1_1.Rows[i][j].ToString().Trim() != dt1_1.Rows[i - 1][j].ToString().Trim())
                            {
                                break;
                            }

                            if (j == dt1_1.Columns.Count - 1)
                            {
                                iIgnore = true;
                            }
                        }
                        if (iIgnore == false)
                        {
                            dt1_2.ImportRow(dt1_1.Rows[i]);
                        }
                    }
                }

                //清除零值部分
                DataTable dt1_3 = dt1_2.Clone();
                for (int k = 0; k < dt1_2.Rows.Count; k++)
                {
                    // Keeps only rows that have a pst_name and a count other than 0; this also
                    // removes the first row if it was copied above without a pst_name.
                    if (dt1_2.Rows[k]["床號"].ToString().Trim().Length > 0 && dt1_2.Rows[k]["count"].ToString().Trim() != "0")
                    {
                        dt1_3.ImportRow(dt1_2.Rows[k]);
                    }
                }
                

                //調整查詢天數
                string selectDate = Convert.ToDateTime(selectTime).ToString("yyyy-MM-dd");
                // Looks for the report row dated on the selected day by comparing the date column
                // with a yyyy-MM-dd string.
                DataRow[] drs = dt1_3.Select("日期 = '" + selectDate + "'");
                if (drs.Length == 0)
                {
                    // If no earlier row exists either, drs stays empty and drs[0] below throws,
                    // which ends up in errorMessage.
                    drs = dt1_3.Select("日期 < '" + selectDate + "'", "日期 DESC"); // the newest earlier day
                }
                

                //分析資料
                //日期與睡眠區間整備
                DateTime axis = Convert.ToDateTime(selectTime);
                string sql_date_start = axis.ToString("yyyy-MM-dd");
                // The interval has the form start~end, as concatenated from sleep_start and
                // sleep_end; the chosen row's interval is used for all seven days.
                string time_zone = drs[0]["睡眠區間"].ToString();
                string time_start = time_zone.Split('~')[0];
                string time_end = time_zone.Split('~')[1];
                // Parsed alone, both times fall on the same date, so a start later than the end
                // means the interval crosses midnight: 22:00~06:00 on selected day D starts at D-1
                // 22:00 and ends at D 06:00, an 8-hour window. When both times are equal, neither
                // branch runs and the start stays at midnight of D.
                if (DateTime.Parse(time_start) > DateTime.Parse(time_end))
                {                
                    sql_date_start = DateTime.Parse(sql_date_start).AddDays(-1).ToString("yyyy-MM-dd") + " " + time_start ;                    
                }
                else if(DateTime.Parse(time_start) < DateTime.Parse(time_end))
                {
                    sql_date_start = DateTime.Parse(sql_date_start).ToString("yyyy-MM-dd") + " " + time_start;                    
                }
                
                // The window always ends on the selected day at the interval's end time.
                string sql_date_end = axis.ToString("yyyy-MM-dd") + " " + time_end;

                //七天資料相關定義
                DataTable dtselected = new DataTable();

                dtselected.Columns.Add(new DataColumn("date", System.Type.GetType("System.String")));
                dtselected.Columns.Add(new DataColumn("wake", System.Type.GetType("System.Double")));
                dtselected.Columns.Add(new DataColumn("wake_week", System.Type.GetType("System.Double")));
                dtselected.Columns.Add(new DataColumn("rem", System.Type.GetType("System.Double")));
                dtselected.Columns.Add(new DataColumn("rem_week", System.Type.GetType("System.Double")));
                dtselected.Columns.Add(new DataColumn("light", System.Type.GetType("System.Double")));
                dtselected.Columns.Add(new DataColumn("light_week", System.Type.GetType("System.Double")));
                dtselected.Columns.Add(new DataColumn("deep", System.Type.GetType("System.Double")));
                dtselected.Columns.Add(new DataColumn("deep_week", System.Type.GetType("System.Double")));
                dtselected.Columns.Add(new DataColumn("total_count", System.Type.GetType("System.Int32")));

                DataRow dr = dtselected.NewRow();


                //依七天循環執行
                for (int days = 6; days >= 0; days--)
                {
                    // Each pass shifts the same window back by days, so the loop covers the six
                    // earlier nights and then the selected one, adding rows oldest first.
                    DateTime chart_date1 = DateTime.Parse(sql_date_start).AddDays(-days);
                    DateTime chart_date2 = DateTime.Parse(sql_date_end).AddDays(-days);
                    string deviceid = "";
                    int all_count = 0;
                    double per_wake = 0, per_rem = 0, per_light = 0, per_deep = 0;
                    double per_wake_week = 0, per_rem_week = 0, per_light_week = 0, per_deep_week = 0;


                    //取得指定日期資料
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DateTime intime, outtime;
                        if (dt.Rows[i]["out_date"].ToString().Length == 0)
                        {
                            intime = DateTime.Parse(dt.Rows[i]["in_date"].ToString());
                            outtime = DateTime.Now;
                        }
                        else
                        {
                            intime = DateTime.Parse(dt.Rows[i]["in_date"].ToString());
                            outtime = DateTime.Parse(dt.Rows[i]["out_date"].ToString());
                        }


                        // The device is the one whose usage period strictly contains the whole
                        // window; if several match, the last in tb_no order wins, and if none
                        // does, deviceid stays empty.
                        if (chart_date1 > intime && chart_date2 < outtime)
                        {
                            deviceid = dt.Rows[i]["tb_deviceid"].ToString();
                        }
                    }


                    //選取某裝置ID及日報表資料
                    strSQL = "SELECT tb_devicetime , tb_heart ,tb_breath ,tb_motion " +
                    "FROM " +
                    "(SELECT * FROM tb_minuteData WHERE tb_deviceID=@deviceid) AA " +
                    "WHERE tb_devicetime > @date_start AND tb_devicetime < @date_end;";

                    DataTable dt2 = new DataTable();

                    using (MySqlConnection conn = new MySqlConnection(StrConn))
                    {
                        conn.Open();

                        using (MySqlCommand cmd = new MySqlCommand(strSQL, conn))
                        using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                        {
                            // Both queries bound the window exclusively at each end and pass the
                            // times as yyyy-MM-dd HH:mm:ss text.
                            cmd.Parameters.AddWithValue("@deviceid", deviceid);
                            cmd.Parameters.AddWithValue("@date_start", chart_date1.ToString("yyyy-MM-dd HH:mm:ss"));
                            cmd.Parameters.AddWithValue("@date_end", chart_date2.ToString("yyyy-MM-dd HH:mm:ss"));
                            da.Fill(dt2);
                        }
                        conn.Close();
                    }

                    //平均運算式
                    string strSQL2 = "SELECT CAST(CEILING(AVG(tb_motion)) as INT) AS motion, CAST(CEILING(AVG(tb_heart)) as INT) AS heart, CAST(CEILING(AVG(tb_breath)) as INT) AS breath " +
                    "FROM " +
                    "(SELECT * FROM tb_minuteData WHERE tb_deviceID=@deviceid) AA " +
                    "WHERE tb_devicetime > @date_start AND tb_devicetime < @date_end;";

                    //查詢天數定義

                    TimeSpan dateDiff = DateTime.Parse(sql_date_end) - DateTime.Parse(sql_date_start);
                    // The window length is the same for every day, for example 8 hours for
                    // 22:00~06:00.
                    time_range = dateDiff.TotalHours;

                    //平均值計算
                    DataTable dt3 = new DataTable();
                    using (MySqlConnection conn = new MySqlConnection(StrConn))
                    {
                        conn.Open();

                        using (MySqlCommand cmd = new MySqlCommand(strSQL2, conn))
                        using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                        {
                            cmd.Parameters.AddWithValue("@deviceid", deviceid);
                            cmd.Parameters.AddWithValue("@date_start", chart_date1.ToString("yyyy-MM-dd HH:mm:ss"));
                            cmd.Parameters.AddWithValue("@date_end", chart_date2.ToString("yyyy-MM-dd HH:mm:ss"));
                            da.Fill(dt3);
                        }
                        conn.Close();
                    }

                    //新陳代謝計算
                    if (dt2.Rows.Count > 0)
                    {
                        //讀取資料數量
                        int_all = dt2.Rows.Count;

                        //初始化相關數值及陣列
                        int_Wake = 1;
                        // int_Wake starts at 1 because minute 0 has no previous minute to compare
                        // with and is counted as Wake; the loop below starts at minute 1.
                        int_REM = 0;
                        int_Light = 0;
                        int_Deep = 0;
                        // The averages are rounded up with CEILING in the query and cover the same
                        // samples as dt2, which has at least one row here.
                        average_motion = Convert.ToInt32(dt3.Rows[0]["motion"].ToString());
                        average_heart = Convert.ToInt32(dt3.Rows[0]["heart"].ToString());
                        average_breath = Convert.ToInt32(dt3.Rows[0]["breath"].ToString());
                        now_motion = new int[int_all];
                        now_heart = new int[int_all];
                        now_breath = new int[int_all];
                        now_dtime = new string[int_all];

                        //初始化陣列
                        for (int i = 0; i < dt2.Rows.Count; i++)
                        {
                            now_motion[i] = Convert.ToInt32(dt2.Rows[i]["tb_motion"].ToString());
                            now_heart[i] = Convert.ToInt32(dt2.Rows[i]["tb_heart"].ToString());
                            now_breath[i] = Convert.ToInt32(dt2.Rows[i]["tb_breath"].ToString());
                            now_dtime[i] = dt2.Rows[i]["tb_devicetime"].ToString();
                        }

                        //初始化狀態
                        str_status = "Wake";

                        //初始化陣列倒數數值
                        int int_up = 0, int_down = 0;

                        string[,] status_array = new string[int_all, 2];

                        //開始計數
                        for (int i = 1; i < int_all; i++)
                        { //初始為清醒狀態
                            // Each minute is judged by the check for the current stage, which
                            // counts that minute in exactly one stage and may switch str_status
                            // for the next minute. Wake goes only to REM, REM only to Light, Light
                            // to Deep or REM, and Deep only to Light.
                            switch (str_status)
                            {
                                case "Wake":
                                    Wake_chk(i);
                                    break;
                                case "REM":
                                    //fail save
                                    if (i + 4 > int_all)
                                    {
                                        // Lookahead windows are clamped to the minutes left, so
                                        // near the end fewer minutes must pass a check: with 3
                                        // minutes left, REM looks at 3 instead of 4. Since i is
                                        // below int_all, at least one minute is always checked.
                                        int_down = int_all - i;
                                    }
                                    else
                                    {
                                        int_down = 4;
                                    }
                                    REM_chk(i, int_down);
                                    break;
                                case "Light":
                                    //fail save
                                    if (i + 4 > int_all)
                                    {
                                        // Light looks up to 4 minutes ahead for a rise back to REM
                                        // and up to 10 for a drop to Deep.
                                        int_up = int_all - i;
                                    }
                                    else
                                    {
                                        int_up = 4;
                                    }
                                    //fail save
                                    if (i + 10 > int_all)
                                    {
                                        int_down = int_all - i;
                                    }
                                    else
                                    {
                                        int_down = 10;
                                    }
                                    Light_chk(i, int_up, int_down);
                                    break;
                                case "Deep":
                                    //fail save
                                    if (i + 5 > int_all)
                                    {
                                        // Deep looks up to 5 minutes ahead for a rise back to
                                        // Light.
                                        int_up = int_all - i;
                                    }
                                    else
                                    {
                                        int_up = 5;
                                    }
                                    Deep_chk(i, int_up);
                                    break;
                            }

                            //Array儲存時間及狀態
                            status_array[i, 0] = str_status;
                            status_array[i, 1] = now_dtime[i];

                        }

                        //睡眠週期計算
                        per_wake = Math.Round(Convert.ToDouble(int_Wake) / Convert.ToDouble(int_all) * 100, 2);
                        // These are shares of the window's own minutes; since the four counters
                        // add up to int_all, they sum to about 100.
                        per_rem = Math.Round(Convert.ToDouble(int_REM) / Convert.ToDouble(int_all) * 100, 2);
                        per_light = Math.Round(Convert.ToDouble(int_Light) / Convert.ToDouble(int_all) * 100, 2);
                        per_deep = Math.Round(Convert.ToDouble(int_Deep) / Convert.ToDouble(int_all) * 100, 2);

                        // Scales the minute count to a full day: 480 samples over an 8-hour window
                        // give 480 / 8 * 24 = 1440.
                        all_count = Convert.ToInt32(Convert.ToDouble(int_all) / time_range * 24);

                        // Day-based shares count every minute outside the window (all_count -
                        // int_all) as Wake. With 100 Wake minutes, 480 samples and all_count 1440,
                        // wake_week is (100 + 960) / 1440 = 73.61, and 120 REM minutes give 8.33.
                        per_wake_week = Math.Round(Convert.ToDouble((int_Wake + (all_count - int_all))) / Convert.ToDouble(all_count) * 100, 2);
                        per_rem_week = Math.Round(Convert.ToDouble(int_REM) / Convert.ToDouble(all_count) * 100, 2);
                        per_light_week = Math.Round(Convert.ToDouble(int_Light) / Convert.ToDouble(all_count) * 100, 2);
                        per_deep_week = Math.Round(Convert.ToDouble(int_Deep) / Convert.ToDouble(all_count) * 100, 2);
                    }

                    dr = dtselected.NewRow();
                    // Days with no samples keep every percentage and total_count at 0; the label
                    // is the window's end date as M-dd.
                    dr["date"] = chart_date2.ToString("M-dd");
                    dr["wake"] = per_wake.ToString();
                    dr["wake_week"] = per_wake_week.ToString();
                    dr["rem"] = per_rem.ToString();
                    dr["rem_week"] = per_rem_week.ToString();
                    dr["light"] = per_light.ToString();
                    dr["light_week"] = per_light_week.ToString();
                    dr["deep"] = per_deep.ToString();
                    dr["deep_week"] = per_deep_week.ToString();
                    dr["total_count"] = all_count;
                    dtselected.Rows.Add(dr);
                }


                //視覺化資料
                List<SleepAnalysisData> dic = new List<SleepAnalysisData>();
                List<SleepAnalysisData2> dics = new List<SleepAnalysisData2>();
                int totalday = 7;
                // Sums the seven day-based shares per stage; dividing by a fixed 7 counts empty
                // days as zero.
                double wake = double.Parse(dtselected.Compute("Sum(wake_week)", string.Empty).ToString());
                double rem = double.Parse(dtselected.Compute("Sum(rem_week)", string.Empty).ToString());
                double light = double.Parse(dtselected.Compute("Sum(light_week)", string.Empty).ToString());
                double deep = double.Parse(dtselected.Compute("Sum(deep_week)", string.Empty).ToString());
                str_wake_per = Math.Round(wake / totalday, 2).ToString();
                str_rem_per = Math.Round(rem / totalday, 2).ToString();
                str_light_per = Math.Round(light / totalday, 2).ToString();
                str_deep_per = Math.Round(deep / totalday, 2).ToString();
                // One tenth of the average, rounded, with the point removed: 73.61 becomes 7.361,
                // rounds to 7.36 and yields 736.
                txt_wake_per = Math.Round(wake / totalday / 10, 2).ToString().Replace(".", "");
                txt_rem_per = Math.Round(rem / totalday / 10, 2).ToString().Replace(".", "");
                txt_light_per = Math.Round(light / totalday / 10, 2).ToString().Replace(".", "");
                txt_deep_per = Math.Round(deep / totalday / 10, 2).ToString().Replace(".", "");

                //數據整理
                string str_a = "", str_b = "";
                string[] data = new string[4];
                for (int i = 0; i < dtselected.Rows.Count; i++)
                {
                    str_a = str_a + dtselected.Rows[i]["date"].ToString() + ",";
                    if (dtselected.Rows[i]["deep"].ToString() == "0")
                    {
                        // The slots start as null and string concatenation treats null as empty,
                        // so the first append works; a day whose share is exactly 0 is written as
                        // the word null instead of a number.
                        data[0] += "null,";
                    }
                    else
                    {
                        data[0] = data[0] + dtselected.Rows[i]["deep"].ToString() + ",";
                    }
                    if (dtselected.Rows[i]["light"].ToString() == "0")
                    {
                        data[1] += "null,";
                    }
                    else
                    {
                        data[1] = data[1] + dtselected.Rows[i]["light"].ToString() + ",";
                    }
                    if (dtselected.Rows[i]["rem"].ToString() == "0")
                    {
                        data[2] += "null,";
                    }
                    else
                    {
                        data[2] = data[2] + dtselected.Rows[i]["rem"].ToString() + ",";
                    }
                    if (dtselected.Rows[i]["wake"].ToString() == "0")
                    {
                        data[3] += "null,";
                    }
                    else
                    {
                        data[3] = data[3] + dtselected.Rows[i]["wake"].ToString() + ",";
                    }
                }

                // Order is deep, light, rem, wake, matching data[0] to data[3].
                str_b = str_deep_per + "," + str_light_per + "," + str_rem_per + "," + str_wake_per;
                // dtselected always has seven rows, so each string has a trailing comma to drop.
                str_a = str_a.Substring(0, str_a.Length - 1);
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = data[i].Substring(0, data[i].Length - 1);
                    SleepAnalysisData2 data2 = new SleepAnalysisData2()
                    {
                        value = data[i],
                    };
                    dics.Add(data2);
                }
                SleepAnalysisData data3 = new SleepAnalysisData()
                {
                    date = str_a,
                    week = str_b,
                    value = dics,
                };

                dic.Add(data3);
                return dic;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                // Any failure in the later phases is reported through errorMessage, and the caller
                // receives null in dicResult.
                return null;
            }
        }




        /********判斷狀態**********/
        private void Wake_chk(int row_no)
        {
            // A still minute (motion 0) whose heart rate fell below the previous minute starts REM
            // and is counted as REM; anything else stays Wake.
            if (now_motion[row_no] == 0 && now_heart[row_no] < now_heart[row_no - 1])
            {
                str_status = "REM";
                int_REM = int_REM + 1;
            }
            else
            {
                int_Wake = int_Wake + 1;
            }
        }

        /********判斷狀態*REM*********/
		private void REM_chk(int row_no, int int_down) {
			int i = 0;
			for (int j = 0; j < int_down; j++) {
				// Counts lookahead minutes whose heart rate does not rise and stays within 110% of
				// the average (77 for an average of 70); all int_down must pass for this minute to
				// count as Light and switch to Light.
				if (now_heart[row_no+ j] <= now_heart[row_no + j - 1] && now_heart[row_no + j] <= (average_heart * 1.1)) {
					i += 1;
				}
			}
			if(i == int_down) {
				str_status = "Light";
				int_Light = int_Light + 1;
                i = 0;
			}else {
                i = 0;
				int_REM = int_REM + 1;
			}

		}

        /********判斷狀態*Light*********/
		private void Light_chk(int row_no, int int_up, int int_down) {
		int i = 0;
			for(int j=0;j<int_down;j++) {
				// The first two minutes must be still with heart rate at or below average. Later
				// minutes count only once both passed (i >= 2), and they need motion below average
				// and the same heart limit. If all int_down pass, the state moves to Deep.
				if(j< 2) {
					if(now_motion[row_no +j] == 0 && now_heart[row_no+ j] <= average_heart) {
						i += 1;
					}
				}else {
					if(i >= 2 && now_motion[row_no +j] < average_motion && now_heart[row_no+ j] <= average_heart) {
						i += 1;
					}
				}
			}
			if(i == int_down) {
				str_status = "Deep";
				int_Deep = int_Deep + 1;
				i = 0;
			}else {
				i = 0;
				// Otherwise checks for a rise. The first minute needs heart rate at or above the
				// previous one and breath at or above average; later ones need only a non-falling
				// heart rate after the first passed. If all int_up pass, the state moves to REM;
				// otherwise the minute stays Light.
				for(int j=0;j<int_up;j++) {
					if(j < 1) {
						if(now_heart[row_no +j] >= now_heart[row_no+ j-1] && now_breath[row_no +j] >= average_breath) {
							i += 1;
						}
					}else {
						if(i >= 1 && now_heart[row_no +j] >= now_heart[row_no+ j-1]) {
							i += 1;
						}
					}
				}
				if(i == int_up) {
					str_status = "REM";
					int_REM = int_REM + 1;
					i = 0;
				}else {
					i = 0;
					int_Light = int_Light + 1;
				}
			}
		}

        /********判斷狀態*Deep*********/
		private void Deep_chk(int row_no, int int_up) {
            int i = 0;
			for(int j=0;j<int_up;j++) {
				// Moves back to Light when every lookahead minute has heart rate at or above the
				// previous minute and above average.
				if(now_heart[row_no +j] >= now_heart[row_no+ j-1] && now_heart[row_no +j] > average_heart) {
					i += 1;
				}
			}

			if(i == int_up) {
				str_status = "Light";
				int_Light = int_Light + 1;
				i = 0;
			}else {
				i = 0;
				// The second test counts minutes with non-falling heart rate. When all int_up
				// qualify, i reaches int_up on the last one, and motion above 2.5 times average
				// there adds one more, so the minute stays Deep. If all rise without that motion,
				// the state also moves to Light.
				for(int j=0;j<int_up;j++) {
					if(now_heart[row_no +j] >= now_heart[row_no+ j-1]) {
						i += 1;
					}
					if(i == int_up && now_motion[row_no + j] > (average_motion * 2.5)) {
						i += 1;
					}
				}

				if(i == int_up) {
					str_status = "Light";
					int_Light = int_Light + 1;
					i = 0;
				}else {
					i = 0;
					int_Deep = int_Deep + 1;
				}
			}

		}


    }
}
