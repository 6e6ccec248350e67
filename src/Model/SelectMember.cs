/*
 * One selection under a team, where type decides what selectID refers to. Both are strings, so
 * type is matched as the text "0" or "1", and selectID's meaning switches with it.
 */
namespace melsafen.Model
{
    public class SelectMember
    {
        public string teamlogNO { get; set; }

        /// <summary>
        /// 0=team  1=room
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// teamID
        /// </summary>
        public string teamID { get; set; }

        /// <summary>
        /// type=0時，selectID=userNO；type=1時，selectID=roomID
        /// </summary>
        public string selectID { get; set; }

        public string typeID { get; set; }

        public string name { get; set; }
    }
}
