/*
 * Runs the administration endpoints end to end: places from area down to bed, staff accounts and
 * their numbering, devices, care teams of staff and of rooms, news, residents and family sign-up.
 * Each test logs in as the seeded admin through the constructor. It then adds records through the
 * API, finds them again with keyword or list calls, and changes and deletes them, checking each
 * step in the response or directly in the database. Places and devices use a different leading id
 * in each test (11, 12, 13), and the searches filter by it.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace melsafen.Tests
{
    [Collection("api")]
    public class AdminTests
    {
        private readonly Api api;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with a fresh admin
        /// login.
        /// </summary>
        public AdminTests(Api api) { this.api = api; api.Login(); }

        /// <summary>
        /// Pulls one property out of every element of a JSON array as strings. A missing property
        /// gives null instead of throwing, so both the order and any gaps show up in the asserts.
        /// </summary>
        private static string[] Field(JsonNode list, string name) => list.AsArray().Select(x => x[name]?.ToString()).ToArray();

        [Fact]
        public void PlacesAreAddedRenamedListedAndDeleted()
        {
            // Ids of 2, 4, 6 and 8 digits add an area, a floor under it, a room and two beds. The
            // stored pst_id is padded with zeros to 8 digits, so floor 1101 becomes row 11010000
            // with pst_floor 01.
            foreach (string id in new[] { "11", "1101", "110101", "11010101", "11010102" })
                api.Ok("PUT", "api/HousingFile", new { id, name = "P" + id });
            Assert.Equal("01", Api.Scalar("SELECT pst_floor FROM tb_position WHERE pst_id = '11010000'"));
            // Saving an existing id again renames it and sets a prefix. The bed list under 1101
            // then shows the new name first, followed by the untouched bed with its default name.
            api.Ok("PUT", "api/HousingFile", new { id = "11010101", prefix = "A", name = "一床" });
            var beds = api.Ok("POST", "api/HousingFile", new { area = "bed", prefix = "1101" })["result"];
            Assert.Equal(new[] { "一床", "P11010102" }, Field(beds, "name"));
            Assert.Equal("A", beds[0]["prefix"].ToString());
            // Deleting one bed leaves one. The area list then holds the padded area id 11000000,
            // and the floor list of area 11 holds only the padded floor.
            api.Ok("DELETE", "api/HousingFile", new { id = "11010102" });
            Assert.Single(api.Ok("POST", "api/HousingFile", new { area = "bed", prefix = "1101" })["result"].AsArray());
            Assert.Contains("11000000", Field(api.Ok("GET", "api/Employee/area")["result"], "id"));
            Assert.Equal(new[] { "11010000" }, Field(api.Ok("GET", "api/Employee/floor/11")["result"], "id"));
        }

        [Fact]
        public void StaffAreNumberedFoundChangedAndDeleted()
        {
            // The department, nurse title and settings option lists must hold known values.
            Assert.Contains("nurse", Field(api.Ok("GET", "api/Employee/department")["result"], "value"));
            Assert.Contains("rn", Field(api.Ok("GET", "api/Employee/department/nurse")["result"], "value"));
            Assert.Contains("roll", Field(api.Ok("GET", "api/Employee/department/settings")["result"], "value"));
            // Two staff of the same non-mana department get consecutive numbers with prefix N, so
            // the second is N00002. A mana staff member gets an M number after the seeded M00001.
            foreach (string name in new[] { "甲員工", "乙員工" })
                api.Ok("POST", "api/Employee", new { area = "0101", department = "newdep", unit = "01", authority = "3", title = "rn", name, entryDate = "2026-01-02", telephone = "0911000111", password = "pw", isOnJob = true });
            Assert.Equal("N00002", Api.Scalar("SELECT tb_id FROM tb_user WHERE name = '乙員工'"));
            api.Ok("POST", "api/Employee", new { area = "0101", department = "mana", name = "丙主管", password = "pw", isOnJob = true });
            Assert.StartsWith("M0000", (string)Api.Scalar("SELECT tb_id FROM tb_user WHERE name = '丙主管'"));

            // A keyword search by phone finds both people and returns unit 01 and title rn as
            // their display names.
            var found = api.Ok("POST", "api/Employee", new { keyword = "0911000111" })["result"];
            Assert.Equal(new[] { "甲員工", "乙員工" }, Field(found, "name"));
            Assert.Equal("第一單位", found[0]["unit"].ToString());
            Assert.Equal("護理師", found[0]["title"].ToString());
            string no = found[1]["no"].ToString();
            // The update moves the second person to area 0102, sets a new password and marks them
            // off the job. Afterwards the phone search finds only one person.
            api.Ok("PUT", "api/Employee", new { no, area = "0102", department = "newdep", unit = "01", authority = "3", title = "cw", name = "乙員工", password = "pw2", isOnJob = false, resignDate = "2026-12-01" });
            Assert.Equal("0102", Api.Scalar("SELECT tb_area FROM tb_user WHERE tb_no = @no", ("@no", no)));
            Assert.Single(api.Ok("POST", "api/Employee", new { keyword = "0911000111" })["result"].AsArray());

            // Logging in with the changed password proves the update stored it. Once the record is
            // deleted, the same login gets 401.
            api.Login("N00002", "pw2");
            api.Ok("DELETE", "api/Employee", new { no });
            api.Call("POST", "api/Login", new { account = "N00002", password = "pw2" }, 401);
            api.Ok("DELETE", "api/Employee", new { no = found[0]["no"].ToString() });
            Assert.Empty(api.Ok("POST", "api/Employee", new { keyword = "0911000111" })["result"].AsArray());

            // With an existing row whose id is 'Nadmin' in department olddep, the next olddep
            // staff member is still expected to get N00001.
            Api.Exec("INSERT INTO tb_user (tb_id, tb_pw, dep, name) VALUES ('Nadmin', 'pw', 'olddep', '舊帳號')");
            api.Ok("POST", "api/Employee", new { area = "0101", department = "olddep", name = "新員工", password = "pw", isOnJob = true });
            Assert.Equal("N00001", Api.Scalar("SELECT tb_id FROM tb_user WHERE name = '新員工'"));
        }

        [Fact]
        public void DevicesAreAddedFoundChangedAndTakenOut()
        {
            // Adds two devices on beds of unit 12: AD1 in service, and AD2 out of service with an
            // out date.
            api.Ok("POST", "api/Devices", new { deviceID = "AD1", deviceName = "床墊", inDate = "2026-12-01", roomID = "12010101", status = true });
            api.Ok("POST", "api/Devices", new { deviceID = "AD2", deviceName = "床墊", inDate = "2026-12-01", roomID = "12010102", status = false, outDate = "2026-12-05" });
            // Adding an id that is already in service is refused with status 500 and this message.
            Assert.Equal("deviceID is overdue", api.Call("POST", "api/Devices", new { deviceID = "AD1", status = true }, 500)["apiResult"]["errorMessage"].ToString());
            // The search for AD in unit 12 returns only AD1, so the out-of-service device is left
            // out.
            var found = api.Ok("POST", "api/Devices", new { keyword = "AD", unit = "12" })["result"];
            Assert.Equal(new[] { "AD1" }, Field(found, "deviceID"));
            string no = found[0]["no"].ToString();
            // The update by no changes the name, date and room. The search by the new name then
            // shows the new room.
            api.Ok("PUT", "api/Devices", new { no, deviceID = "AD1", deviceName = "新床墊", inDate = "2026-12-02", roomID = "12010103", status = true });
            Assert.Equal("12010103", api.Ok("POST", "api/Devices", new { keyword = "新床墊", unit = "12" })["result"][0]["roomID"].ToString());
            // Deleting by no leaves no AD device in the search.
            api.Ok("DELETE", "api/Devices", new { no });
            Assert.Empty(api.Ok("POST", "api/Devices", new { keyword = "AD", unit = "12" })["result"].AsArray());
        }

        [Fact]
        public void TeamsOfStaffAndRooms()
        {
            // Two mana staff in unit 13 become the free members to pick from. Their selectID is
            // what Caregiver takes as memberNO.
            foreach (string name in new[] { "隊員一", "隊員二" })
                api.Ok("POST", "api/Employee", new { area = "1301", department = "mana", unit = "13", name, password = "pw", isOnJob = true });
            var free = api.Ok("GET", "api/Caregiver/member")["result"].AsArray().Where(m => m["name"].ToString().StartsWith("隊員")).ToList();
            Assert.Equal(2, free.Count);
            string a = free[0]["selectID"].ToString(), b = free[1]["selectID"].ToString();
            api.Ok("POST", "api/Caregiver", new { groupID = "G1", memberNO = a });
            api.Ok("POST", "api/Caregiver", new { groupID = "G1", memberNO = b });
            // A team's listing is the array whose first entry has that teamID. Its names end with
            // an extra Add entry after the members.
            var group = api.Ok("GET", "api/Caregiver/result")["result"].AsArray().Single(g => g[0]["teamID"].ToString() == "G1");
            Assert.Equal(new[] { "隊員一", "隊員二", "Add" }, Field(group, "name"));
            Assert.Contains("G1", Field(api.Ok("GET", "api/Caregiver/group")["result"], "groupID"));
            // PUT moves member b from team G1 to G2.
            api.Ok("PUT", "api/Caregiver", new { groupID = "G2", memberNO = b });
            // MemberList at level 1 lists the members of one team. At level 0, teamID all lists
            // the teams of the unit, and a specific team id lists that team's members.
            Assert.Equal(new[] { "隊員二" }, Field(api.Ok("POST", "api/MemberList", new { level = "1", teamID = "G2", unit = "13" })["result"], "name"));
            Assert.Equal(new[] { "G1", "G2" }, Field(api.Ok("POST", "api/MemberList", new { level = "0", teamID = "all", unit = "13" })["result"], "teamID"));
            Assert.Equal(new[] { "隊員一" }, Field(api.Ok("POST", "api/MemberList", new { level = "0", teamID = "G1", unit = "13" })["result"], "name"));
            // Once b is out of every team, moving it again changes no row and answers 500.
            api.Ok("DELETE", "api/Caregiver", new { memberNO = b });
            Assert.Equal("No data has be changed!", api.Call("PUT", "api/Caregiver", new { groupID = "G2", memberNO = b }, 500)["apiResult"]["errorMessage"].ToString());
            // An empty body here gets 404, as does an empty object for RoomList further down.
            api.Call("POST", "api/MemberList", "", 404);

            // Adds two rooms under floor 1301, then builds room teams the same way as staff teams:
            // both rooms join R1, then the second moves to R2.
            foreach (string id in new[] { "130101", "130102" })
                api.Ok("PUT", "api/HousingFile", new { id, name = "房" + id });
            var rooms = api.Ok("GET", "api/Careroom/room")["result"].AsArray().Where(r => r["typeID"].ToString().StartsWith("1301")).ToList();
            api.Ok("POST", "api/Careroom", new { groupID = "R1", roomID = rooms[0]["selectID"].ToString() });
            api.Ok("POST", "api/Careroom", new { groupID = "R1", roomID = rooms[1]["selectID"].ToString() });
            api.Ok("PUT", "api/Careroom", new { groupID = "R2", roomID = rooms[1]["selectID"].ToString() });
            // R1 now lists only the first room, plus the Add entry.
            Assert.Equal(new[] { "房130101", "Add" }, Field(api.Ok("GET", "api/Careroom/result")["result"].AsArray().Single(g => g[0]["teamID"].ToString() == "R1"), "name"));
            Assert.Contains("R2", Field(api.Ok("GET", "api/Careroom/group")["result"], "groupID"));
            Assert.Equal(new[] { "R1", "R2" }, Field(api.Ok("POST", "api/RoomList", new { level = "0", teamID = "all", unit = "1301" })["result"], "teamID"));
            Assert.Equal(new[] { "房130102" }, Field(api.Ok("POST", "api/RoomList", new { level = "0", teamID = "R2", unit = "1301" })["result"], "roomID"));
            // At level 1 the test sends unit as 房1301 and expects R1's single room by name.
            Assert.Equal(new[] { "房130101" }, Field(api.Ok("POST", "api/RoomList", new { level = "1", teamID = "R1", unit = "房1301" })["result"], "roomID"));
            // Removing the second room from its team leaves one team in the unit list.
            api.Ok("DELETE", "api/Careroom", new { roomID = rooms[1]["selectID"].ToString() });
            Assert.Single(api.Ok("POST", "api/RoomList", new { level = "0", teamID = "all", unit = "1301" })["result"].AsArray());
            api.Call("POST", "api/RoomList", "{}", 404);
        }

        [Fact]
        public void NewsAreAddedListedChangedAndRemoved()
        {
            // These two posts use Call rather than Ok, so only the status is checked.
            api.Call("POST", "api/News", new { date = "2026-12-01", title = "舊公告", content = "a", userID = "M00001" });
            api.Call("POST", "api/News", new { date = "2026-12-10", title = "新公告", content = "b", userID = "M00001" });
            var news = api.Ok("GET", "api/News")["result"];
            // The list comes back newest date first, with dots in place of dashes in the dates.
            Assert.Equal(new[] { "新公告", "舊公告" }, Field(news, "title"));
            Assert.Equal("2026.12.10", news[0]["date"].ToString());
            // The older entry is changed and the newer one deleted, leaving only the changed
            // title.
            api.Ok("PUT", "api/News", new { no = news[1]["no"].ToString(), date = "2026-12-11", title = "改公告", content = "c", userID = "M00001" });
            api.Ok("DELETE", "api/News", new { no = news[0]["no"].ToString() });
            Assert.Equal(new[] { "改公告" }, Field(api.Ok("GET", "api/News")["result"], "title"));
        }

        [Fact]
        public void ResidentsAreNumberedFoundChangedAndRemoved()
        {
            // Each new resident gets a ten-digit Pt_id.
            api.Ok("POST", "api/Patient", new { name = "甲住民", gender = "M", telephone = "0277", mobile = "0900111" });
            string first = (string)Api.Scalar("SELECT Pt_id FROM tb_daltaloruser WHERE name = '甲住民'");
            Assert.Matches("^[0-9]{10}$", first);
            api.Ok("POST", "api/Patient", new { name = "乙住民", gender = "F", telephone = "0288", mobile = "0900222" });
            // The next resident gets the previous id plus one, zero-padded to ten digits:
            // 0000000041 becomes 0000000042.
            Assert.Equal((long.Parse(first) + 1).ToString("D10"), Api.Scalar("SELECT Pt_id FROM tb_daltaloruser WHERE name = '乙住民'"));
            // A row with an empty Pt_id must not disturb the numbering of the residents added
            // after it.
            Api.Exec("INSERT INTO tb_daltaloruser (name, Pt_id, tb_del) VALUES ('舊資料', '', 'F')");
            // Twenty posts at once must still give twenty distinct ids above the first. The string
            // comparison with first orders correctly because every id has ten digits.
            System.Threading.Tasks.Parallel.For(0, 20, i => api.Ok("POST", "api/Patient", new { name = "同時住民" }));
            Assert.Equal(20L, Api.Scalar("SELECT COUNT(DISTINCT Pt_id) FROM tb_daltaloruser WHERE name = '同時住民' AND Pt_id > @first", ("@first", first)));
            // The keyword search matches both telephone and mobile.
            var found = api.Ok("POST", "api/Patient", new { keyword = "0288" })["result"];
            Assert.Equal(new[] { "乙住民" }, Field(found, "name"));
            Assert.Single(api.Ok("POST", "api/Patient", new { keyword = "0900111" })["result"].AsArray());
            string no = found[0]["no"].ToString();
            // The update replaces the mobile, and the new number then finds the resident. After
            // the delete, a name search finds nothing.
            api.Ok("PUT", "api/Patient", new { no, name = "乙住民", gender = "F", mobile = "0900333", status = "T" });
            Assert.Single(api.Ok("POST", "api/Patient", new { keyword = "0900333" })["result"].AsArray());
            api.Ok("DELETE", "api/Patient", new { no });
            Assert.Empty(api.Ok("POST", "api/Patient", new { keyword = "乙住民" })["result"].AsArray());
        }

        [Fact]
        public void FamilyAccountIsRegisteredOnce()
        {
            // An unused email reports NeverExit, and after registration it reports alreadyExit. An
            // unknown staff id makes the check fail.
            Assert.Equal("NeverExit", api.Ok("POST", "api/EmailCheck", new { tb_id = "M00001", email = "family@example.com" })["result"]["data"][0]["exist"].ToString());
            Assert.Equal("AddSuccess", api.Ok("POST", "api/FamilyRegistered", new { tb_id = "M00001", account = "family@example.com", password = "p", name = "家屬", birth = "1970-01-01", phone = "09", address = "台北" })["result"].ToString());
            Assert.Equal("alreadyExit", api.Ok("POST", "api/EmailCheck", new { tb_id = "M00001", email = "family@example.com" })["result"]["data"][0]["exist"].ToString());
            Assert.False(api.Call("POST", "api/EmailCheck", new { tb_id = "Z99999", email = "family@example.com" })["apiResult"]["success"].GetValue<bool>());
        }
    }
}
