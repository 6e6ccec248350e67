namespace melsafen.Model
{
    //警示通知
    public class Caveat
    {
        //使用者帳號
        public string account { get; set; }
        //表格no
        public string tb_no { get; set; }
        //事件紀錄紀錄對象
        public string p_userno { get; set; }
        //事件紀錄編號
        public string p_user { get; set; }
        //事件類別
        public string main_type { get; set; }
    }
}
