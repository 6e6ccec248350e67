namespace melsafen.Model
{
    /// <summary>
    /// caption is the text shown for an entry, and value is its stored value.
    /// </summary>
    public class Department
    {
        //unique primary key
        public string no { get; set; }
        //名稱
        public string caption { get; set; }
        //值
        public string value { get; set; }
    }
}
