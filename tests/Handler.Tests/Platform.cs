/*
 * PanoramaListener serves HTTP on a background thread. It records each request in a blocking queue
 * and echoes it back, and tests take the recorded requests in order with Next or NextPush.
 * PanoramaCollection makes one listener shared by every class in the "panorama" collection.
 * Platform finds the handler class tagged for an entity, gives it a context that may hold a
 * Zth.DB.DBHelper, and calls the four save steps with arguments shaped the same way each time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Handler.Attribute;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Handler.Tests
{
    /// <summary>
    /// A listener at PanoramaUrl that records every request and answers it with a JSON echo
    /// ({Method, Path, Body}), or 404 for paths under /missing.
    /// </summary>
    public sealed class PanoramaListener : IDisposable
    {
        /// <summary>
        /// Read from the app config. It must not end in "/", because the prefix adds one and tests
        /// append paths such as "/a".
        /// </summary>
        public static readonly string Url = ConfigurationManager.AppSettings["PanoramaUrl"];
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// A blocking queue lets the test thread wait for a request that arrives on the serving
        /// thread.
        /// </summary>
        readonly BlockingCollection<Echo> requests = new BlockingCollection<Echo>();

        public class Echo
        {
            public string Method { get; set; }
            public string Path { get; set; }
            public string Body { get; set; }
        }

        public PanoramaListener()
        {
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose closes the listener, GetContext throws HttpListenerException and
                // the thread ends.
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                var echo = new Echo
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.AbsolutePath,
                    Body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd()
                };
                // The request is queued before the answer is written, so it is already in the
                // queue when the client's call returns.
                requests.Add(echo);
                context.Response.StatusCode = echo.Path.StartsWith("/missing") ? 404 : 200;
                byte[] answer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(echo));
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public Echo Next()
        {
            Echo echo;
            // Waits up to 10 seconds; if nothing arrives, the assertion fails with "nothing was
            // posted".
            Assert.True(requests.TryTake(out echo, 10000), "nothing was posted");
            return echo;
        }

        /// <summary>The next push of a handler: its path and the Para with deviceInfo and deviceInfoItem parsed.</summary>
        public JObject NextPush(string path)
        {
            Echo echo = Next();
            Assert.Equal(path, echo.Path);
            JObject para = JObject.Parse(echo.Body);
            // Handlers send deviceInfo and deviceInfoItem as JSON text inside the body; here they
            // are replaced by the parsed objects.
            para["deviceInfo"] = JObject.Parse((string)para["deviceInfo"]);
            para["deviceInfoItem"] = JArray.Parse((string)para["deviceInfoItem"]);
            return para;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    [CollectionDefinition("panorama")]
    public class PanoramaCollection : ICollectionFixture<PanoramaListener>
    {
    }

    /// <summary>What the MES platform does around a save: finds the handler and calls it.</summary>
    internal static class Platform
    {
        public static T Handler<T>(string entity, Zth.DB.DBHelper dbh) where T : IHandler
        {
            // Searches the assembly that holds Handler_YH.DBHelper for exactly one type that
            // implements T and has a HandlerAttribute whose For equals the entity. None or two
            // throws InvalidOperationException.
            Type type = typeof(Handler_YH.DBHelper).Assembly.GetTypes()
                .Single(t => typeof(T).IsAssignableFrom(t) && t.GetCustomAttributes<HandlerAttribute>().Any(a => a.For == entity));
            var handler = (T)Activator.CreateInstance(type);
            handler.Context = new HandlerContext();
            // With a null helper the key is left out, which the refusal tests rely on.
            if (dbh != null)
            {
                handler.Context.Context["dbh"] = dbh;
            }
            return handler;
        }

        public static Type MesType(string name)
        {
            // The true argument makes an unknown name throw instead of returning null.
            return typeof(Zth.DB.DBHelper).Assembly.GetType("MesEF." + name, true);
        }

        /// <summary>
        /// Maps the plan's type to a list holding the plan, and the type named plan name + "_NR" to
        /// the items. For a YW_GYSBXJGC plan, the second key is YW_GYSBXJGC_NR.
        /// </summary>
        static IDictionary<Type, IList<object>> AllDatas(object plan, object[] items)
        {
            return new Dictionary<Type, IList<object>>
            {
                { plan.GetType(), new List<object> { plan } },
                { MesType(plan.GetType().Name + "_NR"), items.ToList() }
            };
        }

        public static bool Creating(this Handler.CreateHandler.ICreateHandler handler, object plan)
        {
            // Both before-save calls and Updated pass an empty item list; only Created passes
            // items.
            return handler.CreatingHandle(plan.GetType(), new List<object> { plan }, plan, AllDatas(plan, new object[0]), "tester");
        }

        public static bool Created(this Handler.CreateHandler.ICreateHandler handler, object plan, params object[] items)
        {
            return handler.CreatedHandle(plan.GetType(), new List<object> { plan }, plan, AllDatas(plan, items), "tester");
        }

        public static bool Updating(this Handler.UpdateHandler.IUpdateHandler handler, object plan)
        {
            return handler.UpdatingHandler(plan.GetType(), new List<object> { plan }, plan, AllDatas(plan, new object[0]), "tester");
        }

        public static bool Updated(this Handler.UpdateHandler.IUpdateHandler handler, object plan)
        {
            return handler.UpdatedHandler(plan.GetType(), new List<object> { plan }, plan, AllDatas(plan, new object[0]), "tester");
        }
    }
}
