// The example of Handler_RENTELIO.Cookie: hosts this folder's ASP.NET application in-process (in an
// AppDomain of its own) and runs one request to Cookie.ashx, given as its query and, optionally, a
// Cookie request header. Prints the body and the response's Set-Cookie headers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace CookieWeb
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            Response response = Request(folder, args[0], args.Length > 1 ? args[1] : null);
            Console.WriteLine(response.Body);
            foreach (string setCookie in response.SetCookies)
            {
                Console.WriteLine("Set-Cookie: " + setCookie);
            }
        }

        /// <summary>Runs "Cookie.ashx?query" in the web application of this folder.</summary>
        public static Response Request(string folder, string query, string cookieHeader)
        {
            var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", folder);
            return host.Run(query, cookieHeader);
        }
    }

    [Serializable]
    public class Response
    {
        public string Body;
        public string[] SetCookies;
    }

    /// <summary>Lives in the web application's AppDomain.</summary>
    public class Host : MarshalByRefObject
    {
        public Response Run(string query, string cookieHeader)
        {
            var body = new StringWriter();
            var request = new CookieRequest(query, cookieHeader, body);
            HttpRuntime.ProcessRequest(request);
            request.Ended.WaitOne();
            return new Response { Body = body.ToString(), SetCookies = request.SetCookies.ToArray() };
        }
    }

    /// <summary>A request to Cookie.ashx that passes the Cookie header in and keeps the Set-Cookie headers sent.</summary>
    public class CookieRequest : SimpleWorkerRequest
    {
        readonly string cookieHeader;
        public readonly List<string> SetCookies = new List<string>();
        public readonly ManualResetEvent Ended = new ManualResetEvent(false);

        public CookieRequest(string query, string cookieHeader, TextWriter body) : base("Cookie.ashx", query, body)
        {
            this.cookieHeader = cookieHeader;
        }

        public override string GetKnownRequestHeader(int index)
        {
            return index == HeaderCookie ? cookieHeader : base.GetKnownRequestHeader(index);
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            if (index == HeaderSetCookie) SetCookies.Add(value);
            base.SendKnownResponseHeader(index, value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            if (string.Equals(name, "Set-Cookie", StringComparison.OrdinalIgnoreCase)) SetCookies.Add(value);
            base.SendUnknownResponseHeader(name, value);
        }

        public override void EndOfRequest()
        {
            base.EndOfRequest();
            Ended.Set();
        }
    }
}
