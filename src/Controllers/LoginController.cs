/*
 * Handles login for the API. The POST action looks the account up by login_id in v_login_all
 * joined with tb_dns_location, checks its status and password, and maps the outcome to an HTTP
 * response. On success it builds the account's database connection string, fills in the user's
 * profile and a signed JWT, and registers the request's push token. Every attempt except one on a
 * disabled account is written to login_record in the account's own database. A failed attempt also
 * triggers a check that disables the account after three failures in a row.
 */
using melsafen.Manager;
using melsafen.Model;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using MySql.Data.MySqlClient;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace melsafen.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    public class LoginController : Controller
    {
        /// <summary>
        /// Supplies the Jwt:Key and Jwt:Issuer settings that are read when a token is signed.
        /// </summary>
        private readonly IConfiguration _config;

        public LoginController(IConfiguration configuration)
        {
            _config = configuration;
        }

        [HttpPost]
        public IActionResult Post([FromBody] LoginUser loginUser)
        {
            APIResult apiResult = new APIResult();

            // AuthenticateUser fills loginUser in place. The same data is then returned in the
            // response body for failures as well as for success.
            LoginStatus loginStatus = AuthenticateUser(loginUser);
            User user = loginUser;

            // Every failure status answers 401 with the same body shape as success; only
            // errorMessage and success differ.
            switch (loginStatus)
            {
                case LoginStatus.Success:
                    apiResult.success = true;
                    apiResult.errorMessage = "";
                    apiResult.result = new ResultData<User>(user);
                    return Ok(new BaseResponseBody<APIResult>(apiResult));

                case LoginStatus.UserNotFound:
                    apiResult.success = false;
                    apiResult.errorMessage = "User Not Found";
                    apiResult.result = new ResultData<User>(user);
                    return Unauthorized(new BaseResponseBody<APIResult>(apiResult));

                case LoginStatus.InvalidUser:
                    apiResult.success = false;
                    apiResult.errorMessage = "User Invalid";
                    apiResult.result = new ResultData<User>(user);
                    return Unauthorized(new BaseResponseBody<APIResult>(apiResult));

                case LoginStatus.PasswordError:
                    apiResult.success = false;
                    apiResult.errorMessage = "Password Error";
                    apiResult.result = new ResultData<User>(user);
                    return Unauthorized(new BaseResponseBody<APIResult>(apiResult));

                default:
                    return NotFound();
            }
        }

        /// <summary>
        /// Returns UserNotFound unless the query yields a row. LIMIT 1 means the loop runs at most
        /// once, so the status set inside it is the final one.
        /// </summary>
        private LoginStatus AuthenticateUser(LoginUser loginUser)
        {
            string str = "SELECT * FROM v_login_all" +
                " JOIN tb_dns_location ON v_login_all.i_id = tb_dns_location.tb_customer" +
                " WHERE login_id = @login_id LIMIT 1";

            bool isValid = false;
            LoginStatus loginStatus = LoginStatus.UserNotFound;

            // The account is looked up with the connection string from FileManager.GetCPDBInfo.
            // Records, push tokens and lockouts later use FileManager.GetDatabaseInfoID for the
            // account instead.
            string sqlInfo = FileManager.GetCPDBInfo();
            using (MySqlConnection MySqlconn = new MySqlConnection(sqlInfo))
            {
                MySqlconn.Open();
                using (MySqlCommand MySqlcomm = new MySqlCommand(str, MySqlconn))
                {
                    MySqlcomm.Parameters.AddWithValue("@login_id", loginUser.account ?? "");
                    using (MySqlDataReader dr = MySqlcomm.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // no is set before any check, so it is filled for disabled accounts
                            // and wrong passwords too.
                            loginUser.no = dr["tb_no"].ToString();
                            // A user_status of "F" blocks login whatever the password is.
                            // UpdateUserLoginStatus sets that value after repeated failures.
                            if (dr["user_status"].ToString() == "F")
                            {
                                isValid = false;
                                loginStatus = LoginStatus.InvalidUser;
                            }
                            else if (loginUser.password == dr["login_pw"].ToString())
                            {
                                // Reached only when the supplied password equals login_pw by
                                // ordinary string equality, so case and spacing must match
                                // exactly.
                                string[] args = FileManager.GetDatabase();
                                // Rebuilds the connection string from parts 0, 1, 3, 4 and 5 of
                                // FileManager.GetDatabase. Part 2 is replaced by database= plus
                                // the account's i_database, and the result is passed to
                                // FileManager.WriteFile.
                                string databaseinfo = args[0] + ";" + args[1] + ";database=" + dr["i_database"].ToString() + ";" + args[3] + ";" + args[4] + ";" + args[5];
                                FileManager.WriteFile(databaseinfo);

                                loginUser.userName = dr["name"].ToString();
                                loginUser.area = dr["area"].ToString();
                                loginUser.userLevel = dr["user_lv"].ToString();
                                loginUser.userRange = dr["user_range"].ToString();
                                loginUser.team = dr["team"].ToString();
                                loginUser.account = dr["login_id"].ToString();
                                // The token's NameId claim carries login_id and user_range joined
                                // by a comma, for example "abc,2".
                                loginUser.token = GenerateJSONWebToken(dr["login_id"].ToString() + "," + dr["user_range"].ToString());
                                loginUser.companyName = dr["i_name"].ToString();
                                loginUser.databaseName = dr["i_database"].ToString();
                                loginUser.api_ip = dr["tb_ip"].ToString();
                                isValid = true;
                                loginStatus = LoginStatus.Success;
                            }
                            else
                            {
                                isValid = false;
                                loginStatus = LoginStatus.PasswordError;
                            }
                        }
                    }
                }
                MySqlconn.Close();
            }

            // Attempts on disabled accounts are not recorded, so attempts after a lockout add no
            // rows to login_record. Unknown accounts and wrong passwords are recorded as failures.
            if (loginStatus != LoginStatus.InvalidUser)
            {
                InsertUserLoginRecord(loginUser, isValid);
            }

            // The push token is registered only after a successful login.
            if(isValid)
            {
                InsertUserFcmToken(loginUser);
            }

            return loginStatus;
        }

        /// <summary>
        /// Keeps one tb_usertoken row per push token. A new token is inserted, a token held by
        /// another account is moved to this one, and a token already on this account is left alone.
        /// </summary>
        private void InsertUserFcmToken(User user)
        {
            string str = "";
            string strSelect = "SELECT user_id, user_token FROM tb_usertoken WHERE user_token = @user_token";
            string sqlInfo = FileManager.GetDatabaseInfoID(user.account);
            using (MySqlConnection MySqlconn = new MySqlConnection(sqlInfo))
            {
                MySqlconn.Open();
                using (MySqlCommand MySqlcomm = new MySqlCommand(strSelect, MySqlconn))
                {
                    MySqlcomm.Parameters.AddWithValue("@user_token", user.fcmToken ?? "");
                    using (MySqlDataReader dr = MySqlcomm.ExecuteReader())
                    {
                        // When rows exist, only the first is compared. If its user_id equals the
                        // account, str stays empty and nothing is written.
                        if (!dr.HasRows)
                        {
                            str = "INSERT INTO tb_usertoken (user_no, user_id, user_token) VALUES (@user_no, @user_id, @user_token)";
                        }
                        else if (dr.Read() && user.account != dr["user_id"].ToString())
                        {
                            str = "UPDATE tb_usertoken SET user_no = @user_no, user_id = @user_id WHERE user_token = @user_token";
                        }
                    }
                }
                if (str.Length > 0)
                {
                    using (MySqlCommand MySqlcomm = new MySqlCommand(str, MySqlconn))
                    {
                        MySqlcomm.Parameters.AddWithValue("@user_no", user.no ?? "");
                        MySqlcomm.Parameters.AddWithValue("@user_id", user.account ?? "");
                        MySqlcomm.Parameters.AddWithValue("@user_token", user.fcmToken ?? "");
                        // ExecuteReader sends the chosen INSERT or UPDATE to the server.
                        using (MySqlDataReader dr = MySqlcomm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                try
                                {
                                    MySqlcomm.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    string err = ex.ToString();
                                }
                            }
                        }
                    }
                }
                MySqlconn.Close();
            }
        }

        /// <summary>
        /// Writes one login_record row whose login_status is "True" or "False" (from
        /// bool.ToString). UpdateUserLoginStatus counts rows in that same form.
        /// </summary>
        private void InsertUserLoginRecord(User user, bool isValid)
        {
            string str = "INSERT INTO login_record (login_id, login_status) VALUES (@login_id, @login_status);";
            string sqlInfo = FileManager.GetDatabaseInfoID(user.account);
            if (sqlInfo.Length == 0) return; // an unknown login has no institution to record it in
            using (MySqlConnection MySqlconn = new MySqlConnection(sqlInfo))
            {
                MySqlconn.Open();
                using (MySqlCommand MySqlcomm = new MySqlCommand(str, MySqlconn))
                {
                    MySqlcomm.Parameters.AddWithValue("@login_id", user.account ?? "");
                    MySqlcomm.Parameters.AddWithValue("@login_status", isValid.ToString());
                    // A failed insert is caught and dropped, so the login response goes on
                    // regardless.
                    try
                    {
                        MySqlcomm.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        string err = ex.ToString();
                    }  
                }
                MySqlconn.Close();
            }

            // Only failures lead to the lockout check. It runs after the new record is written, so
            // this attempt is counted.
            if(!isValid)
            {
                UpdateUserLoginStatus(user);
            }
        }

        /// <summary>
        /// Disables the account once its three newest login_record rows (by tb_no) are all
        /// failures. False, False, True counts 2 and changes nothing. Three False rows set
        /// tb_user.user_status to "F" where tb_id equals the account.
        /// </summary>
        private void UpdateUserLoginStatus(User user)
        {
            string strFailedCount = "SELECT COUNT(*) AS count FROM (SELECT * FROM login_record WHERE login_id = @login_id ORDER BY tb_no DESC LIMIT 3) a WHERE login_status ='False'";
            int failedCount = 0;
            string sqlInfo = FileManager.GetDatabaseInfoID(user.account);
            using (MySqlConnection MySqlconn = new MySqlConnection(sqlInfo))
            {
                MySqlconn.Open();
                using (MySqlCommand MySqlcomm = new MySqlCommand(strFailedCount, MySqlconn))
                {
                    MySqlcomm.Parameters.AddWithValue("@login_id", user.account ?? "");
                    using (MySqlDataReader dr = MySqlcomm.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            failedCount = int.Parse(dr["count"].ToString());
                        }
                    }
                }
                if(failedCount >= 3)
                {
                    string strUpdate = "UPDATE tb_user SET user_status = 'F' WHERE tb_id = @tb_id";
                    using (MySqlCommand MySqlcomm = new MySqlCommand(strUpdate, MySqlconn))
                    {
                        MySqlcomm.Parameters.AddWithValue("@tb_id", user.account ?? "");
                        // ExecuteReader sends the UPDATE to the server.
                        using (MySqlDataReader dr = MySqlcomm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                try
                                {
                                    MySqlcomm.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    string err = ex.ToString();
                                }
                            }
                        }
                    }
                }
                MySqlconn.Close();
            }
        }

        /// <summary>
        /// Signs a JWT with HMAC-SHA256 using the UTF-8 bytes of Jwt:Key. Issuer and audience both
        /// take Jwt:Issuer, the new GUID in Jti makes each token distinct, and the token expires 14
        /// days after creation.
        /// </summary>
        private string GenerateJSONWebToken(string name)
        {
            var claims = new ClaimsIdentity( new Claim[]
                {
                    new Claim(JwtRegisteredClaimNames.NameId, name),
                    new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString())
                });
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_config["Jwt:Key"]));
            var tokenHandler = new JwtSecurityTokenHandler();

            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Issuer = _config["Jwt:Issuer"],
                Audience = _config["Jwt:Issuer"],
                Subject = claims,
                Expires = DateTime.Now.AddDays(14),
                SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256)
            };
            var token = tokenHandler.CreateToken(tokenDescriptor);
            var jwtToken = tokenHandler.WriteToken(token);
            return jwtToken;
        }
    }
}
