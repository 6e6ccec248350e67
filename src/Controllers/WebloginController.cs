/*
 * Authenticates a web login. Post takes a WebLogin body and passes its user and password to
 * AuthenticateUser, which looks up a connection string for that user and counts matching rows in
 * v_userlogin with a parameterized query. The count decides between a 200 and a 401, each wrapped
 * in BaseResponseBody. The other routes return fixed values or do nothing.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using melsafen.Model;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;

namespace melsafen.Controllers
{
    /// <summary>
    /// Served at api/Weblogin and left out of generated API descriptions.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class WebloginController : ControllerBase
    {
        [HttpGet]
        public IEnumerable<string> Get()
        {
            return new string[] { "value_weblogin1", "value_weblogin2" };            
        }

        /// <summary>
        /// The id is ignored and the same string comes back for every value.
        /// </summary>
        [HttpGet("{id}")]
        public string Get(int id)
        {
            return "value";
        }

        [HttpPost]
        public IActionResult Post([FromBody] WebLogin login)
        {
            // Only the Success flag of the result decides which response is sent.
            LoginResult result = AuthenticateUser(login.loginUser, login.loginPw);

            APIResult apiResult = new APIResult();

            if (result.Success)
            {
                apiResult.success = result.Success;
                apiResult.errorMessage = "";
                return Ok(new BaseResponseBody<APIResult>(apiResult));
            }
            else
            {
                apiResult.success = result.Success;
                apiResult.errorMessage = "User Not Found";
                // A failed login gets the same body shape as a success, with success false and a
                // message, under status 401.
                return Unauthorized(new BaseResponseBody<APIResult>(apiResult));
            }
        }

        private LoginResult AuthenticateUser(string loginUser, string loginPw)
        {
            string username = loginUser;
            string pw = loginPw;

            LoginResult loginResult = new LoginResult();

            StringBuilder sqlLoginString = new StringBuilder();
            sqlLoginString.Append("SELECT user_lv,user_range,team,name FROM v_userlogin ");
            sqlLoginString.Append("WHERE login_id=@loginId AND login_pw=@loginPw;  ");
            string SQLselect = sqlLoginString.ToString();

            StringBuilder sqlCount = new StringBuilder();
            sqlCount.Append("select count(*) from v_userlogin ");
            sqlCount.Append("WHERE login_id=@loginId AND login_pw=@loginPw;  ");
            string SQLselectCount = sqlCount.ToString();

            // The connection string depends on the username, so an empty string ends the login as
            // failed before any database call.
            string cnStr = Manager.FileManager.GetDatabaseInfoID(username);
            if (cnStr.Length == 0) return new LoginResult { Success = false };
            using (MySqlConnection connect = new MySqlConnection(cnStr))
            {
                connect.Open();
                using (MySqlCommand cmd = new MySqlCommand(SQLselectCount, connect))
                {
                    // Both values are bound as parameters rather than placed in the SQL text.
                    cmd.Parameters.AddWithValue("@loginId", username);
                    cmd.Parameters.AddWithValue("@loginPw", pw);
                    // MySQL returns COUNT(*) as a 64-bit integer, hence the cast to long. One
                    // matching row gives 1 and sets Success; no match gives 0 and the failure
                    // branch.
                    long userCount = (long)cmd.ExecuteScalar();
                    if (userCount > 0)
                    {
                        loginResult.Success = true;
                    }
                    else
                    {
                        loginResult = new LoginResult
                        {
                            Success = false,
                        };
                    }
                }

                connect.Close();
            }
            return loginResult;
        }

        /// <summary>
        /// Put and Delete accept requests but have empty bodies.
        /// </summary>
        [HttpPut("{id}")]
        public void Put(int id, [FromBody] string value)
        {
        }

        [HttpDelete("{id}")]
        public void Delete(int id)
        {
        }
    }
}

enum LoginStatus
{
    Success,
    PasswordError,
    UserNotFound,
    InvalidUser
}
