/*
 * Seeds beds and sensor readings through the Api and Sensor helpers, then calls the reading and
 * report endpoints and checks their JSON results. The first constructor run stores a resident at
 * bed 23010101 in the static resident field, after seeding three days of readings on device RD1
 * with one abnormal minute yesterday at 10:00. The history, day log, sleep, chart and bed log
 * tests read that shared data. The other tests create their own beds and devices, so they do not
 * depend on each other's order.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace melsafen.Tests
{
    [Collection("api")]
    public class ReadingTests
    {
        private readonly Api api;
        /// <summary>
        /// Static because xUnit builds a new instance for each test; the null check in the
        /// constructor makes the RD1 seeding run once per test run.
        /// </summary>
        private static string resident;
        private static readonly string Yesterday = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");

        public ReadingTests(Api api)
        {
            this.api = api;
            // Logs in on every construction, because each test calls the API through this
            // instance.
            api.Login();
            if (resident == null)
            {
                // three days of readings of a resident staying at bed 23010101
                resident = api.Bed("23010101", "RD1");
                // 3 * 1440 = 4320 one-minute readings, three days, with heart 72, breath 16 and
                // motion 1, the same argument order as the loop in
                // BedColoursFollowStayReadingAndLimits.
                Sensor.Readings(Api.Connection, "RD1", 3 * 1440, 72, 16, 1);
                // Makes exactly one minute abnormal: the day log expects only 10:00 to be red, and
                // the chart expects its Y maximum to be 130.
                Api.Exec("UPDATE tb_minuteData SET tb_heart = 130, tb_breath = 8 WHERE tb_deviceID = 'RD1' AND tb_devicetime = @t", ("@t", Yesterday + " 10:00:00"));
            }
        }

        /// <summary>
        /// Returns one string per array element, with null where the element lacks the property.
        /// </summary>
        private static string[] Field(JsonNode list, string name) => list.AsArray().Select(x => x[name]?.ToString()).ToArray();

        [Fact]
        public void StaysStartChangeAndEnd()
        {
            Assert.Equal(new[] { "100", "24" }, Field(api.Ok("GET", "api/PatientLog/default")["result"], "valueMax"));
            Assert.Contains("roll", Field(api.Ok("GET", "api/PatientLog/case_setting")["result"], "value"));
            string no = api.Bed("21010101", "PL1");
            api.Ok("POST", "api/Patient", new { name = "未入住者", gender = "F" });
            // A newly assigned bed is expected to start with heartMin 60.
            Assert.Equal("60", api.Ok("GET", "api/PatientLog/21010101")["result"][0]["heartMin"].ToString());

            // The keyword must match both the resident on bed 21010101 and the unassigned 未入住者,
            // who is listed under withoutRoomID.
            var lists = api.Ok("POST", "api/PatientLog", new { keyword = "住", unit = "2101" })["result"];
            Assert.Equal(new[] { no }, Field(lists["withRoomID"], "no"));
            Assert.Contains("未入住者", Field(lists["withoutRoomID"], "name"));
            // The same unit without a keyword is expected to give 404.
            api.Call("POST", "api/PatientLog", new { unit = "2101" }, 404);

            // Limits are updated by deviceID rather than bed; only heartMax is read back
            // afterwards.
            var updated = api.Ok("PUT", "api/PatientLog", new { action = "update", deviceID = "PL1", heartMin = "50", heartMax = "110", breathMin = "10", breathMax = "30", sleepStart = "21:00", sleepEnd = "05:00" });
            Assert.True(updated["result"]["isSuccess"].GetValue<bool>());
            Assert.Equal("110", api.Ok("GET", "api/PatientLog/21010101")["result"][0]["heartMax"].ToString());

            // The second remand depends on this one having already emptied the bed, so these steps
            // must stay in this order.
            api.Ok("PUT", "api/PatientLog", new { action = "remand", roomID = "21010101", status = "N", date = Api.Today, userName = "M00001" });
            Assert.Empty(api.Ok("GET", "api/PatientLog/21010101")["result"].AsArray());
            var again = api.Call("PUT", "api/PatientLog", new { action = "remand", roomID = "21010101", status = "N", date = Api.Today }, 500)["apiResult"];
            Assert.False(again["success"].GetValue<bool>());
            Assert.Equal("No data has be changed!", again["result"]["errorMessage"].ToString());
        }

        [Fact]
        public void FreeBedsAndTheBedAtAPosition()
        {
            // stay: false leaves PR1's bed free, so canuse for position 2102 lists only PR1, while
            // return with the full bed id finds PR2.
            api.Bed("21020101", "PR1", stay: false);
            api.Bed("21020102", "PR2");
            Assert.Equal(new[] { "PR1" }, Field(api.Ok("POST", "api/PatientLogRoom", new { action = "canuse", positionID = "2102" })["result"], "deviceID"));
            Assert.Equal("PR2", api.Ok("POST", "api/PatientLogRoom", new { action = "return", positionID = "21020102" })["result"][0]["deviceID"].ToString());
            // Any action other than canuse or return gives success false with the message keyword
            // error.
            var wrong = api.Call("POST", "api/PatientLogRoom", new { action = "x", positionID = "2102" })["apiResult"];
            Assert.False(wrong["success"].GetValue<bool>());
            Assert.Equal("keyword error", wrong["errorMessage"].ToString());
        }

        [Fact]
        public void BedColoursFollowStayReadingAndLimits()
        {
            api.Bed("22010101", "PS0", stay: false);
            // One device each for zero readings, out-of-limit readings (heart 130, breath 8) and
            // normal readings, after a bed with no stay.
            foreach (var (bed, device, heart, breath, motion) in new[] { ("22010102", "PS1", 0, 0, 0), ("22010103", "PS2", 130, 8, 2), ("22010104", "PS3", 72, 16, 1) })
            {
                api.Bed(bed, device);
                Sensor.Readings(Api.Connection, device, 2, heart, breath, motion);
            }
            var rows = api.Ok("POST", "api/PatientStatus", new { tb_id = "M00001", user_lv = "1", tb_careuser = "ALL", user_range = "2201" })["result"]["data"];
            // Rows are expected in bed order: no stay is gray, zero readings blue, out of limits
            // red, normal green.
            Assert.Equal(new[] { "gray", "blue", "red", "green" }, Field(rows, "device_color"));
            Assert.Equal(new[] { "black", "black", "red", "black" }, Field(rows, "heart_alarm"));
            Assert.Equal(new[] { "black", "black", "red", "black" }, Field(rows, "breath_alarm"));
            // A zero heart reading is shown as "-".
            Assert.Equal("-", rows[1]["heart"].ToString());
        }

        [Fact]
        public void HourlyAveragesMarkHoursWithoutReadings()
        {
            string no = api.Bed("21030101", "PP1");
            // 180 minutes gives three hours of readings.
            Sensor.Readings(Api.Connection, "PP1", 180, 72, 16, 1);
            // Removes the readings of the hour one hour ago, so that hour should come back as "--"
            // while the others average 72.00.
            Api.Exec("DELETE FROM tb_minuteData WHERE tb_deviceID = 'PP1' AND HOUR(tb_devicetime) = HOUR(NOW() - INTERVAL 1 HOUR)");
            var hours = api.Ok("POST", "api/PersonPatientStatus", new { tb_id = "M00001", device_id = "PP1", ipuser_id = no })["result"]["res"];
            Assert.Contains("--", Field(hours, "heart"));
            Assert.Contains("72.00", Field(hours, "heart"));
            Assert.All(Field(hours, "hour"), h => Assert.EndsWith(":00", h));
            Assert.False(api.Call("POST", "api/PersonPatientStatus", new { tb_id = "Z99999", device_id = "PP1", ipuser_id = no })["apiResult"]["success"].GetValue<bool>());
        }

        [Fact]
        public void HistoryHasADayWithLimits()
        {
            // This endpoint returns a bare array, not an object with a result property.
            var days = api.Call("POST", "api/Statushistory", new { s_userID = resident, s_roomID = "23010101" }).AsArray();
            Assert.Contains(Yesterday, days.Select(d => d["inDate"].ToString()));
            // The resident's limits are never changed, so every day keeps the default heartMin of
            // 60.
            Assert.All(days, d => Assert.Equal(60, d["heartMin"].GetValue<int>()));
        }

        [Fact]
        public void DayLogColoursReadingsOutsideTheLimits()
        {
            var body = api.Call("POST", "api/AllDayLog", new { tb_id = "M00001", daltalor_userID = resident, selectTime = Yesterday })["result"]["result"]["body"].AsArray();
            // One day is expected to give 1441 rows.
            Assert.Equal(1441, body.Count);
            var red = body.Where(r => r["heart_color"].ToString().Contains("red")).ToList();
            Assert.Equal(Yesterday + " 10:00:00", red.Single()["log_time"].ToString());
            Assert.Contains("red", red[0]["breath_color"].ToString());
            // A slash-separated date is expected to give the same rows.
            Assert.Equal(1441, api.Call("POST", "api/AllDayLog", new { tb_id = "M00001", daltalor_userID = resident, selectTime = Yesterday.Replace('-', '/') })["result"]["result"]["body"].AsArray().Count);
            Assert.False(api.Call("POST", "api/AllDayLog", new { tb_id = "Z99999", daltalor_userID = resident, selectTime = Yesterday })["result"]["success"].GetValue<bool>());
        }

        [Fact]
        public void SleepAnalysisOfAWeek()
        {
            var result = api.Call("POST", "api/SleepAnalysis", new { tb_id = "M00001", daltalor_userID = resident, selectTime = Yesterday })["result"]["result"]["dicResult"][0];
            // Seven comma-separated dates ending at yesterday; for example, yesterday 2-05 gives a
            // final entry of 2-05.
            Assert.Equal(7, result["date"].ToString().Split(',').Length);
            Assert.EndsWith(DateTime.Today.AddDays(-1).ToString("M-dd"), result["date"].ToString());
            Assert.Equal(4, result["week"].ToString().Split(',').Length);
            Assert.Equal(4, result["value"].AsArray().Count);
            // The fourth series must have a real value for yesterday, which the seeded readings
            // supply.
            Assert.NotEqual("null", result["value"][3]["value"].ToString().Split(',').Last());
            Assert.False(api.Call("POST", "api/SleepAnalysis", new { tb_id = "Z99999", daltalor_userID = resident, selectTime = Yesterday })["result"]["success"].GetValue<bool>());
        }

        [Fact]
        public void ChartsOfADay()
        {
            // The wide in and out dates cover the whole seeded stay, so only in_s_date limits the
            // day.
            var query = new { in_deviceID = "RD1", in_in_date = "2000-01-01", in_out_date = "2100-01-01", in_s_date = Yesterday };
            var chart = api.Call("POST", "api/Logcharts", query)[0];
            // Splitting "[t,v],[t,v],..." on "],[" yields one piece per point, so there are 1440
            // minutes.
            Assert.Equal(1440, chart["chart_Heart"].ToString().Split("],[").Length);
            Assert.Equal(130, chart["chart_heart_breathMax_Y"].GetValue<int>());
            Assert.Equal(1, chart["chart_motionMax_Y"].GetValue<int>());
            // The parsed date has an unspecified kind, and the zero offset makes the first point
            // midnight UTC in milliseconds, with heart 72.
            Assert.StartsWith("[" + new DateTimeOffset(DateTime.Parse(Yesterday), TimeSpan.Zero).ToUnixTimeMilliseconds() + ",72]", chart["chart_Heart"].ToString());
            // Logcharts1 is expected to return the same breath series as Logcharts.
            Assert.Equal(chart["chart_Breath"].ToString(), api.Call("POST", "api/Logcharts1", query)[0]["chart_Breath"].ToString());
        }

        [Fact]
        public void BedLogsOfReadingsAndLeaving()
        {
            // The leave event is recorded now, so it appears in today's BedStatus, not in
            // yesterday's readings.
            Sensor.Event(Api.Connection, "RD1", "23010101", "leave", "");
            var range = new { customer = "M00001", deviceID = "RD1", Start_Date = Yesterday, End_Date = Yesterday };
            var readings = api.Call("POST", "api/BedLog", range)["result"]["result"]["body"].AsArray();
            // BedLog yields exactly 1440 rows for the day, starting at 00:00:00, unlike the 1441
            // rows of AllDayLog.
            Assert.Equal(1440, readings.Count);
            Assert.Equal("00:00:00", readings[0]["log_Time"].ToString());
            var today = new { customer = "M00001", deviceID = "RD1", Start_Date = Api.Today, End_Date = Api.Today };
            Assert.Equal(new[] { "離床" }, Field(api.Call("POST", "api/BedStatus", today)["result"]["result"]["body"], "leave"));
            // An unknown customer gives success false on both endpoints.
            Assert.False(api.Call("POST", "api/BedLog", new { customer = "Z99999", deviceID = "RD1", Start_Date = Yesterday, End_Date = Yesterday })["result"]["success"].GetValue<bool>());
            Assert.False(api.Call("POST", "api/BedStatus", new { customer = "Z99999", deviceID = "RD1", Start_Date = Api.Today, End_Date = Api.Today })["result"]["success"].GetValue<bool>());
        }
    }
}
