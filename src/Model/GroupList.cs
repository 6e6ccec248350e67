/*
 * BaseGroupList links a team, a room and a name; GroupList adds unit and level strings.
 */
namespace melsafen.Model
{
    public class BaseGroupList
    {
        public string teamID { get; set; }
        public string roomID { get; set; }
        public string name { get; set; }
    }
    public class GroupList : BaseGroupList
    {
        public string unit { get; set; }
        public string level { get; set; }
    }
}
