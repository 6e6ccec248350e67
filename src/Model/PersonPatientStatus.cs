/*
 * PersonPatientStatus names a patient by table, device and user IDs. PPS_response returns a room,
 * a user name, and heart and breath for an hour, all strings.
 */
namespace melsafen.Model
{
    public class PersonPatientStatus
    {
        //unique id datebase
        public string tb_id { get; set; }

        //設備ID、iot編號(心跳器;tb_id)
        public string device_id { get; set; }

        //使用者daltalor_user_ID
        public string ipuser_id { get; set; }

    }

    public class PPS_response
    {
        //房間編號
        public string room_id { get; set; }

        //使用者名稱
        public string user_name { get; set; }

        //心跳
        public string heart { get; set; }

        //呼吸
        public string breath { get; set; }

        //hour
        public string hour { get; set; }
    }
}
