/*
 * Shapes a push message. Alert wraps a sender account, a Notification with title and body, and a
 * Data block of flat string fields that includes a database name. The nested notification and data
 * objects are null until assigned, and every value travels as text.
 */
namespace melsafen.Model
{
    public class Alert
    {
        //發送方帳號
        public string account { get; set; }

        public string to { get; set; }

        public Notification notification { get; set; }

        public Data data { get; set; }
    }


    public class Notification
    {
        //通知標題
        public string title { get; set; }
        //通知內容
        public string body { get; set; }
    }

    public class Data
    {
        //no
        public string no { get; set; }
        //tb_no
        public string tb_no { get; set; }
        //main_type
        public string main_type { get; set; }
        //roomID
        public string roomID { get; set; }
        //name
        public string name { get; set; }
        //heart
        public string heart { get; set; }
        //breath
        public string breath { get; set; }
        //date
        public string date { get; set; }
        //database
        public string database { get; set; }
    }

    
}
