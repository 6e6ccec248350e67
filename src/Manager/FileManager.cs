/*
 * Supplies connection strings. dbtext is a process-wide static that GetDatabaseInfo returns and
 * only WriteFile sets, so it must be set before DatabaseManager runs. GetDatabaseInfoID reads
 * master_db.txt from the working directory and queries v_login_all through that master connection.
 * It then rebuilds the string with the login's i_database. The static fields are shared by every
 * caller.
 */
using System;

using System.IO;


using System.Text.Json;
using melsafen;
using melsafen.Model;

using MySql.Data.MySqlClient;

namespace melsafen.Manager
{
    public class FileManager
    {
        public static string dbtext = ""; //全域變數1
        /// <summary>
        /// Assigned by GetDatabaseInfoID only when a row matches; a lookup that matches nothing
        /// leaves it unchanged.
        /// </summary>
        public static string db_text = ""; //全域變數2

        public static string GetDatabaseInfo()
        {
            return dbtext;
        }
        /// <summary>
        /// Looks up login_id in the master database and swaps in that login's i_database. When no
        /// row matches, an empty string is returned: no other login's database.
        /// </summary>
        public static String GetDatabaseInfoID(string str_id)
        {
            string databaseInfo = "";
            string cpconn = GetCPDBInfo();
            string mysqlcpDbCmd = "SELECT * FROM v_login_all WHERE login_id = @login_id LIMIT 1";
            using (MySqlConnection connection = new MySqlConnection(cpconn))
            {
                connection.Open();
                using (MySqlCommand command = new MySqlCommand(mysqlcpDbCmd, connection))
                {
                    // A null id is bound as an empty string, so the parameter always has a value.
                    command.Parameters.AddWithValue("@login_id", str_id ?? "");
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The master file is split on ';' and parts 0, 1, 3, 4 and 5 are kept
                            // around a new database= part. For example, a;b;database=m;d;e;f with
                            // i_database x becomes a;b;database=x;d;e;f. The file needs at least
                            // six parts, and part 2 is dropped whatever it holds.
                            string[] fullDb = GetDatabase();
                            databaseInfo = db_text = fullDb[0] + ";" + fullDb[1] + ";database=" 
                                + reader["i_database"].ToString() + ";" + fullDb[3] + ";" + fullDb[4] + ";" + fullDb[5];
                        }
                    }
                }
                connection.Close();
            }
            return databaseInfo;
        }
        public static string GetCPDBInfo()//讀取cpdbinfo設定檔
        {
            string cpfileName = "master_db.txt";
            return ReadFile(cpfileName);
        }
        private static string ReadFile(string path)
        {
            try
            {
                // The path resolves against the current working directory, which depends on how
                // the process was started.
                string 初始路徑 = System.IO.Directory.GetCurrentDirectory();  
                using (StreamReader sr = new StreamReader(Path.Combine(初始路徑, path)))
                {
                    String line = sr.ReadToEnd();
                    return line;
                }
            }
            catch (IOException e)
            {
                Console.WriteLine("The file could not be read:");
                Console.WriteLine(e.Message);
            }
            // Only IOException, which includes a missing file, becomes an empty string; other
            // exceptions propagate.
            return "";
        }
        public static string[] GetDatabase()
        {
            try
            {
                string 初始路徑 = System.IO.Directory.GetCurrentDirectory();
                using (StreamReader sr = new StreamReader(Path.Combine(初始路徑, "master_db.txt")))
                {
                    string [] line = sr.ReadToEnd().Split(';');
                    return line;
                }
            }
            catch (IOException e)
            {
                Console.WriteLine("The file could not be read:");
                Console.WriteLine(e.Message);
            }
            // Callers receive null, not an empty array, when the file cannot be read.
            return null;
        }
        public static string WriteFile(string text)
        {
            try
            {
                // Only the static dbtext is assigned; nothing is written to disk, and the return
                // value is always empty.
                FileManager.dbtext = text;
                
            }
            catch (IOException e)
            {
                Console.WriteLine("The file could not be write:");
                Console.WriteLine(e.Message);
            }
            return "";
        }
    }

}
