namespace melsafen.Model
{
    /// <summary>
    /// Staff session data. token is the access token issued at login, fcmToken is the device's push
    /// token, and databaseName ties the user to an institution's database.
    /// </summary>
    public class User 
    {
        //管護人員 no / unique id
        public string no { get; set; }

        //管護人員 帳號
        public string account { get; set; }

        //管護人員 姓名
        public string userName { get; set; }

        //firebase推播
        //cloud messaging token
        public string fcmToken { get; set; }

        //使用者登入後獲得的 token (accessToken)
        public string token { get; set; }

        //管護人員 區域＝單位
        public string area { get; set; }

        //所屬群組gruop
        public string team { get; set; }

        //使用者等級 ：護理管理機構或社區長照
        public string userLevel { get; set; }

        //收到通知的對象:專人、群組、單位、全體使用者
        public string userRange { get; set; }

        //購買機構
        public string companyName { get; set; }

        //有關於機構資料庫驗證
        //非銷售：機構名稱
        public string databaseName { get; set; }

        //API sh連結
        public string api_ip { get; set; }
    }
    /// <summary>
    /// Only the login input carries password, and User itself has no password field.
    /// </summary>
    public class LoginUser : User
    {
        //使用者 密碼 (使用者輸入原始密碼用的，回傳不提供密碼)
        public string password { get; set; }
    }
    public class WebLogin
    {
        //帳號
        public string loginUser { get; set; }
        //密碼
        public string loginPw { get; set; }
    }
    public class LoginResult
    {
        public bool Success { get; set; } = true;
    }

}
