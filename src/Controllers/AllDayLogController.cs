/*
 * Builds one day's minute-by-minute heart, breath and motion readings for a person and flags each
 * heart or breath value that falls outside that day's range. SelectData works in three stages
 * against the database chosen by tb_id. It reads the person's usage periods from tb_usagelist and
 * turns them into device-and-date filters. It then loads and tidies per-day settings from
 * v_userhistory. Finally it reads tb_minuteData for the selected day and colours each reading
 * against that day's settings. Failures are reported through errorMessage, which SelectData sets
 * and Post reads afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using melsafen.Model;
using melsafen.Manager;
using System.Data;

namespace melsafen.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    [ApiController]
    public class AllDayLogController : ControllerBase
    {
        /// <summary>
        /// Holds the message of the last exception caught in SelectData. An empty string means
        /// success, and Post derives success from its length.
        /// </summary>
        private string errorMessage = "";

        // POST api/<AlldayLogController>
        [HttpPost]
        public IActionResult Post([FromBody] AllDayLog all)
        {
            var body = SelectData(all.tb_id, all.daltalor_userID, all.selectTime);

            APIResult res = new APIResult
            {
                success = errorMessage.Length == 0,
                errorMessage = errorMessage,
                result = new { body = body }
            };

            return Ok(new { result = res });
        }

        private List<Alldaydata> SelectData(string tb_id, string ipuser_id, string selectTime)
        {
            string connectionString = FileManager.GetDatabaseInfoID(tb_id);
            string deviceid = "";
            string deviceid1 = "";

            DataTable orgtb = new DataTable();
            // The first branch selects finished usage periods (status N with an out_date), and the
            // second selects the current one (status Y, whose out_date may be empty). Both are
            // ordered by tb_no.
            string sqlstring = $@"SELECT tb_ipuserid, tb_deviceid, in_date, out_date FROM tb_usagelist WHERE (tb_ipuserid = @ipuser_id AND out_date IS NOT NULL AND tb_status = 'N') OR " +
                "(tb_ipuserid = @ipuser_id AND tb_status = 'Y') ORDER BY tb_no";
            try
            {
                //取得所有該位長輩的紀錄
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    using (MySqlCommand msc = new MySqlCommand(sqlstring, conn))
                    {
                        msc.Parameters.AddWithValue("@ipuser_id", ipuser_id);
                        using (MySqlDataAdapter sda = new MySqlDataAdapter(msc))
                        {
                            sda.Fill(orgtb);

                            for (int i = 0; i < orgtb.Rows.Count; i++)
                            {
                                DateTime Start;
                                DateTime End;
                                // A NULL out_date reads back as DBNull, whose string is empty, so
                                // an open period is treated as running until now.
                                if (orgtb.Rows[i]["out_date"].ToString().Length == 0)
                                {
                                    Start = DateTime.Parse(orgtb.Rows[i]["in_date"].ToString());
                                    End = DateTime.Now;
                                }
                                else
                                {
                                    Start = DateTime.Parse(orgtb.Rows[i]["in_date"].ToString());
                                    End = DateTime.Parse(orgtb.Rows[i]["out_date"].ToString());
                                }

                                // Each period appends (tb_deviceid = 'X' AND date(col) >= start
                                // AND date(col) <= end) followed by OR. deviceid filters
                                // tb_minuteData on tb_devicetime, and deviceid1 filters
                                // v_userhistory on datelist. Whole dates are compared, so the in
                                // and out days are included in full.
                                deviceid += $@" (tb_deviceid = '" + orgtb.Rows[i]["tb_deviceid"].ToString() + "' AND date(tb_devicetime) >='" + Start.ToString("yyyy-MM-dd") + "' AND date(tb_devicetime)<='" + End.ToString("yyyy-MM-dd") + "') OR";
                                deviceid1 += $@" (tb_deviceid = '" + orgtb.Rows[i]["tb_deviceid"].ToString() + "' AND date(datelist) >='" + Start.ToString("yyyy-MM-dd") + "' AND date(datelist)<='" + End.ToString("yyyy-MM-dd") + "') OR";

                            }


                        }
                    }
                    // Cutting the last two characters removes the trailing OR and leaves "(...) OR
                    // (...) " with a harmless space. With no periods the length is 0, and Math.Max
                    // keeps the cut at 0 instead of -2.
                    deviceid = deviceid.Substring(0, Math.Max(deviceid.Length - 2, 0));
                    deviceid1 = deviceid1.Substring(0, Math.Max(deviceid1.Length - 2, 0));
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            // An empty filter means no usage periods were found, or the first stage failed before
            // adding any. The method then returns an empty list instead of running a query with an
            // empty WHERE group.
            if (deviceid1.Length == 0)
            {
                return new List<Alldaydata>();
            }

            try
            {
                #region 執行照服員要求2019-11-9,DataTable新增空白欄位判斷取值
                // The aliases keep this order: 日期, 床號, 心律範圍, 呼吸範圍, 離床時間, 睡眠區間, 翻身, 拍痰, 其他, count,
                // tb_deviceid, pst_id. The index-based copy below relies on that order. The ranges
                // are built as min~max text for the reading stage to split.
                DataTable dtTemp = new DataTable();
                //照服員要求修正 tb_ipuserid
                string sqlsrc = $@"SELECT datelist AS 日期, pst_name AS 床號, 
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
						 FROM v_userhistory WHERE (" + deviceid1 + ") AND (tb_ipuserid = @ipuser_id OR tb_ipuserid IS NULL)";
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    using (MySqlCommand msc = new MySqlCommand(sqlsrc, conn))
                    {
                        // Rows with a NULL tb_ipuserid also pass, alongside the person's own rows,
                        // as long as they fall inside a usage period's device and date range.
                        msc.Parameters.AddWithValue("@ipuser_id", ipuser_id);
                        using (MySqlDataAdapter sda = new MySqlDataAdapter(msc))
                        {
                            sda.Fill(dtTemp);
                        }
                    }
                    conn.Close();
                }

                //依日期群組清單，逐筆檢查床號，若為空必須取該日期下一筆的床號，依此類推，
                //因DataTable不能套v_USERHISTORY的條件，這邊將條件重新寫過
                DataTable dtLine = dtTemp.Clone();
                for (int line = 0; line < dtTemp.Rows.Count; line++)
                {
                    DataRow add = dtLine.NewRow();
                    // A row with an empty 床號 is rebuilt from the first row at or after it that has
                    // one, keeping only its own 日期 and count. If rows 2 and 3 are blank and row 4
                    // has a bed, rows 2 and 3 both take row 4's settings. If no later row has a
                    // bed, the new row is added with every field unset.
                    if (dtTemp.Rows[line]["床號"].ToString().Trim().Length == 0)
                    {
                        for (int lineInner = line; lineInner < dtTemp.Rows.Count; lineInner++)
                        {
                            if (dtTemp.Rows[lineInner]["床號"].ToString().Trim().Length > 0)
                            {
                                //取得後面有值的資料
                                add[0] = dtTemp.Rows[line]["日期"].ToString().Trim();
                                add[1] = dtTemp.Rows[lineInner]["床號"].ToString().Trim();
                                add[2] = dtTemp.Rows[lineInner]["心律範圍"].ToString().Trim();
                                add[3] = dtTemp.Rows[lineInner]["呼吸範圍"].ToString().Trim();
                                add[4] = dtTemp.Rows[lineInner]["離床時間"].ToString().Trim();
                                add[5] = dtTemp.Rows[lineInner]["睡眠區間"].ToString().Trim();
                                add[6] = dtTemp.Rows[lineInner]["翻身"].ToString().Trim();
                                add[7] = dtTemp.Rows[lineInner]["拍痰"].ToString().Trim();
                                add[8] = dtTemp.Rows[lineInner]["其他"].ToString().Trim();
                                // count goes through int.Parse, so a value that is not an integer
                                // throws, and the method ends in the catch.
                                add[9] = int.Parse(dtTemp.Rows[line]["count"].ToString());
                                add[10] = dtTemp.Rows[lineInner]["tb_deviceid"].ToString().Trim();
                                add[11] = dtTemp.Rows[lineInner]["pst_id"].ToString().Trim();
                                break;
                            }
                        }
                        dtLine.Rows.Add(add);

                    }
                    else
                    {
                        dtLine.ImportRow(dtTemp.Rows[line]);
                    }
                }

                DataTable dtline1 = dtTemp.Clone();
                // The first row is always kept, even with an empty 床號. If the history query
                // returned no rows, Rows[0] throws, the catch records the message and the method
                // returns null.
                dtline1.ImportRow(dtLine.Rows[0]);
                //依序檢查是否有空白行，且檢查是否重複行
                for (int line = 1; line < dtLine.Rows.Count; line++)
                {
                    //列是否為空白狀態
                    if (dtLine.Rows[line]["床號"].ToString().Trim().Length > 0)
                    {
                        // Rows after the first are kept only if they have a 床號. same becomes true
                        // only when the loop reaches the last column without finding a difference.
                        bool same = false;
                        for (int sams = 0; sams < dtLine.Columns.Count; sams++)
                        {
                            // Each row is compared with the row directly before it in dtLine, not
                            // with the last row kept, so runs of identical rows collapse to one.
                            if (dtLine.Rows[line][sams].ToString().Trim() != dtLine.Rows[line - 1][sams].ToString().Trim())
                            {
                                //只要 1行和上一行有不同值就跳出此回圈
                                break;
                            }
                            else
                            {
                                if (sams == dtLine.Columns.Count - 1)
                                {
                                    same = true;
                                }
                            }
                        }
                        if (!same)
                        {
                            dtline1.ImportRow(dtLine.Rows[line]);
                        }
                    }
                }

                //刪除不同行，但count為0的所有行
                DataTable dtline2 = dtline1.Clone();
                for (int line = 0; line < dtline1.Rows.Count; line++)
                {
                    //列是否為空白狀態
                    if (dtline1.Rows[line]["床號"].ToString().Trim().Length > 0 && dtline1.Rows[line]["count"].ToString().Trim() != "0")
                    {
                        // Only rows with a 床號 and a count other than "0" survive into dtline2,
                        // which the reading stage uses for its ranges.
                        dtline2.ImportRow(dtline1.Rows[line]);
                    }
                }

                #endregion



                // selectTime is parsed with the current culture, and s and s1 are that day and the
                // next. For example, noon on the 5th gives the 5th and the 6th as yyyy-MM-dd
                // strings.
                DateTime t = Convert.ToDateTime(selectTime);
                DateTime tAdd1 = Convert.ToDateTime(selectTime).AddDays(1);
                string s = t.ToString("yyyy-MM-dd");
                string s1 = tAdd1.ToString("yyyy-MM-dd");

                // %k gives the hour without a leading zero, so LPAD to 8 characters turns 7:05:09
                // into 07:05:09, while 13:05:09 is already 8 long. BETWEEN on two date strings
                // also includes a reading at the next day's 00:00:00.
                string sqlstr = $@"SELECT 
                                CONCAT(DATE_FORMAT(a.tb_devicetime, '%Y-%m-%d'),' ',LPAD(DATE_FORMAT(a.tb_devicetime, '%k:%i:%s'),8,'0')) as tb_devicetime, 
                                a.tb_deviceID, 
                                a.tb_heart, 
                                a.tb_breath, 
                                a.tb_motion 
                              FROM 
                              (
	                            SELECT * FROM tb_minuteData
	                            WHERE " + deviceid + @"
                              ) a
                              WHERE a.tb_devicetime BETWEEN '" + s + @"' AND '" + s1 + @"'";


                List<Alldaydata> result = new List<Alldaydata> { };
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    using (MySqlCommand msc = new MySqlCommand(sqlstr, conn))
                    {
                        using (var reader = msc.ExecuteReader())
                        {
                            while (reader.Read())
                            {

                                // The selected day's settings are looked up for every reading. If
                                // dtline2 has no row for that 日期, dr[0] throws and the method ends
                                // in the catch with null.
                                DataRow[] dr = dtline2.Select("日期 = '" + s + "'");
                                string 心律範圍 = dr[0]["心律範圍"].ToString();
                                string 呼吸範圍 = dr[0]["呼吸範圍"].ToString();
                                // The range text is min~max, so after splitting on '~', index 0
                                // holds the minimum and index 1 the maximum.
                                string 心律範圍小 = 心律範圍.Split('~')[0];
                                string 心律範圍大 = 心律範圍.Split('~')[1];

                                string 呼吸範圍小 = 呼吸範圍.Split('~')[0];
                                string 呼吸範圍大 = 呼吸範圍.Split('~')[1];

                                string heartcolor = "Colors.black.withOpacity(1.0)";
                                string breathcolor = "Colors.black.withOpacity(1.0)";

                                // A reading is red only when it lies strictly outside its range.
                                // With 60~100, heart values of 59 and 101 are red, while 60 and
                                // 100 stay black. The colour strings are sent to the client as
                                // text.
                                if (int.Parse(reader["tb_heart"].ToString()) < int.Parse(心律範圍小) || int.Parse(reader["tb_heart"].ToString()) > int.Parse(心律範圍大))
                                {
                                    heartcolor = "Colors.red.withOpacity(1.0)";
                                }

                                if (int.Parse(reader["tb_breath"].ToString()) < int.Parse(呼吸範圍小) || int.Parse(reader["tb_breath"].ToString()) > int.Parse(呼吸範圍大))
                                {
                                    breathcolor = "Colors.red.withOpacity(1.0)";
                                }



                                Alldaydata data = new Alldaydata
                                {
                                    log_time = reader["tb_devicetime"].ToString(),
                                    deviceID = reader["tb_deviceID"].ToString(),
                                    heart = reader["tb_heart"].ToString(),
                                    breath = reader["tb_breath"].ToString(),
                                    heart_color = heartcolor,
                                    breath_color = breathcolor,
                                    motion = reader["tb_motion"].ToString()
                                };
                                result.Add(data);
                            }
                        }
                    }
                    conn.Close();
                }

                return result;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                // Any failure in the second or third stage returns null, so the reply carries a
                // null body with success false.
                return null;
            }

        }
    }
}
