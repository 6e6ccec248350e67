// Stand-in for the bed sensors, which are a device and not part of this program. It writes what
// they write into an institution database:
//   readings DB DEVICE MINUTES HEART BREATH MOTION   one reading a minute for the last MINUTES minutes
//   event DB DEVICE PST_ID KIND [VALUE]              a body alarm (KIND: its error type) into tb_error,
//                                                    or KIND roll, sputum or leave into tb_settingerror
// DB is the institution database; the server and login come from master_db.txt in the working folder.
using System;
using System.IO;
using System.Text;
using MySql.Data.MySqlClient;

public static class Sensor
{
    public static int Main(string[] args)
    {
        if (args.Length >= 6 && args[0] == "readings")
            Readings(Connection(args[1]), args[2], int.Parse(args[3]), int.Parse(args[4]), int.Parse(args[5]), args.Length > 6 ? int.Parse(args[6]) : 0);
        else if (args.Length >= 5 && args[0] == "event")
            Console.WriteLine(Event(Connection(args[1]), args[2], args[3], args[4], args.Length > 5 ? args[5] : ""));
        else
        {
            Console.Error.WriteLine("usage: readings DB DEVICE MINUTES HEART BREATH MOTION | event DB DEVICE PST_ID KIND [VALUE]");
            return 2;
        }
        return 0;
    }

    /// <summary>The master connection string from master_db.txt, pointed at the institution database.</summary>
    public static string Connection(string database)
    {
        string[] parts = File.ReadAllText("master_db.txt").Trim().Split(';');
        parts[2] = "database=" + database;
        return string.Join(";", parts);
    }

    /// <summary>One reading a minute for the last <paramref name="minutes"/> minutes, the newest this minute.</summary>
    public static void Readings(string connection, string device, int minutes, int heart, int breath, int motion)
    {
        DateTime now = DateTime.Now;
        DateTime last = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
        using (MySqlConnection conn = new MySqlConnection(connection))
        {
            conn.Open();
            using (MySqlCommand cmd = new MySqlCommand("REPLACE INTO tb_minuteData (tb_deviceID, tb_devicetime, tb_heart, tb_breath, tb_motion) " +
                "VALUES (@device, @time, @heart, @breath, @motion)", conn))
            {
                cmd.Parameters.AddWithValue("@device", device);
                cmd.Parameters.AddWithValue("@time", last);
                cmd.Parameters.AddWithValue("@heart", heart);
                cmd.Parameters.AddWithValue("@breath", breath);
                cmd.Parameters.AddWithValue("@motion", motion);
                cmd.Prepare();
                using (MySqlTransaction tx = conn.BeginTransaction())
                {
                    cmd.Transaction = tx;
                    for (int i = minutes - 1; i >= 0; i--)
                    {
                        cmd.Parameters["@time"].Value = last.AddMinutes(-i);
                        cmd.ExecuteNonQuery();
                    }
                    tx.Commit();
                }
            }
        }
    }

    /// <summary>Writes an event now and returns its tb_no.</summary>
    public static long Event(string connection, string device, string pstId, string kind, string value)
    {
        bool setting = kind == "roll" || kind == "sputum" || kind == "leave";
        string sql = setting
            ? "INSERT INTO tb_settingerror (tb_deviceID, pst_id, main_type, event_no, tb_datetime, p_status, tb_del) VALUES (@device, @pst, @kind, @no, @time, 'N', 'F')"
            : "INSERT INTO tb_error (tb_deviceID, pst_id, error_type, error_value, event_no, tb_datetime, p_status, tb_del) VALUES (@device, @pst, @kind, @value, @no, @time, 'N', 'F')";
        DateTime now = DateTime.Now;
        using (MySqlConnection conn = new MySqlConnection(connection))
        {
            conn.Open();
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("@device", device);
                cmd.Parameters.AddWithValue("@pst", pstId);
                cmd.Parameters.AddWithValue("@kind", kind);
                cmd.Parameters.AddWithValue("@value", value);
                cmd.Parameters.AddWithValue("@no", device + now.ToString("yyyyMMddHHmmss"));
                cmd.Parameters.AddWithValue("@time", now);
                cmd.ExecuteNonQuery();
                return cmd.LastInsertedId;
            }
        }
    }
}
