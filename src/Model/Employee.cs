/*
 * BaseEmployee holds a staff member's profile: area, department, unit, title, name, entry date and
 * phone. Employee extends it with authority, login id and password, job and deletion flags, resign
 * date and a search keyword.
 */
namespace melsafen.Model
{
    public class BaseEmployee
    {
        //unique id
        public string no { get; set; }
        /// <summary>
        /// 區域名稱
        /// </summary>
        public string area { get; set; }
        //職(部)別
        public string department { get; set; }
        //單位(部門)
        public string unit { get; set; }
        //管護人員職稱
        public string title { get; set; }
        //查詢用帳號(對外帳號)
        public string name { get; set; }
        //聘雇日期
        public string entryDate { get; set; }
        //手機號碼
        public string telephone { get; set; }
    }
    /// <summary>
    /// authority is a string, so the codes in its comment are compared as text, for example "-1"
    /// rather than -1.
    /// </summary>
    public class Employee : BaseEmployee
    {
        //權限(-1:最高管理者、0:管理者、１:教學部admin、２：產學系admin、３：一般管理者、知識庫admin)
        public string authority { get; set; }
        //輸入用帳號(內部認證用)
        public string id { get; set; }
        //密碼
        public string password { get; set; }
        //是否在職
        public bool isOnJob { get; set; }
        //是否已被刪除
        public bool isDelete { get; set; }
        //離職日期
        public string resignDate { get; set; }
        public string keyword { get; set; }
    }
}
