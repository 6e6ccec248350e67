/*
 * Serves lookup lists and employee records over HTTP by turning each request into a MySQL
 * statement run on the connection string from FileManager.GetDatabaseInfo. GET routes pick a fixed
 * or value-filtered query and pass it to SelectBuilding or SelectDepartment, which map rows into
 * Building or Department lists. POST either inserts a new employee (when keyword is null) or
 * searches by keyword; PUT rewrites a row by tb_no and DELETE marks it with user_status 'N', with
 * writes going through DatabaseManager.ExecuteNonQuery. Results and write failures are wrapped as
 * an APIResult inside BaseResponseBody; failed writes give status 500, and a null body or unknown
 * target gives 404.
 */
using System;
using System.Collections.Generic;
using melsafen.Manager;
using melsafen.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;

namespace melsafen.Controllers
{
    /// <summary>
    /// Keeps these routes out of API description output, so generators such as Swagger do not list
    /// them; routing itself is unchanged.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]

    [Route("api/[controller]")]
    public class EmployeeController : Controller
    {
        /// <summary>
        /// Get area or department list
        /// </summary>
        [HttpGet("{target}")]
        public IActionResult Get(string target)
        {
            // Guards the ToLowerInvariant calls below, which would throw on a null target.
            if (target == null)
            {
                return NotFound();
            }

            //Sample target=area
            if (target.ToLowerInvariant() == "area")
            {
                // The query text is fixed, so no request data reaches the SQL on this route.
                string sqlCommand = "SELECT * FROM v_position_fordp WHERE pst_name is not null AND area = 'area'";

                // SelectBuilding reads pst_id, pst_name and pst_prep from each row; an empty
                // result gives an empty list, still reported as success.
                List<Building> buildings = SelectBuilding(sqlCommand);
                APIResult r = new APIResult { success = true, errorMessage = "", result = buildings };
                return Ok(new BaseResponseBody<APIResult>(r));
            }

            // The comparison is case-insensitive, so "Department" and "DEPARTMENT" also match.
            if (target.ToLowerInvariant() == "department")
            {
                // SelectDepartment reads tb_no, pcaption and pvalue from each row.
                string sqlCommand = "SELECT * FROM tb_project WHERE psort = 'dep'";

                List<Department> departments = SelectDepartment(sqlCommand);
                APIResult r = new APIResult { success = true, errorMessage = "", result = departments };
                return Ok(new BaseResponseBody<APIResult>(r));
            }

            // Any other target, for example "room", falls through to 404.
            return NotFound();
        }

        /// <summary>
        /// Get floor or department list
        /// </summary>
        [HttpGet("{target}/{value}")]
        public IActionResult Get(string target, string value)
        {
            // Both segments are needed before ToLowerInvariant is called on either.
            if (target == null || value == null)
            {
                return NotFound();
            }

            //Sample target=floor & value=01
            if (target.ToLowerInvariant() == "floor")
            {
                // The escaped value is followed by % so it works as a prefix match: value "01"
                // gives pst_id LIKE '01%', matching every id that starts with 01.
                string sqlCommand = "SELECT * FROM v_position_fordp WHERE pst_name is not null AND area = 'floor' AND pst_id LIKE '" + Escape(value) + "%'";

                List<Building> buildings = SelectBuilding(sqlCommand);
                APIResult r = new APIResult { success = true, errorMessage = "", result = buildings };
                return Ok(new BaseResponseBody<APIResult>(r));
            }

            if (target.ToLowerInvariant() == "department")
            {
                // "nurse" in any case is replaced by the psort key "title_n"; any other value is
                // used unchanged, so department/dep returns the same rows as the one-segment
                // department route.
                string department = value.ToLowerInvariant() == "nurse" ? "title_n" : value;
                string sqlCommand = "SELECT * FROM tb_project WHERE psort = '" + Escape(department) + "'";

                List<Department> departments = SelectDepartment(sqlCommand);
                APIResult r = new APIResult { success = true, errorMessage = "", result = departments };
                return Ok(new BaseResponseBody<APIResult>(r));
            }

            // Unknown targets give 404 even when a value is present.
            return NotFound();
        }

