/*
 * Returns one device's 離床 events from v_eventLog between two dates. Post passes customer, deviceID
 * and the date strings to SelectData, which picks the database from customer, reads the matching
 * rows in date and time order and maps each to a BedStatus_Data. success in the reply is true only
 * when no exception was caught.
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
    public class BedStatusController : ControllerBase
    {
        private string errorMessage = "";

        // POST api/<BedStatusController>
        [HttpPost]
        public IActionResult Post([FromBody] BedStatus bedstatus)
        {
            var body = SelectData(bedstatus.customer, bedstatus.deviceID, bedstatus.Start_Date, bedstatus.End_Date);

            APIResult res = new APIResult
            {
                success = errorMessage.Length == 0,
                errorMessage = errorMessage,
                result = new { body = body }
            };

            return Ok(new { result = res });
        }

        private List<BedStatus_Data> SelectData(string customer, string deviceID, string Start_Date, string End_Date)
        {
            string connectionString = FileManager.GetDatabaseInfoID(customer);

            // Besides the parameterized device and date bounds, the query fixes 事件 to '離床', so
            // every returned row's leave field holds that same text. BETWEEN includes both end
            // dates. The appended "\r\n" keeps ORDER BY from joining the closing quote of the
            // literal.
            string sqlstring = $@"SELECT 
	                            日期,
	                            時間,
	                            床號,
                                設備ID,
	                            姓名,
	                            性別,
	                            事件
                               FROM v_eventLog
                               WHERE v_eventLog.設備ID = @deviceID AND v_eventLog.`日期` BETWEEN @start_date AND @end_date AND 事件 = '離床'" + "\r\n                               ORDER BY 日期,時間";


            // The list is built before the try, so on failure the reply still carries a list with
            // whatever rows were read, together with the error message.
            List<BedStatus_Data> result = new List<BedStatus_Data> { };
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
                                BedStatus_Data data = new BedStatus_Data
                                {
                                    log_Date = reader["日期"].ToString(),
                                    log_Time = reader["時間"].ToString(),
                                    deviceID = reader["設備ID"].ToString(),
                                    leave = reader["事件"].ToString()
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
                // Post turns a non-empty message into success = false. Rows read before the
                // exception are still returned in body.
                errorMessage = ex.Message;
            }

            return result;
        }
    }
}
