/*
 * Exercises the account side of the app over HTTP through the shared Api fixture: the Swagger
 * document, the sample forecast, app login with its JWT, the login record and stored FCM token,
 * lockout after wrong passwords, logout, console login with its menu level, the menu tree and
 * CORS. Responses are read as JSON nodes, and side effects are read back from the database with
 * Api.Scalar. Two tests clear FileManager's static fields first, because the login paths read
 * them.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using melsafen.Manager;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace melsafen.Tests
{
    /// <summary>
    /// Shares the one Api fixture of the "api" collection, so every class here runs against the
    /// same app and database, one test at a time.
    /// </summary>
    [Collection("api")]
    public class AccountTests
    {
        private readonly Api api;
        public AccountTests(Api api) { this.api = api; }

        [Fact]
        public void SwaggerListsBedLogsAndOpens()
        {
            string doc = api.Call("GET", "/swagger/v1/swagger.json").ToJsonString();
            Assert.Contains("/api/BedLog", doc);
            Assert.Contains("/api/BedStatus", doc);
            // The UI page is fetched raw because it is HTML, which Call would try to parse as
            // JSON.
            Assert.Equal(200, (int)api.Client.GetAsync("/swagger/index.html").Result.StatusCode);
        }

        [Fact]
        public void WeatherForecastConvertsCelsius()
        {
            var list = api.Call("GET", "/WeatherForecast").AsArray();
            Assert.Equal(5, list.Count);
            // Each entry must satisfy F = 32 + C × 1.8, truncated toward zero. The next line pins
            // one case: 20 × 1.8 = 36, plus 32 gives 68.
            Assert.All(list, f => Assert.Equal(32 + (int)(f["temperatureC"].GetValue<int>() * 1.8), f["temperatureF"].GetValue<int>()));
            Assert.Equal(68, new WeatherForecast { TemperatureC = 20 }.TemperatureF);
        }

        [Fact]
        public void LoginGivesUserTokenAndRecords()
        {
            // The user record sits at apiResult.result.data, which is the ResultData wrapper
            // inside the response wrapper.
            var user = api.Login(fcmToken: "login-token")["apiResult"]["result"]["data"];
            Assert.Equal("管理員", user["userName"].ToString());
            Assert.Equal("melsafen_home", user["databaseName"].ToString());
            Assert.Equal("http://127.0.0.1:5000", user["api_ip"].ToString());
            Assert.False(string.IsNullOrEmpty(user["companyName"].ToString()));
            // The Bearer options come from the app's own service provider, so the token is checked
            // with exactly the keys and rules the app enforces. ValidateToken throws if the token
            // fails, which fails the test.
            var jwt = api.Factory.Services.GetRequiredService<IOptionsMonitor<JwtBearerOptions>>().Get("Bearer");
            new JwtSecurityTokenHandler().ValidateToken(user["token"].ToString(), jwt.TokenValidationParameters, out _);
            // The newest login_record row for the account must show a successful login, and the
            // FCM token sent with the login must be stored against the user.
            Assert.Equal("True", Api.Scalar("SELECT login_status FROM login_record WHERE login_id = 'M00001' ORDER BY tb_no DESC LIMIT 1"));
            Assert.Equal("M00001", Api.Scalar("SELECT user_id FROM tb_usertoken WHERE user_token = 'login-token'"));
        }

        [Fact]
        public void WrongPasswordsLockTheAccount()
        {
            Api.Exec("INSERT INTO tb_user (tb_id, tb_pw, dep, name) VALUES ('X00001', 'pw', 'x', '鎖定')");
            FileManager.dbtext = FileManager.db_text = ""; // as on a freshly started service
            // An unknown account answers 401 with its own message, distinct from the
            // wrong-password one.
            Assert.Equal("User Not Found", api.Call("POST", "api/Login", new { account = "Z99999", password = "pw" }, 401)["apiResult"]["errorMessage"].ToString());
            for (int i = 0; i < 3; i++)
                Assert.Equal("Password Error", api.Call("POST", "api/Login", new { account = "X00001", password = "bad" }, 401)["apiResult"]["errorMessage"].ToString());
            // After three wrong passwords the right one is refused too, so the account itself is
            // expected to be locked, not just the failed attempt.
            Assert.Equal("User Invalid", api.Call("POST", "api/Login", new { account = "X00001", password = "pw" }, 401)["apiResult"]["errorMessage"].ToString());
        }

        [Fact]
        public void LogoutRemovesTheToken()
        {
            api.Login(fcmToken: "logout-token");
            // The first logout removes the stored token and succeeds. The same request again finds
            // nothing to remove and reports success false, still with status 200.
            Assert.True(api.Call("POST", "api/Logout", new { account = "M00001", fcmToken = "logout-token" })["apiResult"]["success"].GetValue<bool>());
            Assert.False(api.Call("POST", "api/Logout", new { account = "M00001", fcmToken = "logout-token" })["apiResult"]["success"].GetValue<bool>());
        }

        [Fact]
        public void WebLoginAndMenuLevel()
        {
            FileManager.dbtext = ""; // no app login: the console's login finds its own institution
            api.Ok("POST", "api/Weblogin", new { loginUser = "M00001", loginPw = "admin" });
            Assert.Equal("User Not Found", api.Call("POST", "api/Weblogin", new { loginUser = "M00001", loginPw = "x" }, 401)["apiResult"]["errorMessage"].ToString());
            // NavbarLv answers only when success is true and the credentials match. The seeded
            // admin has level 0 and range 0101.
            var level = api.Ok("POST", "api/NavbarLv", new { success = true, loginUser = "M00001", loginPw = "admin" })["result"];
            Assert.Equal("0", level["user_lv"].ToString());
            Assert.Equal("0101", level["user_range"].ToString());
            Assert.Equal("管理員", level["user_name"].ToString());
            Assert.Equal("Navbar_LV Not Found", api.Call("POST", "api/NavbarLv", new { success = false }, 401)["apiResult"]["errorMessage"].ToString());
            // A wrong password with success true must also be refused.
            api.Call("POST", "api/NavbarLv", new { success = true, loginUser = "M00001", loginPw = "x" }, 401);
        }

        [Fact]
        public void MenuIsATreeOpenToTheLevel()
        {
            api.Login();
            var menu = api.Call("POST", "api/Navbar", new { user_lv = 1 }).AsArray();
            // At level 1, the item whose nav_id is 2 shows two contents, nav_lv 1 and 2, and the
            // second holds subcontent 21. At level 0 the second item has three contents, so a
            // lower level number opens more of the menu.
            var admin = menu.Single(m => m["nav_id"].ToString() == "2");
            Assert.Equal(new[] { "1", "2" }, admin["contents"].AsArray().Select(c => c["nav_lv"].ToString()));
            Assert.Equal("21", admin["contents"][1]["subcontents"][0]["nav_lv"].ToString());
            Assert.Equal(3, api.Call("POST", "api/Navbar", new { user_lv = 0 })[1]["contents"].AsArray().Count);
        }

        [Fact]
        public void CorsPreflightFromAnotherOrigin()
        {
            var request = new HttpRequestMessage(HttpMethod.Options, "api/Login");
            request.Headers.Add("Origin", "http://console.example");
            request.Headers.Add("Access-Control-Request-Method", "POST");
            // A preflight from any other origin must be answered with a wildcard Allow-Origin
            // header.
            Assert.Equal("*", api.Client.SendAsync(request).Result.Headers.GetValues("Access-Control-Allow-Origin").Single());
        }
    }
}
