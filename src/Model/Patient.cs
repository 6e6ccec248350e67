/*
 * BasePatient holds a patient's identity and contact fields, and Patient adds an emergency
 * contact, memo, last status, search keyword and ptid. age and bornDate are separate strings, so
 * nothing here derives one from the other.
 */
namespace melsafen.Model
{
    public class BasePatient
    {
        //unique id
        public string no { get; set; }

        //姓名
        public string name { get; set; }

        //病歷號碼
        public string medicalNumber { get; set; }

        //生理性別
        public string gender { get; set; }

        //生日
        public string bornDate { get; set; }

        //身分證號
        public string idNumber { get; set; }

        //年齡
        public string age { get; set; }

        //聯絡電話(家裡)
        public string telephone { get; set; }

        //聯絡電話(辦公室)
        public string office { get; set; }

        //手機 ＊ 在警示條件通知是收件對象
        public string mobile { get; set; }

        //戶籍地址
        public string address { get; set; }

        //電子郵件
        public string email { get; set; }
    }

    /// <summary>
    /// Derives from BasePatient, so a Patient can go wherever a BasePatient is expected and carries
    /// all its fields.
    /// </summary>
    public class Patient : BasePatient
    {
        public string ptid { get; set; }

        //緊急聯絡人
        public string emergencyName { get; set; }

        //緊急聯絡人電話
        public string emergencyPhone { get; set; }

        //備註
        public string memo { get; set; }

        //最後改變狀態
        public string status { get; set; }

        //搜尋關鍵字
        public string keyword { get; set; }

    }
}
