/*
 * Tests the networking layer against a local server and a silent socket. Each HTTP.Request is sent
 * as a coroutine on a throwaway MonoBehaviour, and the test steps the engine until the request is
 * done. The HTTP tests cover login, using the returned token, rejecting a bad token or a wrong
 * key, and timing out when nothing answers. DownloadManager is tested by queuing a request,
 * running the queue with Excute and waiting for its OnFinish or OnError event. The fetched master
 * archive is written to disk, unpacked with lzma and then read through the master database.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class NetworkTests : GameTest
    {
        /// <summary>
        /// Sends the request and steps the engine until isDone becomes true, with 20 as the
        /// RunUntil limit; the assertion fails if it never finishes. The same request is returned
        /// so callers can read response or exception from it.
        /// </summary>
        static HTTP.Request Run(HTTP.Request request)
        {
            // StartCoroutine needs a MonoBehaviour on a GameObject, and the empty Runner class
            // exists only to be that host; each call makes a new object.
            var runner = new GameObject("runner").AddComponent<Runner>();
            runner.StartCoroutine(request.Send());
            Assert.True(EngineHost.RunUntil(() => request.isDone, 20));
            return request;
        }

        class Runner : MonoBehaviour { }

        [Fact]
        public void LoginGivesATokenThatOpensTheRestPaths()
        {
            // Server is read only for what its getter does; the value is discarded.
            _ = Server;
            // The login body wraps userId and key in an "item" object, and the token comes back as
            // the response's item string.
            var login = Run(new HTTP.Request("POST", Config.REST_URL + "login", Encoding.UTF8.GetBytes("{\"item\":{\"userId\":\"net-user\",\"key\":\"k1\"}}")));
            Assert.Equal(200, login.response.status);
            string token = JsonMapper.ToObject<ResponseItem<string>>(login.response.Text).item;
            Assert.False(string.IsNullOrEmpty(token));

            // The token goes in t and the user in u; the exchange answer carries the same userId.
            var ex = Run(new HTTP.Request("GET", Config.REST_URL + "user/create/ex?t=" + token + "&u=net-user"));
            Assert.Equal(200, ex.response.status);
            Assert.Equal("net-user", JsonMapper.ToObject<ResponseItem<Entity.UserDeviceExchange>>(ex.response.Text).item.userId);

            // An unknown token is refused with 401 instead of returning the exchange.
            Assert.Equal(401, Run(new HTTP.Request("GET", Config.REST_URL + "user/create/ex?t=bad&u=net-user")).response.status);
            // Once net-user has logged in with key k1, a login for the same user with another key
            // is refused with 401.
            var wrongKey = Run(new HTTP.Request("POST", Config.REST_URL + "login", Encoding.UTF8.GetBytes("{\"item\":{\"userId\":\"net-user\",\"key\":\"other\"}}")));
            Assert.Equal(401, wrongKey.response.status);
        }

        [Fact]
        public void ARequestWithNoAnswerTimesOut()
        {
            // Port 0 lets the system pick a free port. Connections to it are never accepted or
            // answered, so the request can only end by timing out.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                // A timeout of 1 makes the request give up well inside Run's wait limit.
                var request = new HTTP.Request("GET", "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/app/time") { timeout = 1 };
                string proxy = Environment.GetEnvironmentVariable("http_proxy");
                // Any proxy is cleared so the request goes straight to the loopback port; the
                // finally block restores the old value even if Run throws.
                Environment.SetEnvironmentVariable("http_proxy", null);
                try { Run(request); } finally { Environment.SetEnvironmentVariable("http_proxy", proxy); }
                // A timeout is recorded on the request as a TimeoutException with a null response,
                // rather than thrown.
                Assert.IsType<TimeoutException>(request.exception);
                Assert.Null(request.response);
            }
            finally { silent.Stop(); }
        }

        [Fact]
        public void DownloadManagerFetchesTheMasterArchiveAndLzmaUnpacksIt()
        {
            _ = Server;
            WWW got = null;
            bool finished = false;
            var downloads = DownloadManager.Instance;
            downloads.OnFinish += () => finished = true;
            // Push only queues the request; Excute starts the queue, and OnFinish sets the flag
            // once the work is done.
            downloads.Push(new DownloadManager.Request(Config.RESOURCE_URL + "master.db.7z", www => got = www));
            downloads.Excute();
            Assert.True(EngineHost.RunUntil(() => finished, 30));
            Assert.Null(got.error);
            string archive = Path.Combine(PersistentPath, "master.db.7z");
            // doDecompress7zip works on a file, so the bytes from the callback's WWW are written
            // to the persistent path first.
            File.WriteAllBytes(archive, got.bytes);
            // A result of 1 is expected from the unpack, and 16 Unit rows must then be readable
            // from the master database.
            Assert.Equal(1, lzma.doDecompress7zip(archive, PersistentPath + "/", true, true, null));
            Assert.Equal(16, new GenericDao<Entity.Unit>().Count(DBManager.Instance.MasterDb));
        }

        [Fact]
        public void AFailedDownloadReportsAnErrorInsteadOfCallingBack()
        {
            _ = Server;
            string error = null;
            bool called = false;
            // For a missing file, OnError must receive a message and the request's own callback
            // must not run.
            DownloadManager.Instance.OnError += e => error = e;
            DownloadManager.Instance.Push(new DownloadManager.Request(Config.RESOURCE_URL + "missing.7z", www => called = true));
            DownloadManager.Instance.Excute();
            Assert.True(EngineHost.RunUntil(() => error != null, 30));
            Assert.False(called);
        }
    }
}
