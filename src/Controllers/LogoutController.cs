/*
 * Logs a device out by deleting the tb_usertoken row that ties the account to its push token. The
 * row is deleted in the account's database, found through FileManager.GetDatabaseInfoID. The POST
 * action answers 200 either way and reports the outcome only in the success flag.
 */
using melsafen.Manager;
using melsafen.Model;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;

namespace melsafen.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    public class LogoutController : Controller
    {
        [HttpPost]
        public IActionResult Post([FromBody] User user)
        {
            APIResult apiResult = new APIResult();

            bool isSuccess = DeleteUserFcmToken(user);
            if (isSuccess)
            {
                apiResult.success = true;
                apiResult.errorMessage = "";
                return Ok(new BaseResponseBody<APIResult>(apiResult));
            }
            else
            {
                apiResult.success = false;
                apiResult.errorMessage = "";
                return Ok(new BaseResponseBody<APIResult>(apiResult));
            }
        }

        /// <summary>
        /// Returns true only when a row matching both user_id and user_token was deleted. No match
        /// or a database exception gives false, and finally closes the connection on every path.
        /// </summary>
        private bool DeleteUserFcmToken(User user)
        {
            string strCommand = "DELETE FROM tb_usertoken WHERE user_id = @user_id AND user_token = @user_token";
            string sqlInfo = FileManager.GetDatabaseInfoID(user.account);

            using (MySqlConnection MySqlconn = new MySqlConnection(sqlInfo))
            {
                MySqlconn.Open();
                using (MySqlCommand MySqlcomm = new MySqlCommand(strCommand, MySqlconn))
                {
                    MySqlcomm.Parameters.AddWithValue("@user_id", user.account ?? "");
                    MySqlcomm.Parameters.AddWithValue("@user_token", user.fcmToken ?? "");
                    try
                    {
                        int result = MySqlcomm.ExecuteNonQuery();
                        return result > 0;
                    }
                    catch (System.Exception)
                    {
                        return false;
                    }
                    finally
                    {
                        MySqlconn.Close();
                    }
                }
            }
        }

    }
}
