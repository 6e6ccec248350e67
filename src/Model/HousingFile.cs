/*
 * One occupancy record with area, order prefix and occupant name among its string fields.
 */
namespace melsafen.Model
{
    public class HousingFile
    {
        //區域名稱
        public string area { get; set; }
        //訂單號碼
        public string prefix { get; set; }
        //入住編號
        public string id { get; set; }
        //入住者名稱
        public string name { get; set; }
    }
}
