/*
 * Links a device ID to a room ID and a position ID.
 */
namespace melsafen.Model
{
    public class Room
    {
        //設備ID
        public string deviceID { get; set; }
        //房間名稱
        public string roomID { get; set; }
        //房間位置
        public string positionID { get; set; }
    }
}
