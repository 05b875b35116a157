/*
 * Outcome of an environment test with a success flag, info text and raw data; the two factories
 * set Success, and only a failure requires info.
 */
namespace SyncInterfaces.Models
{
    public class EnvTestResult
    {
        public bool Success { get; set; }
        public string Info { get; set; }
        public string RawData { get; set; }

        public static EnvTestResult NewSuccessResult(string info = null, string rawData = null)
        {
            return new EnvTestResult() { Success = true, Info = info, RawData = rawData };
        }

        public static EnvTestResult NewFailResult(string info, string rawData = null)
        {
            return new EnvTestResult() { Success = false, Info = info, RawData = rawData };
        }
    }
}
