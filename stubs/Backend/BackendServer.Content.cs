// Part of the backend stand-in: the engine's feeds (sections, articles, tags, daily papers, finance and stocks,
// notifications, ads), the app-version gate, the paywall's article rights, the login and registration pages that
// set the session cookie, the push registration API and the video API. Every answer is computed from the request,
// the session and the files in data/. Subscriptions stay unpaid: only a session that a test's own call to
// MarkSubscriber has marked may read the daily paper or a paid article.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    public partial class BackendServer
    {
        public const string SessionCookie = "kl_session";
        private const string Base = "http://app.newsdesk.example/pressengine/";
        private const string LoginFormUrl = "http://app.newsdaily.example/5/i/mobiili/kl_mobiili/login/form";
        private const int PageSize = 10;

        private readonly ConcurrentDictionary<string, string> _sessions = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, bool> _subscribers = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, string> _registered = new ConcurrentDictionary<string, string>();
        private JsonArray _stocks, _ads, _users, _notifications, _videos;

        /// <summary>The lowest app version that the feeds serve; older versions get 426 with an update notice.</summary>
        public string MinimumAppVersion { get; set; } = "0";

        /// <summary>Registered push channels: channel URI to client UUID.</summary>
        public ConcurrentDictionary<string, string> PushRegistrations { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>The uuids of push messages reported opened.</summary>
        public ConcurrentQueue<string> PushOpened { get; } = new ConcurrentQueue<string>();

        /// <summary>Video ids whose view was added.</summary>
        public ConcurrentQueue<string> VideoViews { get; } = new ConcurrentQueue<string>();

        /// <summary>Makes the session (the value of its session cookie) a subscriber.</summary>
        public void MarkSubscriber(string session)
        {
            _subscribers[session] = true;
        }

        private void MapContent()
        {
            _stocks = ReadData("stocks.json");
            _ads = ReadData("ads.json");
            _users = ReadData("users.json");
            _notifications = ReadData("notifications.json");
            _videos = ReadData("videos.json");

            _app.Use(async (context, next) =>
            {
                string version = context.Request.Query["version"];
                if (context.Request.Path.StartsWithSegments("/pressengine") && IsOlder(version, MinimumAppVersion))
                {
                    context.Response.StatusCode = 426;
                    context.Response.ContentType = "application/json; charset=utf-8";
                    await context.Response.WriteAsync(new JsonObject
                    {
                        ["title"] = "Päivitä sovellus",
                        ["message"] = "Versio " + version + " on vanhentunut. Päivitä sovellus vähintään versioon " + MinimumAppVersion + "."
                    }.ToJsonString());
                    return;
                }
                await next();
            });

            _app.MapGet("/pressengine/sections", () => Json(new JsonArray(Sections.Select(s => s.AsObject()).Where(s => s["paper"] == null)
                .Select(s => (JsonNode)new JsonObject
                {
                    ["id"] = (string)s["id"], ["name"] = (string)s["name"], ["category"] = s["category"] != null
                }).ToArray())));
            _app.MapGet("/pressengine/feed", Feed);
            _app.MapGet("/pressengine/tag", (string slug, HttpContext context) =>
            {
                var tagged = Articles.Select(a => a.AsObject()).Where(a => Categories(a).Any(c => (string)c["slug"] == slug))
                    .OrderByDescending(a => (DateTime)a["published"]).ToList();
                string name = tagged.SelectMany(Categories).Where(c => (string)c["slug"] == slug).Select(c => (string)c["name"]).FirstOrDefault();
                return Json(new JsonObject { ["id"] = slug, ["name"] = name ?? slug, ["articles"] = ArticleList(tagged, context) });
            });
            _app.MapGet("/pressengine/article", (string id) =>
            {
                JsonObject article = Article(id);
                if (article == null)
                {
                    return Text("unknown article " + id, 404);
                }
                return Json(new JsonObject { ["sectionId"] = (string)article["sections"][0] });
            });
            _app.MapGet("/pressengine/paper", Paper);
            _app.MapGet("/pressengine/paper/frontimage", (string id) =>
            {
                DateTime date = ParseId(id) ?? DateTime.Today;
                string paperId = date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                return Json(new JsonObject
                {
                    ["id"] = paperId,
                    ["date"] = date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture),
                    ["image"] = "http://app.newsdesk.example/images/paper_" + paperId + ".jpg"
                });
            });
            // Every chart is the same blank placeholder image.
            _app.MapGet("/pressengine/finance/chart.png", () => Results.File(Path.Combine(DataDirectory, "chart.png"), "image/png"));
            _app.MapGet("/pressengine/finance/{list}", Finance);
            _app.MapGet("/pressengine/stocks/{list}", (string list, HttpContext context) =>
            {
                IEnumerable<JsonObject> stocks = Entries(_stocks).Where(s => (string)s["kind"] == "stock");
                if (list == "ownlist")
                {
                    string[] own = OwnList(SessionUser(context));
                    stocks = stocks.Where(s => own.Contains((string)s["id"]));
                }
                else if (list != "stocklist")
                {
                    return Text("unknown list " + list, 404);
                }
                return Json(new JsonObject
                {
                    ["name"] = list == "ownlist" ? "Oma lista" : "OMX Helsinki",
                    ["items"] = new JsonArray(stocks.OrderBy(s => (string)s["name"])
                        .Select(s => (JsonNode)new JsonObject { ["id"] = (string)s["id"], ["name"] = (string)s["name"] }).ToArray())
                });
            });
            _app.MapGet("/pressengine/stock", (string id, HttpContext context) =>
            {
                JsonObject stock = Entries(_stocks).FirstOrDefault(s => (string)s["id"] == id);
                if (stock == null)
                {
                    return Text("unknown stock " + id, 404);
                }
                return Json(new JsonObject
                {
                    ["id"] = id,
                    ["name"] = (string)stock["name"],
                    ["changePercentage"] = Change(stock),
                    ["turnoverUnits"] = ((long?)stock["turnoverUnits"] ?? 0).ToString(CultureInfo.InvariantCulture),
                    ["turnoverMillions"] = stock["turnoverMillions"] == null ? "0.0" : Millions(stock),
                    ["graphUrl"] = Base + "finance/chart.png?id=" + id,
                    ["realTimeLevels"] = IsSubscriber(context) ? 5 : 0
                });
            });
            _app.MapGet("/pressengine/notifications", () => Json(new JsonArray(Entries(_notifications)
                .Where(n => (DateTime)n["published"] <= DateTime.Now && DateTime.Now < (DateTime)n["until"])
                .Select(n => (JsonNode)new JsonObject { ["id"] = (string)n["id"], ["uri"] = Base + "notifications/" + (string)n["id"] })
                .ToArray())));
            _app.MapGet("/pressengine/notifications/{id}", (string id) =>
            {
                JsonObject n = Entries(_notifications).FirstOrDefault(x => (string)x["id"] == id);
                if (n == null)
                {
                    return Text("unknown notification " + id, 404);
                }
                return Html("<h1>" + Enc(n["title"]) + "</h1><p>" + Enc(n["body"]) + "</p><p><a href=\"LOGIN\">Kirjaudu</a> "
                    + "<a href=\"http://app.newsdaily.example/registration/mobile?from=" + id + "\">Rekisteröidy</a> "
                    + "<a href=\"CLOSE\">Sulje</a></p>");
            });
            _app.MapGet("/pressengine/ads", () =>
            {
                var targets = new JsonObject();
                foreach (JsonObject ad in Entries(_ads))
                {
                    string target = (string)ad["target"];
                    if (targets[target] == null)
                    {
                        targets[target] = new JsonObject();
                    }
                    targets[target][((int)ad["position"]).ToString(CultureInfo.InvariantCulture)] = (string)ad["zone"];
                }
                return Json(targets);
            });
            _app.MapGet("/pressengine/adpage", (string zone) =>
            {
                JsonObject ad = Entries(_ads).FirstOrDefault(a => (string)a["zone"] == zone);
                if (ad == null)
                {
                    return Text("unknown zone " + zone, 404);
                }
                return Html("<a href=\"" + Enc(ad["link"]) + "\">" + Enc(ad["title"]) + "</a><script>window.external.notify('height||"
                    + (int)ad["height"] + "');window.external.notify('URL||" + Enc(ad["link"]) + "');</script>");
            });
            _app.MapGet("/pressengine/newsbox/{id}", (string id) => id != "markets" ? Text("unknown news box " + id, 404)
                : Html(string.Concat(Entries(_stocks).Where(s => (string)s["kind"] != "stock")
                    .Select(s => "<p>" + Enc(s["name"]) + " " + Price(s) + " " + Change(s) + "</p>"))));
            _app.MapGet("/pressengine/v2.0/paywall/checkarticlerights/{id}", (string id, HttpContext context) =>
            {
                JsonObject article = Article(id);
                if (article == null)
                {
                    return Text("unknown article " + id, 404);
                }
                if (MayRead(article, context))
                {
                    return Results.Content("<values><access>true</access></values>", "text/xml; charset=utf-8");
                }
                string refusal = new XElement("values", new XElement("redirectTo", LoginFormUrl)).ToString();
                return Results.Content(refusal, "text/xml; charset=utf-8", null, 402);
            });

            _app.MapGet("/5/i/mobiili/kl_mobiili/login/form", () => LoginPage(null));
            _app.MapGet("/5/i/mobiili/kl_mobiili/login/submit", (string username, string password, HttpContext context) =>
            {
                JsonObject user = Entries(_users).FirstOrDefault(u => (string)u["username"] == username && (string)u["password"] == password);
                string registered;
                bool known = username != null && _registered.TryGetValue(username, out registered) && registered == password;
                if (user == null && !known)
                {
                    return LoginPage("Väärä käyttäjätunnus tai salasana.");
                }
                return StartSession(context, username, "http://app.newsdaily.example/");
            });
            _app.MapGet("/registration/mobile", () => RegisterPage(null));
            _app.MapGet("/registration/mobile/submit", (string username, string password, HttpContext context) =>
            {
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)
                    || Entries(_users).Any(u => (string)u["username"] == username) || !_registered.TryAdd(username, password))
                {
                    return RegisterPage("Käyttäjätunnus on varattu tai tiedot puuttuvat.");
                }
                return StartSession(context, username, "http://app.cytedex.example/");
            });
            _app.MapGet("/session", (string id, HttpContext context) =>
            {
                if (_sessions.ContainsKey(id))
                {
                    context.Response.Cookies.Append(SessionCookie, id, new CookieOptions { Path = "/" });
                }
                return Results.Redirect("/");
            });
            _app.MapGet("/", (HttpContext context) =>
            {
                string user = SessionUser(context);
                return Html(user == null ? "<p>Et ole kirjautunut.</p>" : "<p>Tervetuloa, " + WebUtility.HtmlEncode(user) + "!</p>");
            });

            _app.MapPost("/push", async (HttpContext context) =>
            {
                IFormCollection form = await context.Request.ReadFormAsync();
                QueryString fields = QueryString.Create(form.Select(f => KeyValuePair.Create(f.Key, (string)f.Value)));
                Hits.Enqueue(new Hit(context.Request.Host.Host, context.Request.Path, fields.Value));
                string token = form["token"];
                string clientUuid = string.IsNullOrEmpty(form["clientUuid"]) ? Guid.NewGuid().ToString() : (string)form["clientUuid"];
                switch ((string)form["action"])
                {
                    case "register":
                        PushRegistrations[token] = clientUuid;
                        break;
                    case "unregister":
                        string removed;
                        PushRegistrations.TryRemove(token, out removed);
                        break;
                    case "message_opened":
                        PushOpened.Enqueue(form["uuid"]);
                        break;
                    default:
                        return Text("unknown action", 400);
                }
                return Results.Content("for(;;);" + new JsonObject { ["clientUuid"] = clientUuid }.ToJsonString(), "application/json");
            });
            _app.MapGet("/rest/v3/getmedia/{id}", (string id) =>
            {
                JsonObject video = Entries(_videos).FirstOrDefault(v => (string)v["id"] == id);
                if (video == null)
                {
                    return Text("unknown video " + id, 404);
                }
                var stream = new XElement("stream", new XElement("format", new XElement("substream", (string)video["substream"])));
                return Results.Content(new XElement("response", new XElement("media", new XAttribute("id", id),
                    new XElement("images", new XElement("image", new XAttribute("type", "prestart"), (string)video["image"])),
                    new XElement("playlist", stream))).ToString(), "text/xml");
            });
            _app.MapPost("/rest/v3/addview/{customer}/{id}", (string id) =>
            {
                if (!Entries(_videos).Any(v => (string)v["id"] == id))
                {
                    return Text("unknown video " + id, 404);
                }
                VideoViews.Enqueue(id);
                return Text("OK", 200);
            });
        }

        /// <summary>A section's articles, newest first: the first page, or the page after the article "after".</summary>
        private IResult Feed(string id, string after, int? count, HttpContext context)
        {
            JsonObject section = Section(id);
            if (section == null || section["paper"] != null)
            {
                return Text("unknown section " + id, 404);
            }
            List<JsonObject> articles = ArticlesOf(id).ToList();
            var extras = new JsonArray();
            if (!string.IsNullOrEmpty(after))
            {
                int index = articles.FindIndex(a => a["id"].ToString() == after);
                articles = index < 0 ? new List<JsonObject>() : articles.Skip(index + 1).ToList();
            }
            else if (section["extras"] != null)
            {
                foreach (JsonNode extra in section["extras"].AsArray())
                {
                    extras.Add(new JsonObject
                    {
                        ["position"] = (int)extra["position"],
                        ["newsBox"] = extra["newsBox"] == null ? null : Base + "newsbox/" + (string)extra["newsBox"],
                        ["adZone"] = (string)extra["adZone"]
                    });
                }
            }
            return Json(new JsonObject
            {
                ["id"] = id,
                ["name"] = (string)section["name"],
                ["articles"] = ArticleList(articles.Take(count ?? PageSize), context),
                ["extras"] = extras
            });
        }

        /// <summary>The paper of a day: per paper section, its source sections' newest articles from before that day.</summary>
        private IResult Paper(string id, HttpContext context)
        {
            DateTime? date = ParseId(id);
            if (date == null)
            {
                return Text("bad paper id " + id, 400);
            }
            if (!IsSubscriber(context))
            {
                return Html("<h1>Päivän lehti</h1><p>Päivän lehti on vain tilaajille.</p>"
                    + "<p><a href=\"" + LoginFormUrl + "\">Kirjaudu sisään</a></p>", 402);
            }
            var sections = new JsonArray();
            foreach (JsonObject paperSection in Sections.Select(s => s.AsObject()).Where(s => s["paper"] != null))
            {
                string[] from = paperSection["paper"].AsArray().Select(s => (string)s).ToArray();
                List<JsonObject> articles = Articles.Select(a => a.AsObject())
                    .Where(a => (DateTime)a["published"] < date.Value && a["sections"].AsArray().Any(s => from.Contains((string)s)))
                    .OrderByDescending(a => (DateTime)a["published"]).Take(5).ToList();
                if (articles.Count > 0)
                {
                    sections.Add(new JsonObject
                    {
                        ["id"] = "paivanlehti_" + (string)paperSection["id"],
                        ["name"] = (string)paperSection["name"],
                        ["articles"] = ArticleList(articles, context)
                    });
                }
            }
            string day = date.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            return Json(new JsonObject { ["id"] = id, ["date"] = day, ["sections"] = sections });
        }

        private IResult Finance(string list)
        {
            IEnumerable<JsonObject> all = Entries(_stocks);
            IEnumerable<JsonObject> stocks = all.Where(s => (string)s["kind"] == "stock");
            IEnumerable<JsonObject> items;
            switch (list)
            {
                case "finance":
                    items = all.Where(s => (string)s["kind"] == "index");
                    break;
                case "gainers":
                    items = stocks.Where(s => (double?)s["change"] > 0).OrderByDescending(s => (double)s["change"]).Take(5);
                    break;
                case "losers":
                    items = stocks.Where(s => (double?)s["change"] < 0).OrderBy(s => (double)s["change"]).Take(5);
                    break;
                case "popular":
                    items = stocks.OrderByDescending(s => (double)s["turnoverMillions"]).Take(5);
                    break;
                case "foreignindices":
                    items = all.Where(s => (string)s["kind"] == "foreign");
                    break;
                default:
                    return Text("unknown list " + list, 404);
            }
            string time = DateTime.Today.ToString("d.M.", CultureInfo.InvariantCulture) + " klo ";
            return Json(new JsonObject
            {
                ["imageUrl"] = list == "finance" ? Base + "finance/chart.png?id=OMXHPI" : null,
                ["items"] = new JsonArray(items.Select(s => (JsonNode)new JsonObject
                {
                    ["id"] = (string)s["id"],
                    ["stockId"] = (string)s["kind"] == "stock" ? (string)s["id"] : (string)s["stockId"],
                    ["title"] = (string)s["name"],
                    ["mainValue"] = Change(s),
                    ["currentValue"] = Price(s),
                    ["subtitle"] = s["turnoverMillions"] == null ? Price(s) : "Vaihto " + Millions(s),
                    ["time"] = time + (string)s["time"]
                }).ToArray())
            });
        }

        private IResult StartSession(HttpContext context, string username, string successUrl)
        {
            string session = Guid.NewGuid().ToString("N");
            _sessions[session] = username;
            context.Response.Cookies.Append(SessionCookie, session, new CookieOptions { Path = "/" });
            // The success address may be on another host: the hop through its /session hands the cookie there too.
            return Results.Redirect(successUrl + "session?id=" + session);
        }

        private string SessionUser(HttpContext context)
        {
            string session = context.Request.Cookies[SessionCookie];
            string user;
            return session != null && _sessions.TryGetValue(session, out user) ? user : null;
        }

        private bool MayRead(JsonObject article, HttpContext context)
        {
            return article["paid"] == null || !(bool)article["paid"] || IsSubscriber(context);
        }

        private bool IsSubscriber(HttpContext context)
        {
            string session = context.Request.Cookies[SessionCookie];
            return session != null && _subscribers.ContainsKey(session);
        }

        private string[] OwnList(string username)
        {
            JsonObject user = Entries(_users).FirstOrDefault(u => (string)u["username"] == username);
            return user == null ? new string[0] : user["ownList"].AsArray().Select(s => (string)s).ToArray();
        }

        private static IResult LoginPage(string error)
        {
            return Html("<h1>Kirjaudu</h1>" + (error == null ? "" : "<p class=\"error\">" + error + "</p>")
                + "<form action=\"/5/i/mobiili/kl_mobiili/login/submit\" method=\"get\"><input name=\"username\"/>"
                + "<input name=\"password\" type=\"password\"/><input type=\"submit\" value=\"Kirjaudu\"/></form>"
                + "<p><a id=\"demo\" href=\"/5/i/mobiili/kl_mobiili/login/submit?username=demo&amp;password=demo\">"
                + "Kirjaudu demotunnuksella</a></p>");
        }

        private IResult RegisterPage(string error)
        {
            string suggestion = "uusi" + (_registered.Count + 1);
            return Html("<h1>Rekisteröidy</h1>" + (error == null ? "" : "<p class=\"error\">" + error + "</p>")
                + "<form action=\"/registration/mobile/submit\" method=\"get\"><input name=\"username\"/>"
                + "<input name=\"password\" type=\"password\"/><input type=\"submit\" value=\"Rekisteröidy\"/></form>"
                + "<p><a id=\"register\" href=\"/registration/mobile/submit?username=" + suggestion + "&amp;password=salasana\">"
                + "Rekisteröidy tunnuksella " + suggestion + "</a></p>");
        }

        private JsonObject Article(string id)
        {
            return Articles.Select(a => a.AsObject()).FirstOrDefault(a => a["id"].ToString() == id);
        }

        private static IEnumerable<JsonObject> Categories(JsonObject article)
        {
            return article["categories"] == null ? Enumerable.Empty<JsonObject>() : article["categories"].AsArray().Select(c => c.AsObject());
        }

        /// <summary>Articles as the engine reads them: string ids, the list image as an image object, no section list, and a paid
        /// article's story only for a subscriber.</summary>
        private JsonArray ArticleList(IEnumerable<JsonObject> articles, HttpContext context)
        {
            return new JsonArray(articles.Select(a => (JsonNode)ArticleOut(a, context)).ToArray());
        }

        private JsonObject ArticleOut(JsonObject article, HttpContext context)
        {
            JsonObject result = article.DeepClone().AsObject();
            result.Remove("sections");
            if (!MayRead(article, context))
            {
                result.Remove("story");
            }
            result["id"] = article["id"].ToString();
            result["listImage"] = new JsonObject { ["url"] = (string)article["listImage"] ?? "" };
            return result;
        }

        private static IEnumerable<JsonObject> Entries(JsonArray array)
        {
            return array.Select(e => e.AsObject());
        }

        private static string Change(JsonObject entry)
        {
            // A stock with no trades yet has no change.
            return entry["change"] == null ? null : ((double)entry["change"]).ToString("+0.00;-0.00;0.00", CultureInfo.InvariantCulture) + "%";
        }

        private static string Millions(JsonObject entry)
        {
            return ((double)entry["turnoverMillions"]).ToString("0.0", CultureInfo.InvariantCulture);
        }

        private static string Price(JsonObject entry)
        {
            return ((double)entry["price"]).ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static DateTime? ParseId(string id)
        {
            DateTime date;
            return DateTime.TryParseExact(id, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : (DateTime?)null;
        }

        private static bool IsOlder(string version, string minimum)
        {
            Version given, least;
            return !string.IsNullOrEmpty(version) && Version.TryParse(version.Contains('.') ? version : version + ".0", out given)
                && Version.TryParse(minimum.Contains('.') ? minimum : minimum + ".0", out least) && given < least;
        }

        private static string Enc(JsonNode text)
        {
            return WebUtility.HtmlEncode((string)text);
        }

        private static IResult Json(JsonNode node)
        {
            return Results.Content(node.ToJsonString(), "application/json; charset=utf-8");
        }

        private static IResult Html(string body, int status = 200)
        {
            string page = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"/></head><body>" + body + "</body></html>";
            return Results.Content(page, "text/html; charset=utf-8", null, status);
        }

        private static IResult Text(string text, int status)
        {
            return Results.Content(text, "text/plain", null, status);
        }
    }
}
