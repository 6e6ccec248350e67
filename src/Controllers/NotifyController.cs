/*
 * Sends push notifications for each device that currently has something flagged SHOW, and lets a
 * client acknowledge an error record. PostAsync points the configured connection at the requested
 * database and runs one batch. The batch returns the distinct device ids plus one table per
 * requested function, and the tables are sorted by the value in their first cell. For each device,
 * the matching body, setting and leave rows are merged into one AlarmLog and the message text is
 * built. The user tokens for the device's area and care team are then looked up, and one Alert per
 * token is posted to the FCM send endpoint. Put marks the matching tb_error row as handled.
 */
using System;
using System.Text.Json;
using System.Net.Http;
using System.Text;
using System.Linq;
using System.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using melsafen.Manager;
using melsafen.Model;
using MySql.Data.MySqlClient;

namespace melsafen.Controllers
{
    /// <summary>
    /// Keeps both actions out of the generated API description; routing is unaffected.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    public class NotifyController : Controller
    {
        /// <summary>
        /// The request's i_db picks the database. Its function_name is a comma-separated list such
        /// as "f_body,f_setting" that picks which detail tables are fetched; unknown names add
        /// nothing.
        /// </summary>
        [HttpPost]
        public async System.Threading.Tasks.Task PostAsync([FromBody] DbSetting dbSetting)
        {
            string i_database = dbSetting.i_db.ToString();

            // Rebuilds the configured connection string with its third part (index 2) replaced by
            // database=<i_db>, so the array must hold at least six parts.
            string[] args = FileManager.GetDatabase();
            String databaseInfo =args[0] + ";" + args[1] + ";database=" + i_database + ";" + args[3] + ";" + args[4] + ";" + args[5];

            //sql
            System.String sql = @"SELECT v.tb_deviceid FROM
                               (
                                SELECT tb_deviceid FROM v_alarmshow WHERE ACTION = 'SHOW'
                                UNION ALL
                                SELECT tb_deviceid FROM v_settingshow WHERE ACTION = 'SHOW'
                                UNION ALL
                                SELECT tb_deviceid FROM v_statusshow WHERE ACTION = 'SHOW'
                                ) v
                              GROUP BY v.tb_deviceid;";
            //使用哪些功能
            string[] functions = dbSetting.function_name.Split(",");
            // The batch yields one table per statement. Table 0 is the deduplicated device-id list
            // from the first SELECT, so a device shown by several views appears once. The detail
            // tables follow in the order their function names appear in the request.
            DataSet ds = new DataSet();
            // Each detail table starts empty, so a function that was not requested, or whose view
            // returned no rows, matches nothing in the device loop.
            DataTable dt = new DataTable();
            DataTable dt_body = new DataTable();
            DataTable dt_set = new DataTable();
            DataTable dt_leave = new DataTable();
            //下放功能
            for (int i = 0; i < functions.Length; i++)
            {
                // Names are compared exactly, so a space after a comma, as in "f_body, f_leave",
                // stops the following name from matching.
                if (functions[i] == "f_body")
                {
                    sql += "SELECT * FROM v_alarmshow WHERE Action = 'SHOW';";
                }
                if (functions[i] == "f_setting")
                {
                    sql += "SELECT * FROM v_settingshow WHERE Action = 'SHOW';";
                }
                // The leave query keeps only rows whose in_out is 'in'.
                if (functions[i] == "f_leave")
                {
                    sql += "SELECT * FROM v_statusshow WHERE Action = 'SHOW' AND in_out = 'in';";
                }

            }
            //建立與資料庫的連結
            try
            {
                // One connection serves the whole batch. Any exception while opening, filling or
                // sorting tables is logged and answered with 500, and it ends the request before
                // any notification is sent.
                using (MySqlConnection con_getmetrial = new MySqlConnection(databaseInfo))
                {
                    con_getmetrial.Open();

                    using (MySqlCommand cmd_userinfo = new MySqlCommand(sql, con_getmetrial))
                    {
                        using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd_userinfo))
                        {
                            // Fill adds one DataTable per result set of the multi-statement batch.
                            adapter.Fill(ds);
                            dt = ds.Tables[0];
                            // Detail tables are told apart by the first column of their first row:
                            // "body" goes to dt_body, "roll" or "sputum" to dt_set, and "leave" to
                            // dt_leave. Empty tables carry no marker and are skipped. Table 0 is
                            // tested as well, but its first cell holds a device id.
                            for(int i=0; i<ds.Tables.Count;i++)
                            {
                                if(ds.Tables[i].Rows.Count>0)
                                {
                                    if(ds.Tables[i].Rows[0][0].ToString() == "body")
                                    {
                                        dt_body = ds.Tables[i];
                                    }
                                    else if(ds.Tables[i].Rows[0][0].ToString() == "roll" || ds.Tables[i].Rows[0][0].ToString() == "sputum")
                                    {
                                        // Roll and sputum rows share one table because both come
                                        // from v_settingshow; they are separated again by
                                        // main_type in the device loop.
                                        dt_set = ds.Tables[i];
                                    }
                                    else if(ds.Tables[i].Rows[0][0].ToString() == "leave")
                                    {
                                        dt_leave = ds.Tables[i];
                                    }
                                }
                            }
                        }
                    }
                    con_getmetrial.Close();
                }
            } catch (Exception ex)
            {
                Console.WriteLine(ex);
                Response.StatusCode = StatusCodes.Status500InternalServerError;
                return;
            }

