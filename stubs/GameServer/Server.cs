// The game server stand-in: a plain stand-in, not a rebuilt server. It listens on a loopback port and
// answers the game's fixed hosts, which reach it through the proxy setting http_proxy. Requests to the
// resource host (rs.*) get the files under data/ (master.db.7z is made at start from data/master.sql and
// packed with 7zz); every other host gets the REST answers. State is kept in memory.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GameServer
{
    public class Server
    {
        class Account
        {
            public string key;
            public JsonNode user, registration;
            public readonly Dictionary<string, JsonNode> units = new Dictionary<string, JsonNode>();
            public readonly Dictionary<string, JsonNode> quests = new Dictionary<string, JsonNode>();
            public readonly Dictionary<string, JsonNode> rewards = new Dictionary<string, JsonNode>();
            public readonly List<JsonNode> purchases = new List<JsonNode>();
            public string exId;
            public long exTime;
        }

        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        readonly string dataDir;
        readonly string filesDir;
        WebApplication app;

        public int Port { get; private set; }

        public Server(string dataDir)
        {
            this.dataDir = dataDir;
            filesDir = Path.Combine(Path.GetTempPath(), "game-server-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>Makes master.db.7z and starts listening on 127.0.0.1 (port 0: a free one).</summary>
        public async Task Start(int port)
        {
            MakeMasterArchive();
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            app = builder.Build();
            app.Run(Handle);
            await app.StartAsync();
            Port = new Uri(app.Urls.First()).Port;
        }

        /// <summary>Blocks until the process is told to stop (Ctrl+C or SIGTERM), then cleans up.</summary>
        public void WaitForShutdown()
        {
            app.WaitForShutdownAsync().Wait();
            Directory.Delete(filesDir, true);
        }

        public async Task Stop()
        {
            await app.StopAsync();
            Directory.Delete(filesDir, true);
        }

        void MakeMasterArchive()
        {
            Directory.CreateDirectory(filesDir);
            string db = Path.Combine(filesDir, "master.db");
            using (var c = new SqliteConnection("Data Source=" + db + ";Pooling=False"))
            {
                c.Open();
                var cmd = c.CreateCommand();
                cmd.CommandText = File.ReadAllText(Path.Combine(dataDir, "master.sql"));
                cmd.ExecuteNonQuery();
            }
            var zip = Process.Start(new ProcessStartInfo("7zz", "a -bd -y master.db.7z master.db") { WorkingDirectory = filesDir, RedirectStandardOutput = true });
            zip.StandardOutput.ReadToEnd();
            zip.WaitForExit();
            if (zip.ExitCode != 0) throw new InvalidOperationException("7zz failed with " + zip.ExitCode);
            File.Delete(db);
        }

        static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

        async Task Handle(HttpContext ctx)
        {
            string path = ctx.Request.Path.Value.TrimStart('/');
            string body = await new StreamReader(ctx.Request.Body, Encoding.UTF8).ReadToEndAsync();
            int status;
            string answer;
            lock (accounts)
            {
                if (ctx.Request.Host.Host.StartsWith("rs.")) status = Resource(path, out answer);
                else status = Rest(ctx.Request.Method, path, ctx.Request.Query["t"], ctx.Request.Query["u"], body, out answer);
            }
            ctx.Response.StatusCode = status;
            if (answer == null) return;
            if (path.EndsWith(".7z")) { await ctx.Response.SendFileAsync(answer); return; }
            ctx.Response.ContentType = "application/json; charset=UTF-8";
            await ctx.Response.WriteAsync(answer);
        }

        int Resource(string name, out string answer)
        {
            answer = null;
            if (name.Contains("/") || name.Contains("..")) return 404;
            if (name == "master.db.7z") { answer = Path.Combine(filesDir, name); return 200; }
            string file = Path.Combine(dataDir, name);
            if (!File.Exists(file)) return 404;
            answer = File.ReadAllText(file);
            return 200;
        }

        static string Item(JsonNode item) { return new JsonObject { ["item"] = item }.ToJsonString(); }

        int Rest(string method, string path, string token, string userId, string body, out string answer)
        {
            answer = "{}";
            JsonNode item = body.Length > 0 ? JsonNode.Parse(body)?["item"] : null;
            if (path == "login")
            {
                string id = (string)item?["userId"], key = (string)item?["key"];
                if (id == null || key == null) return 400;
                if (accounts.TryGetValue(id, out var known) && known.key != key) return 401;
                if (known == null) accounts[id] = new Account { key = key };
                string newToken = Guid.NewGuid().ToString("N");
                tokens[newToken] = id;
                answer = Item(newToken);
                return 200;
            }
            if (path == "app/time") { answer = Item(Now()); return 200; }
            if (token == null || !tokens.TryGetValue(token, out var owner) || owner != userId) { answer = null; return 401; }
            var account = accounts[userId];
            var list = item as JsonArray ?? new JsonArray(item?.DeepClone());
            switch (path)
            {
                case "user/save": account.user = item?.DeepClone(); return 200;
                case "user/unit/save":
                case "user/units/save": Store(account.units, list, "unitId"); return 200;
                case "user/quest/save":
                case "user/quests/save": Store(account.quests, list, "unitId", "level"); return 200;
                case "user/reward/save":
                case "user/rewards/save": Store(account.rewards, list, "rewardId", "itemId"); return 200;
                case "user/purchase/save":
                case "user/purchases/save": account.purchases.AddRange(list.Select(n => n?.DeepClone())); return 200;
                case "user/registration/save": account.registration = item?.DeepClone(); return 200;
                case "user/create/ex":
                    account.exId = Guid.NewGuid().ToString("N").Substring(0, 8);
                    account.exTime = Now();
                    answer = Item(new JsonObject { ["userId"] = userId, ["exId"] = account.exId, ["creationTime"] = account.exTime });
                    return 200;
            }
            var parts = path.Split('/');
            if (parts.Length == 4 && parts[0] == "user" && parts[1] == "ex")
            {
                if (!accounts.TryGetValue(parts[2], out var from) || from.exId == null || from.exId != parts[3] || Now() - from.exTime >= 24 * 3600)
                {
                    answer = null;
                    return 404;
                }
                answer = Item(new JsonObject
                {
                    ["user"] = from.user?.DeepClone(),
                    ["userKey"] = new JsonObject { ["userId"] = parts[2], ["key"] = from.key, ["sync"] = 1 },
                    ["userUnits"] = new JsonArray(from.units.Values.Select(n => n.DeepClone()).ToArray()),
                    ["userQuests"] = new JsonArray(from.quests.Values.Select(n => n.DeepClone()).ToArray()),
                    ["userRewards"] = new JsonArray(from.rewards.Values.Select(n => n.DeepClone()).ToArray()),
                });
                return 200;
            }
            answer = null;
            return 404;
        }

        static void Store(Dictionary<string, JsonNode> table, JsonArray items, params string[] keys)
        {
            foreach (var n in items)
                if (n != null) table[string.Join("/", keys.Select(k => n[k]?.ToJsonString()))] = n.DeepClone();
        }
    }
}
