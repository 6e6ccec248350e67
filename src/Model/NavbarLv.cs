/*
 * InUserLv carries an int level, NavbarLv carries login credentials with a flag, and
 * NavbarLvResult returns level, range, team and name as strings.
 */
namespace melsafen.Model
{
    public class InUserLv
    {
        public int user_lv { get; set; }
    }
    public class NavbarLv
    {
        public bool Success { get; set; }
        //帳號
        public string loginUser { get; set; }
        //密碼
        public string loginPw { get; set; }
    }

    public class NavbarLvResult
    {
        //登入等級
        public string user_lv { get; set; }
        //登入權限範圍
        public string user_range { get; set; }
        //登入群組
        public string user_team { get; set; }
        //管護人員名稱
        public string user_name { get; set; }
        /// <summary>
        /// Starts true, so a result reports success unless code sets it false.
        /// </summary>
        public bool Success { get; set; } = true;
    }
}
