/*
 * Wraps one process-wide HttpClient in blocking helpers for GET, POST and PUT calls that exchange
 * JSON. Each call waits on the async task's Result, so the caller gets the body or a deserialized
 * object back directly. The string variants report the response status through an out parameter
 * and return an empty string when the status is not 2xx. The generic variants return null in that
 * case and otherwise parse the body with Json.NET into T. Every instance sends through the same
 * static client, so creating a helper per call does not create a new client.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Handler_YH.Helper
{
    public class HttpClientHelper
    {
        /// <summary>
        /// Static, so every HttpClientHelper instance and every thread share this client; headers
        /// for a single call are set on that call's content or request object rather than on the
        /// client's defaults.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();
        public HttpClientHelper()
        {
        }
        public void GetNoResult(string url)
        {
            // Starts the GET and returns at once, without waiting for or reading the response.
            httpClient.GetAsync(url);
        }
        /// <summary>
        /// Post方法返回string结果
        /// </summary>
        /// <param name="url"></param>
        /// <param name="postData"></param>
        /// <returns></returns>
        public string PostResponse(string url, string postData,out string statusCode)
        {
            string result = string.Empty;
            HttpContent content = new StringContent(postData);
            // The content type is set to application/json with charset utf-8. StringContent
            // encodes the text as UTF-8 by default, so the declared charset matches the bytes
            // sent.
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content.Headers.ContentType.CharSet = "utf-8";
            HttpResponseMessage response = httpClient.PostAsync(url, content).Result;
            // HttpStatusCode.ToString() gives the enum name, not the number: 200 becomes "OK" and
            // 404 becomes "NotFound". It is set before the success check, so callers see it on
            // failure too.
            statusCode = response.StatusCode.ToString();
            // A status outside 200–299 leaves result empty, so an empty return can mean a failure
            // or an empty body; only statusCode tells them apart.
            if (response.IsSuccessStatusCode)
            {
                result = response.Content.ReadAsStringAsync().Result;
            }
            return result;
        }

        /// <summary>
        /// Post方法返回具体结果类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <param name="postData"></param>
        /// <returns></returns>
        public T PostResponse<T>(string url, string postData) where T : class, new()
        {
            // T is constrained to class, so default(T) is null, and null is what a non-success
            // status returns.
            T item = default(T);
            HttpContent content = new StringContent(postData);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content.Headers.ContentType.CharSet = "utf-8";
            HttpResponseMessage response = httpClient.PostAsync(url, content).Result;
            if (response.IsSuccessStatusCode)
            {
                //反序列化返回对象
                var message = response.Content.ReadAsStringAsync();
                var httpResult = message.Result;
                // The body is first parsed without a type into a JToken and turned back into text.
                // A body that is a quoted JSON string comes out as its inner text, while an object
                // or array is written out again as JSON. Either form is then deserialized into T.
                string strjson = JsonConvert.DeserializeObject(httpResult).ToString();
                item = JsonConvert.DeserializeObject<T>(strjson);
            }
            return item;
        }

        /// <summary>
        /// Get方法返回具体结果类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <returns></returns>
        public T GetResponse<T>(string url) where T : class, new()
        {
            T item = default(T);
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
            // Asks for JSON through the Accept header of this request message, so the header is
            // not added to the shared client's default headers.
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            HttpResponseMessage response = httpClient.SendAsync(request).Result;
            if (response.IsSuccessStatusCode)
            {
                //反序列化返回对象
                var message = response.Content.ReadAsStringAsync();
                var httpResult = message.Result;
                string strjson = JsonConvert.DeserializeObject(httpResult).ToString();
                item = JsonConvert.DeserializeObject<T>(strjson);
            }
            return item;
        }


        /// <summary>
        /// Get方法返回string结果
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string GetResponse(string url,out string statusCode)
        {
            string result = string.Empty;
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            HttpResponseMessage response = httpClient.SendAsync(request).Result;
            // Same enum-name status text as in PostResponse, set whether or not the call
            // succeeded.
            statusCode = response.StatusCode.ToString();
            if (response.IsSuccessStatusCode)
            {
                result = response.Content.ReadAsStringAsync().Result;
            }
            return result;
        }


        /// <summary>
        /// Put方法返回string结果
        /// </summary>
        /// <param name="url"></param>
        /// <param name="putData"></param>
        /// <returns></returns>
        public string PutResponse(string url, string putData,out string statusCode)
        {
            string result = string.Empty;
            HttpContent content = new StringContent(putData);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content.Headers.ContentType.CharSet = "utf-8";
            // Same flow as PostResponse, using PUT: an empty string unless the status is 2xx.
            HttpResponseMessage response = httpClient.PutAsync(url, content).Result;
            statusCode = response.StatusCode.ToString();
            if (response.IsSuccessStatusCode)
            {
                result = response.Content.ReadAsStringAsync().Result;
            }
            return result;
        }
        /// <summary>
        /// Put方法返回具体类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <param name="putData"></param>
        /// <returns></returns>
        public T PutResponse<T>(string url, string putData) where T : class, new()
        {
            T item = default(T);
            HttpContent content = new StringContent(putData);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content.Headers.ContentType.CharSet = "utf-8";
            HttpResponseMessage response = httpClient.PutAsync(url, content).Result;
            if (response.IsSuccessStatusCode)
            {
                //反序列化返回对象
                var message = response.Content.ReadAsStringAsync();
                var httpResult = message.Result;
                // Same two-step unwrap as the POST variant before the typed deserialization.
                string strjson = JsonConvert.DeserializeObject(httpResult).ToString();
                item = JsonConvert.DeserializeObject<T>(strjson);
            }
            return item;
        }
    }
}
