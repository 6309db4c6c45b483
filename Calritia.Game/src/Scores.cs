using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Calritia.Game
{
    /// <summary>
    /// Where a city's players stand, and a way to get there from the game.
    ///
    /// Finished rounds are queued and sent to the server that publishes
    /// the rankings. The queue is kept between runs, so a score measured
    /// while the connection is down is sent again later rather than lost.
    /// </summary>
    public sealed class Scores
    {
        /// <summary>The rules revision rounds are measured under.</summary>
        public const int Rules = 2;
        private const string ClientVersion = "1.0.0";
        public const string Home = "https://scores.example";
        private const float BoardLife = 45f; // seconds before a board is asked again

        [Serializable] private class Player { public string id, secret, name; }
        [Serializable] private class NameBody { public string name; }
        [Serializable] private class Problem { public string error, reason; }
        [Serializable] private class Entry
        {
            public string city, mode, day, client;
            public int rules, score, weeks, seconds, stops, lines, seed;
        }
        [Serializable] private class Queue { public List<Entry> items = new List<Entry>(); }

        private readonly MonoBehaviour host;
        private readonly string home;
        private readonly Dictionary<string, Board> boards = new Dictionary<string, Board>();
        private readonly Dictionary<string, float> boardAt = new Dictionary<string, float>();
        private readonly HashSet<string> reading = new HashSet<string>();
        private readonly HashSet<string> failed = new HashSet<string>();
        private Queue queue = new Queue();
        private bool joining, sending;

        public Scores(MonoBehaviour host, string home)
        {
            this.host = host;
            this.home = home == null ? null : home.TrimEnd('/');
            if (!On) return;
            string stored = Prefs.Word("calritia.scores.queue");
            if (stored.Length > 0)
            {
                // A queue that was stored corrupted or empty is dropped instead of stopping
                // start-up.
                try { queue = JsonUtility.FromJson<Queue>(stored) ?? new Queue(); }
                catch (ArgumentException) { queue = new Queue(); }
            }
            Join();
            Flush();
        }

        public bool On => home != null;
        public string Name => Prefs.Word("calritia.player.name");
        public string Id => Prefs.Word("calritia.player.id");
        private string Secret => Prefs.Word("calritia.player.secret");
        public bool Joined => Id.Length > 0;

        /// <summary>Changes whenever the rankings or the player change — what
        /// the screen watches in order to build itself again.</summary>
        public int Version { get; private set; }

        /// <summary>The rankings for one round as the server describes them,
        /// or null until they arrive.</summary>
        public Board Get(string city, Mode mode)
        {
            if (!On || mode == Mode.Calm) return null;
            string key = Key(city, mode);
            boards.TryGetValue(key, out Board board);
            // One fetch at a time per board, and none while the last one is fresh, so a screen that
            // asks on every sweep does not reach the server on every sweep.
            if ((!boardAt.TryGetValue(key, out float at) || Time.unscaledTime - at > BoardLife) && reading.Add(key))
                host.StartCoroutine(Read(city, mode, key));
            return board;
        }

        private IEnumerator Read(string city, Mode mode, string key)
        {
            string url = home + "/v1/boards/" + city + "?mode=" + ModeName(mode) + "&rules=" + Rules
                       + "&day=" + Day(mode) + "&limit=10" + (Joined ? "&player=" + Id : "");
            using (var request = UnityWebRequest.Get(url))
            {
                request.timeout = 8;
                yield return request.SendWebRequest();
                // The key is freed and stamped before the result is checked, so a failure also
                // waits out BoardLife before the next try.
                reading.Remove(key);
                boardAt[key] = Time.unscaledTime;
                // undecodable is "nothing came back", not a crash
                var answer = request.result == UnityWebRequest.Result.Success
                    ? Parse<Board>(request.downloadHandler.text) : null;
                // Version only changes on the first failure in a row, so repeated failures do not
                // keep rebuilding the screen.
                if (answer == null) { if (failed.Add(key)) Version++;
                    yield break; }

                failed.Remove(key);
                if (answer.top == null) answer.top = new BoardRow[0];
                boards[key] = answer;
                Version++;
            }
        }

        /// <summary>True while a round's rankings could not be had and none
        /// are held.</summary>
        public bool Unreachable(string city, Mode mode)
        {
            string key = Key(city, mode);
            return failed.Contains(key) && !boards.ContainsKey(key);
        }

        private static T Parse<T>(string json) where T : class
        {
            try { return JsonUtility.FromJson<T>(json); }
            catch (ArgumentException) { return null; }
        }

        public static string ModeName(Mode mode) => mode == Mode.Daily ? "daily" : "classic";
        public static string Day(Mode mode) => mode == Mode.Daily ? Prefs.DailySeed().ToString() : "";
        /// <summary>
        /// Scores.Key matches the format of the city|mode|day key Flush builds from an Entry, so a
        /// sent score makes its own board be fetched again.
        /// </summary>
        private static string Key(string city, Mode mode) => city + "|" + ModeName(mode) + "|" + Day(mode);

        /// <summary>Identity is made here, once, and kept afterwards: a
        /// scoreboard is a list of names, and this is what a name means.</summary>
        private void Join()
        {
            // joining stops a second registration from being sent while one is in flight; if it
            // fails, the next Rename or Flush tries again.
            if (!On || Joined || joining) return;
            joining = true;
            host.StartCoroutine(Send("POST", "/v1/players", "{}", false, (code, text) =>
            {
                joining = false;
                var player = code == 201 ? Parse<Player>(text) : null;
                // An identity is saved only when it has both an id and a secret, since signed
                // requests need both.
                if (player == null || string.IsNullOrEmpty(player.id) || string.IsNullOrEmpty(player.secret)) return;
                Prefs.Word("calritia.player.id", player.id);
                Prefs.Word("calritia.player.secret", player.secret);
                Prefs.Word("calritia.player.name", player.name ?? "");
                Version++;
                Flush();
            }));
        }

        public void Rename(string name, Action<string> answer)
        {
            // Without an identity, a rename starts joining and is answered with "offline" right
            // away.
            if (!On || !Joined) { Join(); answer("offline"); return; }
            string body = JsonUtility.ToJson(new NameBody { name = name });
            host.StartCoroutine(Send("PATCH", "/v1/players/me", body, true, (code, text) =>
            {
                if (code == 200)
                {
                    var renamed = Parse<NameBody>(text);
                    Prefs.Word("calritia.player.name", renamed != null && !string.IsNullOrEmpty(renamed.name) ? renamed.name : name);
                    boardAt.Clear(); // the boards carry the old name
                    Version++;
                    answer(null);
                    return;
                }
                // the server's reason is passed on as it is, for the name
                // screen to put into words
                var refusal = code == 422 ? Parse<Problem>(text) : null;
                answer(refusal != null && !string.IsNullOrEmpty(refusal.reason) ? refusal.reason : "offline");
            }));
        }

        /// <summary>Where the last score sent stood, or null until the server
        /// answers.</summary>
        public Placing Last { get; private set; }

        /// <summary>Queues a finished round to be sent, keeping the forty
        /// most recent.</summary>
        public void Report(string city, Mode mode, int score, int weeks, float seconds, int stops, int lines, int seed)
        {
            Last = null;
            // Last is cleared even for a round that is not queued, so a result from an earlier
            // round never shows for this one.
            if (!On || mode == Mode.Calm || score <= 0) return;
            queue.items.Add(new Entry
            {
                city = city,
                mode = ModeName(mode),
                day = Day(mode),
                rules = Rules,
                score = score,
                weeks = weeks,
                seconds = Mathf.Max(10, Mathf.RoundToInt(seconds)),
                stops = stops,
                lines = lines,
                seed = seed,
                client = ClientVersion
            });
            while (queue.items.Count > 40) queue.items.RemoveAt(0);
            Keep();
            Flush();
        }

        private void Keep()
        {
            Prefs.Word("calritia.scores.queue", JsonUtility.ToJson(queue));
        }

        /// <summary>Sends the queue one entry at a time. An entry the server
        /// answered — accepted or refused — leaves the queue; one that got no
        /// answer stays for later.</summary>
        private void Flush()
        {
            if (!On || sending || queue.items.Count == 0) return;
            if (!Joined) { Join(); return; }
            sending = true;
            Entry entry = queue.items[0];
            host.StartCoroutine(Send("POST", "/v1/scores", JsonUtility.ToJson(entry), true, (code, text) =>
            {
                sending = false;
                // A connection error (0), a 5xx or an auth failure leaves the entry at the front
                // to be retried on the next start, Report or join; 400, 413 and 422 count as final
                // answers and drop it.
                if (code != 200 && code != 422 && code != 400 && code != 413) return;
                queue.items.Remove(entry);
                Keep();
                if (code == 200)
                {
                    Last = Parse<Placing>(text);
                    // Clearing the board's timestamp makes the next Get fetch it again right away.
                    boardAt.Remove(entry.city + "|" + entry.mode + "|" + entry.day);
                    Version++;
                }
                // Calling Flush again empties the queue one request at a time, in order.
                Flush();
            }));
        }

        private IEnumerator Send(string method, string path, string body, bool signed, Action<long, string> done)
        {
            using (var request = new UnityWebRequest(home + path, method))
            {
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body));
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");
                if (signed) request.SetRequestHeader("Authorization", "Bearer " + Id + "." + Secret);
                request.timeout = 8;
                yield return request.SendWebRequest();
                // A connection error is reported as code 0, so callers can tell it apart from any
                // HTTP status.
                done(request.result == UnityWebRequest.Result.ConnectionError ? 0L : request.responseCode,
                     request.downloadHandler.text ?? "");
            }
        }
    }
}
