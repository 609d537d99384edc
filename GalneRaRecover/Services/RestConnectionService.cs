/*
 * Sends JSON requests over HTTP and returns the reply as an ApiResult<T>. GetData builds the
 * request through GetHttpClient, which first fills the {{scheme}} and {{host}} placeholders from
 * configuration. It then writes a UTF-8 body for POST and PUT, reads the whole response and
 * deserializes it.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using GalneRa.Recover.Classes;


namespace GalneRa.Recover.Services
{
    public class RestConnectionService
    {


        private static HttpWebRequest GetHttpClient(string url, string method)
        {
            url = FillUrlParamiters(url);
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Accept = "application/json";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = method;

            return httpWebRequest;

        }

        public static ApiResult<T> GetData<T>(string url, string method, string jsonData = "") where T : class
        {

            // The request is built outside the try, so a malformed URL throws to the caller
            // instead of coming back as a failed result.
            var httpWebRequest = GetHttpClient(url, method);
            string apiResult;
            ApiResult<T> result = new ApiResult<T>();
            try
            {
                //Create post data
                if (method == "POST" || method == "PUT")
                {
                    using (var streamWriter = httpWebRequest.GetRequestStream())
                    {
                        byte[] postData = Encoding.UTF8.GetBytes(jsonData);
                        streamWriter.Write(postData, 0, postData.Length);
                        streamWriter.Flush();
                    }
                }

                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    apiResult = streamReader.ReadToEnd();
                }

                // An empty or whitespace body leaves a new ApiResult with Success true. A
                // non-empty body replaces that result entirely, so Success then comes from the
                // JSON. Any exception, including a WebException thrown by GetResponse for an error
                // status, gives Success false with the full exception text as Message.
                result.Success = true;
                if (!string.IsNullOrWhiteSpace(apiResult))
                {
                    result = JsonSerializer.DeserializeJson<ApiResult<T>>(apiResult);
                }
            }
            catch (Exception e)
            {
                result.Success = false;
                result.Message = e.ToString();
            }



            return result;

        }

        private static string FillUrlParamiters(string callUrl)
        {
            callUrl = callUrl.Replace("{{scheme}}", RecoverConfig.Instance.GetSchema);
            callUrl = callUrl.Replace("{{host}}", RecoverConfig.Instance.Host);
            return callUrl;
        }
    }
}
