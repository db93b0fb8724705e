/*
 * Calls every verb of HttpClientHelper against the echo listener. The text calls return the body
 * and put the status name in the out parameter. The typed calls deserialize the echo into Echo.
 * Paths under /missing get a 404, for which the helper returns "" or null even though the listener
 * writes a body. Each test drains its four recorded requests so later push tests do not read them.
 */
using Handler_YH.Helper;
using Xunit;

namespace Handler.Tests
{
    [Collection("panorama")]
    public class HttpClientHelperTests
    {
        readonly PanoramaListener panorama;
        readonly HttpClientHelper http = new HttpClientHelper();

        public HttpClientHelperTests(PanoramaListener panorama)
        {
            this.panorama = panorama;
        }

        [Fact]
        public void TextCallsReturnTheBodyAndTheStatus()
        {
            string status;
            Assert.Contains("\"Method\":\"GET\"", http.GetResponse(PanoramaListener.Url + "/a", out status));
            Assert.Equal("OK", status);
            // The body is escaped twice because it appears as a JSON string inside the echo's
            // JSON.
            Assert.Contains("\"Body\":\"{\\\"x\\\":1}\"", http.PostResponse(PanoramaListener.Url + "/b", "{\"x\":1}", out status));
            Assert.Equal("OK", status);
            Assert.Contains("\"Method\":\"PUT\"", http.PutResponse(PanoramaListener.Url + "/c", "{}", out status));
            Assert.Equal("OK", status);
            Assert.Equal("", http.PostResponse(PanoramaListener.Url + "/missing", "{}", out status));
            Assert.Equal("NotFound", status);
            // Each call above was recorded once, so four Next calls empty the queue.
            for (int i = 0; i < 4; i++)
            {
                panorama.Next();
            }
        }

        [Fact]
        public void TypedCallsDeserializeTheAnswer()
        {
            var got = http.GetResponse<PanoramaListener.Echo>(PanoramaListener.Url + "/a");
            Assert.Equal("GET", got.Method);
            Assert.Equal("/a", got.Path);
            var posted = http.PostResponse<PanoramaListener.Echo>(PanoramaListener.Url + "/b", "{\"x\":1}");
            Assert.Equal("POST", posted.Method);
            Assert.Equal("{\"x\":1}", posted.Body);
            var put = http.PutResponse<PanoramaListener.Echo>(PanoramaListener.Url + "/c", "[2]");
            Assert.Equal("PUT", put.Method);
            Assert.Equal("[2]", put.Body);
            Assert.Null(http.PutResponse<PanoramaListener.Echo>(PanoramaListener.Url + "/missing", "{}"));
            for (int i = 0; i < 4; i++)
            {
                panorama.Next();
            }
        }
    }
}
