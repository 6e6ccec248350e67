/*
 * Checks the path of an alarm from the sensor tables to the staff. Sensor writes minute readings
 * and events straight into the institution database, and AlarmShow and Abnormal read them back
 * with the bed's settings. Notify pushes messages through FCM, while PUT Notify and Caveat mark
 * alarms as handled. Pushes are observed by reading the FCM log before and after a call, which
 * works only because tests run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace melsafen.Tests
{
    [Collection("api")]
    public class AlarmTests
    {
        private readonly Api api;
        /// <summary>
        /// This must name the same file the FCM process appends to; both read FCM_LOG.
        /// </summary>
        private static readonly string FcmLog = Environment.GetEnvironmentVariable("FCM_LOG") ?? "/tmp/melsafen-fcm.log";

        public AlarmTests(Api api) { this.api = api; api.Login(); }

        /// <summary>The messages that the FCM stand-in delivers while <paramref name="act"/> runs.</summary>
        private static string[] Pushed(Action act)
        {
            // Counting the lines first means only messages written by act are returned. If the log
            // does not exist yet, the count is 0.
            int before = File.Exists(FcmLog) ? File.ReadAllLines(FcmLog).Length : 0;
            act();
            return File.ReadAllLines(FcmLog).Skip(before).ToArray();
        }

        /// <summary>
        /// Adds a mana staff member in the given area and logs them in with the FCM token so the
        /// token is stored. Returns their tb_no for team membership.
        /// </summary>
        private string Caregiver(string name, string area, string token)
        {
            api.Ok("POST", "api/Employee", new { area, department = "mana", unit = "01", name, password = "pw", isOnJob = true });
            string id = (string)Api.Scalar("SELECT tb_id FROM tb_user WHERE name = @name", ("@name", name));
            api.Login(id, "pw", token);
            return Api.Scalar("SELECT tb_no FROM tb_user WHERE name = @name", ("@name", name)).ToString();
        }

        [Fact]
        public void AlarmsAreShownPushedAndHandled()
        {
            // Only the first caregiver joins team T9, which the bed is given as its care team. The
            // second shares the bed's area 2401, and the third is in area 2501.
            api.Ok("POST", "api/Caregiver", new { groupID = "T9", memberNO = Caregiver("九隊照服員", "2401", "tok-team") });
            Caregiver("全區照服員", "2401", "tok-all");
            Caregiver("他區照服員", "2501", "tok-other");
            api.Login();
            api.Bed("24010101", "AL1", careUser: "T9");
            // Writes two minutes of readings with heart 130 and breath 8, then one body alarm and
            // one each of roll, sputum and leave. Each tb_no is kept so it can be matched in the
            // pushed text.
            Sensor.Readings(Api.Connection, "AL1", 2, 130, 8, 2);
            long body = Sensor.Event(Api.Connection, "AL1", "24010101", "心率過高", "130");
            long roll = Sensor.Event(Api.Connection, "AL1", "24010101", "roll", "");
            long sputum = Sensor.Event(Api.Connection, "AL1", "24010101", "sputum", "");
            long leave = Sensor.Event(Api.Connection, "AL1", "24010101", "leave", "");

            var shown = api.Call("POST", "api/AlarmShow", "\"\"").AsArray().Single(a => a["tb_deviceid"].ToString() == "AL1");
            // The shown alarm combines the bed name, the resident, the latest heart reading and
            // the bed's heartMax of 100.
            Assert.Equal(("床24010101", "住民AL1", "130", "100", body.ToString()), (shown["roomID"].ToString(), shown["name"].ToString(), shown["heart"].ToString(), shown["heartMax"].ToString(), shown["no"].ToString()));

            var abnormal = api.Call("POST", "api/Abnormal", new { tb_id = "M00001", user_name = "住民AL1", event_time = "" })["result"]["result"]["body"].AsArray().Single();
            Assert.Equal(("心率過高", "N", "130", "60~100"), (abnormal["event_name"].ToString(), abnormal["p_status"].ToString(), abnormal["heart"].ToString(), abnormal["heart_setting"].ToString()));

            var notify = new { i_db = Api.Database, function_name = "f_body,f_setting,f_leave" };
            string[] pushed = Pushed(() => api.Call("POST", "api/Notify", notify));
            // Each pushed line's to field is cut out starting after the six characters of "to":"
            // and ending at the next quote. The team member and the same-area staff member get a
            // message; the other area does not.
            Assert.Equal(new[] { "tok-all", "tok-team" }, pushed.Select(p => p.Substring(p.IndexOf("\"to\":\"") + 6).Split('"')[0]).OrderBy(t => t));
            Assert.All(pushed, p =>
            {
                // Every message carries all four alarms, with their tb_no values in main_type as
                // kind_no pairs joined by commas.
                foreach (string part in new[] { "床號：床24010101, 姓名：住民AL1", "心率過高：130", "呼吸過低：8", "需翻身", "需拍痰", "已離床:0分", "\"database\":\"melsafen_home\"",
                    $"\"main_type\":\"body_{body},roll_{roll},sputum_{sputum},leave_{leave}\"" })
                    Assert.Contains(part, p);
            });

            // Marking the body alarm handled stops it from being pushed again. An unknown tb_no
            // changes no row and answers 500.
            api.Ok("PUT", "api/Notify", new { no = "1", tb_no = body.ToString() });
            Assert.Equal("No data has be changed!", api.Call("PUT", "api/Notify", new { no = body.ToString(), tb_no = "999999" }, 500)["apiResult"]["errorMessage"].ToString());
            Assert.DoesNotContain("心率", string.Concat(Pushed(() => api.Call("POST", "api/Notify", notify))));

            // Caveat takes the same kind_no list and marks the setting alarms Y, after which
            // Notify sends nothing. An unknown kind reports success false.
            api.Ok("POST", "api/Caveat", new { account = "M00001", p_userno = "1", p_user = "管理員", main_type = $"roll_{roll},sputum_{sputum},leave_{leave}" });
            Assert.Equal("Y", Api.Scalar("SELECT p_status FROM tb_settingerror WHERE tb_deviceID = 'AL1' ORDER BY tb_no DESC LIMIT 1"));
            Assert.Empty(Pushed(() => api.Call("POST", "api/Notify", notify)));
            Assert.False(api.Call("POST", "api/Caveat", new { account = "M00001", p_userno = "1", p_user = "管理員", main_type = "xyz_1" })["apiResult"]["success"].GetValue<bool>());
        }

        [Fact]
        public void NotifyGoesPastAlarmsOfFunctionsNotAskedFor()
        {
            // Creates a leave alarm on a bed with no resident while only f_body is asked for. The
            // test passes when the call returns 200.
            api.Bed("24030101", "AL3", stay: false);
            Sensor.Event(Api.Connection, "AL3", "24030101", "leave", "");
            api.Call("POST", "api/Notify", new { i_db = Api.Database, function_name = "f_body" });
        }

        [Fact]
        public void CaveatHandlesABodyAlarm()
        {
            api.Bed("24020101", "AL2");
            Sensor.Readings(Api.Connection, "AL2", 1, 40, 16, 1);
            long body = Sensor.Event(Api.Connection, "AL2", "24020101", "心率過低", "40");
            Assert.Contains(api.Call("POST", "api/AlarmShow", "\"\"").AsArray(), a => a["no"].ToString() == body.ToString());
            // Handling the alarm through Caveat removes it from AlarmShow and records the
            // handler's name on the tb_error row.
            api.Ok("POST", "api/Caveat", new { account = "M00001", p_userno = "1", p_user = "管理員", main_type = $"body_{body}" });
            Assert.DoesNotContain(api.Call("POST", "api/AlarmShow", "\"\"").AsArray(), a => a["tb_deviceid"].ToString() == "AL2" && a["no"].ToString() == body.ToString());
            Assert.Equal("管理員", Api.Scalar("SELECT p_user FROM tb_error WHERE tb_deviceID = 'AL2' ORDER BY tb_no DESC LIMIT 1"));
        }
    }
}
