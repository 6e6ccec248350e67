/*
 * Serves the news list and adds, edits and hides rows in tb_news. GET reads the rows whose
 * tb_status is 'Y'. POST, PUT and DELETE build SQL text with each value passed through EscapeSql,
 * run it with DatabaseManager.ExecuteNonQuery, and turn the resulting DatabaseResult into a 200 or
 * a 500 response. DELETE sets tb_status to 'N' instead of removing the row, which takes it out of
 * the GET list.
 */
using melsafen.Manager;
using melsafen.Model;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using System.Collections.Generic;


namespace melsafen.Controllers
{
    /// <summary>
    /// Derives from Controller without [ApiController], so a missing or unreadable body binds as
    /// null instead of producing an automatic 400. Each write action answers that null with 404.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    public class NewsController : Controller
    {
        [HttpGet]
        public IActionResult Get()
        {
            List<News> news_list = SelectNews();
            // The list is always returned with success true; an exception from the query is not
            // turned into an APIResult here.
            APIResult apiResult = new APIResult { success = true, errorMessage = "", result = news_list };
            return Ok(new { apiResult });
        }

        [HttpPost]
        public IActionResult Post([FromBody] News news)
        {
            if (news == null) { return NotFound(); }

            DatabaseResult databaseResult = CreateNews(news);
            // errorMessage is copied from the database result so the caller can see why a write
            // failed; result is not set for writes.
            APIResult apiResult = new APIResult { success = databaseResult.isSuccess, errorMessage = databaseResult.errorMessage };

            if (apiResult.success)
            {
                return Ok(new { apiResult });
            }
            else
            {
                return StatusCode(500, new { apiResult });
            }
        }

        [HttpPut]
        public IActionResult Put([FromBody] News news)
        {
            if (news == null) { return NotFound(); }

            DatabaseResult databaseResult = UpdateNews(news);
            APIResult apiResult = new APIResult { success = databaseResult.isSuccess, errorMessage = databaseResult.errorMessage };

            if (apiResult.success)
            {
                return Ok(new { apiResult });
            }
            else
            {
                return StatusCode(500, new { apiResult });
            }
        }

        [HttpDelete]
        public IActionResult Delete([FromBody] News news)
        {
            if (news == null) { return NotFound(); }

            // Only the news number is read from the body.
            DatabaseResult databaseResult = DeleteNews(news.no);
            APIResult apiResult = new APIResult { success = databaseResult.isSuccess, errorMessage = databaseResult.errorMessage };

            if (apiResult.success)
            {
                return Ok(new { apiResult });
            }
            else
            {
                return StatusCode(500, new { apiResult });
            }
        }

        private List<News> SelectNews()
        {
            // The date is formatted in SQL as year, month and day separated by dots, and rows are
            // ordered newest first. tb_url is read here even though the write methods never set
            // it.
            string cmd = "SELECT tb_no, date_format(tb_date, '%Y.%m.%d') as 'date' ,tb_title_a,  tb_content_a, tb_url, tb_userid, tb_status FROM tb_news WHERE tb_status = 'Y' ORDER BY tb_date desc";
            List<News> news_list = new List<News>();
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
                            // ToString turns database NULL columns into empty strings.
                            News news = new News
                            {
                                no = mReader["tb_no"].ToString(),
                                date = mReader["date"].ToString(),
                                title = mReader["tb_title_a"].ToString(),
                                content = mReader["tb_content_a"].ToString(),
                                url = mReader["tb_url"].ToString(),
                                userID = mReader["tb_userid"].ToString(),
                                status = mReader["tb_status"].ToString(),
                            };

                            news_list.Add(news);
                        }
                    }
                }
                conn.Close();
            }
            return news_list;
        }
        private DatabaseResult CreateNews(News news)
        {
            // tb_status is fixed at 'Y', so the new row shows up in GET immediately. tb_no is not
            // supplied, so any number in the body is ignored.
            string cmd = "INSERT INTO tb_news " +
            "(tb_date, tb_title_a, tb_content_a, tb_userid, tb_status) " +
            "VALUES ('" + EscapeSql(news.date) + "', '" + EscapeSql(news.title) + "', '" + EscapeSql(news.content) + "', '" + EscapeSql(news.userID) + "', 'Y')";
            return DatabaseManager.ExecuteNonQuery(cmd);
        }

        private DatabaseResult UpdateNews(News news)
        {
            // Rows are matched by tb_no and tb_status is left unchanged, so a hidden row stays
            // hidden after an edit. A number that matches nothing changes no row.
            string cmd = "UPDATE tb_news SET " +
            "tb_date = '" + EscapeSql(news.date) + "', " +
            "tb_title_a = '" + EscapeSql(news.title) + "', tb_content_a = '" + EscapeSql(news.content) + "', " +
            "tb_userid = '" + EscapeSql(news.userID) + "' WHERE tb_no = '" + EscapeSql(news.no) + "'";

            return DatabaseManager.ExecuteNonQuery(cmd);
        }
        private DatabaseResult DeleteNews(string no)
        {
            // This is a soft delete: the row stays in tb_news but SelectNews no longer returns it,
            // and calling this again on the same number just sets 'N' again.
            string cmd = "UPDATE tb_news SET " +
            "tb_status = 'N' WHERE tb_no = '" + EscapeSql(no) + "'";

            return DatabaseManager.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Returns null for null input, and C# concatenation turns null into nothing, so a missing
        /// title is stored as ''. Any other value goes through MySqlHelper.EscapeString, which
        /// escapes quote and backslash characters so the value stays inside its single-quoted
        /// literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : MySqlHelper.EscapeString(value);
        }

    }
}
