namespace melsafen.Model
{
    /// <summary>
    /// Pairs a record id with an email address that is checked for duplicates.
    /// </summary>
    public class EmailCheck
    {
        //unique id　 api
        public string tb_id { get; set; }
        //信箱(防呆驗證)
        public string email { get; set; }
    }
}
