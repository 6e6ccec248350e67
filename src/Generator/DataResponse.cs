using melsafen.Model;

namespace melsafen.Generator
{
    public class DataResponse<T> : BaseResponseBody<T>
    {
        public DataResponse(T apiResult) : base(apiResult) { }
    }
}
