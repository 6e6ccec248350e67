/*
 * Provides one shared harness for every test class. It starts the app in memory once, seeds the
 * admin account, and offers helpers that send JSON requests, assert the status or success flag,
 * run SQL against melsafen_home, and set up a bed with a device and a resident. Tests run one at a
 * time because they share this database, the FCM log and FileManager's static state.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using melsafen;
using Microsoft.AspNetCore.Mvc.Testing;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace melsafen.Tests
{
    /// <summary>
    /// Classes marked [Collection("api")] get this single Api instance, created before the first
    /// test and disposed after the last.
    /// </summary>
    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<Api> { }

    /// <summary>
    /// The real Startup over HTTP, against the databases that db/setup.sh --fresh made, and the
    /// FCM stand-in that stubs/fcm/start.sh runs. Adds the first staff account, as the README does.
    /// </summary>
    public class Api : IDisposable
    {
        public const string Database = "melsafen_home";
        public readonly WebApplicationFactory<Startup> Factory;
        public readonly HttpClient Client;
        /// <summary>
        /// Built from master_db.txt with the database name swapped in, the same way the sensor tool
        /// connects.
        /// </summary>
        public static readonly string Connection = Sensor.Connection(Database);
        public static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

        public Api()
        {
            // Set before the factory is created so Startup can read it. An FCM_URL that is already
            // set is kept.
            Environment.SetEnvironmentVariable("FCM_URL", Environment.GetEnvironmentVariable("FCM_URL") ?? "http://127.0.0.1:5100/");
            Factory = new WebApplicationFactory<Startup>();
            Client = Factory.CreateClient();
            // Inserted only when M00001 is absent, so repeated runs on the same database keep a
            // single admin row.
            Exec("INSERT INTO tb_user (tb_id, tb_pw, tb_area, dep, authority, user_range, name) SELECT 'M00001', 'admin', '0101', 'mana', '0', '0101', '管理員' " +
                "FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM tb_user WHERE tb_id = 'M00001')");
        }

        public void Dispose() => Factory.Dispose();

        public (int status, JsonNode body) Send(string method, string url, object body = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), url);
            if (body != null)
                request.Content = new StringContent(body as string ?? JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            var response = Client.SendAsync(request).Result;
            string text = response.Content.ReadAsStringAsync().Result;
            // An empty response body gives a null node rather than a parse error.
            return ((int)response.StatusCode, text.Length == 0 ? null : JsonNode.Parse(text));
        }

        /// <summary>Sends and checks the status; returns the body.</summary>
        public JsonNode Call(string method, string url, object body = null, int status = 200)
        {
            var (code, json) = Send(method, url, body);
            Assert.Equal(status, code);
            return json;
        }

        /// <summary>The apiResult of a call that must succeed.</summary>
        public JsonNode Ok(string method, string url, object body = null)
        {
            JsonNode result = Call(method, url, body)["apiResult"];
            // On failure, the whole apiResult is shown as the assert message.
            Assert.True(result["success"].GetValue<bool>(), result.ToJsonString());
            return result;
        }

        public JsonNode Login(string account = "M00001", string password = "admin", string fcmToken = "") =>
            Call("POST", "api/Login", new { account, password, fcmToken });

        public static object Scalar(string sql, params (string, object)[] values)
        {
            using (MySqlConnection conn = new MySqlConnection(Connection))
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    foreach (var (name, value) in values)
                        cmd.Parameters.AddWithValue(name, value);
                    // ExecuteScalar gives the first column of the first row, or null when there is
                    // no row. Exec runs the same path and discards that value.
                    return cmd.ExecuteScalar();
                }
            }
        }

        public static void Exec(string sql, params (string, object)[] values) => Scalar(sql, values);

        /// <summary>A bed at <paramref name="pst"/> with a device in service and, unless
        /// <paramref name="stay"/> is false, a new resident staying there since ten days ago. Returns the resident's no.</summary>
        public string Bed(string pst, string device, bool stay = true, string careUser = "T1")
        {
            Ok("PUT", "api/HousingFile", new { id = pst, name = "床" + pst });
            Ok("POST", "api/Devices", new { deviceID = device, deviceName = device, inDate = "2026-01-01", roomID = pst, status = true });
            if (!stay)
                return null;
            Ok("POST", "api/Patient", new { name = "住民" + device, gender = "M", age = "80", mobile = device });
            // The resident just added is taken to be the highest tb_no, which holds only while no
            // other insert happens in between.
            string no = Scalar("SELECT MAX(tb_no) FROM tb_daltaloruser").ToString();
            // Puts the resident in the bed starting ten days ago, with heart 60 to 100, breath 12
            // to 24 and the given care team.
            Ok("PUT", "api/PatientLog", new
            {
                action = "use", userNO = no, deviceID = device, roomID = pst, careUser, userName = "M00001", status = "Y",
                date = DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd"), heartMin = "60", heartMax = "100", breathMin = "12", breathMax = "24",
                leaveSecond = "600", sleepStart = "22:00", sleepEnd = "06:00", turnOver = "2", sputum = "1", other = ""
            });
            return no;
        }
    }
}
