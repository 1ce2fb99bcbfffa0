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
using System.Xml.Linq;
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

        private static string DataDirectory
        {
            get { return Path.Combine(AppContext.BaseDirectory, "BackendData"); }
        }

        public static JsonArray ReadData(string file)
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(DataDirectory, file))).AsArray();
        }

        public BackendServer Start()
        {
            _app.StartAsync().Wait();
            Url = _app.Urls.First();
            return this;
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

        /// <summary>The live tile of a section: its newest article, or an empty text when it has none.</summary>
        private IResult LiveTile(string id)
        {
            if (Section(id) == null)
            {
                return Results.Content("unknown section " + id, "text/plain", null, 404);
            }
            JsonObject article = ArticlesOf(id).FirstOrDefault() ?? new JsonObject();
            var images = new XElement("images",
                new XElement("image", new XAttribute("type", "small"), new XAttribute("src", (string)article["listImage"] ?? "")),
                new XElement("image", new XAttribute("type", "big"), new XAttribute("src", (string)article["image"]?["url"] ?? "")));
            var binding = new XElement("binding", new XElement("text", (string)article["title"] ?? ""), images);
            return Results.Content(new XElement("tile", new XElement("visual", binding)).ToString(), "text/xml");
        }
    }

    public class Hit
    {
        public Hit(string host, string path, string query)
        {
            Host = host;
            Path = path;
            Query = query;
        }

        public string Host { get; private set; }
        public string Path { get; private set; }
        public string Query { get; private set; }
    }
}
