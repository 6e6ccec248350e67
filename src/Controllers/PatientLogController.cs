/*
 * ASP.NET Core API controllers that read and write patient-to-device usage records in MySQL, list
 * free or assigned beds, and build a live status board with colour codes. Requests are dispatched
 * on a keyword or action string to private helpers. Each helper builds one SQL string, with every
 * value passed through EscapeSql, and runs it on a fresh connection. PatientLogController writes
 * rows to tb_usagelist whose tb_status the other queries read: 'Y' marks an active assignment, and
 * 'N' is what the search for unplaced patients looks for. PatientStatusController reads from a
 * database chosen per request and turns raw readings into display colours.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using MySql.Data.MySqlClient;
using Microsoft.Extensions.Configuration;

using melsafen.Manager;
using melsafen.Model;

namespace melsafen.Controllers
{
    /// <summary>
    /// Routed under api/PatientLog. GET reads default values, care settings or a room's thresholds.
    /// POST searches patients. PUT inserts or changes usage rows. Every read helper maps each
    /// column with ToString, so all returned values are strings, and a NULL column comes back as an
    /// empty string because DBNull.ToString gives "".
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    public class PatientLogController : Controller
    {
        // GET: api/<controller>
        [HttpGet("{keyword}")]
        /// <param name="keyword">default, case_setting, {裝置ID or Room ID}</param>
        public IActionResult Get(string keyword)
        {
            // A missing keyword gives a plain 404 with no response wrapper.
            if (keyword == null)
            {
                return NotFound();
            }

            Model.APIResult apiResult = new Model.APIResult();

            // Matching uses ToLowerInvariant, so "Default" or "DEFAULT" also land here. The two
            // reserved words are tested before the fallback, so a room whose id is literally
            // "default" or "case_setting" cannot be queried through this endpoint.
            if (keyword.ToLowerInvariant() == "default")
            {
                // Returns every row of tb_default_value with no filter.
                List<Model.PatientDefaultSetting> defaultSettingList = SelectDefaultSetting();

                apiResult.success = true;
                apiResult.errorMessage = "";
                apiResult.result = defaultSettingList;
            }
            else if (keyword.ToLowerInvariant() == "case_setting")
            {
                // Only project rows whose psort is 'settings' are returned.
                List<Model.CareSetting> careSettingList = SelectCareSetting();

                apiResult.success = true;
                apiResult.errorMessage = "";
                apiResult.result = careSettingList;
            }
            else
            {
                // Any other keyword is used as a room_id filter. An unknown room gives an empty
                // list with success true, not a 404.
                List<Model.BasePatientLog> basePatientLogList = SelectPatientSetting(keyword);

                apiResult.success = true;
                apiResult.errorMessage = "";
                apiResult.result = basePatientLogList;
            }

            // All three branches report success. Exceptions from the database are not caught in
            // this method.
            return Ok(new BaseResponseBody<Model.APIResult>(apiResult));

        }

        // POST api/<controller>
        [HttpPost]
        public IActionResult Post([FromBody] Model.PatientUsage patientUsage)
        {
            // Both searches run only when the body and its keyword are present. Otherwise the
            // response is 404.
            if (patientUsage != null && patientUsage.keyword != null)
            {
                // Patients tied to a usage row that is not 'N', filtered by unit and keyword.
                List<Model.BasePatientUsage> basePatientLogWithRoomIDList = SelectPatientLogWithRoomID(patientUsage);
                // Patients with no usage row, or whose latest row is 'N', filtered by keyword
                // only.
                List<Model.BasePatientUsage> basePatientLogWithoutRoomIDList = SelectPatientLogWithoutRoomID(patientUsage);

                // The response body holds two lists, withRoomID and withoutRoomID, each filled by
                // its own query on its own connection.
                Model.PatientLogResult patientLogResult = new Model.PatientLogResult {
                    withRoomID = basePatientLogWithRoomIDList,
                    withoutRoomID = basePatientLogWithoutRoomIDList
                };

                Model.APIResult apiResult = new Model.APIResult {
                    success = true,
                    errorMessage = "",
                    result = patientLogResult
                };

                return Ok(new BaseResponseBody<Model.APIResult>(apiResult));
            }

            return NotFound();

        }

        // PUT api/<controller>
        [HttpPut]
        public IActionResult Put([FromBody] Model.PatientLog patientLog)
        {
            // A missing body or action gives 404 rather than 400.
            if (patientLog == null || patientLog.action == null)
            {
                return NotFound();
            }

            Model.APIResult apiResult = new Model.APIResult();

            // Dispatch on action, case-insensitive. "use" inserts a row, "update" rewrites
            // thresholds, and "remand" closes active rows.
            if (patientLog.action.ToLowerInvariant() == "use")
            {
                // Inserts a new usage row built from the request fields.
                Model.DatabaseResult databaseResult = CreatePatientLog(patientLog);

                apiResult.success = databaseResult.isSuccess;
                apiResult.errorMessage = databaseResult.errorMessage;
                apiResult.result = databaseResult;
            }
            else if (patientLog.action.ToLowerInvariant() == "update")
            {
                // Rewrites the thresholds of the device's active ('Y') rows.
                Model.DatabaseResult databaseResult = UpdatePatientLog(patientLog);

                apiResult.success = databaseResult.isSuccess;
                apiResult.errorMessage = databaseResult.errorMessage;
                apiResult.result = databaseResult;
            }
            else if (patientLog.action.ToLowerInvariant() == "remand")
            {
                // Closes every active row for the request's room.
                Model.DatabaseResult databaseResult = RemandPatientLog(patientLog);

                apiResult.success = databaseResult.isSuccess;
                apiResult.errorMessage = databaseResult.errorMessage;
                apiResult.result = databaseResult;
            }
            else
            {
                // An unknown action returns 400 before any database call. Only errorMessage is set
                // here.
                apiResult.errorMessage = "action error";
                return BadRequest(new BaseResponseBody<Model.APIResult>(apiResult));
            }

            // DatabaseResult.isSuccess picks 200 or 500. The body is the same wrapper either way,
            // so clients can read errorMessage in both cases.
            if (apiResult.success)
            {
                return Ok(new BaseResponseBody<Model.APIResult>(apiResult));
            }
            
            return StatusCode(500, new BaseResponseBody<Model.APIResult>(apiResult));
            
        }

        /// <summary>
        /// Internal static so the sibling controllers can reuse it. It calls ToString on any value
        /// and passes the text through MySqlHelper.EscapeString so it can sit inside a
        /// single-quoted SQL literal. Null becomes an empty string, so a missing field is written
        /// as '' and a LIKE filter becomes '%%', which matches any non-NULL value. % and _ are not
        /// escaped, so they keep their wildcard meaning inside LIKE patterns.
        /// </summary>
        internal static string EscapeSql(object value)
        {
            return value == null ? "" : MySqlHelper.EscapeString(value.ToString());
        }

        private List<Model.PatientDefaultSetting> SelectDefaultSetting()
        {
            // SELECT * is mapped by column name, so renaming a column in tb_default_value breaks
            // the mapping below when the row is read.
            string sqlCommand = "SELECT * FROM tb_default_value";

            List<Model.PatientDefaultSetting> basePatientLogList = new List<Model.PatientDefaultSetting>();

            string connectingString = FileManager.GetDatabaseInfo();

            using (var connecting = new MySqlConnection(connectingString))
            {
                connecting.Open();

                using (var command = new MySqlCommand(sqlCommand, connecting))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        // The sleep window comes from time_start and time_end. The other_set
                        // column feeds other.
                        Model.PatientDefaultSetting basePatientLog = new Model.PatientDefaultSetting
                        {
                            title = reader["tb_name"].ToString(),

                            subTitle = reader["tb_subname"].ToString(),

                            valueMax = reader["value_max"].ToString(),

                            valueMin = reader["value_min"].ToString(),

                            leaveSecond = reader["time_leave"].ToString(),

                            sleepStart = reader["time_start"].ToString(),

                            sleepEnd = reader["time_end"].ToString(),

                            other = reader["other_set"].ToString()
                        };

                        basePatientLogList.Add(basePatientLog);
                    }

                // Closed explicitly before the using block disposes the connection. Dispose also
                // closes it if an exception escapes the loop.
                connecting.Close();
            }

            return basePatientLogList;
        }

        private List<Model.CareSetting> SelectCareSetting()
        {
            // The psort filter is a fixed literal, so no request data enters this query.
            string sqlCommand = "SELECT * FROM tb_project WHERE psort = 'settings'";

            List<Model.CareSetting> careSettingList = new List<Model.CareSetting>();

            string connectingString = FileManager.GetDatabaseInfo();

            using (var connecting = new MySqlConnection(connectingString))
            {
                connecting.Open();

                using (var command = new MySqlCommand(sqlCommand, connecting))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        // tb_no, pcaption and pvalue become no, description and value.
                        Model.CareSetting careSetting = new Model.CareSetting
                        {
                            no = reader["tb_no"].ToString(),

                            description = reader["pcaption"].ToString(),

                            value = reader["pvalue"].ToString()
                        };

                        careSettingList.Add(careSetting);
                    }

                connecting.Close();
            }

            return careSettingList;
        }

        private List<Model.BasePatientLog> SelectPatientSetting(string roomID)
        {
            // a1 holds active usage rows (tb_status 'Y'). a2 holds devices in the requested room
            // that have no out_date. The comma join with a WHERE on tb_deviceid acts as an inner
            // join. The result has one row per active usage bound to an in-service device in that
            // room, so a room with two such devices yields two rows. Column names such as
            // breth_min must match the table spelling exactly.
            string sqlCommand = "SELECT a1.heart_min, a1.heart_max, a1.breth_min, a1.breth_max, a1.time_leave, a1.sleep_start, a1.sleep_end, a1.other_1, a1.other_2, a1.other_3 " +
                                " FROM (SELECT * FROM tb_usagelist WHERE tb_status='Y') a1," +
                                $"(SELECT * FROM tb_device WHERE out_date IS NULL AND room_id='{EscapeSql(roomID)}') a2 " +
                                " WHERE a1.tb_deviceid=a2.tb_deviceid";

            List<Model.BasePatientLog> basePatientLogList = new List<Model.BasePatientLog>();

           string connectingString = FileManager.GetDatabaseInfo();

            using (var connecting = new MySqlConnection(connectingString))
            {
                connecting.Open();

                using (var command = new MySqlCommand(sqlCommand, connecting))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        // other_1, other_2 and other_3 map to turnOver, sputum and other.
                        // CreatePatientLog and UpdatePatientLog use the same mapping, so all three
                        // must stay in step.
                        Model.BasePatientLog basePatientLog = new Model.BasePatientLog
                        {
                            heartMin = reader["heart_min"].ToString(),

                            heartMax = reader["heart_max"].ToString(),

                            breathMin = reader["breth_min"].ToString(),

                            breathMax = reader["breth_max"].ToString(),

                            leaveSecond = reader["time_leave"].ToString(),

                            sleepStart = reader["sleep_start"].ToString(),

                            sleepEnd = reader["sleep_end"].ToString(),

                            turnOver = reader["other_1"].ToString(),

                            sputum = reader["other_2"].ToString(),

                            other = reader["other_3"].ToString()
                        };

                        basePatientLogList.Add(basePatientLog);
                    }

                connecting.Close();
            }

            return basePatientLogList;
        }

        private List<Model.BasePatientUsage> SelectPatientLogWithRoomID(Model.PatientUsage patientUsage)
        {

            // The inner query RIGHT JOINs patients onto usage rows whose tb_status is not 'N'.
            // Rows with NULL status are dropped, because != against NULL is not true. The outer
            // filter needs room_id to contain unit and the keyword to appear in name, IDnumber or
            // MR_no. For example, unit "3A" and keyword "12" match room "3A-05" for a patient
            // whose MR_no contains 12. A patient with two qualifying usage rows appears twice.
            // Results are ordered by room_id.
            string sqlCommand = "SELECT tb_no, room_id, name, age, gender" +
                                " FROM " +
                                " (SELECT A.tb_no, A.name ,A.IDnumber,A.age ,A.gender, B.room_id, A.MR_no FROM tb_daltaloruser AS A " +
                                " RIGHT JOIN tb_usagelist AS B ON A.tb_no = B.tb_ipuserid WHERE B.tb_status != 'N') AS Sub " +
                                $" WHERE room_id LIKE '%{EscapeSql(patientUsage.unit)}%' AND (name LIKE '%{EscapeSql(patientUsage.keyword)}%' " +
                                $" OR IDnumber LIKE '%{EscapeSql(patientUsage.keyword)}%' OR MR_no LIKE '%{EscapeSql(patientUsage.keyword)}%') " +
                                " ORDER BY room_id";

            List<Model.BasePatientUsage> basePatientUsageList = new List<Model.BasePatientUsage>();

            string connectingString = FileManager.GetDatabaseInfo();

            using (var connecting = new MySqlConnection(connectingString))
            {
                connecting.Open();

                using (var command = new MySqlCommand(sqlCommand, connecting))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                {
                    // tb_no here is the patient's tb_no (A.tb_no), not the usage row's. Usage rows
                    // with no matching patient have NULL name, IDnumber and MR_no, so the LIKE
                    // filter drops them.
                    Model.BasePatientUsage basePatientUsage = new Model.BasePatientUsage
                    {
                        no = reader["tb_no"].ToString(),

                        roomID = reader["room_id"].ToString(),

                        name = reader["name"].ToString(),

                        age = reader["age"].ToString(),

                        gender = reader["gender"].ToString()
                    };

                        basePatientUsageList.Add(basePatientUsage);
                }

                connecting.Close();
            }

            return basePatientUsageList;
        }

        private List<Model.BasePatientUsage> SelectPatientLogWithoutRoomID(Model.PatientUsage patientUsage)
        {
            // Sub2 keeps, for each tb_ipuserid, only the usage row with the largest tb_no, which
            // is the most recently inserted. The LEFT JOIN then keeps patients with no usage row
            // at all (tb_ipuserid IS NULL) or whose latest row has status 'N'. Example: rows 5 'N'
            // and 9 'Y' for one patient mean row 9 is latest, so that patient is excluded. A
            // patient with only row 5 'N' is included. The keyword filter has no unit condition
            // and no ORDER BY, so row order is not specified.
            string sqlCommand = "SELECT tb_no, name, age, gender" +
                                " FROM " +
                                " (SELECT A.tb_no, A.name, A.age, A.gender, A.IDnumber, A.MR_no FROM tb_daltaloruser AS A " +
                                " LEFT JOIN (SELECT * FROM" +
                                    " (SELECT * FROM tb_usagelist AS B ORDER BY B.tb_no DESC LIMIT 99999) AS Sub " +
                                    " WHERE tb_no = (SELECT MAX(C.tb_no) FROM tb_usagelist AS C WHERE C.tb_ipuserid = Sub.tb_ipuserid)) AS Sub2" +
                                " ON A.tb_no = Sub2.tb_ipuserid WHERE tb_ipuserid IS NULL OR tb_status = 'N') AS Sub3 " +
                                $" WHERE name LIKE '%{EscapeSql(patientUsage.keyword)}%' OR IDnumber LIKE '%{EscapeSql(patientUsage.keyword)}%' OR MR_no LIKE '%{EscapeSql(patientUsage.keyword)}%'";

            List<Model.BasePatientUsage> basePatientUsageList = new List<Model.BasePatientUsage>();

            string connectingString = FileManager.GetDatabaseInfo();

            using (var connecting = new MySqlConnection(connectingString))
            {
                connecting.Open();

                using (var command = new MySqlCommand(sqlCommand, connecting))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        // roomID is left unset because these patients are not placed.
                        Model.BasePatientUsage basePatientUsage = new Model.BasePatientUsage
                        {
                            no = reader["tb_no"].ToString(),

                            name = reader["name"].ToString(),

                            age = reader["age"].ToString(),

                            gender = reader["gender"].ToString()
                        };

                        basePatientUsageList.Add(basePatientUsage);
                    }

                connecting.Close();
            }

            return basePatientUsageList;
        }

        private Model.DatabaseResult CreatePatientLog(Model.PatientLog patientLog)
        {
            // All seventeen values are inserted as quoted literals in the listed column order.
            // tb_status comes from the request, so the row counts as active for
            // SelectPatientSetting, UpdatePatientLog, RemandPatientLog and the canuse query only
            // when the caller sends 'Y'. in_date and tb_userid_in take the request's date and
            // userName.
            string sqlCommand = "INSERT INTO tb_usagelist (tb_ipuserid, tb_deviceid, tb_careuser, in_date, tb_userid_in, tb_status, room_id, heart_min, heart_max, " +
                                " breth_min, breth_max, time_leave, sleep_start, sleep_end, other_1, other_2, other_3) " +
                                $"VALUES('{EscapeSql(patientLog.userNO)}', '{EscapeSql(patientLog.deviceID)}', '{EscapeSql(patientLog.careUser)}', '{EscapeSql(patientLog.date)}', '{EscapeSql(patientLog.userName)}', '{EscapeSql(patientLog.status)}', " +
                                $" '{EscapeSql(patientLog.roomID)}', '{EscapeSql(patientLog.heartMin)}', '{EscapeSql(patientLog.heartMax)}', '{EscapeSql(patientLog.breathMin)}', '{EscapeSql(patientLog.breathMax)}', '{EscapeSql(patientLog.leaveSecond)}', " +
                                $" '{EscapeSql(patientLog.sleepStart)}', '{EscapeSql(patientLog.sleepEnd)}', '{EscapeSql(patientLog.turnOver)}', '{EscapeSql(patientLog.sputum)}', '{EscapeSql(patientLog.other)}')";

            // DatabaseManager.ExecuteNonQuery returns the DatabaseResult that Put turns into 200
            // or 500.
            return DatabaseManager.ExecuteNonQuery(sqlCommand);
        }

        private Model.DatabaseResult UpdatePatientLog(Model.PatientLog patientLog)
        {
            // Keyed by device and active status, so every 'Y' row for that device is changed.
            // Room, status and dates are not touched. When no row matches, the table is left
            // unchanged.
            string sqlCommand = $"UPDATE tb_usagelist SET heart_min = '{EscapeSql(patientLog.heartMin)}', heart_max = '{EscapeSql(patientLog.heartMax)}', breth_min = '{EscapeSql(patientLog.breathMin)}', " +
                                $" breth_max = '{EscapeSql(patientLog.breathMax)}', sleep_start = '{EscapeSql(patientLog.sleepStart)}', sleep_end = '{EscapeSql(patientLog.sleepEnd)}', other_1 = '{EscapeSql(patientLog.turnOver)}', " +
                                $" other_2= '{EscapeSql(patientLog.sputum)}', other_3 = '{EscapeSql(patientLog.other)}' , time_leave='{EscapeSql(patientLog.leaveSecond)}' " +
                                $"WHERE tb_deviceid = '{EscapeSql(patientLog.deviceID)}' AND tb_status = 'Y'";

            return DatabaseManager.ExecuteNonQuery(sqlCommand);
        }

        private Model.DatabaseResult RemandPatientLog(Model.PatientLog patientLog)
        {
            // Sets every active row in the room to the request's status, out_date and
            // tb_userid_out. Sending 'N' frees the device for the canuse query and makes the
            // patient appear in the withoutRoomID search.
            string sqlCommand = $"UPDATE tb_usagelist SET tb_status = '{EscapeSql(patientLog.status)}', out_date = '{EscapeSql(patientLog.date)}', tb_userid_out = '{EscapeSql(patientLog.userName)}' " +
                                $" WHERE room_id='{EscapeSql(patientLog.roomID)}' AND tb_status = 'Y'";

            return DatabaseManager.ExecuteNonQuery(sqlCommand);

        }
    }

    /// <summary>
    /// Routed under api/PatientLogRoom with POST only. It lists bed-to-device mappings from
    /// v_room_mapping by position id, either all positions under a prefix that are free or one
    /// exact position.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    public class PatientLogRoomController : Controller
    {
        // POST api/<controller>
        [HttpPost]
        public IActionResult Post([FromBody] Model.PatientLogRoom patientLogRoom)
        {
            // A missing body or action gives 404.
            if (patientLogRoom == null || patientLogRoom.action == null)
            {
                return NotFound();
            }

            Model.APIResult apiResult = new Model.APIResult();

            // The LEFT JOIN against devices with active usage, combined with b.tb_deviceid IS
            // NULL, keeps only mapped devices that have no 'Y' row, which are the free beds.
            // positionID is a prefix, so "A1" matches "A101" and "A102". A null positionID gives
            // '%' and lists every free bed.
            if (patientLogRoom.action.ToLowerInvariant() == "canuse")
            {
                string sqlCommand = "SELECT a.room_id, a.deviceID, a.pst_id FROM v_room_mapping AS a " +
                                    " LEFT JOIN (SELECT tb_deviceID FROM tb_usagelist WHERE tb_status = 'Y') AS b ON a.deviceID = b.tb_deviceid " +
                                    $" WHERE a.deviceID IS NOT NULL AND b.tb_deviceid IS NULL AND a.pst_id LIKE '{PatientLogController.EscapeSql(patientLogRoom.positionID)}%'";

                List<Model.Room> basePatientLogDeviceList = SelectBed(sqlCommand);

                apiResult.success = true;
                apiResult.errorMessage = "";
                apiResult.result = basePatientLogDeviceList;
            }
            else if (patientLogRoom.action.ToLowerInvariant() == "return")
            {
                // An exact pst_id match that includes occupied beds.
                string sqlCommand = $"SELECT deviceID, room_id, pst_id FROM v_room_mapping WHERE pst_id = '{PatientLogController.EscapeSql(patientLogRoom.positionID)}'";

                List<Model.Room> basePatientLogDeviceList = SelectBed(sqlCommand);

                apiResult.success = true;
                apiResult.errorMessage = "";
                apiResult.result = basePatientLogDeviceList;
            }
            else
            {
                // An unknown action still returns 200, with success false.
                // PatientLogController.Put answers an unknown action with 400.
                apiResult.success = false;
                apiResult.errorMessage = "keyword error";
            }

            return Ok(new BaseResponseBody<Model.APIResult>(apiResult));
        }

        /// <summary>
        /// Runs SQL built by the caller. Both queries must return columns named room_id, deviceID
        /// and pst_id for the mapping below.
        /// </summary>
        private List<Model.Room> SelectBed(string sqlCommand)
        {
            List<Model.Room> bedList = new List<Model.Room>();

            string connectingString = FileManager.GetDatabaseInfo();

            using (var connecting = new MySqlConnection(connectingString))
            {
                connecting.Open();

                using (var command = new MySqlCommand(sqlCommand, connecting))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                {
                    Model.Room bed = new Model.Room
                    {
                        roomID = reader["room_id"].ToString(),

                        deviceID = reader["deviceID"].ToString(),

                        positionID = reader["pst_id"].ToString()
                    };

                    bedList.Add(bed);
                }

                connecting.Close();
            }

            return bedList;
        }
    }

    /// <summary>
    /// Routed under api/PatientStatus. POST returns one coloured status entry per record visible to
    /// the caller. The other actions return a fixed value or do nothing.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class PatientStatusController : ControllerBase
    {
        // GET: api/<controller>
        [HttpGet]

        // GET api/<controller>/5
        [HttpGet("{id}")]
        public string Get(int id)
        {
            // Both the bare [HttpGet] and [HttpGet("{id}")] apply to this one method. It ignores
            // id and returns a fixed string.
            return "value";
        }

        // POST api/<controller>
        [HttpPost]
        public IActionResult Post([FromBody] Model.PatientStatus ps)
        {
            // ps must be non-null. tb_id selects the database, and user_lv, tb_careuser and
            // user_range select the rows. The list is wrapped in ResultData, unlike the raw lists
            // in PatientLogController.
            List<Model.PS_response> ls = SelectPatientStatus(ps.tb_id, ps.user_lv, ps.tb_careuser, ps.user_range);
            var apiResult = new Model.APIResult
            {
                success = true,
                errorMessage = "",
                result = new ResultData<List<Model.PS_response>>(ls)
            };
            // OkObjectResult gives the same 200 response that Ok() would.
            return new OkObjectResult(new BaseResponseBody<Model.APIResult>(apiResult));
        }

        private List<Model.PS_response> SelectPatientStatus(string tb_id, string user_lv, string tb_careuser, string user_range)
        {
            // Builds one of four queries on v_userrecord from the user level, runs it against the
            // database for tb_id, and derives display colours and text for each row.
            string sqlCommand = "";
            string pst_id = "";
            if (user_lv == "0")
            {
                // Level "0" uses only the first two characters of user_range as the prefix. "B305"
                // becomes "B3" and matches every B3 position. user_range must be at least two
                // characters long: a shorter string throws ArgumentOutOfRangeException, and null
                // throws NullReferenceException.
                pst_id = user_range.Substring(0, 2);
                sqlCommand = $"SELECT a.pst_id, a.pst_name, a.name, a.gender, a.tb_careuser, a.tb_ipuserid, a.tb_deviceid, a.tb_motion, a.tb_heart, a.tb_breath, " +
                             $"a.heart_min, a.heart_max, a.breth_min, a.breth_max, a.status FROM v_userrecord AS a WHERE a.pst_id LIKE '{PatientLogController.EscapeSql(pst_id)}%'";
            }
            else if(user_lv == "1") {
                 // Level "1" uses the whole user_range as the position prefix.
                 sqlCommand = $"SELECT a.pst_id, a.pst_name, a.name, a.gender, a.tb_careuser, a.tb_ipuserid, a.tb_deviceid, a.tb_motion, a.tb_heart, a.tb_breath, " +
                             $"a.heart_min, a.heart_max, a.breth_min, a.breth_max, a.status FROM v_userrecord AS a WHERE a.pst_id LIKE '{PatientLogController.EscapeSql(user_range)}%'";
               
            }
            else if (tb_careuser == "ALL")
            {
                // Any other level with care user "ALL" gets the same prefix filter as level 1.
                sqlCommand = $"SELECT a.pst_id, a.pst_name, a.name, a.gender, a.tb_careuser, a.tb_ipuserid, a.tb_deviceid, a.tb_motion, a.tb_heart, a.tb_breath, " +
                             $"a.heart_min, a.heart_max, a.breth_min, a.breth_max, a.status FROM v_userrecord AS a WHERE a.pst_id LIKE '{PatientLogController.EscapeSql(user_range)}%'";
            }
            else
            {
                // Otherwise rows must also belong exactly to the given care user.
                sqlCommand = $"SELECT a.pst_id, a.pst_name, a.name, a.gender, a.tb_careuser, a.tb_ipuserid, a.tb_deviceid, a.tb_motion, a.tb_heart, a.tb_breath, " +
                             $"a.heart_min, a.heart_max, a.breth_min, a.breth_max, a.status FROM v_userrecord AS a WHERE a.pst_id LIKE '{PatientLogController.EscapeSql(user_range)}%' " +
                             $"AND tb_careuser = '{PatientLogController.EscapeSql(tb_careuser)}'";
            }
            List<Model.PS_response> basePS_responseList = new List<Model.PS_response>();

            // The connection string comes from GetDatabaseInfoID(tb_id), unlike the fixed database
            // used by the other controllers.
            string connectingString = FileManager.GetDatabaseInfoID(tb_id);

            using (var connecting = new MySqlConnection(connectingString))
            {
                connecting.Open();
                using (var command = new MySqlCommand(sqlCommand, connecting))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        // Starting values. The branches below overwrite each one per row.
                        string device_color = "green";
                        string heart_alarm = "black";
                        string breath_alarm = "black";
                        //心率
                        int heart = int.Parse(reader["tb_heart"].ToString());
                        // The int.Parse calls throw FormatException for empty, NULL or non-numeric
                        // columns, which fails the whole request. heart_state is the re-printed
                        // number, so a stored "072" displays as "72".
                        string heart_state = heart.ToString().Trim();
                        //呼吸
                        int breath = int.Parse(reader["tb_breath"].ToString());
                        // Same parsing and normalising for breath.
                        string breath_state = breath.ToString().Trim();
                        //體動
                        int motion = int.Parse(reader["tb_motion"].ToString());
                        //心率最低
                        int heart_min = int.Parse(reader["heart_min"].ToString());
                        //心率最高
                        int heart_max = int.Parse(reader["heart_max"].ToString());
                        //呼吸最低
                        int breth_min = int.Parse(reader["breth_min"].ToString());
                        //呼吸最高
                        int breth_max = int.Parse(reader["breth_max"].ToString());
                        //性別
                        string gender = "";
                        // "M" maps to the first label. Any other value, including empty, maps to
                        // the second.
                        if (reader["gender"].ToString().Trim() == "M")
                        {
                            gender = "男";
                        }
                        else
                        {
                            gender = "女";
                        }
                        //離床狀態判斷
                        if (reader["status"].ToString().Trim().Length == 0)
                        {
                            // An empty status means no occupant, so the colour is gray whatever
                            // the readings are.
                            device_color = "gray";  //離床
                        }
                        else if ((heart == 0 && breath == 0 && motion == 0) && reader["status"].ToString().Trim().Length != 0)
                        {
                            // All three readings zero with an occupant gives blue. The second
                            // status test repeats what the failed first branch already guarantees.
                            device_color = "blue";
                        }
                        else if (heart > heart_max || heart < heart_min || breath > breth_max || breath < breth_min && (heart != 0 || breath != 0 || motion != 0))
                        {
                            // && binds tighter than ||, so the non-zero clause qualifies only
                            // breath < breth_min. Any heart reading out of range, or breath above
                            // breth_max, gives red. Example with heart 50–100 and breath 12–24: a
                            // reading of 110/18/3 is red, and 80/18/3 falls through to green.
                            device_color = "red";  //有異常
                        }
                        else
                        {
                            device_color = "green";
                        }
                        //heart_alarm
                        if (heart > heart_max || heart < heart_min)
                        {
                            //if have user
                            if (reader["status"].ToString().Trim().Length != 0)
                            {
                                // Red only when heart is out of range and the bed has an occupant.
                                heart_alarm = "red";
                            }
                            else
                            {
                                heart_alarm = "black"; //no user
                            }
                        }
                        else if (heart > heart_max && heart < heart_min && reader["status"].ToString().Trim().Length == 0)
                        {
                            // This branch and the two after it all set black. Only the first
                            // branch can produce red.
                            heart_alarm = "black";
                        }
                        else if (heart < heart_max && heart > heart_min && reader["status"].ToString().Trim().Length != 0)
                        {
                            heart_alarm = "black"; //user心跳正常
                        }
                        else
                        {
                            heart_alarm = "black"; //user心跳正常
                        }

                        // A zero heart reading overrides everything above. It displays "-" and
                        // forces black, even when 0 < heart_min had just set red.
                        if (heart == 0)
                        {
                            heart_state = "-";
                            heart_alarm = "black";//no user or 掉線
                        }
                        //breath_alarm
                        if (breath > breth_max || breath < breth_min)
                        {
                            //if have user
                            if (reader["status"].ToString().Trim().Length != 0)
                            {
                                // Breath alarm follows the same rules as heart: red only when out
                                // of range with an occupant, and black in every other branch.
                                breath_alarm = "red";
                            }
                            else
                            {
                                breath_alarm = "black"; //no user
                            }
                        }
                        else if (breath > breth_max && breath < breth_min && reader["status"].ToString().Trim().Length == 0)
                        {
                            breath_alarm = "black";
                        }
                        else if (breath < breth_max && breath > breth_min && reader["status"].ToString().Trim().Length != 0)
                        {
                            breath_alarm = "black"; //user breath normal
                        }
                        else
                        {

                            breath_alarm = "black"; //user breath normal
                        }

                        // A zero breath reading displays "-" and forces the alarm back to black.
                        if (breath == 0)
                        {
                            breath_state = "-";
                            breath_alarm = "black"; //no user or 掉線
                        }

                        // room_id is filled from pst_name, the display name, not the room id
                        // column. motion is the raw column text, and sleep is always empty.
                        Model.PS_response ps_responese = new Model.PS_response
                        {

                            room_id = reader["pst_name"].ToString(),

                            user_name = reader["name"].ToString(),

                            user_id = reader["tb_ipuserid"].ToString(),

                            gender = gender,

                            device_color = device_color,

                            motion = reader["tb_motion"].ToString(),

                            heart = heart_state,

                            breath = breath_state,

                            pst_id = reader["pst_id"].ToString(),

                            device_id = reader["tb_deviceid"].ToString(),

                            sleep = "",

                            heart_alarm = heart_alarm,

                            breath_alarm = breath_alarm
                        };

                        // One entry per view row, in query order, since there is no ORDER BY.
                        basePS_responseList.Add(ps_responese);
                    }
                // Explicit close. The using block would also close the connection on an exception.
                connecting.Close();
            }

            return basePS_responseList;
        }

        // PUT api/<controller>/5
        [HttpPut("{id}")]
        public void Put(int id, [FromBody]string value)
        {
        }

        // DELETE api/<controller>/5
        [HttpDelete("{id}")]
        public void Delete(int id)
        {
        }
    }
}
