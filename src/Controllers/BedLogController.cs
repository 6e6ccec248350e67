/*
 * Returns one device's heart, breath and motion rows from v_bodyLog between two dates. Post passes
 * customer, deviceID and the date strings to SelectData, which chooses the database from customer,
 * runs the parameterized query and maps each row to a BedLog_Data. Post then sets success from
 * whether errorMessage is still empty.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using melsafen.Model;
using melsafen.Manager;
using System.Data;

namespace melsafen.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class BedLogController : ControllerBase
    {
        /// <summary>
        /// Only SelectData's catch sets this. Post reads it after the call to fill success and
        /// errorMessage.
        /// </summary>
        private string errorMessage = "";

        // POST api/<BedLogController>
        [HttpPost]
        public IActionResult Post([FromBody] BedLog bedlog)
        {
            var body = SelectData(bedlog.customer, bedlog.deviceID, bedlog.Start_Date, bedlog.End_Date);

            APIResult res = new APIResult
            {
                success = errorMessage.Length == 0,
                errorMessage = errorMessage,
                result = new { body = body }
            };

            return Ok(new { result = res });
        }

        private List<BedLog_Data> SelectData(string customer, string deviceID, string Start_Date, string End_Date)
        {
            string connectionString = FileManager.GetDatabaseInfoID(customer);

            // The appended "\r\n\r\n" separates @end_date from ORDER BY so the two do not run
            // together. BETWEEN includes both end dates, and rows come back ordered by 日期, then
            // 時間.
            string sqlstring = $@"SELECT 
	                            日期,
	                            時間,
	                            床號,
                                設備ID,
	                            姓名,
	                            性別,
	                            心率,
	                            呼吸,
	                            體動
                              FROM v_bodyLog
                              WHERE v_bodyLog.設備ID = @deviceID AND v_bodyLog.`日期` BETWEEN @start_date AND @end_date" + "\r\n\r\n                              ORDER BY 日期,時間";


            // The list is created before the try, so a failure still returns a list. It is empty
            // if the query never ran, or holds the rows read before the exception.
            List < BedLog_Data > result = new List<BedLog_Data> { };
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    using (MySqlCommand msc = new MySqlCommand(sqlstring, conn))
                    {
                        msc.Parameters.AddWithValue("@deviceID", deviceID);
                        msc.Parameters.AddWithValue("@start_date", Start_Date);
                        msc.Parameters.AddWithValue("@end_date", End_Date);
                        using (var reader = msc.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                BedLog_Data data = new BedLog_Data
                                {
                                    log_Date = reader["日期"].ToString(),
                                    log_Time = reader["時間"].ToString(),
                                    deviceID = reader["設備ID"].ToString(),
                                    heart = reader["心率"].ToString(),
                                    breath = reader["呼吸"].ToString(),
                                    motion = reader["體動"].ToString()
                                };
                                result.Add(data);
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                // The message is the only error signal to the caller. Rows already added stay in
                // result and are sent alongside it.
                errorMessage = ex.Message;
            }

            return result;
        }
    }
}
