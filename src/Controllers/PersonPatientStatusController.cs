/*
 * Returns hourly average heart and breath rates for one person's devices over roughly the last
 * five hours, with placeholder rows for hours that have no data. Post calls SelectPatientStatus,
 * which first reads the person's usage periods to build one parameterised OR clause per device and
 * date range. It then runs an hourly aggregate query with those clauses. The result is loaded into
 * a DataTable, and every hour from the newest to the oldest returned hour is filled in order. Any
 * exception message is stored in errorMessage, which Post reads after the call to set success.
 */
using melsafen.Manager;
using melsafen.Model;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace melsafen.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    [ApiController]
    public class PersonPatientStatusController : ControllerBase
    {
        /// <summary>
        /// Empty means success, and Post only reads it after SelectPatientStatus returns. Each
        /// catch block overwrites it, so a later failure replaces an earlier message.
        /// </summary>
        private string errorMessage = "";

        [HttpPost]
        public IActionResult Post([FromBody] PersonPatientStatus pps)
        {
            // tb_id selects the database, while ipuser_id selects whose usage periods and readings
            // are returned.
            var res = SelectPatientStatus(pps.tb_id, pps.device_id, pps.ipuser_id);
            var apiResult = new APIResult
            {
                success = errorMessage.Length == 0,
                errorMessage = errorMessage,
                result = new { res },
            };
            return Ok(new { apiResult });
        }

        private List<PPS_response> SelectPatientStatus(string tb_id, string device_id, string ipuser_id)
        {
            // The connection string comes from tb_id, so every query in this method runs against
            // that database.
            var databaseInfo = FileManager.GetDatabaseInfoID(tb_id);
            var deviceCondition = "";
            var conditionValues = new Dictionary<string, object>();
            DataTable dtUsageList = new DataTable();
            // Picks finished sessions (status 'N' with an out_date) and sessions with status 'Y'
            // whatever their out_date, in tb_no order.
            var sqlSelectDeviceID = "SELECT tb_ipuserid, tb_deviceid, in_date, out_date FROM tb_usagelist WHERE (tb_ipuserid = @ipuser_id AND out_date IS NOT NULL AND tb_status = 'N') OR (tb_ipuserid = @ipuser_id AND tb_status = 'Y') ORDER BY tb_no";
            try
            {
                using (MySqlConnection conn = new MySqlConnection(databaseInfo))
                {
                    conn.Open();
                    using (MySqlCommand cmd = new MySqlCommand(sqlSelectDeviceID, conn))
                    {
                        cmd.Parameters.AddWithValue("@ipuser_id", ipuser_id);
                        using (MySqlDataAdapter sda = new MySqlDataAdapter(cmd))
                        {
                            sda.Fill(dtUsageList);
                            for (int i = 0; i < dtUsageList.Rows.Count; i++)
                            {
                                DateTime dtIn, dtOut;
                                // A NULL out_date turns into an empty string through DBNull, so an
                                // open session runs up to the current time.
                                if (dtUsageList.Rows[i]["out_date"].ToString().Length == 0)
                                {
                                    dtIn = DateTime.Parse(dtUsageList.Rows[i]["in_date"].ToString());
                                    dtOut = DateTime.Now;
                                }
                                else
                                {
                                    dtIn = DateTime.Parse(dtUsageList.Rows[i]["in_date"].ToString());
                                    dtOut = DateTime.Parse(dtUsageList.Rows[i]["out_date"].ToString());
                                }
                                // Each usage row gets its own indexed parameters, such as
                                // @device0, @in0 and @out0. The dates are cut to the day, so the
                                // date() comparisons include both whole end days.
                                conditionValues["@device" + i] = dtUsageList.Rows[i]["tb_deviceid"].ToString();
                                conditionValues["@in" + i] = dtIn.ToString("yyyy-MM-dd");
                                conditionValues["@out" + i] = dtOut.ToString("yyyy-MM-dd");
                                deviceCondition = deviceCondition + " (a.tb_deviceid = @device" + i + " AND date(a.tb_devicetime) >=@in" + i + " AND date(a.tb_devicetime)<=@out" + i + " AND (c.tb_no = @ipuser_id)) OR";
                            }
                        }
                    }
                    // Removes the trailing "OR" from the last clause. Math.Max keeps an empty
                    // string at length 0 when there were no rows.
                    deviceCondition = deviceCondition.Substring(0, Math.Max(deviceCondition.Length - 2, 0));
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            // Reached with an empty condition when there are no usage rows or when the first query
            // threw.
            if (deviceCondition.Length == 0)
            {
                return new List<PPS_response>();
            }
            // Every generated clause refers to @ipuser_id, so it is added to the same parameter
            // set.
            conditionValues["@ipuser_id"] = ipuser_id;
            // The cutoff is NOW() truncated to the hour minus five hours. At 14:37 this keeps
            // readings after 09:00:00. Rows are grouped by hour of day and put in newest-first
            // order.
            var sqlCommand = "SELECT c.name,c.gender,d.room_id AS pst_name,b.tb_ipuserid,HOUR(a.tb_devicetime) AS tb_hour,a.tb_deviceID,ROUND(AVG(a.tb_heart),2) AS tb_heart,ROUND(AVG(a.tb_breath),2) AS tb_breath FROM tb_minuteData AS a\r\n" +
              "              LEFT JOIN tb_usagelist AS b\r\n" +
              "              ON a.tb_deviceID = b.tb_deviceid\r\n" +
              "              LEFT JOIN tb_daltaloruser AS c\r\n" +
              "              ON b.tb_ipuserid = c.tb_no\r\n" +
              "              LEFT JOIN v_room_mapping AS d\r\n" +
              "              ON a.tb_deviceID = d.deviceID\r\n" +
              "              WHERE (" + deviceCondition + ") AND a.tb_devicetime > DATE_SUB(DATE_FORMAT(NOW(),'%Y-%m-%d %H'), INTERVAL 5 HOUR) GROUP BY tb_hour ORDER BY MAX(a.tb_devicetime) DESC";
            var data = new List<PPS_response>();
            // Unlike the other two queries, this one is not inside a try block, so an exception
            // here propagates out of Post.
            using (MySqlConnection conn = new MySqlConnection(databaseInfo))
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(sqlCommand, conn))
                {
                    foreach (var conditionValue in conditionValues)
                    {
                        cmd.Parameters.AddWithValue(conditionValue.Key, conditionValue.Value);
                    }
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var show = new PPS_response()
                            {
                                room_id = dr["pst_name"].ToString(),
                                user_name = dr["name"].ToString(),
                                heart = dr["tb_heart"].ToString(),
                                breath = dr["tb_breath"].ToString(),
                                hour = dr["tb_hour"].ToString(),
                            };
                            data.Add(show);
                        }
                    }
                }
                conn.Close();
            }

            // The same query and parameters are run again into a DataTable so that rows can be
            // looked up by hour and gaps filled.
            DataTable dtPPS = new DataTable();
            try
            {
                using (MySqlConnection conn = new MySqlConnection(databaseInfo))
                {
                    conn.Open();
                    using (MySqlCommand cmd = new MySqlCommand(sqlCommand, conn))
                    {
                        foreach (var conditionValue in conditionValues)
                        {
                            cmd.Parameters.AddWithValue(conditionValue.Key, conditionValue.Value);
                        }
                        using (MySqlDataAdapter sda = new MySqlDataAdapter(cmd))
                        {
                            sda.Fill(dtPPS);
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                errorMessage = ex.Message;
            }
            var dataLoop = new List<PPS_response>();
            if (dtPPS.Rows.Count > 0)
            {
                List<int> listCheck = new List<int>();
                // Clone copies only the schema. The table is still empty, so columns 6 and 7
                // (tb_heart and tb_breath in the select order) can be retyped to string to hold
                // "--".
                DataTable dtFinal = dtPPS.Clone();
                dtFinal.Columns[6].DataType = typeof(string);
                dtFinal.Columns[7].DataType = typeof(string);
                // Because of the newest-first ordering, row 0 holds the latest hour and the last
                // row holds the oldest.
                int maxHour = int.Parse(dtPPS.Rows[0]["tb_hour"].ToString());
                int minHour = int.Parse(dtPPS.Rows[dtPPS.Rows.Count - 1]["tb_hour"].ToString());
                // For example, maxHour 1 and minHour 22 give (1-22+24)%24+1 = 4, and the loop
                // below yields the hours 1, 0, 23 and 22.
                int countFive = (maxHour - minHour + 24) % 24 + 1; // the hours may pass midnight
                for (int i = 0; i < countFive; i++)
                {
                    listCheck.Add((maxHour - i + 24) % 24);
                }
                for (int i = 0; i < listCheck.Count; i++)
                {
                    for (int j = 0; j < dtPPS.Rows.Count; j++)
                    {
                        // Both sides are compared as strings without padding, for example "9" and
                        // "9".
                        if (listCheck[i].ToString() == dtPPS.Rows[j]["tb_hour"].ToString())
                        {
                            dtFinal.ImportRow(dtPPS.Rows[j]);
                            break;
                        }
                        // No row matched this hour. A placeholder is added that copies name, room
                        // and device from the last row and shows "--" for both rates.
                        if (j == dtPPS.Rows.Count - 1)
                        {
                            DataRow drFinal = dtFinal.NewRow();
                            drFinal["name"] = dtPPS.Rows[j]["name"].ToString();
                            drFinal["pst_name"] = dtPPS.Rows[j]["pst_name"].ToString();
                            drFinal["tb_ipuserid"] = dtPPS.Rows[j]["tb_ipuserid"].ToString();
                            drFinal["tb_hour"] = listCheck[i].ToString();
                            drFinal["tb_deviceID"] = dtPPS.Rows[j]["tb_deviceID"].ToString();
                            drFinal["tb_heart"] = "--";
                            drFinal["tb_breath"] = "--";
                            dtFinal.Rows.Add(drFinal);
                        }
                    }
                }
                if (dtFinal.Rows.Count > 0)
                {
                    for (int k = 0; k < dtFinal.Rows.Count; k++)
                    {
                        var show = new PPS_response()
                        {
                            room_id = dtFinal.Rows[k]["pst_name"].ToString(),
                            user_name = dtFinal.Rows[k]["name"].ToString(),
                            heart = dtFinal.Rows[k]["tb_heart"].ToString(),
                            breath = dtFinal.Rows[k]["tb_breath"].ToString(),
                            hour = dtFinal.Rows[k]["tb_hour"].ToString()+":00",
                        };
                        dataLoop.Add(show);
                    }
                }
            }
            return dataLoop;
        }
    }
}
