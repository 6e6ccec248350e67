/*
 * Careroom adds a room ID to the inherited groupID; SelectRoom is SelectMember with no members of
 * its own.
 */
namespace melsafen.Model
{
    public class Careroom : GroupID
    {
        public string roomID { get; set; }
    }

    public class SelectRoom : SelectMember
    {
        
        
    }
}
