/*
 * Caregiver adds a member number to the groupID it inherits from GroupID.
 */
namespace melsafen.Model
{
    public class GroupID
    {
        public string groupID { get; set; }
    }

    public class Caregiver : GroupID
    {
        public string memberNO { get; set; }

    }
}
