/*
 * Assigns members to teams by writing rows of type 'member' into tb_teamlog, and reads those
 * assignments back for display. GET dispatches on a case-insensitive target to one of three
 * readers: unassigned members, assigned members cut into display groups, or the distinct team ids.
 * POST, PUT and DELETE each build one SQL statement from escaped request values and pass it to
 * DatabaseManager.ExecuteNonQuery, mapping its DatabaseResult to a 200 or 500 response. Each
 * reader opens its own MySqlConnection from the string FileManager.GetDatabaseInfo returns, so no
 * connection or other state is shared between requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using melsafen.Model;

using MySql.Data.MySqlClient;
using melsafen.Manager;

namespace melsafen.Controllers
{
    [ApiExplorerSettings(IgnoreApi=true)]
    [Route("api/[controller]")]
    public class CaregiverController : Controller
    {

        /// <summary>
        /// The segment after api/Caregiver is lowercased before comparison, so "Result" and
        /// "RESULT" both reach the grouped reader. Every successful branch wraps its data as
        /// APIResult.result inside BaseResponseBody with success set to true.
        /// </summary>
        [HttpGet("{target}")]
        public IActionResult Get(string target){

            if(target == null)
                return NotFound();
            if(target.ToLowerInvariant() == "result"){
                List<List<SelectMember>> result =  GetResultMembers(); 
                APIResult apiResult = new APIResult(){ success = true, errorMessage = "", result = result };
                return Ok(new BaseResponseBody<APIResult>(apiResult));
            }
            else if(target.ToLowerInvariant() == "member"){
                List<SelectMember> result =  GetSelectMembers(); 
                APIResult apiResult = new APIResult(){ success = true, errorMessage = "", result = result };
                return Ok(new BaseResponseBody<APIResult>(apiResult));
            }
            else if(target.ToLowerInvariant() == "group"){
                List<GroupID> result =  GetGroupNumber(); 
                APIResult apiResult = new APIResult(){ success = true, errorMessage = "", result = result };
                return Ok(new BaseResponseBody<APIResult>(apiResult));
            }

            // Any target other than result, member or group ends here with a 404 and no body.
            return NotFound();
        }

        /// <summary>
        /// Records a new team assignment for the member. A body that binds to null is answered with
        /// 404, not 400.
        /// </summary>
        [HttpPost]
        public IActionResult Post([FromBody] Caregiver caregiver){

            if(caregiver == null)
                return NotFound();

            DatabaseResult result = CreateCaregiver(caregiver);
            // The database error text is copied into the response so the client can see why a
            // write failed. Every failure is reported as 500, whatever its cause.
            APIResult apiResult = new APIResult(){ success = result.isSuccess, errorMessage = result.errorMessage };
            if(apiResult.success)
                return Ok(new BaseResponseBody<APIResult>(apiResult));

            return StatusCode(500,new BaseResponseBody<APIResult>(apiResult));
        }

        /// <summary>
        /// Moves a member to another team by rewriting team_id on the member's existing rows. The
        /// response depends only on DatabaseResult.isSuccess, not on how many rows matched.
        /// </summary>
        [HttpPut]
        public IActionResult Put([FromBody] Caregiver caregiver){

            if(caregiver == null)
                return NotFound();

            DatabaseResult result = UpdateCaregiver(caregiver);
            APIResult apiResult = new APIResult(){ success = result.isSuccess, errorMessage = result.errorMessage };
            if(apiResult.success)
                return Ok(new BaseResponseBody<APIResult>(apiResult));

            return StatusCode(500,new BaseResponseBody<APIResult>(apiResult));
        }
        
        /// <summary>
        /// Only memberNO is read from the body. Every tb_teamlog row of type 'member' with that
        /// number is removed.
        /// </summary>
        [HttpDelete]
        public IActionResult Delete([FromBody] Caregiver caregiver){

            if(caregiver == null)
                return NotFound();

            DatabaseResult result = DeleteCaregiver(caregiver.memberNO);
            APIResult apiResult = new APIResult(){ success = result.isSuccess, errorMessage = result.errorMessage };
            if(apiResult.success)
                return Ok(new BaseResponseBody<APIResult>(apiResult));

            return StatusCode(500,new BaseResponseBody<APIResult>(apiResult));
        }

        /// <summary>
        /// Turns any value into text for a quoted SQL literal. Null becomes an empty string, so a
        /// missing groupID is written as '' rather than SQL NULL. Any other value goes through
        /// ToString and MySqlHelper.EscapeString.
        /// </summary>
        static string Escape(object value){
            return value == null ? "" : MySqlHelper.EscapeString(value.ToString());
        }

        DatabaseResult CreateCaregiver(Caregiver caregiver){

            // The fixed tb_type 'member' separates these rows from other row types in the same
            // table. The readers below filter on the same literal.
            string querry     = "INSERT INTO tb_teamlog(team_id, tb_type, type_no) VALUES('"+Escape(caregiver.groupID)+"', 'member', '"+Escape(caregiver.memberNO)+"')";

            return DatabaseManager.ExecuteNonQuery(querry);

        }

        DatabaseResult UpdateCaregiver(Caregiver caregiver){

            string querry     = "UPDATE tb_teamlog SET team_id = '"+Escape(caregiver.groupID)+"' WHERE tb_type = 'member' AND type_no ='"+Escape(caregiver.memberNO)+"'";

            return DatabaseManager.ExecuteNonQuery(querry);
        }

        DatabaseResult DeleteCaregiver(string no){

            string querry     = "DELETE FROM tb_teamlog WHERE tb_type = 'member' AND type_no ='"+Escape(no)+"'";

            return DatabaseManager.ExecuteNonQuery(querry);
        }

        /// <summary>
        /// Returns each distinct team_id once, in sorted order. There is no tb_type filter, so
        /// teams that only have rows of another type are listed too.
        /// </summary>
        List<GroupID> GetGroupNumber(){
            string querry = "SELECT team_id FROM tb_teamlog GROUP BY team_id ORDER BY team_id";

            List<GroupID> result  = new List<GroupID>();

            string cs = FileManager.GetDatabaseInfo();
            using(MySqlConnection db = new MySqlConnection(cs)){

                db.Open();
                using (MySqlCommand cmd = new MySqlCommand(querry, db))
                {
                      using(MySqlDataReader reader = cmd.ExecuteReader()){

                        while (reader.Read()){

                            GroupID data = new GroupID(){
                                groupID = reader["team_id"].ToString()
                            };
                            result.Add(data);
                        }

                      }

                }
                db.Close();
            }

            return result;
        }

        /// <summary>
        /// Unassigned members are view rows of type 'member' whose team_id is NULL. Every column
        /// passes through ToString, so a NULL column arrives as an empty string.
        /// </summary>
        List<SelectMember> GetSelectMembers(){

            string querry = "SELECT * FROM v_teamtype WHERE tb_type = 'member' AND team_id is NULL";

            List<SelectMember> result  = new List<SelectMember>();

            string cs = FileManager.GetDatabaseInfo();
            using(MySqlConnection db = new MySqlConnection(cs)){

                db.Open();
                using (MySqlCommand cmd = new MySqlCommand(querry, db))
                {
                      using(MySqlDataReader reader = cmd.ExecuteReader()){

                        while (reader.Read()){

                            SelectMember data = new SelectMember(){
                                teamlogNO = reader["teamlog_no"].ToString(),
                                type = reader["tb_type"].ToString(),
                                teamID = reader["team_id"].ToString(),
                                selectID = reader["select_id"].ToString(),
                                typeID = reader["type_id"].ToString(),
                                name = reader["name"].ToString()   
                            };
                            result.Add(data);

                        }

                      }

                }
                db.Close();
            }

            return result;
        }

        /// <summary>
        /// Returns assigned members as display groups of at most five, each belonging to one team.
        /// Any group with fewer than five gets a trailing "Add" placeholder.
        /// </summary>
        List<List<SelectMember>> GetResultMembers(){

            // The ordering by team_id, then name, is required. The chunking below only compares
            // each row with the current group's team, so unsorted rows would split one team across
            // several groups.
            string querry = "SELECT * FROM v_teamtype WHERE tb_type = 'member' AND team_id is not NULL ORDER BY team_id, name";

            List<SelectMember> result  = new List<SelectMember>();

            string cs = FileManager.GetDatabaseInfo();
            using(MySqlConnection db = new MySqlConnection(cs)){

                db.Open();
                using (MySqlCommand cmd = new MySqlCommand(querry, db))
                {
                      using(MySqlDataReader reader = cmd.ExecuteReader()){

                        while (reader.Read()){

                            SelectMember data = new SelectMember(){
                                teamlogNO = reader["teamlog_no"].ToString(),
                                type = reader["tb_type"].ToString(),
                                teamID = reader["team_id"].ToString(),
                                selectID = reader["select_id"].ToString(),
                                typeID = reader["type_id"].ToString(),
                                name = reader["name"].ToString()   
                            };
                            result.Add(data);

                        }

                      }

                }
                db.Close();
            }
            
            List<List<SelectMember>> list  = new List<List<SelectMember>>();
            List<SelectMember> group = new List<SelectMember>();
            // Holds the team of the group being filled. Null means no row has been seen yet, so
            // the first row only starts a group.
            string? id = null;
            for(int i = 0; i < result.Count; i++){
                if(id == null)
                {
                    id = result[i].teamID;
                    group.Add(result[i]);
                }
                else if(id != result[i].teamID || group.Count == 5)
                {
                    // A new group starts when the team changes or the current group already holds
                    // five rows. For example, a team of 7 yields groups of 5 and 2.
                    list.Add(group);
                    group = new List<SelectMember>(){
                        result[i]
                    };
                    id = result[i].teamID;

                }
                else
                {
                    group.Add(result[i]);
                }
                
                
                // The group being filled is only appended to the list here, on the final row. With
                // no rows the loop never runs and an empty list is returned.
                if(i == result.Count-1)
                    list.Add(group);

            }

            // Each group short of five gets one entry named Add, with all other fields unset. Rows
            // A1–A7 and B1–B2 become [A1..A5], [A6, A7, Add] and [B1, B2, Add]. A full group of
            // five gets no placeholder.
            foreach(List<SelectMember> gpList in list){
                if(gpList.Count < 5)
                {
                    SelectMember dummy = new SelectMember(){
                        name = "Add"
                    };
                    gpList.Add(dummy);
                }
            }

            return list;
        }
    }
}
