/*
 * Runs one SQL statement that returns no rows against the connection string held by
 * FileManager.GetDatabaseInfo, and reports the outcome as a DatabaseResult. Each call opens and
 * disposes its own connection and command.
 */
using System;

using MySql.Data.MySqlClient;

using melsafen.Model;

namespace melsafen.Manager
{
    public class DatabaseManager
    {
        //沒有拿東西回來的sql
        public static DatabaseResult ExecuteNonQuery(string sqlCommand)
        {
            bool isSuccess = false;//初始化
            string errorMessage = ""; //初始化
            string mysqlConnectionString = FileManager.GetDatabaseInfo();
            using (MySqlConnection connection = new MySqlConnection(mysqlConnectionString))
            {
                // Open sits outside the try, so a failed connection throws to the caller instead
                // of coming back as a DatabaseResult.
                connection.Open();
                using (MySqlCommand command = new MySqlCommand(sqlCommand, connection))
                {
                    try
                    {
                        int recordCount = command.ExecuteNonQuery();
                        // Zero affected rows counts as failure. For example, an UPDATE whose WHERE
                        // matches nothing returns 0 and gets the fixed message.
                        if (recordCount > 0)
                            isSuccess = true;
                        else
                        {
                            isSuccess = false;
                            errorMessage = "No data has be changed!";
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMessage = ex.ToString();
                    }
                }
                connection.Close();
            }
            return new DatabaseResult(isSuccess, errorMessage);
        }
    }
}
