namespace melsafen.Model
{
    /// <summary>
    /// The response wrapper: serializes as {"apiResult": ...}. The other names are the same wrapper.
    /// </summary>
    public class BaseResponseBody<T>
    {
        public T apiResult { get; set; }

        public BaseResponseBody(T apiResult)
        {
            this.apiResult = apiResult;
        }
    }
    public class Answer<T> : BaseResponseBody<T> { public Answer(T apiResult) : base(apiResult) { } }
    public class AppResult<T> : BaseResponseBody<T> { public AppResult(T apiResult) : base(apiResult) { } }
    public class XResult<T> : BaseResponseBody<T> { public XResult(T apiResult) : base(apiResult) { } }
    public class b<T> : BaseResponseBody<T> { public b(T apiResult) : base(apiResult) { } }
    public class ResultObject<T> : BaseResponseBody<T> { public ResultObject(T apiResult) : base(apiResult) { } }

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
    public class ArrayResult<T> : ResultData<T> { public ArrayResult(T data) : base(data) { } }
}
