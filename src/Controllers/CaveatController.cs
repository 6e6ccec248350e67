/*
 * Marks error and setting-error records as processed for one account by appending a new processed
 * row for each requested item. Post passes the account, the acting user's number and name, and a
 * comma-separated list of items to Press_Process. Press_Process gets its connection string from
 * FileManager for that account. Each item is a prefix and a tb_no joined by an underscore: body
 * items work on tb_error, while roll, sputum and leave items work on tb_settingerror. For each
 * item the method reads the source row, checks the p_status of the newest row for the same device
 * and pst_id, and inserts a copy with p_status 'Y' only when that newest row is not already 'Y'.
 */
using System;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using MySql.Data.MySqlClient;
using melsafen.Model;
using melsafen.Manager;

namespace melsafen.Controllers
{
    /// <summary>
    /// Hidden from API explorer output and routed at api/Caveat; POST is its only action.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    [ApiController]
    public class CaveatController : ControllerBase
    {
        /// <summary>
        /// Always answers 200 OK with the result wrapped in BaseResponseBody, and errorMessage is
        /// empty either way. Callers must read the success flag to learn whether every item was
        /// processed.
        /// </summary>
        [HttpPost]
        public IActionResult Post([FromBody] Caveat Caveat)
        {
            APIResult result = new APIResult();

            //  account = tb_id
            bool isSuccess = Press_Process(Caveat.account, Caveat.p_userno, Caveat.p_user, Caveat.main_type);

            if (isSuccess)
            {
                result.success = true;
                result.errorMessage = "";
                return Ok(new BaseResponseBody<APIResult>(result));
            }
            else
            {
                result.success = false;
                result.errorMessage = "";
                return Ok(new BaseResponseBody<APIResult>(result));
            }
        }

