/*
 * Wraps typed response data with a success flag and message.
 */
namespace GalneRa.Recover.Classes
{
    public class ApiResult<T> where T : class
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }
}