        /// <summary>
        /// Create or find employee information
        /// </summary>
        [HttpPost]
        public IActionResult Post([FromBody] Employee employee)
        {
            // A missing or unbindable body leaves employee null, and this returns 404.
            if (employee == null)
            {
                return NotFound();
            }

            //===========================
            //Add employee information
            //===========================
            //Sample keyword == null
            if (employee.keyword == null)
            {
                // Only a null keyword creates an employee; any non-null keyword, even "", searches
                // instead, and "" becomes the pattern '%%', which lists every active employee with
                // a non-null name.
                DatabaseResult dr = CreateEmployee(employee);

                // result is left unset for writes; only the success flag and the DatabaseResult
                // message are returned.
                APIResult r = new APIResult { success = dr.isSuccess, errorMessage = dr.errorMessage };
                if (r.success)
                {
                    return Ok(new BaseResponseBody<APIResult>(r));
                }
                else
                {
                    // The body still carries the error message from DatabaseManager alongside the
                    // 500 status.
                    return StatusCode(500, new BaseResponseBody<APIResult>(r));
                }
            }

            //===========================
            //Employee information list
            //===========================
            //Sample keyword
            List<BaseEmployee> baseEmployees = SelectEmployee(employee);
            // A search reports success even when it finds nothing.
            APIResult re = new APIResult { success = true, errorMessage = "", result = baseEmployees };
            return Ok(new BaseResponseBody<APIResult>(re));
        }

        /// <summary>
        /// Modify Employee information
        /// </summary>
        [HttpPut]
        public IActionResult Put([FromBody] Employee employee)
        {
            if (employee == null)
            {
                return NotFound();
            }

            // Fields missing from the body are written as empty strings through Escape, not left
            // unchanged, so a partial body blanks those columns.
            DatabaseResult dr = UpdateEmployee(employee);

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

        /// <summary>
        /// Delete employee information
        /// </summary>
        [HttpDelete]
        public IActionResult Delete([FromBody] Employee employee)
        {
            if (employee == null)
            {
                return NotFound();
            }

            // Only employee.no is used; the rest of the body is ignored.
            DatabaseResult dr = DeleteEmployee(employee.no);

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

        /// <summary>
        /// Returns only rows with on_the_job 'Y' and user_status other than 'N'; rows whose
        /// user_status is NULL are excluded as well, because the &lt;&gt; comparison is not true
        /// for NULL.
        /// </summary>
        private List<BaseEmployee> SelectEmployee(Employee employee)
        {
            // Each correlated subquery turns a code in dep, tb_unit or job_title into display text
            // from v_userlog; MySQL raises an error if any subquery matches more than one row.
            string sqlCommand = "SELECT tb_user.tb_no," +
                                " (SELECT v_userlog.table_project FROM v_userlog WHERE tb_user.dep = v_userlog.table_device) AS department," +
                                " (SELECT v_userlog.table_project FROM v_userlog WHERE tb_user.tb_unit = v_userlog.table_device) AS unit," +
                                " (SELECT v_userlog.table_project FROM v_userlog WHERE tb_user.job_title = v_userlog.table_device) AS title," +
                                " name, entry_date ,tb_tel" +
                                " FROM tb_user WHERE on_the_job = 'Y' AND user_status <> 'N' AND (name LIKE CONCAT('%', @keyword, '%') OR tb_tel LIKE CONCAT('%', @keyword, '%'));";

            List<BaseEmployee> baseEmployees = new List<BaseEmployee>();
            // Each call opens its own connection, which the using block disposes even when the
            // reader throws.
            string connStr = FileManager.GetDatabaseInfo();

            using (MySqlConnection conn = new MySqlConnection(connStr))
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(sqlCommand, conn))
                {
                    // The keyword is bound as a parameter, but a % or _ inside it still acts as a
                    // LIKE wildcard because it becomes part of the pattern.
                    cmd.Parameters.AddWithValue("@keyword", employee.keyword);
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            BaseEmployee employeeInfo = new BaseEmployee();

                            // A subquery with no match yields DBNull, whose ToString is "", so
                            // department, unit or title can come back empty.
                            employeeInfo.no = reader["tb_no"].ToString();
                            employeeInfo.department = reader["department"].ToString();
                            employeeInfo.unit = reader["unit"].ToString();
                            employeeInfo.title = reader["title"].ToString();
                            employeeInfo.name = reader["name"].ToString();
                            employeeInfo.entryDate = reader["entry_date"].ToString();
                            employeeInfo.telephone = reader["tb_tel"].ToString();

                            baseEmployees.Add(employeeInfo);
                        }
                    }
                }
                conn.Close();
            }

