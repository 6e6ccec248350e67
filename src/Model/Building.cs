/*
 * A building record with a name and two other string fields.
 */
namespace melsafen.Model
{
    public class Building
    {
        //unique id
        public string id { get; set; }
        //大樓名稱
        public string name { get; set; }
        public string prep { get; set; }
    }
}
