/*
 * A success flag with a string payload, plus tuple helpers that pair a value of any type with a
 * MultiParamResultHttp status.
 */
namespace Talvezo.DotNet.Utils
{
    public class MultiParamResult
    {
        public bool Success { get; set; }
        public string Data { get; set; }

        public static MultiParamResult Create(bool s = false, string msg = null)
        {
            return new MultiParamResult() { Success = s, Data = msg };
        }

        public void Update(bool s, string data)
        {
            this.Success = s;
            this.Data = data;
        }

    }

    public static class MultiParamResultExtensions
    {
        /// <summary>
        /// Reads UserErrorMessage without failing on a null result, which yields an empty string.
        /// </summary>
        public static string TryGetUserErrorMessage(this MultiParamResultHttp res)
        {
            return res == null ? string.Empty : res.UserErrorMessage;
        }

        /// <summary>
        /// The failure message goes into Data, not ErrorMsgHttp, and HttpCode stays 0.
        /// </summary>
        public static (T, MultiParamResultHttp) FailResult<T>(string msg)
        {
            return (default(T), MultiParamResultHttp.Create(false, msg));
        }

        public static (T, MultiParamResultHttp) SuccessResult<T>()
        {
            return (default(T), MultiParamResultHttp.CreateSuccess());
        }

        public static (T, MultiParamResultHttp) SuccessResult<T>(T val)
        {
            return (val, MultiParamResultHttp.CreateSuccess());
        }



    }
}
