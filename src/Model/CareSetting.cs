/*
 * CareSetting pairs a description with a value, and PatientLogRoom pairs an action with a position
 * ID, all as strings.
 */
namespace melsafen.Model
{
    public class CareSetting
    {
        //unique id
        public string no { get; set; }

        //名稱
        public string description { get; set; }

        //值
        public string value { get; set; }
    }

    public class PatientLogRoom
    {
        //動作
        public string action { get; set; }

        //位置
        public string positionID { get; set; }
    }
}
