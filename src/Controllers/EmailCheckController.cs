/*
 * Reports whether an email address already appears as a tb_account in tb_familyUser, in the
 * database chosen by tb_id. Post returns the outcome as a one-entry list, or an empty list with
 * the exception message when the lookup fails.
 */
using melsafen.Manager;
using melsafen.Model;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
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
    public class EmailCheckController : ControllerBase
    {
        /// <summary>
        /// Set only when the lookup throws; it becomes the response's errorMessage, and its
        /// emptiness decides success. ASP.NET Core creates a controller per request, so it starts
        /// empty on each call.
        /// </summary>
        private string errorMessage = "";

        /// <summary>
        /// Always answers 200 OK. On an exception the data list is empty and success is false;
        /// otherwise the list holds exactly one entry.
        /// </summary>
        [HttpPost]
        public IActionResult Post([FromBody] EmailCheck email)
        {
            List<EmailExist> list = SelectData(email.tb_id, email.email);

            APIResult result = new APIResult();
            result.success = errorMessage.Length == 0;
            result.errorMessage = errorMessage;
            result.result = new { data = list };

            return Ok(new BaseResponseBody<APIResult>(result));
        }

        private List<EmailExist> SelectData(string tb_id, string email)
        {
            string conn = FileManager.GetDatabaseInfoID(tb_id);

            DataTable dt = new DataTable();
            string sql = "SELECT * FROM tb_familyUser WHERE tb_account = @email";
            List<EmailExist> list = new List<EmailExist>();
            try
            {
                //연결
                using (MySqlConnection conn2 = new MySqlConnection(conn))
                {
                    conn2.Open();

                    using (MySqlCommand cmd = new MySqlCommand(sql, conn2))
                    {
                        cmd.Parameters.AddWithValue("@email", email);

                        using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                        {
                            da.Fill(dt);

                            // Only the presence of a matching row matters, not how many there are:
                            // "alreadyExit" when one is found, "NeverExit" otherwise.
                            if (dt.Rows.Count > 0)
                            {
                                EmailExist exist = new EmailExist();
                                exist.Exist = "alreadyExit";
                                list.Add(exist);
                            }
                            else
                            {
                                EmailExist exist = new EmailExist();
                                exist.Exist = "NeverExit";
                                list.Add(exist);
                            }
                        }
                    }
                    conn2.Close();
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            return list;
        }
    }
}