        /// <summary>
        /// Returns true only if every item had a recognised prefix, every lookup succeeded and
        /// every insert that was built affected at least one row. isSuccess starts true and is only
        /// ever lowered, so one failing item makes the whole call false while the remaining items
        /// are still processed. An item whose newest row is already 'Y' builds no insert and leaves
        /// isSuccess unchanged.
        /// </summary>
        private bool Press_Process(string account, string p_userno, string p_user, string main_type)
        {
            // Each of the up to three queries per item opens its own connection from this string.
            string conn = FileManager.GetDatabaseInfoID(account);

            // Example: "body_12,leave_3" splits into the two items "body_12" and "leave_3".
            string[] arr_main_type = main_type.Split(',');
            bool isSuccess = true;

            // This holds the same split as arr_main_type; the loop bound comes from this array and
            // the items are read from the other one.
            string[] arr = main_type.Split(',');
            for (int i = 0; i < arr.Length; i++)
            {
                // sql and parameters start fresh for each item. sql stays empty unless a branch
                // decides an insert is needed, and the check after the branches relies on that.
                string tb_no = ""; string sql = "";
                List<MySqlParameter> parameters = new List<MySqlParameter>();

                // An item without an underscore, such as "body", ends the whole call with false at
                // once, and inserts already made for earlier items stay in the database. Parts
                // after the second underscore are ignored, so "body_12_x" uses tb_no "12".
                if (arr_main_type[i].Split('_').Length < 2)
                {
                    return false;
                }
                // body items read from and append to tb_error, copying error_type, error_value and
                // event_no into the new row.
                if (arr_main_type[i].Split('_')[0] == "body")
                {
                    tb_no = arr_main_type[i].Split('_')[1];

                    // These stay empty strings when no tb_error row has the given tb_no, and the
                    // p_status lookup then runs with an empty device and pst_id.
                    string tb_deviceID = ""; string pst_id = ""; string error_type = ""; string error_value = ""; string event_no = "";

                    // Step 1: tb_error에서 값 조회
                    string sql2 = "SELECT tb_deviceID, pst_id, error_type, error_value, event_no FROM tb_error WHERE tb_no = @tb_no";

                    System.Data.DataTable dt = new System.Data.DataTable();

                    // A failure here only lowers isSuccess; the method still goes on to the
                    // p_status lookup with whatever values were read.
                    try
                    {
                        //연결
                        using (MySqlConnection conn2 = new MySqlConnection(conn))
                        {
                            conn2.Open();

                            using (MySqlCommand cmd = new MySqlCommand(sql2, conn2))
                            {
                                cmd.Parameters.AddWithValue("@tb_no", tb_no);

                                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                                {
                                    da.Fill(dt);

                                    // Only the first returned row is used.
                                    if (dt.Rows.Count > 0)
                                    {
                                        tb_deviceID = dt.Rows[0]["tb_deviceID"].ToString();
                                        pst_id = dt.Rows[0]["pst_id"].ToString();
                                        error_type = dt.Rows[0]["error_type"].ToString();
                                        error_value = dt.Rows[0]["error_value"].ToString();
                                        event_no = dt.Rows[0]["event_no"].ToString();
                                    }
                                }
                            }
                            conn2.Close();
                        }
                    }
                    catch (Exception)
                    {
                        isSuccess = false;
                    }

                    // Step 1-2  tb_error에서 일치하는 값 중 제일 검색된 row의 p_status컬럼값 Select

                    string sql3 = @"SELECT p_status FROM tb_error
                                               WHERE tb_deviceid = @tb_deviceID AND pst_id = @pst_id
                                               ORDER BY tb_no DESC LIMIT 1";

                    System.Data.DataTable dt2 = new System.Data.DataTable();

                    try
                    {
                        //연결2
                        using (MySqlConnection conn2 = new MySqlConnection(conn))
                        {
                            conn2.Open();

                            using (MySqlCommand cmd = new MySqlCommand(sql3, conn2))
                            {
                                cmd.Parameters.AddWithValue("@tb_deviceID", tb_deviceID);
                                cmd.Parameters.AddWithValue("@pst_id", pst_id);

                                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                                {
                                    da.Fill(dt2);

                                    // When no row matches, indexing Rows[0] throws, the catch
                                    // below lowers isSuccess and sql stays empty, so nothing is
                                    // inserted. When the newest row already has p_status "Y",
                                    // nothing is added, so sending the same item twice inserts
                                    // only one processed row.
                                    if (dt2.Rows[0]["p_status"].ToString() != "Y")
                                    {
                                        // The processed state is recorded by inserting a new row
                                        // rather than updating the existing one; p_status 'Y' and
                                        // tb_del 'F' are literals in the statement.
                                        sql = "INSERT INTO tb_error (tb_deviceID, pst_id, error_type, error_value, event_no, tb_datetime, p_status, p_datetime, p_userno, p_user, tb_del) VALUES ";
                                        // The two timestamps come from separate DateTime.Now calls
                                        // in server local time, formatted as year-month-day and
                                        // 24-hour time. Because the calls are separate,
                                        // tb_datetime and p_datetime can differ by a second if the
                                        // clock ticks between them.
                                        sql += @"(@tb_deviceID, @pst_id, @error_type, @error_value, @event_no, '" +
                                            System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Trim() + @"','Y','" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Trim() + @"', @p_userno, @p_user, 'F');";

                                        // These parameters are attached only when the insert runs
                                        // after the branches, on a new connection.
                                        parameters.Add(new MySqlParameter("@tb_deviceID", tb_deviceID));
                                        parameters.Add(new MySqlParameter("@pst_id", pst_id));
                                        parameters.Add(new MySqlParameter("@error_type", error_type));
                                        parameters.Add(new MySqlParameter("@error_value", error_value));
                                        parameters.Add(new MySqlParameter("@event_no", event_no));
                                        parameters.Add(new MySqlParameter("@p_userno", p_userno));
                                        parameters.Add(new MySqlParameter("@p_user", p_user));
                                    }
                                }
                            }
                            conn2.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // A failure in the lookup or in the row check leaves sql empty for this
                        // item, so the insert step is skipped.
                        isSuccess = false;
                    }
                }
                else if (arr_main_type[i].Split('_')[0] == "roll" || arr_main_type[i].Split('_')[0] == "sputum")
                {
                    tb_no = arr_main_type[i].Split('_')[1];

                    // main_type2 holds the source row's main_type and is distinct from the
                    // method's main_type argument.
                    string tb_deviceID = ""; string pst_id = ""; string main_type2 = "";

                    // Step 1: tb_settingerror에서 값 조회
                    string sql2 = "SELECT tb_deviceID, pst_id, main_type FROM tb_settingerror WHERE tb_no = @tb_no";

                    System.Data.DataTable dt = new System.Data.DataTable();

                    try
                    {
                        //연결
                        using (MySqlConnection conn2 = new MySqlConnection(conn))
                        {
                            conn2.Open();

                            using (MySqlCommand cmd = new MySqlCommand(sql2, conn2))
                            {
                                cmd.Parameters.AddWithValue("@tb_no", tb_no);

                                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                                {
                                    da.Fill(dt);

                                    if (dt.Rows.Count > 0)
                                    {
                                        tb_deviceID = dt.Rows[0]["tb_deviceID"].ToString();
                                        pst_id = dt.Rows[0]["pst_id"].ToString();
                                        main_type2 = dt.Rows[0]["main_type"].ToString();
                                    }
                                }
                            }
                            conn2.Close();
                        }
                    }
                    catch (Exception)
                    {
                        isSuccess = false;
                    }

                    // Step 1-2  tb_settingerror에서 일치하는 값 중 제일 검색된 row의 p_status컬럼값 Select

                    string sql3 = @"SELECT p_status FROM tb_settingerror
                                               WHERE tb_deviceid = @tb_deviceID AND pst_id = @pst_id AND main_type = @main_type
                                               ORDER BY tb_no DESC LIMIT 1";

                    System.Data.DataTable dt2 = new System.Data.DataTable();

                    try
                    {
                        //연결2
                        using (MySqlConnection conn2 = new MySqlConnection(conn))
                        {
                            conn2.Open();

                            using (MySqlCommand cmd = new MySqlCommand(sql3, conn2))
                            {
                                cmd.Parameters.AddWithValue("@tb_deviceID", tb_deviceID);
                                cmd.Parameters.AddWithValue("@pst_id", pst_id);
                                cmd.Parameters.AddWithValue("@main_type", main_type2);

                                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                                {
                                    da.Fill(dt2);

                                    // This is the same newest-row check as the body branch,
                                    // narrowed by main_type.
                                    if (dt2.Rows[0]["p_status"].ToString() != "Y")
                                    {
                                        // This copies device, pst_id and main_type; unlike the
                                        // tb_error insert, it copies no error fields.
                                        sql = "INSERT INTO tb_settingerror (tb_deviceID, pst_id, main_type, tb_datetime, p_status, p_datetime, p_userno, p_user, tb_del) VALUES ";
                                        sql += @"(@tb_deviceID, @pst_id, @main_type, '" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Trim() + @"','Y','" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Trim() + @"', @p_userno, @p_user, 'F')";

                                        parameters.Add(new MySqlParameter("@tb_deviceID", tb_deviceID));
                                        parameters.Add(new MySqlParameter("@pst_id", pst_id));
                                        parameters.Add(new MySqlParameter("@main_type", main_type2));
                                        parameters.Add(new MySqlParameter("@p_userno", p_userno));
                                        parameters.Add(new MySqlParameter("@p_user", p_user));
                                    }
                                }
                            }
                            conn2.Close();
                        }
                    }
                    catch (Exception)
                    {
                        isSuccess = false;
                    }
                }
                else if (arr_main_type[i].Split('_')[0] == "leave")
                {
                    // leave items also use tb_settingerror, but they filter on the literal
                    // main_type 'leave' instead of the source row's value and copy event_no into
                    // the new row.
                    tb_no = arr_main_type[i].Split('_')[1];

                    string tb_deviceID = ""; string pst_id = ""; string event_no = "";

                    // Step 1: tb_settingerror에서 값 조회
                    string sql2 = "SELECT tb_deviceID, pst_id, event_no FROM tb_settingerror WHERE tb_no = @tb_no";

                    System.Data.DataTable dt = new System.Data.DataTable();

                    try
                    {
                        //연결
                        using (MySqlConnection conn2 = new MySqlConnection(conn))
                        {
                            conn2.Open();

                            using (MySqlCommand cmd = new MySqlCommand(sql2, conn2))
                            {
                                cmd.Parameters.AddWithValue("@tb_no", tb_no);

                                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                                {
                                    da.Fill(dt);

                                    if (dt.Rows.Count > 0)
                                    {
                                        tb_deviceID = dt.Rows[0]["tb_deviceID"].ToString();
                                        pst_id = dt.Rows[0]["pst_id"].ToString();
                                        event_no = dt.Rows[0]["event_no"].ToString();
                                    }
                                }
                            }
                            conn2.Close();
                        }
                    }
                    catch (Exception)
                    {
                        isSuccess = false;
                    }

                    // Step 1-2  tb_settingerror에서 일치하는 값 중 제일 검색된 row의 p_status컬럼값 Select

                    string sql3 = @"SELECT p_status FROM tb_settingerror
                                               WHERE tb_deviceid = @tb_deviceID AND pst_id = @pst_id AND main_type = 'leave'
                                               ORDER BY tb_no DESC LIMIT 1";

                    System.Data.DataTable dt2 = new System.Data.DataTable();

                    try
                    {
                        //연결2
                        using (MySqlConnection conn2 = new MySqlConnection(conn))
                        {
                            conn2.Open();

                            using (MySqlCommand cmd = new MySqlCommand(sql3, conn2))
                            {
                                cmd.Parameters.AddWithValue("@tb_deviceID", tb_deviceID);
                                cmd.Parameters.AddWithValue("@pst_id", pst_id);

                                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                                {
                                    da.Fill(dt2);

                                    // A missing row or an existing "Y" status leaves sql empty, as
                                    // in the other branches.
                                    if (dt2.Rows[0]["p_status"].ToString() != "Y")
                                    {
                                        sql = "INSERT INTO tb_settingerror (tb_deviceID, pst_id, main_type, event_no, tb_datetime, p_status, p_datetime, p_userno, p_user, tb_del) VALUES ";
                                        sql += @"(@tb_deviceID, @pst_id, 'leave', @event_no, '" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Trim() + @"','Y','" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Trim() + @"', @p_userno, @p_user, 'F')";

                                        parameters.Add(new MySqlParameter("@tb_deviceID", tb_deviceID));
                                        parameters.Add(new MySqlParameter("@pst_id", pst_id));
                                        parameters.Add(new MySqlParameter("@event_no", event_no));
                                        parameters.Add(new MySqlParameter("@p_userno", p_userno));
                                        parameters.Add(new MySqlParameter("@p_user", p_user));
                                    }
                                }
                            }
                            conn2.Close();
                        }
                    }
                    catch (Exception)
                    {
                        isSuccess = false;
                    }
                }
                else
                {
                    // Any other prefix ends the whole call with false immediately, just like a
                    // missing underscore.
                    return false;
                }

                // Runs the insert built by the branch above. An empty sql means the item needed
                // nothing or a lookup failed.
                if (sql != "")
                {
                    using (MySqlConnection conn2 = new MySqlConnection(conn))
                    {
                        conn2.Open();
                        using (MySqlCommand command = new MySqlCommand(sql, conn2))
                        {
                            command.Parameters.AddRange(parameters.ToArray());

                            try
                            {
                                int result = command.ExecuteNonQuery();
                                // Combining with the existing flag keeps an earlier failure from
                                // being overwritten by a successful insert; zero affected rows
                                // also counts as a failure.
                                isSuccess = isSuccess && result > 0;
                            }
                            catch (Exception)
                            {
                                isSuccess = false;
                            }
                            finally
                            {
                                conn2.Close();
                            }
                        }
                    }
                }
            }

            // 실행 결과 확인
            if (isSuccess)
            {
                // 쿼리 실행 성공
                return true;
            }
            else
            {
                // 쿼리 실행 실패
                return false;
            }
        }
    }
}
