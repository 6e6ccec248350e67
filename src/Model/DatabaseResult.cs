namespace melsafen.Model
{
    /// <summary>
    /// These are public fields, not properties, and System.Text.Json skips fields by default.
    /// </summary>
    public class DatabaseResult
    {
        public bool isSuccess;
        public string errorMessage;

        public DatabaseResult(bool isSuccess, string errorMessage)
        {
            this.isSuccess = isSuccess;
            this.errorMessage = errorMessage;
        }

    }
}