            //判斷警報
            if (dt.Rows.Count > 0)
            {
                // One AlarmLog is built per distinct device, and no is its 1-based position in the
                // device list, e.g. the third device gets "3".
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    AlarmLog alarmLog = new AlarmLog();
                    Alert alert = new Alert();
                    //身體
                    if (dt_body.Rows.Count != 0)
                    {
                        // The device id is trimmed before it goes into the filter expression, and
                        // only the first matching row is used.
                        DataRow[] rows_body = dt_body.Select("tb_deviceid = '" + dt.Rows[i]["tb_deviceid"].ToString().Trim() + "'");
                        if (rows_body.Length != 0)
                        {
                            if (dt_body.Rows.Count > 0)
                            {
                                alarmLog.no = (i + 1).ToString();
                                alarmLog.tb_no = rows_body[0]["tb_no"].ToString();
                                // Requires pst_id of at least four characters; its first four
                                // become the area used to look up user tokens.
                                alarmLog.area = rows_body[0]["pst_id"].ToString().Substring(0, 4);
                                // main_type grows by one "type_tbno," entry per matched table,
                                // e.g. a roll row with tb_no 15 adds "roll_15,". The trailing
                                // comma is removed when the Data payload is built.
                                alarmLog.main_type += rows_body[0]["main_type"].ToString() + "_" + rows_body[0]["tb_no"].ToString() + ",";
                                alarmLog.roomID = rows_body[0]["room_id"].ToString();
                                alarmLog.name = rows_body[0]["name"].ToString();
                                alarmLog.careUser = rows_body[0]["tb_careuser"].ToString();
                                alarmLog.heart = rows_body[0]["tb_heart"].ToString();
                                alarmLog.breath = rows_body[0]["tb_breath"].ToString();
                                alarmLog.heartMax = rows_body[0]["heart_max"].ToString();
                                alarmLog.heartMin = rows_body[0]["heart_min"].ToString();
                                alarmLog.breathMax = rows_body[0]["breth_max"].ToString();
                                alarmLog.breathMin = rows_body[0]["breth_min"].ToString();
                                // Only this branch sets date, heart, breath and their limits, so
                                // they are left unset for devices with no body row.
                                alarmLog.date = Convert.ToDateTime(rows_body[0]["tb_devicetime"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");

                            }
                        }
                    }
                    //設定
                    if (dt_set.Rows.Count != 0)
                    {
                        // The identity fields written here overwrite those from the body row. When
                        // several tables match, the later branch wins: leave over sputum over roll
                        // over body. It supplies tb_no, area, room, name and care user.
                        DataRow[] rows_set = dt_set.Select("tb_deviceid = '" + dt.Rows[i]["tb_deviceid"].ToString().Trim() + "' AND main_type = 'roll'");
                        if (rows_set.Length != 0)
                        {
                            if (dt_set.Rows.Count > 0)
                            {
                                alarmLog.no = (i + 1).ToString();
                                alarmLog.tb_no = rows_set[0]["tb_no"].ToString();
                                alarmLog.area = rows_set[0]["pst_id"].ToString().Substring(0, 4);
                                alarmLog.main_type += rows_set[0]["main_type"].ToString() + "_" + rows_set[0]["tb_no"].ToString() + ",";
                                alarmLog.roomID = rows_set[0]["room_id"].ToString();
                                alarmLog.name = rows_set[0]["name"].ToString();
                                alarmLog.careUser = rows_set[0]["tb_careuser"].ToString();
                                alarmLog.setting_roll = "Y";//調整身體

                            }
                        }
                        // A device can be flagged for both roll and sputum; each adds its own
                        // main_type entry and its own flag.
                        DataRow[] rows_set2 = dt_set.Select("tb_deviceid = '" + dt.Rows[i]["tb_deviceid"].ToString().Trim() + "' AND main_type = 'sputum'");
                        if (rows_set2.Length != 0)
                        {
                            if (dt_set.Rows.Count > 0)
                            {
                                alarmLog.no = (i + 1).ToString();
                                alarmLog.tb_no = rows_set2[0]["tb_no"].ToString();
                                alarmLog.area = rows_set2[0]["pst_id"].ToString().Substring(0, 4);
                                alarmLog.main_type += rows_set2[0]["main_type"].ToString() + "_" + rows_set2[0]["tb_no"].ToString() + ",";
                                alarmLog.roomID = rows_set2[0]["room_id"].ToString();
                                alarmLog.name = rows_set2[0]["name"].ToString();
                                alarmLog.careUser = rows_set2[0]["tb_careuser"].ToString();
                                alarmLog.setting_sputum = "Y";//拍痰機

                            }
                        }
                    }
                    //看床
                    if (dt_leave.Rows.Count != 0)
                    {
                        DataRow[] rows_lea = dt_leave.Select("tb_deviceid = '" + dt.Rows[i]["tb_deviceid"].ToString().Trim() + "'");
                        if (rows_lea.Length != 0)
                        {
                            if (dt_leave.Rows.Count > 0)
                            {
                                alarmLog.no = (i + 1).ToString();
                                alarmLog.tb_no = rows_lea[0]["tb_no"].ToString();
                                alarmLog.area = rows_lea[0]["pst_id"].ToString().Substring(0, 4);
                                alarmLog.main_type += rows_lea[0]["main_type"].ToString() + "_" + rows_lea[0]["tb_no"].ToString() + ",";
                                alarmLog.roomID = rows_lea[0]["room_id"].ToString();
                                alarmLog.name = rows_lea[0]["name"].ToString();
                                alarmLog.careUser = rows_lea[0]["tb_careuser"].ToString();
                                string s_time = "";
                                // Leave minutes count from p_datetime when it holds a non-blank
                                // value, otherwise from the 離床時間 column.
                                if(rows_lea[0]["p_datetime"].ToString().Trim().Length ==0)
                                {
                                    DateTime date1 = Convert.ToDateTime(rows_lea[0]["離床時間"].ToString());
                                    DateTime date2 = DateTime.Now;
                                    TimeSpan ts = date2 - date1;
                                    // TotalMinutes is turned into text and cut at the first '.',
                                    // e.g. 125.75 minutes becomes "125".
                                    s_time = System.Convert.ToString(ts.TotalMinutes);
                                    s_time = s_time.Split('.')[0];
                                    alarmLog.leave_time = s_time;
                                }
                                else
                                {
                                    DateTime date1 = Convert.ToDateTime(rows_lea[0]["p_datetime"].ToString());
                                    DateTime date2 = DateTime.Now;
                                    TimeSpan ts = date2 - date1;
                                    s_time = System.Convert.ToString(ts.TotalMinutes);
                                    s_time = s_time.Split('.')[0];
                                    alarmLog.leave_time = s_time;
                                }
                                

                            }
                        }
                    }

                    // main_type stays null when none of the fetched detail tables has a row for
                    // this device, so nothing is built or sent for it.
                    if (alarmLog.main_type == null)
                    {
                        continue; // shown only by a function that was not asked for
                    }
                    // message collects one line per finding. Heart is tested low before high, so
                    // at most one heart line appears. Heart, breath and their limits are parsed as
                    // short, so a non-numeric value throws outside any try and ends the request.
                    string message = "";
                    //判斷心跳過低過高
                    if (alarmLog.heart != null && alarmLog.heart.Length > 0 && alarmLog.heartMin.Length > 0 && short.Parse(alarmLog.heart) < short.Parse(alarmLog.heartMin))
                    {
                        message += "心率過低：" +alarmLog.heart;
                    }
                    else if (alarmLog.heart != null && alarmLog.heart.Length > 0 && alarmLog.heartMax.Length > 0 && short.Parse(alarmLog.heart) > short.Parse(alarmLog.heartMax))
                    {
                        message += "心率過高：" + alarmLog.heart;
                    }
                    //判斷呼吸過低過高
                    if (alarmLog.breath != null && alarmLog.breath.Length > 0)
                    {
                        // The separator is added whenever breath is present and a heart line
                        // exists, even if breath then turns out to be within range.
                        if (message.Length > 0)
                        {
                            message += "\n";
                        }
                        if (alarmLog.breathMin.Length > 0 && short.Parse(alarmLog.breath) < short.Parse(alarmLog.breathMin))
                        {
                            message += "呼吸過低：" + alarmLog.breath;
                        }
                        else if (alarmLog.breathMax.Length > 0 && short.Parse(alarmLog.breath) > short.Parse(alarmLog.breathMax))
                        {
                            message += "呼吸過高：" + alarmLog.breath;
                        }
                    }

                    //判斷翻身
                    if (alarmLog.setting_roll != null && alarmLog.setting_roll.Length > 0)
                    {
                        // The roll, sputum and leave lines each start with a newline, so a message
                        // with no heart or breath line begins with one.
                        message += "\n";
                        message += "需翻身";//翻身
                    }
                    //判斷拍痰
                    if (alarmLog.setting_sputum != null && alarmLog.setting_sputum.Length > 0)
                    {
                        message += "\n";
                        message += "需拍痰";//拍痰機
                    }
                    //判斷看床時間
                    if (alarmLog.leave_time != null && alarmLog.leave_time.Length > 0)
                    {
                        message += "\n";
                        message += "已離床:" + alarmLog.leave_time + "分";
                    }
                    // The body lists room and name, then the findings, then the measurement time,
                    // which is empty unless a body row matched.
                    Notification notification = new Notification
                    {
                        title = "daltaLor",
                        body = "床號：" + alarmLog.roomID + ", 姓名：" + alarmLog.name + "\n" + message + "\n" + alarmLog.date
                    };
                    

                    alert.notification = notification;
                    // data repeats the log fields for the client, with the trailing comma dropped
                    // from main_type, e.g. "roll_15,sputum_15," becomes "roll_15,sputum_15".
                    alert.data = new Data
                    {
                        database = i_database,
                        no = alarmLog.no,
                        tb_no = alarmLog.tb_no,
                        main_type = alarmLog.main_type.Substring(0, alarmLog.main_type.Length - 1),
                        roomID = alarmLog.roomID,
                        name = alarmLog.name,
                        heart = alarmLog.heart,
                        breath = alarmLog.breath,
                        date = alarmLog.date
                    };

                    //get user token
                    sql = "SELECT tb_id, user_token FROM v_usertoken WHERE area = @area AND (team = @team OR team = 'all') GROUP BY user_token";
                    // Tokens are chosen by the device's area and by a team equal to its care user
                    // or 'all', and GROUP BY user_token yields each token once. Each device opens
                    // its own connection for this lookup.
                    DataTable dt_token = new DataTable();

                    
                    //建立與資料庫的連結
                    try
                    {
                        using (MySqlConnection con_getmetrial = new MySqlConnection(databaseInfo))
                        {
                            con_getmetrial.Open();

                            using (MySqlCommand cmd_userinfo = new MySqlCommand(sql, con_getmetrial))
                            {
                                // A null area or care user is bound as an empty string.
                                cmd_userinfo.Parameters.AddWithValue("@area", alarmLog.area ?? "");
                                cmd_userinfo.Parameters.AddWithValue("@team", alarmLog.careUser ?? "");
                                using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd_userinfo))
                                {
                                    adapter.Fill(dt_token);
                                }
                            }
                            con_getmetrial.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed lookup marks the response 500, but the loop goes on. dt_token
                        // stays empty, so this device gets no push while later devices are still
                        // processed.
                        Console.WriteLine(ex);
                        Response.StatusCode = StatusCodes.Status500InternalServerError;
                    }
                    if (dt_token.Rows.Count != 0)
                    {
                        for (int j = 0; j < dt_token.Rows.Count; j++)
                        {
                            // The same Alert is reused for every token; only to changes before
                            // each serialization.
                            alert.to = dt_token.Rows[j]["user_token"].ToString();
                            // The post uses a relative path, so the returned client must carry a
                            // base address.
                            var client = HttpClientManager.GetFcmHttpClient();
                            
                            string alertJson = JsonSerializer.Serialize(alert);
                            using var response = await client.PostAsync("/fcm/send", new StringContent(
                                alertJson, Encoding.UTF8, "application/json"
                            ));

                            // A non-success reply throws outside any try, so the remaining tokens
                            // and devices are not sent and the exception leaves the action.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                    
                }
            }
        }
        /// <summary>
        /// Acknowledges an error: a null body returns 404. Otherwise the update result becomes 200,
        /// or 500 with its error message.
        /// </summary>
        [HttpPut]
        public IActionResult Put([FromBody] AlarmLog alarmLog)
        {
            if (alarmLog == null)
            {
                return NotFound();
            }

            DatabaseResult databaseResult = UpdateError(alarmLog);
            APIResult aPIResult = new APIResult() { success = databaseResult.isSuccess, errorMessage = databaseResult.errorMessage };
            return (aPIResult.success) ? Ok(new BaseResponseBody<APIResult>(aPIResult)) : StatusCode(500, new BaseResponseBody<APIResult>(aPIResult));
        }
        private DatabaseResult UpdateError(AlarmLog alarmLog)
        {
            // tb_no is escaped before going into the literal; a null tb_no becomes '' and matches
            // only rows whose tb_no is empty.
            string sql = "UPDATE tb_error SET p_status = 'Y' WHERE tb_no = '" + (alarmLog.tb_no == null ? "" : MySqlHelper.EscapeString(alarmLog.tb_no)) + "'";
            return DatabaseManager.ExecuteNonQuery( sql);
        }
    }
}
