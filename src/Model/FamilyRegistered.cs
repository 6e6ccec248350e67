namespace melsafen.Model
{
    /// <summary>
    /// A family account sign-up. tb_id is generated when the record is stored.
    /// </summary>
    public class FamilyRegistered
    {
        //unique primary key(自動生成)
        public string tb_id { get; set; }
        //帳號
        public string account { get; set; }
        //密碼
        public string password { get; set; }
        //姓名
        public string name { get; set; }
        //生日
        public string birth { get; set; }
        //手機
        public string phone { get; set; }
        //住家地址
        public string address { get; set; }
    }
}
