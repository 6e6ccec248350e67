/*
 * Returns team and room pairs, choosing one of three queries from the posted level and teamID.
 * Level "0" with teamID "all", in any case, lists every room whose pst_id contains unit. Level "0"
 * with any other teamID, including null, also filters by that team. Any other level needs a
 * non-empty teamID and matches unit against pst_name instead. When no query applies, NotFound is
 * returned. Otherwise SelectGroupList runs the query against the default database and the rows are
 * wrapped in an APIResult.
 */
using melsafen.Manager;
using melsafen.Model;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;

namespace melsafen.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    public class RoomListController : Controller
    {
        [HttpPost]
        public IActionResult Post([FromBody] GroupList groupList)
        {
            if (groupList == null)
            {
                return NotFound();
            }
            var sqlCommand = "";
            // A null or non-"0" level falls through to the branch that requires a non-empty
            // teamID.
            if (groupList.level != null && groupList.level == "0")
            {
                if (groupList.teamID != null && groupList.teamID.ToLowerInvariant() == "all")
                {
                    sqlCommand = "SELECT A.team_id, B.pst_name AS room_id FROM tb_teamlog AS A JOIN tb_position AS B ON A.type_no = B.tb_no AND A.tb_type = 'room' " +
                                    " WHERE B.pst_id LIKE @unit ORDER BY A.team_id";
                }
                else
                {
                    sqlCommand = "SELECT A.team_id, B.pst_name AS room_id FROM tb_teamlog AS A JOIN tb_position AS B ON A.type_no = B.tb_no " +
                                    " WHERE A.tb_type = 'room' AND B.pst_id LIKE @unit AND A.team_id = @teamID ORDER BY team_id";
                }
            }
            else if(groupList.teamID != null && groupList.teamID.Length > 0)
            {
                sqlCommand = "SELECT A.team_id, B.pst_name AS room_id FROM tb_teamlog AS A JOIN tb_position AS B ON A.type_no = B.tb_no " +
                                " WHERE A.tb_type = 'room' AND B.pst_name LIKE @unit AND A.team_id = @teamID"; 
            }
            // An empty sqlCommand means that neither branch chose a query.
            if (sqlCommand.Length > 0)
            {
                var sqlResult = SelectGroupList(sqlCommand, groupList.unit, groupList.teamID);
                var apiResult = new APIResult
                {
                    success = true,
                    errorMessage = "",
                    result = sqlResult,
                };
                return Ok(new { apiResult });
            }
            return NotFound();
        }

        private List<BaseGroupList> SelectGroupList(string sqlCommand, string unit, string teamID)
        {
            var data = new List<BaseGroupList>();
            // Unlike the per-tb_id lookup used for patient status, this uses the default database.
            var databaseInfo = FileManager.GetDatabaseInfo();
            using (MySqlConnection conn = new MySqlConnection(databaseInfo))
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(sqlCommand, conn))
                {
                    // The unit is wrapped for a substring match, so "A1" becomes "%A1%". A null
                    // unit concatenates as empty, giving "%%".
                    cmd.Parameters.AddWithValue("@unit", "%" + unit + "%");
                    // @teamID is always bound, with null turned into "", even though the all-teams
                    // query never refers to it.
                    cmd.Parameters.AddWithValue("@teamID", teamID ?? "");
                    using(var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var groupList = new BaseGroupList()
                            {
                                teamID = dr["team_id"].ToString(),
                                roomID = dr["room_id"].ToString(),
                            };
                            data.Add(groupList);
                        }
                    }
                }
                conn.Close();
            }
            return data;
        }
    }
}
