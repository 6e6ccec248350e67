/*
 * Creates, searches, updates and soft-deletes patient records in tb_daltaloruser. POST does double
 * duty: without a keyword it inserts a new patient with a generated ten-digit Pt_id, and with one
 * it returns the matching undeleted patients. PUT rewrites every editable column of the row named
 * by no, and DELETE only sets tb_del to 'T', which hides the row from searches. Writes go through
 * DatabaseManager.ExecuteNonQuery with escaped literals, while searches and number lookups open
 * their own connections.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using melsafen.Manager;
using melsafen.Model;
using MySql.Data.MySqlClient;

namespace melsafen.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("api/[controller]")]
    public class PatientController : Controller
    {
        /// <summary>
        /// Shared by all requests in this process, so reading the last Pt_id and inserting the next
        /// one happen as one step. Without it, two concurrent creates could read the same last
        /// number. The lock covers only this process.
        /// </summary>
        private static readonly object numberLock = new object();

        [HttpPost]
        public IActionResult Post([FromBody] Patient patient)
        {
            // A null body returns 404 here, as in Put and Delete.
            if (patient == null)
            {
                return NotFound();
            }

            //select
            if (patient.keyword == null)
            {
                // Only a missing keyword means create; any keyword, even an empty one, runs a
                // search instead.
                DatabaseResult databaseResult;
                lock (numberLock) databaseResult = CreatePatient(patient); // one number at a time
                APIResult aPIResult = new APIResult() { success = databaseResult.isSuccess, errorMessage = databaseResult.errorMessage};
                return (aPIResult.success) ? Ok(new BaseResponseBody<APIResult>(aPIResult)) : StatusCode(500, new BaseResponseBody<APIResult>(aPIResult));
            }
            else
            {
                // An empty keyword becomes "%%", which matches every undeleted row with a non-null
                // home, mobile or name.
                List<BasePatient> patientInfo = SelectPatient(patient);
                // A search always reports success; a database error propagates as an exception
                // rather than an APIResult.
                APIResult aPIResult = new APIResult() { success = true, errorMessage = "", result = patientInfo };
                return Ok(new BaseResponseBody<APIResult>(aPIResult));
            }
        }
       
        [HttpPut]
        public IActionResult Put([FromBody] Patient patient)
        {
            if (patient == null)
            {
                return NotFound();
            }
            DatabaseResult databaseResult = UpdatePatient(patient);
            APIResult aPIResult = new APIResult() { success = databaseResult.isSuccess, errorMessage = databaseResult.errorMessage };
            return (aPIResult.success) ? Ok(new BaseResponseBody<APIResult>(aPIResult)) : StatusCode(500, new BaseResponseBody<APIResult>(aPIResult));
        }

        [HttpDelete]
        public IActionResult Delete([FromBody] Patient patient)
        {
            if (patient == null)
            {
                return NotFound();
            }
            // Only patient.no is used, and the row is soft-deleted.
            DatabaseResult databaseResult=DeletePatient(patient.no);
            APIResult aPIResult = new APIResult() { success = databaseResult.isSuccess, errorMessage = databaseResult.errorMessage };
            return (aPIResult.success) ? Ok(new BaseResponseBody<APIResult>(aPIResult)) : StatusCode(500, new BaseResponseBody<APIResult>(aPIResult));
        }

        //Select MySql
        private List<BasePatient> SelectPatient(Patient patient)
        {
            //SQL
            string SQL = "SELECT tb_no, name, MR_no, IDnumber, gender, borndate, age, home, office, mobile, address, email FROM tb_daltaloruser " +
                " WHERE tb_del = 'F' " +
                " AND (home LIKE @keyword OR mobile LIKE @keyword OR name LIKE @keyword)";

            // Each column is read through ToString, so a NULL comes back as an empty string; the
            // home column is returned as telephone.
            List<BasePatient> patientList = new List<BasePatient>();
            string databaseInfo = FileManager.GetDatabaseInfo();
            using (MySqlConnection connection = new MySqlConnection(databaseInfo))
            {
                connection.Open();
                using (MySqlCommand command = new MySqlCommand(SQL, connection))
                {
                    // One parameter serves all three LIKE tests, and the surrounding % makes it a
                    // substring match, e.g. "123" finds a mobile of "0912345678".
                    command.Parameters.AddWithValue("@keyword", "%" + patient.keyword + "%");
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            BasePatient patientInfo = new BasePatient {
                                no = reader["tb_no"].ToString(),
                                name = reader["name"].ToString(),
                                medicalNumber = reader["MR_no"].ToString(),
                                idNumber = reader["IDnumber"].ToString(),
                                gender = reader["gender"].ToString(),
                                bornDate = reader["borndate"].ToString(),
                                age = reader["age"].ToString(),
                                telephone = reader["home"].ToString(), 
                                office = reader["office"].ToString(),
                                mobile = reader["mobile"].ToString(),
                                address = reader["address"].ToString(),
                                email = reader["email"].ToString()
                            };
                            patientList.Add(patientInfo);

                        }
                        
                    }
                }
                connection.Close();
            }
            return patientList;
        }
        //Create MySql
        private DatabaseResult CreatePatient(Patient patient)
        {
            // The number is read before the insert; the caller's lock keeps the read and the
            // insert together.
            string Pt_id = GetPatientNumber();

            //SQL
            string SQL = "INSERT INTO tb_daltaloruser (name, MR_no, Pt_id, gender, borndate, IDnumber, age, " +
                "home, office, mobile, address, email, nextofkin,  nextofkin_phone, record, status, tb_del) " +
                "VALUES ('" +
                Escape(patient.name) + "', '" + Escape(patient.medicalNumber) + "', '" + Escape(Pt_id) + "', " +
                "'" + Escape(patient.gender) + "', '" + Escape(patient.bornDate) + "',  " +
                "'" + Escape(patient.idNumber) + "', '" + Escape(patient.age) + "', " +
                "'" + Escape(patient.telephone) + "', '" + Escape(patient.office) + "', '" + Escape(patient.mobile) + "', " +
                "'" + Escape(patient.address) + "', '" + Escape(patient.email) + "', " +
                " '" + Escape(patient.emergencyName) + "', '" + Escape(patient.emergencyPhone) + "', " +
                "'" + Escape(patient.memo) + "', 'T', 'F')";

            // New rows start with status 'T' and tb_del 'F', the flag the search requires.
            return DatabaseManager.ExecuteNonQuery( SQL);
        }
        //Update MySql
        private DatabaseResult UpdatePatient(Patient patient)
        {
            // Every column is overwritten, so a field left null in the request is stored as an
            // empty string. status is taken from the request as well.
            string SQL = "UPDATE tb_daltaloruser SET " +
                "name = '" + Escape(patient.name) + "', MR_no = '" + Escape(patient.medicalNumber) + "', IDnumber = '" + Escape(patient.idNumber) + "', " +
                " gender = '" + Escape(patient.gender) + "', borndate = '" + Escape(patient.bornDate) + "', age = '" + Escape(patient.age) + "', " +
                "home = '" + Escape(patient.telephone) + "', office = '" + Escape(patient.office) + "', " +
                " mobile = '" + Escape(patient.mobile) + "', address = '" + Escape(patient.address) + "', email = '" + Escape(patient.email) + "', " +
                "nextofkin = '" + Escape(patient.emergencyName) + "', " +
                " nextofkin_phone = '" + Escape(patient.emergencyPhone) + "', record = '" + Escape(patient.memo) + "', status = '" + Escape(patient.status) + "' " +
                "WHERE tb_no = '" + Escape(patient.no) + "'";

            return DatabaseManager.ExecuteNonQuery( SQL);
        }
        //Delete Id
        private DatabaseResult DeletePatient(string no)
        {
            string SQL = "UPDATE tb_daltaloruser SET tb_del = 'T' " +
                "WHERE tb_no = '" + Escape(no) + "'";
            return DatabaseManager.ExecuteNonQuery( SQL);
        }
        /// <summary>
        /// Null becomes an empty string; any other value is converted with ToString and escaped for
        /// use inside single quotes.
        /// </summary>
        private static string Escape(object value)
        {
            return value == null ? "" : MySqlHelper.EscapeString(value.ToString());
        }
        private string GetPatientNumber()
        {
            // Takes the Pt_id of the newest row by tb_no among purely numeric ids, which is not
            // necessarily the largest id.
            string SQL = "SELECT Pt_id FROM tb_daltaloruser WHERE Pt_id REGEXP '^[0-9]+$' ORDER BY tb_no DESC LIMIT 1";

            // Returned when no numeric Pt_id exists yet.
            string resultNumber = "0000000001";
            string databaseInfo = FileManager.GetDatabaseInfo();
            using (MySqlConnection connection = new MySqlConnection(databaseInfo))
            {
                connection.Open();
                using (MySqlCommand command = new MySqlCommand(SQL, connection))
                {
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Adds one and pads to ten digits, e.g. "0000000041" gives
                            // "0000000042"; LIMIT 1 means at most one row is read.
                            resultNumber = (int.Parse(reader["Pt_id"].ToString()) + 1).ToString().PadLeft(10, '0');
                        }

                    }
                }
                connection.Close();
            }
            return resultNumber;
        }
        
    }
}
