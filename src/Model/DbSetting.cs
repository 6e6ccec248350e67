/*
 * Pairs a database string with a function name, both as strings.
 */
namespace melsafen.Model
{
    public class DbSetting
    {
        public string i_db { get; set; }
        public string function_name { get; set; }
    }
}
