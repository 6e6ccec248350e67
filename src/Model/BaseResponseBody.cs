namespace melsafen.Model
{
    /// <summary>
    /// The response wrapper: serializes as {"apiResult": ...}.
    /// </summary>
    public class BaseResponseBody<T>
    {
        public T apiResult { get; set; }

        public BaseResponseBody(T apiResult)
        {
            this.apiResult = apiResult;
        }
    }

    /// <summary>
    /// The payload wrapper inside APIResult.result: serializes as {"data": ...}.
    /// </summary>
    public class ResultData<T>
    {
        public T data { get; set; }

        public ResultData(T data)
        {
            this.data = data;
        }
    }
}
