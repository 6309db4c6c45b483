// Stands in for the rankings service that the game's Scores talks to. It listens on
// 127.0.0.1 at the port it is given and keeps players and scores in memory only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Calritia.Stubs
{
    public sealed class ScoresServer : IDisposable
    {
        /// <summary>The rules revision the service ranks under.</summary>
        const int Rules = 2;
        static readonly string[] Rude = { "ahmoq", "tentak", "idiot", "stupid" };
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions {
            IncludeFields = true,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        class Player { public string id, secret, name; }
        class NameBody { public string name; }
#pragma warning disable CS0649 // filled in by the JSON reader
        class Entry { public string city, mode, day; public int rules, score, weeks; }
#pragma warning restore CS0649
        class Best { public Player player; public int score, weeks; public long at; }

        HttpListener listener;
        readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
        // city|mode|day|rules -> each player's best, ranked
        readonly Dictionary<string, List<Best>> boards = new Dictionary<string, List<Best>>();
        long count;

        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            using (Start(port))
            {
                Console.WriteLine("rankings stand-in listening on http://127.0.0.1:" + port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public static ScoresServer Start(int port) => new ScoresServer().Listen(port);

        /// <summary>Listens (again, after Dispose) on the port, keeping what it holds.</summary>
        public ScoresServer Listen(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            _ = Serve(listener);
            return this;
        }

        public void Dispose() => listener.Close();

        async Task Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) when (!listener.IsListening) { return; }
                _ = Handle(context);
            }
        }

        async Task Handle(HttpListenerContext context)
        {
            string body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            (int code, object answer) result;
            lock (players) result = Answer(context.Request, body);
            byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(result.answer, result.answer.GetType(), Json);
            context.Response.StatusCode = result.code;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }

        static object Problem(string error, string reason = null) => new { error, reason };

        static T Read<T>(string body) where T : class
        {
            try { return JsonSerializer.Deserialize<T>(body, Json); }
            catch (JsonException) { return null; }
        }

        (int, object) Answer(HttpListenerRequest request, string body)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string route = request.HttpMethod + " " + path;
            if (route == "POST /v1/players")
            {
                var player = new Player {
                    id = Guid.NewGuid().ToString("N"), secret = Guid.NewGuid().ToString("N"),
                    name = "Player-" + (players.Count + 1)
                };
                players[player.id] = player;
                return (201, player);
            }
            if (request.HttpMethod == "GET" && path.StartsWith("/v1/boards/"))
                return (200, Board(Uri.UnescapeDataString(path.Substring("/v1/boards/".Length)), request.QueryString));
            if (route != "PATCH /v1/players/me" && route != "POST /v1/scores") return (404, Problem("not found"));

            // signed calls: "Bearer <id>.<secret>"
            string auth = request.Headers["Authorization"] ?? "";
            string[] sign = (auth.StartsWith("Bearer ") ? auth.Substring(7) : "").Split('.');
            if (sign.Length != 2 || !players.TryGetValue(sign[0], out Player me) || me.secret != sign[1])
                return (401, Problem("who are you"));

            if (route == "PATCH /v1/players/me")
            {
                string name = Read<NameBody>(body)?.name?.Trim();
                if (name == null) return (400, Problem("unreadable"));
                string reason = name.Length < 3 ? "short"
                    : name.Length > 20 ? "long"
                    : !name.All(c => char.IsLetterOrDigit(c) || c == ' ' || c == '-') ? "chars"
                    : Rude.Any(word => name.ToLowerInvariant().Contains(word)) ? "rude" : null;
                if (reason != null) return (422, Problem("name refused", reason));
                me.name = name;
                return (200, new NameBody { name = name });
            }

            var entry = Read<Entry>(body);
            if (entry == null || string.IsNullOrEmpty(entry.city) || entry.mode == null) return (400, Problem("unreadable"));
            if (entry.rules != Rules) return (422, Problem("score refused", "rules"));
            if (entry.mode != "classic" && entry.mode != "daily") return (422, Problem("score refused", "mode"));
            List<Best> list = Bests(entry.city, entry.mode, entry.day ?? "", Rules);
            Best best = list.Find(b => b.player == me);
            bool improved = best == null || entry.score > best.score;
            if (best == null) list.Add(best = new Best { player = me });
            if (improved)
            {
                best.score = entry.score;
                best.weeks = entry.weeks;
                best.at = ++count;
                // higher first; of two equal, the one set earlier
                list.Sort((a, b) => a.score != b.score ? b.score.CompareTo(a.score) : a.at.CompareTo(b.at));
            }
            return (200, new { best = best.score, rank = list.IndexOf(best) + 1, total = list.Count, improved });
        }

        List<Best> Bests(string city, string mode, string day, int rules)
        {
            string key = city + "|" + mode + "|" + day + "|" + rules;
            if (!boards.TryGetValue(key, out List<Best> list)) boards[key] = list = new List<Best>();
            return list;
        }

        object Board(string city, System.Collections.Specialized.NameValueCollection query)
        {
            int.TryParse(query["rules"], out int rules);
            int limit = int.TryParse(query["limit"], out int l) && l > 0 ? l : 10;
            List<Best> list = Bests(city, query["mode"] ?? "", query["day"] ?? "", rules);
            object Row(Best b) => new { rank = list.IndexOf(b) + 1, b.score, b.weeks, b.player.name };
            Best mine = list.Find(b => b.player.id == query["player"]);
            return new { total = list.Count, me = mine == null ? null : Row(mine), top = list.Take(limit).Select(Row).ToArray() };
        }
    }
}