            return baseEmployees;
        }

        /// <summary>
        /// Runs whatever SQL text the caller built; if a query lacks pst_id, pst_name or pst_prep,
        /// the reader indexer throws.
        /// </summary>
        private List<Building> SelectBuilding(string sqlCommand)
        {
            List<Building> buildings = new List<Building>();
            string connStr = FileManager.GetDatabaseInfo();

            using (MySqlConnection conn = new MySqlConnection(connStr))
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(sqlCommand, conn))
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Building building = new Building();

                        building.id = reader["pst_id"].ToString();
                        building.name = reader["pst_name"].ToString();
                        building.prep = reader["pst_prep"].ToString();

                        buildings.Add(building);
                    }
                }
                conn.Close();
            }

            return buildings;
        }

        /// <summary>
        /// Same pattern as SelectBuilding; queries must return tb_no, pcaption and pvalue.
        /// </summary>
        private List<Department> SelectDepartment(string sqlCommand)
        {
            List<Department> departments = new List<Department>();
            string connStr = FileManager.GetDatabaseInfo();

            using (MySqlConnection conn = new MySqlConnection(connStr))
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(sqlCommand, conn))
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Department department = new Department();

                        department.no = reader["tb_no"].ToString();
                        department.caption = reader["pcaption"].ToString();
                        department.value = reader["pvalue"].ToString();

                        departments.Add(department);
                    }
                }
                conn.Close();
            }

            return departments;
        }

        /// <summary>
        /// The two INSERT branches differ only in resign_date and the on_the_job flag, and any
        /// isOnJob value other than true takes the resigned branch. user_range joins area and unit
        /// with no separator, so area "A" and unit "3" store "A3".
        /// </summary>
        private DatabaseResult CreateEmployee(Employee employee)
        {
            string sqlCommand = "";
            // The login id is generated before the insert; a null department throws inside
            // GetEmployeeNumber before any SQL runs, and Post does not catch it.
            string employeeNumber = GetEmployeeNumber(employee.department);

            if (employee.isOnJob == true)
            {
                sqlCommand += "INSERT INTO tb_user (tb_area, dep, tb_unit, authority, job_title, user_range, name, entry_date, tb_tel, tb_id, tb_pw, on_the_job, tb_del) " +
                              $" VALUES ('{Escape(employee.area)}', '{Escape(employee.department)}', '{Escape(employee.unit)}', '{Escape(employee.authority)}', '{Escape(employee.title)}', '{Escape(employee.area)}{Escape(employee.unit)}', " +
                              $" '{Escape(employee.name)}', '{Escape(employee.entryDate)}', '{Escape(employee.telephone)}', '{Escape(employeeNumber)}', '{Escape(employee.password)}', 'Y', 'F')";
            }
            else
            {
                sqlCommand += "INSERT INTO tb_user (tb_area, dep, tb_unit, authority, job_title, user_range, name, entry_date, tb_tel, tb_id, tb_pw, resign_date, on_the_job, tb_del) " +
                              $" VALUES ('{Escape(employee.area)}', '{Escape(employee.department)}', '{Escape(employee.unit)}', '{Escape(employee.authority)}', '{Escape(employee.title)}', '{Escape(employee.area)}{Escape(employee.unit)}', " +
                              $" '{Escape(employee.name)}', '{Escape(employee.entryDate)}', '{Escape(employee.telephone)}', '{Escape(employeeNumber)}', '{Escape(employee.password)}', '{Escape(employee.resignDate)}', 'N', 'F')";
            }

            // The DatabaseResult is passed back unchanged for Post to turn into 200 or 500.
            return DatabaseManager.ExecuteNonQuery(sqlCommand);
        }

        /// <summary>
        /// Uses the same column mapping as CreateEmployee but never changes tb_id, and it always
        /// overwrites tb_pw, with a blank value if password is omitted.
        /// </summary>
        private DatabaseResult UpdateEmployee(Employee employee)
        {
            string sqlCommand = "";

            if (employee.isOnJob == true)
            {
                sqlCommand += $"UPDATE tb_user SET tb_area = '{Escape(employee.area)}', dep = '{Escape(employee.department)}', tb_unit = '{Escape(employee.unit)}', authority = '{Escape(employee.authority)}', " +
                              $" job_title = '{Escape(employee.title)}', user_range = '{Escape(employee.area)}{Escape(employee.unit)}', name = '{Escape(employee.name)}', entry_date = '{Escape(employee.entryDate)}', " +
                              $" tb_tel = '{Escape(employee.telephone)}', tb_pw = '{Escape(employee.password)}', on_the_job = 'Y' " +
                              $" WHERE tb_no = '{Escape(employee.no)}'";
            }
            else
            {
                // The resigned branch also writes resign_date and sets on_the_job to 'N', which
                // removes the employee from SelectEmployee results.
                sqlCommand += $"UPDATE tb_user SET tb_area = '{Escape(employee.area)}', dep = '{Escape(employee.department)}', tb_unit = '{Escape(employee.unit)}', authority = '{Escape(employee.authority)}', " +
                              $" job_title = '{Escape(employee.title)}', user_range = '{Escape(employee.area)}{Escape(employee.unit)}', name = '{Escape(employee.name)}', entry_date = '{Escape(employee.entryDate)}', " +
                              $" tb_tel = '{Escape(employee.telephone)}', tb_pw = '{Escape(employee.password)}', resign_date = '{Escape(employee.resignDate)}', on_the_job = 'N' " +
                              $" WHERE tb_no = '{Escape(employee.no)}'";
            }

            return DatabaseManager.ExecuteNonQuery(sqlCommand);
        }

        /// <summary>
        /// The row is kept; setting user_status to 'N' only hides it from SelectEmployee.
        /// </summary>
        private DatabaseResult DeleteEmployee(string no)
        {
            string sqlCommand = "UPDATE tb_user SET user_status = 'N' " +
                                $" WHERE tb_no = '{Escape(no)}'";

            return DatabaseManager.ExecuteNonQuery(sqlCommand);
        }

        /// <summary>
        /// Builds the next tb_id for a department: the prefix is "M" when department is "mana" in
        /// any case, and "N" otherwise. The number comes from the department's newest matching
        /// tb_id, ordered by tb_no rather than by tb_id.
        /// </summary>
        private string GetEmployeeNumber(string department)
        {
            // '^.[0-9]+$' accepts one character of any kind followed only by digits, so "N00042"
            // qualifies and "N0004A" is skipped.
            string sqlCommand = "SELECT tb_id FROM tb_user WHERE dep = @department AND tb_id REGEXP '^.[0-9]+$' " +
                                "ORDER BY tb_no DESC LIMIT 1";

            string employeeNumber = (department.ToLowerInvariant() == "mana") ? "M" : "N";
            string connStr = FileManager.GetDatabaseInfo();

            using (MySqlConnection conn = new MySqlConnection(connStr))
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(sqlCommand, conn))
                {
                    cmd.Parameters.AddWithValue("@department", department);
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string value = reader["tb_id"].ToString();
                            // The first character is dropped, the rest is parsed and incremented,
                            // then padded to five digits: "N00042" gives 42 + 1 = 43 and the id
                            // "N00043". Numbers above 99999 are not truncated ("N99999" gives
                            // "N100000"), and a digit run too large for int makes int.Parse throw.
                            employeeNumber += (int.Parse(value.Substring(1, value.Length - 1)) + 1).ToString().PadLeft(5, '0');
                        }
                    }
                }
                conn.Close();
            }
            // No earlier id leaves only the prefix, so the first id in a department is "M00001" or
            // "N00001".
            if (employeeNumber.Length == 1) employeeNumber += "00001";

            return employeeNumber;
        }

        /// <summary>
        /// null becomes "", so absent fields are stored as empty strings rather than SQL NULL.
        /// MySqlHelper.EscapeString backslash-escapes quotes and similar characters so the text can
        /// sit inside the single-quoted literals.
        /// </summary>
        private static string Escape(object value)
        {
            return value == null ? "" : MySqlHelper.EscapeString(value.ToString());
        }
    }
}
