namespace melsafen.Model
{
    /// <summary>
    /// The outcome of a statement: properties, so that System.Text.Json writes them.
    /// </summary>
    public class DatabaseResult
    {
        public bool isSuccess { get; set; }
        public string errorMessage { get; set; }

        public DatabaseResult(bool isSuccess, string errorMessage)
        {
            this.isSuccess = isSuccess;
            this.errorMessage = errorMessage;
        }

    }
}
