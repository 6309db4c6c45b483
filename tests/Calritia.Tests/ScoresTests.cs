/*
 * Exercises the Scores client against a local ScoresServer on a free loopback port: joining,
 * renaming, reporting rounds, reading boards, and keeping rounds in the saved queue while the
 * service is down. xUnit makes a new instance per test. The constructor therefore picks a port,
 * turns saving off and blanks the player identity and queue words, so no test starts with an
 * earlier player. Scores works asynchronously on a host MonoBehaviour, and Until advances frames
 * until a condition holds or ten seconds pass.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using Calritia.Game;
using Calritia.Stubs;
using UnityEngine;
using Xunit;

namespace Calritia.Tests
{
    /// <summary>Scores against the rankings stand-in, which each test starts on a free port.</summary>
    [Collection("game state")]
    public class ScoresTests : IDisposable
    {
        class Host : MonoBehaviour { }

        const string City = "tashkent";
        readonly int port;
        readonly string home;
        readonly MonoBehaviour host = new GameObject("scores").AddComponent<Host>();

        public ScoresTests()
        {
            // Port 0 lets the system choose a free port; stopping the listener frees it for the
            // server the test starts.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            home = "http://127.0.0.1:" + port;
            Prefs.Saving = false;
            // Blanking these words makes each Scores instance start with no player and an empty
            // queue.
            foreach (string key in new[] { "calritia.player.id", "calritia.player.secret", "calritia.player.name", "calritia.scores.queue" })
                Prefs.Word(key, "");
        }

        public void Dispose() => UnityEngine.Object.Destroy(host.gameObject);

        static void Until(Func<bool> done)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                // Each pass advances one frame so pending work on the host can finish, then sleeps
                // briefly.
                UnityEngine.Player.Frame();
                Thread.Sleep(2);
            }
        }

        Scores Joined()
        {
            var scores = new Scores(host, home);
            Until(() => scores.Joined);
            return scores;
        }

        /// <summary>Another player, who joined and sent a score straight to the service.</summary>
        string Rival(int score)
        {
            using var client = new HttpClient();
            var player = JsonDocument.Parse(client.PostAsync(home + "/v1/players", new StringContent("{}")).Result
                .Content.ReadAsStringAsync().Result).RootElement;
            var post = new HttpRequestMessage(HttpMethod.Post, home + "/v1/scores") {
                Content = new StringContent("{\"city\":\"" + City + "\",\"mode\":\"classic\",\"day\":\"\",\"rules\":2,\"score\":" + score + ",\"weeks\":9}", Encoding.UTF8)
            };
            post.Headers.Add("Authorization", "Bearer " + player.GetProperty("id").GetString() + "." + player.GetProperty("secret").GetString());
            Assert.Equal(HttpStatusCode.OK, client.Send(post).StatusCode);
            return player.GetProperty("name").GetString();
        }

        [Fact]
        public void JoiningKeepsAnIdentityAndAName()
        {
            using var server = ScoresServer.Start(port);
            var scores = Joined();
            Assert.NotEqual("", Prefs.Word("calritia.player.secret"));
            Assert.NotEqual("", scores.Name);
        }

        [Fact]
        public void RenameIsRefusedWithTheReasonThenKept()
        {
            using var server = ScoresServer.Start(port);
            var scores = Joined();
            string first = scores.Name, refused = "", kept = "";
            // "ab" is refused with the reason "short", and the name stays as it was.
            scores.Rename("ab", reason => refused = reason);
            Until(() => refused != "");
            Assert.Equal("short", refused);
            Assert.Equal(first, scores.Name);

            scores.Rename("Sinov Öyinçi", reason => kept = reason);
            Until(() => kept != "");
            // A kept name is answered with null rather than a reason.
            Assert.Null(kept);
            Assert.Equal("Sinov Öyinçi", scores.Name);
        }

        [Fact]
        public void RenameWithoutTheServiceIsOffline()
        {
            // No server is started, so Rename answers "offline" at once, with no frames needed.
            var scores = new Scores(host, home);
            string answer = null;
            scores.Rename("Sinov Öyinçi", reason => answer = reason);
            Assert.Equal("offline", answer);
        }

        [Fact]
        public void ReportIsAnsweredWithAPlace()
        {
            using var server = ScoresServer.Start(port);
            Rival(300);
            var scores = Joined();
            // With the rival at 300, a first score of 120 places 2 of 2 and counts as improved.
            // Once answered, it is no longer in the queue.
            scores.Report(City, Mode.Classic, 120, 4, 95f, 7, 2, 11);
            Until(() => scores.Last != null);
            Assert.Equal((2, 2, 120, true), (scores.Last.rank, scores.Last.total, scores.Last.best, scores.Last.improved));
            Assert.DoesNotContain("120", Prefs.Word("calritia.scores.queue"));
        }

        [Theory]
        [InlineData(Mode.Calm, 120)]
        [InlineData(Mode.Classic, 0)]
        public void CalmOrEmptyRoundIsNotQueued(Mode mode, int score)
        {
            var scores = new Scores(host, home);
            // Calm rounds and zero scores are never queued, checked straight away without a
            // server.
            scores.Report(City, mode, score, 4, 95f, 7, 2, 11);
            Assert.Equal("", Prefs.Word("calritia.scores.queue"));
        }

        [Fact]
        public void BoardShowsLeadersAndOwnPlace()
        {
            using var server = ScoresServer.Start(port);
            string rival = Rival(300);
            var scores = Joined();
            scores.Report(City, Mode.Classic, 120, 4, 95f, 7, 2, 11);
            Until(() => scores.Last != null);
            Board board = null;
            Until(() => (board = scores.Get(City, Mode.Classic)) != null);
            Assert.Equal(2, board.total);
            Assert.Equal((1, 300, rival), (board.top[0].rank, board.top[0].score, board.top[0].name));
            Assert.Equal((2, 120, scores.Name), (board.me.rank, board.me.score, board.me.name));
        }

        void Down(Scores scores)
        {
            // Keeps asking for the board until Scores reports it unreachable; by then no place has
            // come back and the queue holds the 120 round.
            Until(() => { scores.Get(City, Mode.Classic); return scores.Unreachable(City, Mode.Classic); });
            Assert.Null(scores.Last);
            Assert.Contains("\"score\":120", Prefs.Word("calritia.scores.queue"));
        }

        [Fact]
        public void ReportBeforeJoiningIsKeptAndSentByTheNextRun()
        {
            var down = new Scores(host, home);
            // Reported with no server running, so the round can only be kept in the queue and the
            // client never joins.
            down.Report(City, Mode.Classic, 120, 4, 95f, 7, 2, 11);
            Down(down);
            Assert.False(down.Joined);

            using var server = ScoresServer.Start(port);
            // The new client sends the queued round by itself, with no Report call, and places
            // first as the only score.
            var next = new Scores(host, home);
            Until(() => next.Last != null);
            Assert.Equal((1, 120), (next.Last.rank, next.Last.best));
            Assert.DoesNotContain("120", Prefs.Word("calritia.scores.queue"));
        }

        [Fact]
        public void ReportWhileDownIsKeptAndSentByTheNextRun()
        {
            // Not disposed by using, so the same server can listen again on the port below.
            var server = ScoresServer.Start(port);
            var scores = Joined();
            server.Dispose();
            scores.Report(City, Mode.Classic, 120, 4, 95f, 7, 2, 11);
            Down(scores);

            // the next run, with the service back, sends the kept round as it starts
            using (server.Listen(port))
            {
                // A fresh client stands for the next run and picks up the round from the queue
                // left in Prefs.
                var next = new Scores(host, home);
                Until(() => next.Last != null);
                Assert.Equal((1, 120), (next.Last.rank, next.Last.best));
                Assert.DoesNotContain("120", Prefs.Word("calritia.scores.queue"));
            }
        }
    }
}
