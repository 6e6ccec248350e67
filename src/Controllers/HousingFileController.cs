/*
 * Manages position records in tb_position, keyed by pst_id and read back through the
 * v_position_fordp view. POST lists rows whose area equals the request's area and whose pst_id
 * starts with its prefix. PUT creates a record when prefix is null and otherwise sets pst_name and
 * pst_prep; DELETE sets tb_del to 'Y' and keeps the row. Writes go through
 * DatabaseManager.ExecuteNonQuery and return 500 with its message on failure, while the list
 * response always sets success to true.
 */
using System.Collections.Generic;
using melsafen.Manager;
using melsafen.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;

namespace melsafen.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]

    [Route("api/[controller]")]
    public class HousingFileController : Controller
    {
        /// <summary>
        /// Get building list
        /// </summary>
        [HttpPost]
        public IActionResult Post([FromBody] HousingFile housingFile)
        {
            // A missing or unbindable body leaves housingFile null, and this returns 404.
            if (housingFile == null)
            {
                return NotFound();
            }

            List<HousingFile> housingFiles = GetSelectHousingFile(housingFile);
            APIResult r = new APIResult { success = true, errorMessage = "", result = housingFiles };
            return Ok(new BaseResponseBody<APIResult>(r));
        }

        /// <summary>
        /// Create or edit building
        /// </summary>
        [HttpPut]
        public IActionResult Put([FromBody] HousingFile housingFile)
        {
            if (housingFile == null)
            {
                return NotFound();
            }

            //===========================
            //Add building
            //===========================
            //Sample prefix == null
            if (housingFile.prefix == null)
            {
                // Only a null prefix creates a record; any non-null prefix, even "", updates
                // instead.
                DatabaseResult dr = CreateHousingFile(housingFile);

                APIResult r = new APIResult { success = dr.isSuccess, errorMessage = dr.errorMessage };
                if (r.success)
                {
                    return Ok(new BaseResponseBody<APIResult>(r));
                }
                else
                {
                    return StatusCode(500, new BaseResponseBody<APIResult>(r));
                }
            }

            // Update keys on id exactly as given, so the id must match the stored, padded form.
            DatabaseResult dbr = UpdateHousingFile(housingFile);

            APIResult res = new APIResult { success = dbr.isSuccess, errorMessage = dbr.errorMessage };
            if (res.success)
            {
                return Ok(new BaseResponseBody<APIResult>(res));
            }
            else
            {
                return StatusCode(500, new BaseResponseBody<APIResult>(res));
            }
        }

        /// <summary>
        /// Delete building
        /// </summary>
        [HttpDelete]
        public IActionResult Delete([FromBody] HousingFile housingFile)
        {
            if (housingFile == null)
            {
                return NotFound();
            }

            // Only id is used; the other fields in the body are ignored.
            DatabaseResult dr = DeleteHousingFile(housingFile.id);

            APIResult r = new APIResult { success = dr.isSuccess, errorMessage = dr.errorMessage };
            if (r.success)
            {
                return Ok(new BaseResponseBody<APIResult>(r));
            }
            else
            {
                return StatusCode(500, new BaseResponseBody<APIResult>(r));
            }
        }

        private List<HousingFile> GetSelectHousingFile(HousingFile housingFile)
        {
            string sqlCommand = "SELECT * FROM v_position_fordp " +
                                " WHERE area = @area AND pst_id LIKE CONCAT(@prefix, '%')";

            List<HousingFile> housingFiles = new List<HousingFile>();
            string connStr = FileManager.GetDatabaseInfo();

            using (MySqlConnection conn = new MySqlConnection(connStr))
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(sqlCommand, conn))
                {
                    // Null values become "": prefix "" turns the LIKE into '%', which matches
                    // every id in the area, while area "" matches only rows whose area is an empty
                    // string.
                    cmd.Parameters.AddWithValue("@area", housingFile.area ?? "");
                    cmd.Parameters.AddWithValue("@prefix", housingFile.prefix ?? "");
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            HousingFile _housingFile = new HousingFile();

                            _housingFile.area = reader["area"].ToString(); //Supplement
                            _housingFile.id = reader["pst_id"].ToString(); //Primary key
                            _housingFile.name = reader["pst_name"].ToString(); //Name
                            // pst_prep comes back in prefix, the same property that filters pst_id
                            // on input, so posting a returned item again filters by its pst_prep.
                            _housingFile.prefix = reader["pst_prep"].ToString(); //User Value

                            housingFiles.Add(_housingFile);
                        }
                    }
                }
                conn.Close();
            }

            return housingFiles;
        }

        private DatabaseResult CreateHousingFile(HousingFile housingFile)
        {
            // The id is right-padded to eight characters and split into four two-character parts:
            // "0102" becomes "01020000", with build "01", floor "02", room "00" and bed "00". A
            // null id throws here, and an id longer than eight characters is stored in full but
            // split from its first eight.
            string gridID = housingFile.id.PadRight(8, '0'); //Add
            string buildID = gridID.Substring(0, 2); //Add            
            string floorID = gridID.Substring(2, 2); //Add            
            string roomID = gridID.Substring(4, 2); //Add            
            string bedID = gridID.Substring(6, 2); //Add

            // pst_prep is not set on insert, so a new record gets its prefix only through a later
            // update.
            string sqlCommand = "INSERT INTO tb_position (pst_id, pst_name, pst_build, pst_floor, pst_room, pst_bed) " +
                                " VALUES ('" + Escape(gridID) + "', '" + Escape(housingFile.name) + "', '" + Escape(buildID) + "', '" + Escape(floorID) + "', '" + Escape(roomID) + "', '" + Escape(bedID) + "')";

            return DatabaseManager.ExecuteNonQuery(sqlCommand);
        }

        private DatabaseResult UpdateHousingFile(HousingFile housingFile)
        {
            // Matches pst_id exactly, so to update the record created from "0102" the caller must
            // send "01020000".
            string sqlCommand = $"UPDATE tb_position SET pst_name = '{Escape(housingFile.name)}', pst_prep = '{Escape(housingFile.prefix)}' " +
                                $" WHERE pst_id = '{Escape(housingFile.id)}'";

            return DatabaseManager.ExecuteNonQuery(sqlCommand);
        }

        private DatabaseResult DeleteHousingFile(string id)
        {
            // A soft delete: the row stays in tb_position with tb_del set to 'Y'.
            string sqlCommand = "UPDATE tb_position SET tb_del = 'Y'" +
                                $" WHERE pst_id = '{Escape(id)}'";

            return DatabaseManager.ExecuteNonQuery(sqlCommand);
        }

        /// <summary>
        /// null becomes "" and the rest is backslash-escaped so values fit inside the single-quoted
        /// SQL literals.
        /// </summary>
        private static string Escape(object value)
        {
            return value == null ? "" : MySqlHelper.EscapeString(value.ToString());
        }
    }
}
