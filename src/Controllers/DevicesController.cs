/*
 * Creates, searches, updates and soft-deletes device records in tb_device on the database whose
 * connection string FileManager.GetDatabaseInfo returns. POST creates a device when keyword is
 * null and otherwise searches active devices; PUT updates and DELETE marks a device inactive, each
 * through a private helper. Create, update and delete build their SQL by concatenating values
 * passed through EscapeValue and run it with DatabaseManager.ExecuteNonQuery, whose DatabaseResult
 * decides between 200 and 500. Search and the duplicate check use parameterized commands on their
 * own connections.
 */
using System;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using melsafen.Model;
using melsafen.Manager;

namespace melsafen.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    public class DevicesController : Controller
    {
        /// <summary>
        /// A null body gives 404. A null keyword selects create; any other keyword, including an
        /// empty one, runs a search, and a search always reports success with the list it found.
        /// </summary>
        [HttpPost]
        public IActionResult Post([FromBody] Device device)
        {
            //  1.  Error Exception
            if (device == null)
                return NotFound();

            //  2.  Keyword Search
            if (device.keyword == null)
            {
                //  2.1  Create                
                DatabaseResult result = CreateDevice(device);

                APIResult error = new APIResult();
                error.success = result.isSuccess;
                error.errorMessage = result.errorMessage;

                if (error.success)
                    return Ok(new BaseResponseBody<APIResult>(error));
                else
                    return StatusCode((int)System.Net.HttpStatusCode.InternalServerError, new BaseResponseBody<APIResult>(error));
            }
            else
            {
                //  2.2 Select
                List<BaseDevice> devices = SelectDevices(device);

                APIResult result = new APIResult();
                result.success = true;
                result.errorMessage = "";
                result.result = devices;

                return Ok(new BaseResponseBody<APIResult>(result));
            }
        }


        [HttpPut]
        public IActionResult Put([FromBody] Device device)
        {
            if (device == null)
                return NotFound();

            DatabaseResult result = UpdateDevice(device);

            APIResult error = new APIResult();
            error.success = result.isSuccess;
            error.errorMessage = result.errorMessage;

            if (error.success)
                return Ok(new BaseResponseBody<APIResult>(error));
            else
                return StatusCode((int)System.Net.HttpStatusCode.InternalServerError, new BaseResponseBody<APIResult>(error));
        }
        

        [HttpDelete]
        public IActionResult Delete([FromBody] Device device)
        {
            if (device == null)
                return NotFound();

            // Only device.no is used; the other fields of the body are ignored.
            DatabaseResult result = DeleteDevice(device.no);

            APIResult error = new APIResult();
            error.success = result.isSuccess;
            error.errorMessage = result.errorMessage;

            if (error.success)
                return Ok(new BaseResponseBody<APIResult>(error));
            else
                return StatusCode((int)System.Net.HttpStatusCode.InternalServerError, new BaseResponseBody<APIResult>(error));
        }
        

        /// <summary>
        /// Returns only devices with tb_status 'Y' whose room_id starts with unit and whose ID,
        /// name or room contains keyword. Example: unit "3" and keyword "A" bind "3%" and "%A%". A
        /// null unit binds "%", which matches every non-null room_id.
        /// </summary>
        private List<BaseDevice> SelectDevices(Device device)
        {
            string sql = "SELECT tb_no, tb_deviceid, room_id, tb_devicename FROM tb_device ";
            sql += "WHERE tb_status = 'Y' ";
            sql += @" AND room_id LIKE @unit ";
            sql += @" AND (tb_deviceid LIKE @keyword OR tb_devicename LIKE @keyword OR room_id LIKE @keyword)";
            List<BaseDevice> devices = new List<BaseDevice>();

            string conn = FileManager.GetDatabaseInfo();

            using (MySqlConnection Conn = new MySqlConnection(conn))
            {
                Conn.Open();

                using (MySqlCommand Command = new MySqlCommand(sql, Conn))
                {
                    Command.Parameters.AddWithValue("@unit", device.unit + "%");
                    Command.Parameters.AddWithValue("@keyword", "%" + device.keyword + "%");

                    using (MySqlDataReader reader = Command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            BaseDevice dev = new BaseDevice();
                            dev.no = reader["tb_no"].ToString();
                            dev.deviceID = reader["tb_deviceid"].ToString();
                            dev.roomID = reader["room_id"].ToString();
                            dev.deviceName = reader["tb_devicename"].ToString();

                            devices.Add(dev);
                        }
                    }
                }
                Conn.Close();
            }

            return devices;
        }

        /// <summary>
        /// Fails with a message and inserts nothing when any tb_device row already has this
        /// deviceID, whatever its status. Otherwise the status flag chooses the columns: true
        /// stores the user as in_user with status 'Y'; false stores it as out_user together with
        /// out_date and status 'N'.
        /// </summary>
        private DatabaseResult CreateDevice(Device device)
        {
            string sql = "";
            // Exist DeviceID
            if (CheckDeviceID(device.deviceID))
            {
                // error deviceID
                string error = "deviceID is overdue";
                return new DatabaseResult(false, error);
            }

            if (device.status)
            {
                sql += "INSERT INTO tb_device (tb_deviceid, tb_devicename, in_date, room_id, device_ip, tb_other, in_user, tb_status)  VALUES ";
                sql += @"('" + EscapeValue(device.deviceID) + "', '" + EscapeValue(device.deviceName) + "', '" + EscapeValue(device.inDate) + "', " + "'" + EscapeValue(device.roomID) + "'," + "'" + EscapeValue(device.deviceIP) + "', '" + EscapeValue(device.other) + "', '" + EscapeValue(device.user) + "', 'Y') ";

            }
            else
            {
                sql += "INSERT INTO tb_device (tb_deviceid, tb_devicename, in_date, room_id, device_ip, tb_other, out_user, out_date, tb_status)  VALUES ";
                sql += @"('" + EscapeValue(device.deviceID) + "', '" + EscapeValue(device.deviceName) + "', '" + EscapeValue(device.inDate) + "', " + "'" + EscapeValue(device.roomID) + "'," + "'" + EscapeValue(device.deviceIP) + "', '" + EscapeValue(device.other) + "', '" + EscapeValue(device.user) + "',  '" + EscapeValue(device.outDate) + "', 'N') ";
            }

            return DatabaseManager.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Overwrites the row whose tb_no equals device.no. A false status also clears room_id to
        /// NULL, records the user as out_user with out_date and sets status 'N'. A true status
        /// writes in_user and status 'Y' and leaves out_user and out_date as they were.
        /// </summary>
        private DatabaseResult UpdateDevice(Device device)
        {
            string sql = "";

            if (device.status)
            {
                sql += "UPDATE tb_device SET tb_deviceid = '" + EscapeValue(device.deviceID) + "', tb_devicename = '" + EscapeValue(device.deviceName) + "', in_date = '" + EscapeValue(device.inDate) + "', ";
                sql += "room_id = '" + EscapeValue(device.roomID) + "', device_ip = '" + EscapeValue(device.deviceIP) + "', tb_other = '" + EscapeValue(device.other) + "', in_user = '" + EscapeValue(device.user) + "', tb_status = 'Y' ";
                sql += "WHERE tb_no = '" + EscapeValue(device.no) + "'";
            }
            else
            {
                sql += "UPDATE tb_device SET tb_deviceid = '" + EscapeValue(device.deviceID) + "', tb_devicename = '" + EscapeValue(device.deviceName) + "', in_date = '" + EscapeValue(device.inDate) + "', ";
                sql += "room_id = NULL, device_ip = '" + EscapeValue(device.deviceIP) + "', tb_other = '" + EscapeValue(device.other) + "', out_user = '" + EscapeValue(device.user) + "', " ;
                sql += "out_date = '" + EscapeValue(device.outDate) + "', ";
                sql += "tb_status = 'N' ";
                sql += "WHERE tb_no = '" + EscapeValue(device.no) + "'";
            }

            return DatabaseManager.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Marks the device inactive rather than removing the row. The device drops out of searches
        /// but still counts in CheckDeviceID, which blocks reuse of its deviceID on create.
        /// </summary>
        private DatabaseResult DeleteDevice(string no)
        {
            string sql = "UPDATE tb_device SET tb_status = 'N' WHERE tb_no = '" + EscapeValue(no) + "'";

            return DatabaseManager.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// True when at least one row has this tb_deviceid, regardless of tb_status.
        /// </summary>
        private bool CheckDeviceID(string id)
        {
            string sql = "SELECT tb_no FROM tb_device WHERE tb_deviceid = @id";
            bool ret = false;
            string conn = FileManager.GetDatabaseInfo();

            using (MySqlConnection Conn = new MySqlConnection(conn))
            {
                Conn.Open();

                using (MySqlCommand Command = new MySqlCommand(sql, Conn))
                {
                    Command.Parameters.AddWithValue("@id", id);

                    using (MySqlDataReader reader = Command.ExecuteReader())
                    {
                        ret = reader.HasRows;
                    }
                }
                Conn.Close();
            }

            return ret;
        }

        /// <summary>
        /// Escapes the value's string form for use inside single quotes. Null comes back as null,
        /// and concatenating null yields an empty string, so a missing field is written as ''.
        /// </summary>
        private static string EscapeValue(object value)
        {
            return value == null ? null : MySqlHelper.EscapeString(value.ToString());
        }
    }
}
