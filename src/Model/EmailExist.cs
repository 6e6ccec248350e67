/*
 * Wraps an existence answer as a string rather than a bool.
 */
namespace melsafen.Model
{
    public class EmailExist
    {
        //判斷是否存在
        public string Exist { get; set; }
    }
}
