/*
 * PatientStatus carries the caller's table id, level, device number and user_range, a text code
 * from 0 to 3. PS_response is one bed's row: room, patient and device identifiers, gender, colour,
 * motion, heart, breath, sleep, and heart and breath alarm margins. All fields are strings, so
 * user_range is compared as text, for example "2".
 */
namespace melsafen.Model
{
    public class PatientStatus
    {
        //表格unique_id
        public string tb_id { get; set; }

        //使用者身分
        public string user_lv { get; set; }

        //設備編號(tb_deviceid)
        public string tb_careuser { get; set; }

        //群組(team_allocation:0=allusers 1=group 2=room 3=building)
        public string user_range { get; set; }
    }

    public class PS_response
    {
        //房間編號
        public string room_id { get; set; }

        //病患名稱
        public string user_name { get; set; }

        //病患號碼
        public string user_id { get; set; }

        //生理性別
        public string gender { get; set; }

        //晶片條碼
        public string device_color { get; set; }

        //體動
        public string motion { get; set; }

        //心跳
        public string heart { get; set; }

        //呼吸
        public string breath { get; set; }

        //心跳異常寬限值
        public string heart_alarm { get; set; }

        //呼吸異常寬限值
        public string breath_alarm { get; set; }

        //睡眠
        public string sleep { get; set; }

        //unique_id
        public string pst_id { get; set; }

        //設備ID
        public string device_id { get; set; }
    }
}
