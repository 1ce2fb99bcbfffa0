// Stand-in for the servers that the app calls: a small HTTP server on 127.0.0.1 (a free port) that answers
// from the JSON files in data/. The code's URLs stay as written: the proxy setting (UseAsProxy) sends every
// http:// request here, and the few https:// addresses reach it through a registered request prefix.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Backend
{
    public partial class BackendServer
    {
        /// <summary>Hosts whose every request is an analytics hit.</summary>
        private static readonly string[] PixelHosts = { "b.metrics.example", "www.google-analytics.com", "www.news-site.example" };

        private readonly WebApplication _app;

        /// <summary>Analytics hits in arrival order.</summary>
        public ConcurrentQueue<Hit> Hits { get; } = new ConcurrentQueue<Hit>();

        public JsonArray Sections { get; }
        public JsonArray Articles { get; }

        public string Url { get; private set; }

        public BackendServer()
        {
            Sections = ReadData("sections.json");
            Articles = ReadData("articles.json");

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            _app = builder.Build();
            _app.Use(async (context, next) =>
            {
                string host = context.Request.Host.Host;
                if (PixelHosts.Contains(host))
                {
                    Hits.Enqueue(new Hit(host, context.Request.Path, context.Request.QueryString.Value));
                    context.Response.ContentType = "image/gif";
                    return;
                }
                await next();
            });
            _app.MapGet("/pressengine/livetile", LiveTile);
            MapContent();
        }

        public static JsonArray ReadData(string file)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "BackendData");
            return JsonNode.Parse(File.ReadAllText(Path.Combine(dir, file))).AsArray();
        }

        public BackendServer Start()
        {
            _app.StartAsync().Wait();
            Url = _app.Urls.First();
            return this;
        }

        public void Stop()
        {
            _app.StopAsync().Wait();
        }

        /// <summary>Points every http:// request of this process at this server, and the code's https:// addresses too.</summary>
        public void UseAsProxy()
        {
            var proxy = new WebProxy(Url);
            HttpClient.DefaultProxy = proxy;
            WebRequest.DefaultWebProxy = proxy;
            HttpsToHttp.Register();
        }

        public JsonObject Section(string id)
        {
            return Sections.Select(s => s.AsObject()).FirstOrDefault(s => (string)s["id"] == id);
        }

        /// <summary>The section's articles, newest first.</summary>
        public IEnumerable<JsonObject> ArticlesOf(string sectionId)
        {
            return Articles.Select(a => a.AsObject())
                .Where(a => a["sections"].AsArray().Any(s => (string)s == sectionId))
                .OrderByDescending(a => (DateTime)a["published"]);
        }

        private IResult LiveTile(string id)
        {
            JsonObject article = Section(id) == null ? null : ArticlesOf(id).FirstOrDefault();
            if (article == null)
            {
                return Results.Content("unknown section " + id, "text/plain", null, 404);
            }
            string xml = new System.Xml.Linq.XElement("tile",
                new System.Xml.Linq.XElement("visual",
                    new System.Xml.Linq.XElement("binding",
                        new System.Xml.Linq.XElement("text", (string)article["title"]),
                        new System.Xml.Linq.XElement("images",
                            new System.Xml.Linq.XElement("image", new System.Xml.Linq.XAttribute("type", "small"), new System.Xml.Linq.XAttribute("src", (string)article["listImage"] ?? "")),
                            new System.Xml.Linq.XElement("image", new System.Xml.Linq.XAttribute("type", "big"), new System.Xml.Linq.XAttribute("src", (string)article["image"]?["url"] ?? "")))))).ToString();
            return Results.Content(xml, "text/xml");
        }
    }

    public record Hit(string Host, string Path, string Query);
}
