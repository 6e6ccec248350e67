/*
 * BaseDevice holds a device's identifying fields and room, and Device adds IP, user, in and out
 * dates, unit, keyword and a status. status is a bool, so an unset value reads as false, while the
 * string fields read as null.
 */
namespace melsafen.Model
{
    public class BaseDevice
    {
        //unique id
        public string no { get; set; }
        //設備ID
        public string deviceID { get; set; }
        //設備名稱
        public string deviceName { get; set; }
        public string roomID { get; set; }
    }
    public class Device : BaseDevice
    {
        //IP
        public string deviceIP { get; set; }
        public string other { get; set; }
        //使用者
        public string user { get; set; }
        //入住日期
        public string inDate { get; set; }
        //離床日期
        public string outDate { get; set; }
        //狀態
        public bool status { get; set; }
        //行政單位
        public string unit { get; set; }
        //關鍵字
        public string keyword { get; set; }
    }
}
