/*
 * Serves the whole v_alarmshow view on a POST. Post calls SelectAlarmList, which opens the
 * database given by FileManager.GetDatabaseInfo, reads every row and copies each column as text
 * into an Alarmshow. Post returns that list directly for serialization, without the APIResult
 * wrapper used by the other controllers here. No exception is caught, so connection or query
 * failures propagate out of the action.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using melsafen.Model;
using melsafen.Manager;

namespace melsafen.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    [ApiController]
    public class AlarmShowController : ControllerBase
    {
        // GET: api/<AlarmShowController>
        [HttpGet]
        public IEnumerable<string> Get()
        {
            return new string[] { "value1", "value2" };
        }

        // GET api/<AlarmShowController>/5
        [HttpGet("{id}")]
        public string Get(int id)
        {
            return "value";
        }

        // POST api/<AlarmShowController>
        [HttpPost]
        public List<Alarmshow> Post([FromBody] string value)
        {
            return SelectAlarmList();
        }

        private List<Alarmshow> SelectAlarmList()
        {
            List<Alarmshow> list = new List<Alarmshow>();
            // There is no filter or ORDER BY, so every row of the view is returned, in whatever
            // order the server produces.
            string sqlsrc = $@"select * from v_alarmshow";
            
            // The parameterless GetDatabaseInfo is used, so this endpoint does not pick a database
            // per request the way the tb_id- and customer-based controllers do.
            string db_str = FileManager.GetDatabaseInfo();
                    
            using (MySqlConnection conn = new MySqlConnection(db_str))
            {
                conn.Open();
                using (MySqlCommand msc = new MySqlCommand(sqlsrc, conn))
                {


                    using (var reader = msc.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each field is the column's ToString(). A NULL column arrives as
                            // DBNull, whose string form is empty, so missing values become ""
                            // rather than null. Properties map to view columns exactly as those
                            // are spelled, such as psd_id from pst_id and breathMin from
                            // breth_min, so renaming a view column has to be matched here.
                            Alarmshow data = new Alarmshow
                            {
                                psd_id = reader["pst_id"].ToString(),
                                roomID = reader["room_id"].ToString(),
                                tb_deviceid = reader["tb_deviceid"].ToString(),
                                careUser = reader["tb_careuser"].ToString(),
                                name = reader["name"].ToString(),
                                tb_devicetime = reader["tb_devicetime"].ToString(),
                                heart = reader["tb_heart"].ToString(),
                                breath = reader["tb_breath"].ToString(),
                                heartMin = reader["heart_min"].ToString(),
                                heartMax = reader["heart_max"].ToString(),
                                breathMin = reader["breth_min"].ToString(),
                                breathMax = reader["breth_max"].ToString(),
                                no = reader["tb_no"].ToString()

                            };
                            list.Add(data);
                        }
                    }
                }
                conn.Close();
            }
            return list;
        }
        // PUT api/<AlarmShowController>/5
        [HttpPut("{id}")]
        public void Put(int id, [FromBody] string value)
        {
        }

        // DELETE api/<AlarmShowController>/5
        [HttpDelete("{id}")]
        public void Delete(int id)
        {
        }
    }
}
