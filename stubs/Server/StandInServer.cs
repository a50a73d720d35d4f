// Stand-in for the app's servers (patch and version files, content lists, videos, event images,
// more-apps data and icons, the event log, push registration), not rebuilt. One Kestrel program on
// 127.0.0.1 that the app reaches as its HTTP proxy: a GET for http://<host>/<path> answers the file
// <content>/<host>/<path>; a POST is recorded as the next numbered file in <record>/<host>/<path>/.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public static class StandInServer
    {
        private static WebApplication app;

        /// <summary>`dotnet run --project stubs/Server [content [record]]`: serves until stopped.</summary>
        public static void Main(string[] args)
        {
            string content = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "ServerContent");
            string record = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "standin-server-record");
            Console.WriteLine("HTTP_PROXY=" + Start(content, record) + " (records in " + record + ")");
            app.WaitForShutdownAsync().GetAwaiter().GetResult();
        }

        /// <summary>Starts the server (stopping one already running) on a free port; returns its proxy URL.</summary>
        public static string Start(string contentFolder, string recordFolder)
        {
            Stop();
            string content = Path.GetFullPath(contentFolder);
            string record = Path.GetFullPath(recordFolder);
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, 0));
            app = builder.Build();
            app.Run(context => Answer(context, content, record));
            app.StartAsync().GetAwaiter().GetResult();
            return app.Urls.First();
        }

        public static void Stop()
        {
            if (app != null)
            {
                app.StopAsync().GetAwaiter().GetResult();
                app = null;
            }
        }

        private static readonly object recording = new object();

        private static async Task Answer(HttpContext context, string content, string record)
        {
            string host = context.Request.Host.Host;
            string path = Uri.UnescapeDataString(context.Request.Path.Value ?? "").Trim('/');
            if (context.Request.Method == "POST")
            {
                MemoryStream body = new MemoryStream();
                await context.Request.Body.CopyToAsync(body);
                lock (recording)
                {
                    string folder = Path.Combine(record, host, path);
                    Directory.CreateDirectory(folder);
                    File.WriteAllBytes(Path.Combine(folder, (Directory.GetFiles(folder).Length + 1) + ".txt"), body.ToArray());
                }
                await context.Response.WriteAsync("ok");
                return;
            }
            string file = Path.Combine(content, host, path);
            if (context.Request.Method != "GET" || !File.Exists(file))
            {
                context.Response.StatusCode = 404;
                return;
            }
            await context.Response.SendFileAsync(file);
        }
    }
}
