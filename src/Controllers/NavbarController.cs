/*
 * Builds a navigation menu of up to three levels from tb_navbar for a posted user level. Post
 * passes the level to NavbarUseLv, which reads the top-level rows and calls nav_item for each one
 * that has children. nav_item does the same for its own children through nav_item1, which reads
 * the deepest level and goes no further. Every query keeps only rows whose user_lv is at least the
 * posted level. Each nested query opens its own connection while the reader of the level above is
 * still open.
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
    /// <summary>
    /// IgnoreApi keeps these routes out of API description output; requests still reach them at
    /// api/Navbar.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    [ApiController]
    public class NavbarController : ControllerBase
    {
        // GET: api/<NavbarController>
        [HttpGet]
        public IEnumerable<string> Get()
        {
            return new string[] { "value1_navbar", "value2_navbar" };
        }

        // GET: api/<NavbarController>/5
        [HttpGet("{id}")]
        public string Get(int id)
        {
            return "value";
        }

        // POST api/<NavbarController>
        [HttpPost]
        public List<Navbar> Post([FromBody] InUserLv userlv)
        {
            // Only user_lv is read from the body, and the menu list is serialized directly, with
            // no APIResult wrapper around it.
            return NavbarUseLv(userlv.user_lv);
        }

        private List<Navbar> NavbarUseLv(int user_lv)
        {
            int login_lv = user_lv;
            List<Navbar> n_list = new List<Navbar>();

            //cmd
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("SELECT nav_id,nav_lv,nav_img,nav_name,nav_url FROM tb_navbar ");
            // Top-level entries are the rows with nav_lv '0'. The user_lv test keeps a row when
            // its level is at least the posted one; for example, posting 2 keeps rows with user_lv
            // 2 or 3 and drops rows with user_lv 1.
            stringBuilder.AppendFormat("WHERE user_lv >= {0} AND nav_lv='0';  ", login_lv);
            string cmd = stringBuilder.ToString();
            // The connection string comes from FileManager's shared default and does not depend on
            // the user, unlike the per-login lookup in NavbarLvController.
            string database_info = FileManager.GetDatabaseInfo();
            using (MySqlConnection conn = new MySqlConnection(database_info))
            {
                conn.Open();
                using (MySqlCommand command = new MySqlCommand(cmd, conn))
                {
                    using (MySqlDataReader mReader = command.ExecuteReader())
                    {
                        while (mReader.Read())
                        {
                            Navbar navbar = new Navbar();
                            // ToString turns a database NULL into an empty string, so these fields
                            // are never null.
                            navbar.nav_id = mReader["nav_id"].ToString();
                            navbar.nav_lv = mReader["nav_lv"].ToString();
                            navbar.nav_img = mReader["nav_img"].ToString();
                            navbar.nav_name = mReader["nav_name"].ToString();
                            navbar.nav_url = mReader["nav_url"].ToString();

                            //cmd
                            StringBuilder stringBuilder1 = new StringBuilder();
                            stringBuilder1.Append("SELECT COUNT(*) FROM tb_navbar ");
                            // This counts second-level rows of the same nav_id: a nav_lv one
                            // character long that compares greater than '0' as a string, such as
                            // '1' or '5'. The ORDER BY does not change the single count it
                            // returns.
                            stringBuilder1.AppendFormat("WHERE nav_id=@nav_id and user_lv >= {0}  AND nav_lv>'0' AND LENGTH(nav_lv)=1 ", login_lv);
                            stringBuilder1.Append("ORDER BY nav_id,nav_lv; ");
                            string cmd1 = stringBuilder1.ToString();
                            // A separate connection is needed because mReader still holds conn,
                            // and MySql.Data allows only one open reader per connection.
                            using (MySqlConnection conn1 = new MySqlConnection(database_info))
                            {
                                conn1.Open();
                                using (MySqlCommand command1 = new MySqlCommand(cmd1, conn1))
                                {
                                    command1.Parameters.AddWithValue("@nav_id", navbar.nav_id);
                                    // MySQL returns COUNT(*) as a 64-bit integer, which is what
                                    // the cast to long expects.
                                    long nav_count = (long)command1.ExecuteScalar();
                                    if (nav_count > 0)
                                    {
                                        // nav_item is only called when at least one child exists.
                                        // Otherwise contents is null rather than an empty list, so
                                        // clients have to treat null as "no submenu".
                                        navbar.contents = nav_item(login_lv, navbar.nav_id, navbar.nav_lv);

                                    }
                                    else { navbar.contents = null; }
                                }
                                conn1.Close();
                            }
                            // The top-level query has no ORDER BY, so the list follows whatever
                            // order the database returns.
                            n_list.Add(navbar);
                        }
                    }
                }
                conn.Close();
            }
            return n_list;
        }
        /// <summary>
        /// Reads the second-level entries for one nav_id, ordered by nav_lv: rows one character
        /// long whose nav_lv compares greater than the passed nav_lv, which is '0' when called from
        /// NavbarUseLv. For each entry it counts the third-level rows and fills subcontents through
        /// nav_item1 only if there are any.
        /// </summary>
        private List<SubNavbar> nav_item(int login_lv, string nav_id, string nav_lv)
        {
            List<SubNavbar> subnavbar = new List<SubNavbar>();
            string database_info = FileManager.GetDatabaseInfo();
            using (MySqlConnection conn1 = new MySqlConnection(database_info))
            {
                conn1.Open();
                StringBuilder stringBuilder1 = new StringBuilder();
                stringBuilder1.Append("SELECT * FROM tb_navbar ");
                // Placeholder {1} is always 1, so only single-character levels match here.
                stringBuilder1.AppendFormat("WHERE user_lv >= {0} AND nav_id=@nav_id AND nav_lv>@nav_lv and LENGTH(nav_lv)={1}  ", login_lv, 1);
                stringBuilder1.Append("ORDER BY nav_id,nav_lv;  ");
                string cmd1 = stringBuilder1.ToString();
                using (MySqlCommand command1 = new MySqlCommand(cmd1, conn1))
                {
                    command1.Parameters.AddWithValue("@nav_id", nav_id);
                    command1.Parameters.AddWithValue("@nav_lv", nav_lv);
                    using (MySqlDataReader mReader1 = command1.ExecuteReader())
                    {
                        while (mReader1.Read())
                        {
                            SubNavbar subnavbar1 = new SubNavbar();
                            subnavbar1.nav_lv = mReader1["nav_lv"].ToString();
                            subnavbar1.nav_img = mReader1["nav_img"].ToString();
                            subnavbar1.nav_name = mReader1["nav_name"].ToString();
                            subnavbar1.nav_url = mReader1["nav_url"].ToString();

                            //cmd
                            StringBuilder stringBuilder2 = new StringBuilder();
                            stringBuilder2.Append("SELECT COUNT(*) FROM tb_navbar ");
                            // A third-level row has its parent's nav_lv as a prefix plus one more
                            // character. For parent '2', the pattern is '2%' with length 2, which
                            // matches '21' but not '2' or '212'.
                            stringBuilder2.AppendFormat("WHERE user_lv >= {0} AND nav_id=@nav_id AND nav_lv LIKE CONCAT(@nav_lv, '%') AND LENGTH(nav_lv)={1} ", login_lv, subnavbar1.nav_lv.Length + 1);
                            stringBuilder2.Append("ORDER BY nav_id,nav_lv; ");
                            string cmd2 = stringBuilder2.ToString();
                            // conn2 is opened because mReader1 still holds conn1 for the outer
                            // loop.
                            using (MySqlConnection conn2 = new MySqlConnection(database_info))
                            {
                                conn2.Open();
                                using (MySqlCommand command2 = new MySqlCommand(cmd2, conn2))
                                {
                                    command2.Parameters.AddWithValue("@nav_id", nav_id);
                                    command2.Parameters.AddWithValue("@nav_lv", subnavbar1.nav_lv);
                                    long nav_count1 = (long)command2.ExecuteScalar();
                                    if (nav_count1 > 0)
                                    {
                                        subnavbar1.subcontents = nav_item1(login_lv, nav_id, subnavbar1.nav_lv);
                                    }
                                    else { subnavbar1.subcontents = null; }
                                }
                                conn2.Close();
                            }
                            subnavbar.Add(subnavbar1);
                        }
                    }
                }
                conn1.Close();
            }
            return subnavbar;
        }
        /// <summary>
        /// Returns the rows one level below nav_lv, using the same prefix-plus-one-character rule
        /// as the count in nav_item. It fills only their fields and never queries deeper, so
        /// entries with nav_lv of three or more characters are never returned and the menu stops at
        /// three levels.
        /// </summary>
        private List<SubNavbar> nav_item1(int login_lv, string nav_id, string nav_lv)
        {
            List<SubNavbar> subnavbar = new List<SubNavbar>();
            string database_info = FileManager.GetDatabaseInfo();
            using (MySqlConnection conn1 = new MySqlConnection(database_info))
            {
                conn1.Open();
                StringBuilder stringBuilder1 = new StringBuilder();
                stringBuilder1.Append("SELECT * FROM tb_navbar ");
                stringBuilder1.AppendFormat("WHERE user_lv >= {0} AND nav_id=@nav_id AND nav_lv LIKE CONCAT(@nav_lv, '%') AND LENGTH(nav_lv)={1} ", login_lv, nav_lv.Length + 1);
                stringBuilder1.Append("ORDER BY nav_id,nav_lv;  ");
                string cmd1 = stringBuilder1.ToString();
                using (MySqlCommand command1 = new MySqlCommand(cmd1, conn1))
                {
                    command1.Parameters.AddWithValue("@nav_id", nav_id);
                    command1.Parameters.AddWithValue("@nav_lv", nav_lv);
                    using (MySqlDataReader mReader1 = command1.ExecuteReader())
                    {
                        while (mReader1.Read())
                        {
                            SubNavbar subnavbar1 = new SubNavbar();
                            subnavbar1.nav_lv = mReader1["nav_lv"].ToString();
                            subnavbar1.nav_img = mReader1["nav_img"].ToString();
                            subnavbar1.nav_name = mReader1["nav_name"].ToString();
                            subnavbar1.nav_url = mReader1["nav_url"].ToString();
                            // subcontents is never assigned on these deepest entries.
                            subnavbar.Add(subnavbar1);
                        }
                    }
                }
                conn1.Close();
            }
            return subnavbar;
        }
        // PUT api/<NavbarController>/5
        [HttpPut("{id}")]
        public void Put(int id, [FromBody] string value)
        {
        }

        // DELETE api/<NavbarController>/5
        [HttpDelete("{id}")]
        public void Delete(int id)
        {
        }
    }
}
