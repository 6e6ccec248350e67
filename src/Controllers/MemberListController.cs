/*
 * Lists team members as team_id and name pairs from tb_teamlog joined with tb_user, limited to the
 * request's unit. The POST action picks one of three queries from level and teamID.
 * SelectGroupList runs it with the connection string from FileManager.GetDatabaseInfo.
 */
using melsafen.Manager;
using melsafen.Model;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace melsafen.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    public class MemberListController : Controller
    {
        [HttpPost]
        public IActionResult Post([FromBody] GroupList groupList)
        {
            // A missing or unreadable body gives 404 before any query is chosen.
            if (groupList == null)
            {
                return NotFound();
            }

            string strCommand = "";
            // Level "0" lists every team of the unit when teamID is "all" in any letter case, or
            // one team otherwise. A null teamID here picks the single-team query, which then
            // matches team_id against an empty string.
            if (groupList.level != null && groupList.level == "0")
            {
                if (groupList.teamID != null && groupList.teamID.ToLowerInvariant() == "all")
                {
                    strCommand = "SELECT A.team_id, B.name FROM tb_teamlog AS A" +
                        " JOIN tb_user AS B ON A.type_no = B.tb_no " +
                        " WHERE A.tb_type = 'member' AND B.tb_unit = @unit ORDER BY team_id";
                }
                else
                {
                    strCommand = "SELECT A.team_id, B.name FROM tb_teamlog AS A" +
                        " JOIN tb_user AS B ON A.type_no = B.tb_no " +
                        " WHERE A.tb_type = 'member' AND B.tb_unit = @unit" +
                        " AND A.team_id = @teamID ORDER BY team_id";
                }
            }
            else
            {
                // Any other level, including null, needs a non-empty teamID. Without one no query
                // is chosen and the request gets 404.
                if (groupList.teamID != null && groupList.teamID.Length > 0)
                {
                    strCommand = "SELECT A.team_id, B.name FROM tb_teamlog AS A" +
                        " JOIN tb_user AS B ON A.type_no = B.tb_no " +
                        " WHERE A.tb_type = 'member' AND B.tb_unit = @unit AND A.team_id = @teamID";
                }
            }
            // An empty member list still answers 200 with success true.
            if (strCommand.Length > 0)
            {
                List<BaseGroupList> result = SelectGroupList(strCommand, groupList.unit, groupList.teamID);

                APIResult apiResult = new APIResult();
                apiResult.success = true;
                apiResult.errorMessage = "";
                apiResult.result = result;

                return Ok(new BaseResponseBody<APIResult>(apiResult));
            }
            return NotFound();
        }

        private List<BaseGroupList> SelectGroupList(string sqlCommand, string unit, string teamID)
        {
            List<BaseGroupList> listGroup = new List<BaseGroupList>();

            string sqlInfo = FileManager.GetDatabaseInfo();

            using (MySqlConnection MySqlconn = new MySqlConnection(sqlInfo))
            {
                MySqlconn.Open();
                using (MySqlCommand MySqlcomm = new MySqlCommand(sqlCommand, MySqlconn))
                {
                    // @teamID is always bound, even for the "all" query that does not use it. A
                    // null unit or teamID is bound as an empty string.
                    MySqlcomm.Parameters.AddWithValue("@unit", unit ?? "");
                    MySqlcomm.Parameters.AddWithValue("@teamID", teamID ?? "");
                    using (MySqlDataReader dr = MySqlcomm.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            BaseGroupList group = new BaseGroupList
                            {
                                teamID = dr["team_id"].ToString(),
                                name = dr["name"].ToString()
                            };

                            listGroup.Add(group);
                        }
                    }
                }
                MySqlconn.Close();
            }

            return listGroup;
        }
    }
}
