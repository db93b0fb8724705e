// Stand-in for the outside panorama service: takes the four device pushes of the Handler_YH
// handlers on 127.0.0.1, keeps the devices it got by sourceId and prints every request it took.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

namespace Panorama
{
    public static class Program
    {
        static readonly Dictionary<string, JsonElement> Devices = new Dictionary<string, JsonElement>();

        public static void Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            int port = args.Length > 0 ? int.Parse(args[0]) : 10012;
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("panorama stand-in listening on http://127.0.0.1:" + port);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    context.Response.StatusCode = Handle(context.Request);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("bad request: " + ex.Message);
                    context.Response.StatusCode = 400;
                }
                context.Response.Close();
            }
        }

        static int Handle(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            bool create = path == "/api/Interface/CreateSpotDevice" || path == "/api/Interface/CreateInspectionDevice";
            bool update = path == "/api/Interface/UpdateSpotDevice" || path == "/api/Interface/UpdateInspectionDevice";
            if (request.HttpMethod != "POST" || !(create || update))
            {
                return 404;
            }
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            JsonElement para = JsonDocument.Parse(body).RootElement;
            string sourceId = para.GetProperty("sourceId").GetString();
            string deviceInfo = para.GetProperty("deviceInfo").GetString();
            string deviceInfoItem = para.GetProperty("deviceInfoItem").GetString();
            JsonElement items = JsonDocument.Parse(deviceInfoItem).RootElement;

            var output = new StringBuilder();
            output.AppendLine("POST " + path);
            output.AppendLine("  sourceId: " + sourceId + ", deviceId: " + para.GetProperty("deviceId").GetString());
            output.AppendLine("  deviceInfo: " + JsonDocument.Parse(deviceInfo).RootElement.GetRawText());
            foreach (JsonElement item in items.EnumerateArray())
            {
                output.AppendLine("  item: " + item.GetRawText());
            }
            // create adds a device, update replaces the one kept under the same sourceId
            Devices[sourceId] = para;
            output.Append("  devices kept: " + Devices.Count);
            Console.WriteLine(output.ToString());
            return 200;
        }
    }
}
