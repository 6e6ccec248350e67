/*
 * Checks a posted login id and password against the v_userlogin view and returns that user's
 * level, range, team and name. Post passes the credentials to SelectNavbarLv, which picks a
 * connection string based on the login id and reads the matching row. Post then answers 200 with
 * the user data or 401 with an error message, in both cases wrapped in an APIResult.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using melsafen.Manager;
using melsafen.Model;

namespace melsafen.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    [ApiController]
    public class NavbarLvController : ControllerBase
    {
        // GET: api/<NavbarLvController>
        [HttpGet]
        public IEnumerable<string> Get()
        {
            return new string[] { "value1_navLv", "value2_navLv" };
        }

        // GET: api/<NavbarLvController>/5
        [HttpGet("{id}")]
        public string Get(int id)
        {
            return "value";
        }

        // POST api/<NavbarLvController>
        [HttpPost]
        public IActionResult Post([FromBody] NavbarLv login)
        {
            APIResult apiResult = new APIResult();
            // SelectNavbarLv never throws for an unknown login; a failed match shows up only as
            // user_lv still holding its initial value.
            NavbarLvResult navbarlv = SelectNavbarLv(login.loginUser, login.loginPw);
            login.Success = login.Success && navbarlv.user_lv != null; // the flag sent is checked against the login
            if (login.Success)
            {
                apiResult.success = login.Success;
                apiResult.errorMessage = "";
                // Only these four fields are returned, under result. The anonymous wrapper makes
                // apiResult the top-level property of the JSON body.
                apiResult.result = new { user_lv = navbarlv.user_lv, user_range = navbarlv.user_range, user_team = navbarlv.user_team, user_name = navbarlv.user_name };
                return Ok(new { apiResult });
            }
            apiResult.success = login.Success;
            apiResult.errorMessage = "Navbar_LV Not Found";
            // A login with no matching row and a false Success flag from the client both end here,
            // with the same 401 status and message.
            return Unauthorized(new { apiResult });


        }

        /// <summary>
        /// Returns the NavbarLvResult unchanged from construction when the login id yields an empty
        /// connection string or no row matches the id and password. Otherwise it holds the values
        /// of the matched row.
        /// </summary>
        private NavbarLvResult SelectNavbarLv(string loginUser, string loginPw)
        {
            string loginid = loginUser;
            string password = loginPw;
            NavbarLvResult navbarLvResult = new NavbarLvResult();
            //cmd
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("SELECT user_lv,user_range,team,name FROM v_userlogin ");
            stringBuilder.Append("WHERE login_id=@login_id AND login_pw=@login_pw;  ");
            string cmd = stringBuilder.ToString();
            // The database is chosen per login id, so different users can be checked against
            // different databases. An empty connection string stops the lookup before any
            // connection is opened.
            string database_info = FileManager.GetDatabaseInfoID(loginid);
            if (database_info.Length == 0) return navbarLvResult;
            using (MySqlConnection conn = new MySqlConnection(database_info))
            {
                conn.Open();
                using (MySqlCommand command = new MySqlCommand(cmd, conn))
                {
                    // A null id or password is sent to the query as an empty string.
                    command.Parameters.AddWithValue("@login_id", loginid ?? "");
                    command.Parameters.AddWithValue("@login_pw", password ?? "");
                    using (MySqlDataReader mReader = command.ExecuteReader())
                    {
                        // If several rows match, each overwrites the previous one, so the last row
                        // read wins.
                        while (mReader.Read())
                        {
                            navbarLvResult.user_lv = mReader["user_lv"].ToString();
                            navbarLvResult.user_range = mReader["user_range"].ToString();
                            navbarLvResult.user_team = mReader["team"].ToString();
                            navbarLvResult.user_name = mReader["name"].ToString();
                        }
                    }
                }
                conn.Close();
            }
            return navbarLvResult;
        }

        // PUT api/<NavbarLvController>/5
        [HttpPut("{id}")]
        public void Put(int id, [FromBody] string value)
        {
        }

        // DELETE api/<NavbarLvController>/5
        [HttpDelete("{id}")]
        public void Delete(int id)
        {
        }
    }
}
