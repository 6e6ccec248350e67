/*
 * Answers a POST with the current day's v_errorlog rows for one person, keeping only rows whose 心率
 * or 呼吸 is not '0'. Post passes tb_id and user_name to SelectPatientStatus, which picks the
 * database from tb_id, reads the matching rows in 事件時間 order and turns each into an Abnormal_list.
 * Post then wraps that list in an APIResult. Nothing is caught, so a failed connection or query
 * surfaces as an exception rather than through errorMessage.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using melsafen.Model;
using melsafen.Manager;

namespace melsafen.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    [ApiController]
    public class AbnormalController : ControllerBase
    {
        // POST api/<AbnormalController>
        [HttpPost]
        public IActionResult Post([FromBody] Abnormal Abnormal)
        {
            var body = SelectPatientStatus(Abnormal.tb_id, Abnormal.user_name, Abnormal.event_time);

            // success is fixed at true and errorMessage at empty, because any failure in
            // SelectPatientStatus has already thrown before this point.
            APIResult res = new APIResult
            {
                success = true,
                errorMessage = "",
                result = new { body = body}
            };

            // The client receives { result: { success, errorMessage, result: { body: [...] } } },
            // so the list sits two levels below the outer result.
            return Ok(new { result = res });
        }

        private List<Abnormal_list> SelectPatientStatus(string tb_id, string user_name, string event_time)
        {
            
            List<Abnormal_list> result = new List<Abnormal_list>();
            // DATE_FORMAT(NOW(), '%Y-%m-%d') gives today's date on the database server, which
            // compares as that day's midnight. A row logged at 08:00 today passes, and one logged
            // at 23:00 yesterday does not. Rows where both 心率 and 呼吸 equal '0' are dropped.
            string sqlsrc = $@"SELECT * FROM v_errorlog WHERE 事件時間 >= DATE_FORMAT(NOW(), '%Y-%m-%d') AND  姓名 = @user_name AND (心率 <> '0' OR 呼吸 <> '0')  ORDER BY 事件時間";

            string db_str = FileManager.GetDatabaseInfoID(tb_id);
            DateTime utcTime = new DateTime();
            
            using (MySqlConnection conn = new MySqlConnection(db_str))
            {
                conn.Open();
                using (MySqlCommand msc = new MySqlCommand(sqlsrc, conn))
                {
                    msc.Parameters.AddWithValue("@user_name", user_name);
                    using (var reader = msc.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The column is turned into text and parsed back with the current
                            // culture. Only its time of day survives, as HH:mm:ss, so a reading at
                            // 14:05:09 on any day becomes "14:05:09".
                            utcTime = Convert.ToDateTime(reader["事件時間"].ToString());
                            Abnormal_list data = new Abnormal_list
                            {
                                device = reader["設備"].ToString(),
                                name = reader["姓名"].ToString(),
                                gender = reader["性別"].ToString(),
                                event_time = utcTime.ToString("HH:mm:ss"),
                                heart = reader["心率"].ToString(),
                                breath = reader["呼吸"].ToString(),
                                motion = reader["體動"].ToString(),
                                heart_setting = reader["心率設定值"].ToString(),
                                breath_setting = reader["呼吸設定值"].ToString(),
                                event_name = reader["事件"].ToString(),
                                p_status = reader["處理狀態"].ToString(),
                                p_person = reader["處理人員"].ToString(),
                                
                            };
                            result.Add(data);
                        }
                    }
                }
                conn.Close();
            }
            return result;
        }
    }
}
