/*
 * Identifies a history lookup by user and room, both as strings.
 */
namespace melsafen.Model
{
    public class History
    {
        //表格id
        public string s_userID { get; set; }
        //設備ID
        public string s_roomID { get; set; }
    }
}
