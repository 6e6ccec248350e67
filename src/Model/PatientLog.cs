/*
 * Patient usage, threshold and log shapes. PatientUsage extends BasePatientUsage with unit and
 * keyword. PatientLogResult sorts usage records into two lists by whether a roomID is present.
 * BasePatientLog holds the heart, breath, leave, sleep, turn-over, sputum and other limits.
 * PatientLog inherits those limits and adds action, user, device, room, care, status and date.
 * Every value is a string, so a range such as leaveSecond's 0 to 3600 is not enforced here.
 */
using System.Collections.Generic;

namespace melsafen.Model
{
    public class BasePatientUsage
    {
        //unique id
        public string no { get; set; }

        //設備ID
        public string roomID { get; set; }

        //姓名
        public string name { get; set; }

        //年齡
        public string age { get; set; }

        //性別
        public string gender { get; set; }
    }

    public class PatientUsage : BasePatientUsage
    {
        //入住單位名稱
        public string unit { get; set; }

        public string keyword { get; set; }
    }

    /// <summary>
    /// Both lists are null until assigned, so a consumer has to handle null as well as empty.
    /// </summary>
    public class PatientLogResult
    {
        /// <summary>
        /// 有 roomID
        /// </summary>
        public List<BasePatientUsage> withRoomID { get; set; }

        /// <summary>
        /// 無 roomID 
        /// </summary>
        public List<BasePatientUsage> withoutRoomID { get; set; }
    }

    public class BasePatientLog
    {
        //心跳最大值
        public string heartMax { get; set; }

        //心跳最小值
        public string heartMin { get; set; }

        //呼吸最大值
        public string breathMax { get; set; }

        //呼吸最小值
        public string breathMin { get; set; }

        //離床紀錄(0~3600)
        public string leaveSecond { get; set; }

        //睡眠開始時間
        public string sleepStart { get; set; }

        //睡眠結束時間
        public string sleepEnd { get; set; }

        //翻身次數(大於幾次警告)
        public string turnOver { get; set; }

        //痰
        public string sputum { get; set; }

        //其他條件1
        public string other { get; set; }
    }

    public class PatientLog : BasePatientLog
    {
        //動作
        public string action { get; set; }

        //表格id，user 001
        public string userNO { get; set; }

        //設備ID
        public string deviceID { get; set; }

        //房間id
        public string roomID { get; set; }

        //照護事項
        public string careUser { get; set; }

        //事件用戶
        public string userName { get; set; }

        //狀態
        public string status { get; set; }

        //時間記錄
        public string date { get; set; }
    }

    /// <summary>
    /// Describes one condition as a title, a subtitle and a max/min pair, not as per-vital fields.
    /// </summary>
    public class PatientDefaultSetting
    {
        //條件設定名稱
        public string title { get; set; }

        //輔助設定名稱
        public string subTitle { get; set; }

        //條件最大值
        public string valueMax { get; set; }

        //條件最小值
        public string valueMin { get; set; }
        /// <summary>
        /// These reuse BasePatientLog's names without inheriting from it, so changes there do not
        /// carry over here.
        /// </summary>
        public string leaveSecond { get; set; }
        public string sleepStart { get; set; }
        public string sleepEnd { get; set; }
        public string other { get; set; }
    }
}
