/*
 * Takes a family-user registration and inserts it into tb_familyUser in the database whose
 * connection string FileManager.GetDatabaseInfoID returns for the posted tb_id. The outcome is
 * reported only as the text "AddSuccess" or "AddFailed" in result, while success is always true
 * and the status is 200.
 */
using System;
using melsafen.Manager;
using melsafen.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;

namespace melsafen.Controllers
{
    /// <summary>
    /// With [ApiController], binding problems such as an empty body are answered with 400 before
    /// Post runs.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    [ApiController]
    public class FamilyRegisteredController : ControllerBase
    {
        [HttpPost]
        public IActionResult Post([FromBody] FamilyRegistered info)
        {
            // tb_id selects the target database and is not stored in the inserted row.
            string data = InsertData(info.tb_id, info.account, info.password,info.name, info.birth, info.phone, info.address);
            APIResult r = new APIResult { success = true, result = data };
            return Ok(new BaseResponseBody<APIResult>(r));
        }

        private string InsertData(string tb_id, string account, string password, string name, string birth, string phone, string address)
        {
            // This lookup runs before the try block, so an exception here propagates instead of
            // producing "AddFailed".
            string memberDBInfo = FileManager.GetDatabaseInfoID(tb_id);

            string sqlCommand =
                @"INSERT INTO tb_familyUser 
                              (tb_account, tb_password, tb_name, tb_birth, tb_phone, tb_address) VALUES 
                               (@account,@password,@name,@birth,@phone,@address)";

            try
            {
                using (MySqlConnection conn = new MySqlConnection(memberDBInfo))
                {
                    conn.Open();
                    using (MySqlCommand cmd = new MySqlCommand(sqlCommand, conn))
                    {
                        // Null fields are stored as empty strings.
                        cmd.Parameters.AddWithValue("@account", account ?? "");
                        cmd.Parameters.AddWithValue("@password", password ?? "");
                        cmd.Parameters.AddWithValue("@name", name ?? "");
                        cmd.Parameters.AddWithValue("@birth", birth ?? "");
                        cmd.Parameters.AddWithValue("@phone", phone ?? "");
                        cmd.Parameters.AddWithValue("@address", address ?? "");
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            // Execution errors, for example a constraint violation, are reported
                            // as text rather than as an error status.
                            return "AddFailed";
                        }
                    }
                }
                return "AddSuccess";
            }
            catch (Exception)
            {
                // Failures while opening the connection also map to "AddFailed".
                return "AddFailed";
            }
        }
    }
}
