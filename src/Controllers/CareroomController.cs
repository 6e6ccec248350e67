/*
 * Assigns rooms to teams through rows of type 'room' in tb_teamlog, following the same request
 * flow as the member assignments. GET lowercases its target and returns unassigned rooms, assigned
 * rooms chunked into display groups, or the distinct team ids. POST, PUT and DELETE build a single
 * escaped SQL statement and report DatabaseManager.ExecuteNonQuery's outcome as 200 or 500. Each
 * read opens and disposes its own connection built from FileManager.GetDatabaseInfo, so calls
 * share no state and need no particular order.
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
    public class CareroomController : Controller
    {

        /// <summary>
        /// Compares the route segment case-insensitively against result, room and group. Each match
        /// returns its data inside APIResult.result wrapped in BaseResponseBody.
        /// </summary>
        [HttpGet("{target}")]
        public IActionResult Get(string target){

            if(target == null)
                return NotFound();
            if(target.ToLowerInvariant() == "result"){
                List<List<SelectRoom>> result =  GetResultRooms(); 
                APIResult apiResult = new APIResult(){ success = true, errorMessage = "", result = result };
                return Ok(new BaseResponseBody<APIResult>(apiResult));
            }
            else if(target.ToLowerInvariant() == "room"){
                List<SelectRoom> result =  GetSelectRoom(); 
                APIResult apiResult = new APIResult(){ success = true, errorMessage = "", result = result };
                return Ok(new BaseResponseBody<APIResult>(apiResult));
            }
            else if(target.ToLowerInvariant() == "group"){
                List<GroupID> result =  GetGroupNumber(); 
                APIResult apiResult = new APIResult(){ success = true, errorMessage = "", result = result };
                return Ok(new BaseResponseBody<APIResult>(apiResult));
            }

            // Unknown targets fall through to a bare 404.
            return NotFound();
        }

        /// <summary>
        /// Adds a room-to-team row. A body that binds to null gets 404. A failed insert returns 500
        /// carrying the database's error message.
        /// </summary>
        [HttpPost]
        public IActionResult Post([FromBody] Careroom careroom){

            if(careroom == null)
                return NotFound();

            DatabaseResult result = CreateCareroom(careroom);
            APIResult apiResult = new APIResult(){ success = result.isSuccess, errorMessage = result.errorMessage };
            if(apiResult.success)
                return Ok(new BaseResponseBody<APIResult>(apiResult));

            return StatusCode(500,new BaseResponseBody<APIResult>(apiResult));
        }

        /// <summary>
        /// Reassigns a room by updating team_id on every 'room' row with this roomID. Success
        /// reflects isSuccess only, so updating a room that has no row still counts as success if
        /// the statement runs.
        /// </summary>
        [HttpPut]
        public IActionResult Put([FromBody] Careroom careroom){

            if(careroom == null)
                return NotFound();

            DatabaseResult result = UpdateCareroom(careroom);
            APIResult apiResult = new APIResult(){ success = result.isSuccess, errorMessage = result.errorMessage };
            if(apiResult.success)
                return Ok(new BaseResponseBody<APIResult>(apiResult));

            return StatusCode(500,new BaseResponseBody<APIResult>(apiResult));
        }
        
        /// <summary>
        /// Uses only roomID from the body and deletes all matching 'room' rows.
        /// </summary>
        [HttpDelete]
        public IActionResult Delete([FromBody] Careroom careroom){

            if(careroom == null)
                return NotFound();

            DatabaseResult result = DeleteCareroom(careroom.roomID);
            APIResult apiResult = new APIResult(){ success = result.isSuccess, errorMessage = result.errorMessage };
            if(apiResult.success)
                return Ok(new BaseResponseBody<APIResult>(apiResult));

            return StatusCode(500,new BaseResponseBody<APIResult>(apiResult));
        }

        /// <summary>
        /// Escapes a value for embedding between single quotes. Null maps to an empty string, so a
        /// missing groupID or roomID is stored as '' rather than NULL.
        /// </summary>
        static string Escape(object value){
            return value == null ? "" : MySqlHelper.EscapeString(value.ToString());
        }
         
         DatabaseResult CreateCareroom(Careroom careroom){

            // tb_type is fixed to 'room'. The readers and the update and delete statements all
            // match on this literal to keep room rows apart from other types in the table.
            string querry     = "INSERT INTO tb_teamlog(team_id, tb_type, type_no) VALUES('"+Escape(careroom.groupID)+"', 'room', '"+Escape(careroom.roomID)+"')";

            return DatabaseManager.ExecuteNonQuery(querry);

        }

        DatabaseResult UpdateCareroom(Careroom careroom){

            string querry     = "UPDATE tb_teamlog SET team_id = '"+Escape(careroom.groupID)+"' WHERE tb_type = 'room' AND type_no ='"+Escape(careroom.roomID)+"'";

            return DatabaseManager.ExecuteNonQuery(querry);
        }

        DatabaseResult DeleteCareroom(string no){

            string querry     = "DELETE FROM tb_teamlog WHERE tb_type = 'room' AND type_no ='"+Escape(no)+"'";

            return DatabaseManager.ExecuteNonQuery(querry);
        }
        /// <summary>
        /// Returns every distinct team_id in tb_teamlog, sorted. Because tb_type is not filtered,
        /// teams known only through other row types appear as well.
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
        /// Lists rooms not yet on a team, meaning view rows of type 'room' with a NULL team_id.
        /// NULL columns become empty strings through DBNull's ToString.
        /// </summary>
        List<SelectRoom> GetSelectRoom(){

            string querry = "SELECT * FROM v_teamtype WHERE tb_type = 'room' AND team_id is NULL";

            List<SelectRoom> result  = new List<SelectRoom>();

            string cs = FileManager.GetDatabaseInfo();
            using(MySqlConnection db = new MySqlConnection(cs)){

                db.Open();
                using (MySqlCommand cmd = new MySqlCommand(querry, db))
                {
                      using(MySqlDataReader reader = cmd.ExecuteReader()){

                        while (reader.Read()){

                            SelectRoom data = new SelectRoom(){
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
        /// Reads assigned rooms and splits them into groups of up to five per team, padding short
        /// groups with an "Add" entry.
        /// </summary>
        List<List<SelectRoom>> GetResultRooms(){

            // The sort by team_id and name lets the loop detect a team boundary by comparing each
            // row only with the current group's team.
            string querry = "SELECT * FROM v_teamtype WHERE tb_type = 'room' AND team_id is not NULL ORDER BY team_id, name ";

            List<SelectRoom> result  = new List<SelectRoom>();

            string cs = FileManager.GetDatabaseInfo();
            using(MySqlConnection db = new MySqlConnection(cs)){

                db.Open();
                using (MySqlCommand cmd = new MySqlCommand(querry, db))
                {
                      using(MySqlDataReader reader = cmd.ExecuteReader()){

                        while (reader.Read()){

                            SelectRoom data = new SelectRoom(){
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
            
            List<List<SelectRoom>> list  = new List<List<SelectRoom>>();
            List<SelectRoom> group = new List<SelectRoom>();
            // Null until the first row is read; afterwards it holds the team of the group being
            // built.
            string? id = null;
            for(int i = 0; i < result.Count; i++){
                if(id == null)
                {
                    id = result[i].teamID;
                    group.Add(result[i]);
                }
                else if(id != result[i].teamID || group.Count == 5)
                {
                    // The current group is closed when the team changes or it already holds five
                    // rooms. Twelve rooms of one team give groups of 5, 5 and 2.
                    list.Add(group);
                    group = new List<SelectRoom>(){
                        result[i]
                    };
                    id = result[i].teamID;

                }
                else
                {
                    group.Add(result[i]);
                }
                
                
                // The last open group is only added when the final row is reached. An empty query
                // result therefore returns an empty list.
                if(i == result.Count-1)
                    list.Add(group);

            }

            // Groups under five receive a single placeholder whose only set field is name = "Add".
            // In the twelve-room example, only the group of 2 gets one and becomes three entries
            // long.
            foreach(List<SelectRoom> gpList in list){
                if(gpList.Count < 5)
                {
                    SelectRoom dummy = new SelectRoom(){
                        name = "Add"
                    };
                    gpList.Add(dummy);
                }
            }

            return list;
        }
    }
}
