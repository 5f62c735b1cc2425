// Stand-in of the streaming directory JSON API that TunInBrowser browses: /auth gives a token, every other request is
// signed "Basic token:password"; listings, pages, search, play redirects, favourites, playlists and login from catalogue.json.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RadioDirectory
{
    public static class AirableDirectory
    {
        const int PageSize = 25;
        const int PasswordWindow = 300;

        static string B;
        static JObject catalogue;
        // "service/kind/id" -> catalogue node; kinds are the entry kinds TunInBrowser dispatches on
        static readonly Dictionary<string, JObject> items = new Dictionary<string, JObject>();
        static readonly HashSet<string> tokens = new HashSet<string>();
        static readonly Dictionary<string, string> loggedIn = new Dictionary<string, string>();
        static readonly List<string> favourites = new List<string>();
        static int playlistCounter;
        // the URL of the request being answered, without its page
        static string self;

        public static void Start(string address, int port, string cataloguePath)
        {
            B = "http://" + address + ":" + port;
            catalogue = JObject.Parse(File.ReadAllText(cataloguePath));
            foreach (JObject r in catalogue["radios"])
                items["airable/radio/" + r["id"]] = r;
            foreach (JObject f in catalogue["feeds"])
            {
                items["airable/feed/" + f["id"]] = f;
                foreach (JObject e in f["episodes"])
                    items["airable/feed.episode/" + e["id"]] = e;
            }
            foreach (JObject s in catalogue["services"])
                foreach (JObject a in s["artists"] ?? new JArray())
                {
                    items[s["id"] + "/artist/" + a["id"]] = a;
                    foreach (JObject al in a["albums"])
                    {
                        items[s["id"] + "/album/" + al["id"]] = al;
                        foreach (JObject t in al["tracks"])
                            items[s["id"] + "/track/" + t["id"]] = t;
                    }
                }

            HttpLoop.Start(B + "/", Answer, message => Console.WriteLine("airable: " + message));
        }

        static void Answer(HttpListenerContext ctx)
        {
            JObject reply;
            NameValueCollection q = ctx.Request.QueryString;
            string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            Console.WriteLine("airable: " + ctx.Request.Url.PathAndQuery);
            lock (items)
            {
                try
                {
                    if (path.StartsWith("/stream/"))
                    {
                        Audio(ctx, path.Split('/'));
                        return;
                    }
                    self = B + path + string.Concat(q.AllKeys.Where(k => k != "page").Select((k, i) => (i == 0 ? "?" : "&") + k + "=" + Uri.EscapeDataString(q[k])));
                    if (path == "/auth")
                        reply = Token(q["device"]);
                    else if (!Signed(ctx.Request.Headers["Authorization"]))
                        reply = Error("signature", "Invalid signature");
                    else
                        reply = Route(path.Split('/').Skip(1).ToArray(), q, int.TryParse(q["page"], out int page) ? page : 1);
                }
                catch (Exception e)
                {
                    Console.WriteLine("airable: " + e);
                    reply = Error("failure", "Internal error");
                }
            }
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.Close(Encoding.UTF8.GetBytes(reply.ToString(Formatting.None)), false);
        }

        // The stream a redirect points at, as the device asks for its size (HEAD): a station is live (no length),
        // an episode or track is its duration at the stream's bit rate. /stream/service/kind/id/n.codec
        static void Audio(HttpListenerContext ctx, string[] seg)
        {
            string r = seg[2] + "/" + seg[3] + "/" + seg[4];
            string[] file = seg[5].Split('.');
            ctx.Response.ContentType = "audio/" + file[1];
            if (items[r]["duration"] == null)
                ctx.Response.SendChunked = true;
            else
                ctx.Response.ContentLength64 = (long)items[r]["duration"] * (long)Spec(r)[int.Parse(file[0])][1] * 125;
            // No audio is written: the response closes after the content type and the length or
            // chunked framing are set, so a client that reads on gets no sound, unlike a real
            // stream.
            ctx.Response.Close();
        }

        static JObject Token(string device)
        {
            string token = Guid.NewGuid().ToString("N");
            tokens.Add(token);
            JObject t = Reply("airable", "accesstoken", device ?? "device", null, null);
            t["token"] = token;
            t["time"] = Now();
            return t;
        }

        static long Now()
        {
            return (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
        }

        // The device signs "token:time" with the time it was asked for; the time is not sent, so each time
        // within the window around now is tried.
        static bool Signed(string header)
        {
            if (header == null || !header.StartsWith("Basic "))
                return false;
            string[] tp = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
            if (tp.Length < 2 || !tokens.Contains(tp[0]))
                return false;
            long now = Now();
            for (long t = now - PasswordWindow; t <= now + PasswordWindow; t++)
                if (AirablePassword.Compute(tp[0], t) == tp[1])
                    return true;
            return false;
        }

        static JObject Route(string[] seg, NameValueCollection q, int page)
        {
            string svc = seg[0];
            string what = seg.Length > 1 ? seg[1] : "";
            string id = seg.Length > 2 ? seg[2] : null;
            if (svc == "root")
                return Root();
            if (svc != "airable")
            {
                JObject service = Service(svc);
                if (what == "login")
                    return Login(service, q["username"], q["password"]);
                if (!loggedIn.ContainsKey(svc))
                    return Form(svc, "login", "Please log in to " + service["title"]);
            }
            switch (what)
            {
                case "":
                    return Listing(svc, "root", (string)Service(svc)["title"], new List<JObject>
                    {
                        Reply(svc, "directory", "artists", "Artists", B + "/" + svc + "/artists"),
                        Reply(svc, "directory", "playlists", "Playlists", B + "/" + svc + "/playlists"),
                        Reply(svc, "directory", "favorites", "Favourites", B + "/" + svc + "/favorites"),
                        Reply(svc, "directory", "search", "Search", B + "/" + svc + "/search"),
                        Reply(svc, "directory", "logout", "Log out", B + "/" + svc + "/logout"),
                    }, page);
                case "radios":
                    if (id == null)
                    {
                        List<JObject> genres = catalogue["genres"].Select(g => Reply("airable", "genre", (string)g["id"], (string)g["title"], B + "/airable/genres/" + g["id"])).ToList();
                        genres.Add(Reply("airable", "directory", "radios.all", "All stations", B + "/airable/radios/all"));
                        genres.Add(Reply("airable", "directory", "search", "Search", B + "/airable/search"));
                        return Listing(svc, "radios", "Radio", genres, page);
                    }
                    if (id == "all")
                        return Listing(svc, "radios.all", "All stations", Find("airable/radio/", o => true), page);
                    JObject radio = Entry("airable/radio/" + id);
                    radio["streams"] = Streams("airable/radio/" + id);
                    return radio;
                case "genres":
                    return Listing(svc, id, (string)catalogue["genres"].First(g => (string)g["id"] == id)["title"], Find("airable/radio/", o => (string)o["genre"] == id), page);
                case "feeds":
                    if (id == null)
                    {
                        List<JObject> feeds = Find("airable/feed/", o => true);
                        feeds.Add(Reply("airable", "directory", "search", "Search", B + "/airable/search"));
                        return Listing(svc, "feeds", "Podcasts", feeds, page);
                    }
                    JObject feed = Entry("airable/feed/" + id);
                    feed["content"] = Content(items["airable/feed/" + id]["episodes"].Select(e => Reply("airable", "feed.episode", (string)e["id"], (string)e["title"], Url("airable/feed.episode/" + e["id"]))).ToList(), page);
                    return feed;
                case "episodes":
                    return Listing(svc, id, (string)items["airable/feed.episode/" + id]["title"], new List<JObject> { Entry("airable/feed.episode/" + id) }, page);
                case "artists":
                    if (id == null)
                        return Listing(svc, "artists", "Artists", Find(svc + "/artist/", o => true), page);
                    JObject artist = Entry(svc + "/artist/" + id);
                    artist["content"] = Content(items[svc + "/artist/" + id]["albums"].Select(al => Link(svc, "album", al)).ToList(), page);
                    return artist;
                case "albums":
                    JObject album = Entry(svc + "/album/" + id);
                    album["content"] = Content(items[svc + "/album/" + id]["tracks"].Select(t => Entry(svc + "/track/" + t["id"])).ToList(), page);
                    return album;
                case "tracks":
                    return Entry(svc + "/track/" + id);
                case "play":
                    return Redirect(svc + "/" + id + "/" + seg[3], int.Parse(q["stream"] ?? "0"));
                case "event":
                    Console.WriteLine("airable: " + id + " of " + q["r"]);
                    return Reply(svc, "event", id, (string)items[q["r"]]["title"], null);
                case "search":
                    if (string.IsNullOrEmpty(q["q"]))
                        return Form(svc, "search", "Search for a title");
                    return Listing(svc, "search", "Search: " + q["q"], Find(svc + "/", o => ((string)o["title"]).ToLowerInvariant().Contains(q["q"].ToLowerInvariant())), page);
                case "favorites":
                    if (id == null)
                        return Listing(svc, "favorites", "Favourites", favourites.Where(r => r.StartsWith(svc + "/")).Select(r => Entry(r)).ToList(), page);
                    string title = (string)items[q["r"]]["title"];
                    favourites.Remove(q["r"]);
                    if (id == "insert")
                        favourites.Add(q["r"]);
                    return Message(svc, "favorite." + id, (id == "insert" ? "Added to favourites: " : "Removed from favourites: ") + title, q["back"]);
                case "playlists":
                    return Playlists(svc, id, seg.Length > 3 ? seg[3] : null, q, page);
                case "logout":
                    loggedIn.Remove(svc);
                    return Message(svc, "logout", "Logged out of " + Service(svc)["title"], B + "/root");
            }
            return Error("notfound", "Not found");
        }

        static JObject Root()
        {
            List<JObject> entries = new List<JObject>
            {
                Reply("airable", "service", "airable.radios", "Radio", B + "/airable/radios"),
                Reply("airable", "service", "airable.feeds", "Podcasts", B + "/airable/feeds"),
            };
            foreach (JObject s in catalogue["services"])
                entries.Add(Reply((string)s["id"], "service", (string)s["id"], (string)s["title"], B + "/" + s["id"]));
            entries.Add(Reply("airable", "directory", "favorites", "Favourites", B + "/airable/favorites"));
            entries.Add(Reply("airable", "directory", "search", "Search", B + "/airable/search"));
            return Listing("airable", "root", "Streaming", entries, 1);
        }

        static JObject Login(JObject service, string user, string password)
        {
            string svc = (string)service["id"];
            if (service["user"] == null || user != (string)service["user"] || password != (string)service["password"])
                return Form(svc, "login", "Login failed for " + user);
            loggedIn[svc] = user;
            Console.WriteLine("airable: " + user + " logged in to " + svc);
            self = B + "/" + svc;
            return Route(new[] { svc }, new NameValueCollection(), 1);
        }

        static JObject Playlists(string svc, string id, string action, NameValueCollection q, int page)
        {
            JArray lists = (JArray)Service(svc)["playlists"];
            JObject list = lists.Cast<JObject>().FirstOrDefault(p => (string)p["id"] == (id == "insert" ? q["playlist"] : id));
            string track = q["r"] != null ? (string)items[q["r"]]["title"] : null;
            if (id == null)
                return Listing(svc, "playlists", "Playlists", lists.Select(p => PlaylistEntry(svc, (JObject)p)).ToList(), page);
            if (id == "cancel")
                return Message(svc, "playlist.cancel", "No playlist changed", null);
            if (id == "insert" && q["playlist"] == null)
            {
                JObject options = new JObject();
                foreach (JObject p in lists)
                    options[(string)p["id"]] = p["title"];
                options["new"] = "New playlist";
                JObject form = Form(svc, "playlist.choose", "Add " + track + " to a playlist");
                form["url"] = B + "/" + svc + "/playlists/insert";
                form["fields"] = new JArray(Field(svc, "playlist", "select", "Playlist", null, options), Field(svc, "r", "hidden", null, q["r"], null));
                form["buttons"] = new JArray(Reply(svc, "button", "cancel", "Cancel", B + "/" + svc + "/playlists/cancel"));
                return form;
            }
            if (id == "insert" && q["playlist"] == "new")
            {
                JObject form = Form(svc, "playlist.new", "Name the new playlist for " + track);
                form["url"] = B + "/" + svc + "/playlists/new";
                form["fields"] = new JArray(Field(svc, "r", "hidden", null, q["r"], null), Field(svc, "name", "text", "Name", null, null));
                return form;
            }
            if (id == "new")
            {
                list = new JObject { ["id"] = "u" + ++playlistCounter, ["title"] = q["name"], ["tracks"] = new JArray() };
                lists.Add(list);
            }
            if (id == "insert" || id == "new")
            {
                JArray tracks = (JArray)list["tracks"];
                if (!tracks.Any(t => (string)t == q["r"].Split('/')[2]))
                    tracks.Add(q["r"].Split('/')[2]);
                return Message(svc, "playlist.insert", "Added " + track + " to " + list["title"], null);
            }
            if (action == "remove")
            {
                list["tracks"].FirstOrDefault(t => (string)t == q["r"].Split('/')[2])?.Remove();
                return Message(svc, "playlist.remove", "Removed " + track + " from " + list["title"], null);
            }
            JObject playlist = PlaylistEntry(svc, list);
            playlist["content"] = Content(list["tracks"].Select(t => Entry(svc + "/track/" + t, (string)list["id"])).ToList(), page);
            return playlist;
        }

        static JObject PlaylistEntry(string svc, JObject list)
        {
            JObject p = Reply(svc, "playlist", (string)list["id"], (string)list["title"], B + "/" + svc + "/playlists/" + list["id"]);
            p["tracks"] = list["tracks"].Count();
            p["description"] = list["tracks"].Count() + " tracks";
            return p;
        }

        static JObject Redirect(string r, int stream)
        {
            string[] p = r.Split('/');
            JObject redirect = Reply(p[0], "redirect", p[2], null, B + "/stream/" + r + "/" + stream + "." + ((string)Spec(r)[stream][0]).ToLowerInvariant());
            redirect["content"] = Entry(r);
            redirect["events"] = new JObject { ["start"] = B + "/" + p[0] + "/event/start?r=" + r, ["stop"] = B + "/" + p[0] + "/event/stop?r=" + r };
            return redirect;
        }

        // An item as the entry of a listing, with its actions; a track listed in a playlist can be removed from it.
        static JObject Entry(string r, string playlist = null)
        {
            string[] p = r.Split('/');
            JObject o = items[r];
            JObject e = Reply(p[0], p[1], p[2], (string)o["title"], Url(r));
            string fav = favourites.Contains(r) ? "remove" : "insert";
            JArray actions = new JArray(Reply(p[0], "action", "favorite." + fav, fav == "insert" ? "Add to favourites" : "Remove from favourites",
                B + "/" + p[0] + "/favorites/" + fav + "?r=" + r + "&back=" + Uri.EscapeDataString(self)));
            switch (p[1])
            {
                case "radio":
                    e["slogan"] = o["slogan"];
                    e["description"] = o["description"];
                    break;
                case "feed":
                case "feed.episode":
                    e["description"] = o["description"];
                    if (p[1] == "feed")
                        break;
                    e["duration"] = o["duration"];
                    e["streams"] = Streams(r);
                    break;
                case "album":
                    e["artist"] = Link(p[0], "artist", Up(o));
                    e["release"] = o["release"];
                    break;
                case "track":
                    e["duration"] = o["duration"];
                    e["album"] = Link(p[0], "album", Up(o));
                    e["artist"] = Link(p[0], "artist", Up(Up(o)));
                    e["streams"] = Streams(r);
                    actions.Add(Reply(p[0], "action", "playlist.insert", "Add to playlist", B + "/" + p[0] + "/playlists/insert?r=" + r));
                    if (playlist != null)
                        actions.Add(Reply(p[0], "action", "playlist.remove", "Remove from playlist", B + "/" + p[0] + "/playlists/" + playlist + "/remove?r=" + r));
                    break;
            }
            e["actions"] = actions;
            return e;
        }

        static JArray Streams(string r)
        {
            string[] p = r.Split('/');
            JArray spec = Spec(r);
            JArray streams = new JArray();
            for (int n = 0; n < spec.Count; n++)
            {
                JObject s = Reply(p[0], "stream", p[2] + "." + n, spec[n][0] + " " + spec[n][1] + " kbit/s", B + "/" + p[0] + "/play/" + p[1] + "/" + p[2] + "?stream=" + n);
                s["codec"] = new JObject { ["name"] = spec[n][0], ["bitrate"] = spec[n][1] };
                streams.Add(s);
            }
            return streams;
        }

        // [codec, kbit/s] pairs: a station's own, an episode's feed's, a track's service's
        static JArray Spec(string r)
        {
            string[] p = r.Split('/');
            JObject o = items[r];
            return (JArray)(p[1] == "radio" ? o : p[1] == "feed.episode" ? Up(o) : Service(p[0]))["streams"];
        }

        static JObject Content(List<JObject> entries, int page)
        {
            JObject content = new JObject();
            if (entries.Count > PageSize)
            {
                int pages = (entries.Count + PageSize - 1) / PageSize;
                page = Math.Max(1, Math.Min(page, pages));
                string pageUrl = self + (self.Contains("?") ? "&" : "?") + "page=";
                content["collection"] = new JObject { ["size"] = entries.Count, ["limit"] = PageSize, ["offset"] = (page - 1) * PageSize };
                JObject pagination = new JObject { ["pages"] = new JObject { ["url"] = pageUrl + "{page}", ["replace"] = "{page}", ["current"] = page, ["values"] = new JArray(Enumerable.Range(1, pages)) } };
                if (page < pages)
                    pagination["next"] = pageUrl + (page + 1);
                content["pagination"] = pagination;
                entries = entries.Skip((page - 1) * PageSize).Take(PageSize).ToList();
            }
            content["entries"] = new JArray(entries);
            return content;
        }

        static JObject Listing(string svc, string id, string title, List<JObject> entries, int page)
        {
            JObject listing = Reply(svc, "listing", id, title, self);
            listing["content"] = Content(entries, page);
            return listing;
        }

        static List<JObject> Find(string prefix, Func<JObject, bool> match)
        {
            return items.Where(i => i.Key.StartsWith(prefix) && match(i.Value)).Select(i => Entry(i.Key)).ToList();
        }

        static JObject Message(string svc, string id, string text, string finish)
        {
            JObject m = Reply(svc, "message", id, text, null);
            m["description"] = text;
            if (finish != null)
                m["buttons"] = new JArray(Reply(svc, "button", "finish", "OK", finish));
            return m;
        }

        static JObject Form(string svc, string id, string description)
        {
            JObject form = Reply(svc, "form", id, description, null);
            form["description"] = description;
            return form;
        }

        static JObject Field(string svc, string id, string type, string title, string value, JObject options)
        {
            JObject f = Reply(svc, "field", id, title, null);
            f["type"] = type;
            f["value"] = value;
            f["options"] = options;
            return f;
        }

        static JObject Error(string id, string message)
        {
            JObject e = Reply("airable", "error", id, null, null);
            e["message"] = message;
            return e;
        }

        static JObject Reply(string svc, string kind, string id, string title, string url)
        {
            return new JObject { ["id"] = new JArray(svc, kind, id), ["title"] = title, ["url"] = url };
        }

        static JObject Link(string svc, string kind, JToken node)
        {
            return Reply(svc, kind, (string)node["id"], (string)node["title"], Url(svc + "/" + kind + "/" + node["id"]));
        }

        static string Url(string r)
        {
            string[] p = r.Split('/');
            return B + "/" + p[0] + "/" + (p[1] == "feed.episode" ? "episodes" : p[1] + "s") + "/" + p[2];
        }

        // track -> album -> artist (node, its array, the array's property, the owner)
        static JObject Up(JObject o)
        {
            return (JObject)o.Parent.Parent.Parent;
        }

        static JObject Service(string svc)
        {
            return catalogue["services"].Cast<JObject>().First(s => (string)s["id"] == svc);
        }
    }
}
