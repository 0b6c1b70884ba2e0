using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Mapster;
using Newtonsoft.Json.Linq;
using Norlelio.Docify.Application.Data.Entity.ClientAuthenticate;
using Norlelio.Docify.CodeVistaNet;
using Norlelio.Docify.Domain.Users.UserCase;
using SocketIOClient;
using Unity;
using Xunit;

namespace Norlelio.Docify.Tests
{
    /// <summary>
    /// Starts the stand-in backend (stubs/backend) on the port the resource settings name and
    /// builds the services the way the package does: UnityConfig.RegisterServices. The local
    /// storage goes to the temp folder, which the test command points at a fresh folder (TMPDIR). A fake "explorer.exe" on PATH plays the browser: it writes
    /// the address it is asked to open to a file.
    /// </summary>
    public class BackendFixture : IDisposable
    {
        public const string BaseUrl = "http://localhost:5055";
        private readonly Process _backend;
        private readonly string _browserLog;
        public readonly string TempFolder;
        public readonly HttpClient Http = new HttpClient();

        public BackendFixture()
        {
            TempFolder = Path.Combine(Path.GetTempPath(), "docify-tests-" + Guid.NewGuid().ToString("N"));
            var binFolder = Path.Combine(TempFolder, "bin");
            Directory.CreateDirectory(binFolder);
            _browserLog = Path.Combine(TempFolder, "browser.log");
            var fakeBrowser = Path.Combine(binFolder, "explorer.exe");
            File.WriteAllText(fakeBrowser, "#!/bin/sh\necho \"$1\" >> '" + _browserLog + "'\n");
            Process.Start(new ProcessStartInfo("chmod", "+x " + fakeBrowser) { UseShellExecute = false }).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", binFolder + ":" + Environment.GetEnvironmentVariable("PATH"));

            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Norlelio.Docify.slnx"))) root = Path.GetDirectoryName(root);
            var start = new ProcessStartInfo("node", "server.js")
            {
                WorkingDirectory = Path.Combine(root, "stubs", "backend"),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["LOG"] = "0";
            _backend = Process.Start(start);
            _backend.OutputDataReceived += (s, e) => { };
            _backend.ErrorDataReceived += (s, e) => { };
            _backend.BeginOutputReadLine();
            _backend.BeginErrorReadLine();
            WaitForPort();
        }

        private static void WaitForPort()
        {
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using (var client = new TcpClient("127.0.0.1", 5055)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("The stand-in backend did not start.");
        }

        /// <summary>
        /// A fresh container, as the package builds it at start.
        /// </summary>
        public IUnityContainer NewContainer() => UnityConfig.RegisterServices();

        /// <summary>
        /// Signs in as a user would: the login button's call opens the sign-in page, the page
        /// hands out the /vistalogin argument, and the callback completes the sign-in. Each test
        /// signs in its own user, so the stand-in's state of one test does not touch another's.
        /// </summary>
        public async Task SignInAsync(IUnityContainer container, string user, string provider = "microsoft")
        {
            var login = container.Resolve<ILogin>();
            File.Delete(_browserLog);
            await login.LoginViaClientAsync(provider, DateTime.UtcNow.Ticks);
            for (var i = 0; i < 50 && !File.Exists(_browserLog); i++) await Task.Delay(100);
            var page = await Http.GetStringAsync(File.ReadAllText(_browserLog).Trim() + "&user=" + user);
            var arg = Regex.Match(page, "id=\"vistalogin\" data-arg=\"([^\"]*)\"").Groups[1].Value;
            await login.HandleCallBack(System.Net.WebUtility.HtmlDecode(arg));
        }

        /// <summary>
        /// The chat window's socket.io connection, authenticated with the signed-in session.
        /// </summary>
        public async Task<SocketIO> ConnectSocketAsync(IUnityContainer container)
        {
            var auth = (await container.Resolve<ILogin>().CurrentUserCredential(false)).Adapt<ClientAuthRequest>();
            var socket = new SocketIO(BaseUrl, new SocketIOOptions { Path = "/socket.io", Transport = SocketIOClient.Transport.TransportProtocol.WebSocket });
            await socket.ConnectAsync();
            await socket.EmitAsync("CLIENT_AUTH", auth.ToJson());
            await Task.Delay(200);
            return socket;
        }

        /// <summary>
        /// What the stand-in recorded under name (events, errors, gitlogs, feedback, uploads...).
        /// </summary>
        public async Task<JArray> StateAsync(string name) => JArray.Parse(await Http.GetStringAsync($"{BaseUrl}/__state/{name}"));

        public void Dispose()
        {
            try { _backend.Kill(); } catch (InvalidOperationException) { }
            Http.Dispose();
            Directory.Delete(TempFolder, true);
        }
    }

    [CollectionDefinition("backend")]
    public class BackendCollection : ICollectionFixture<BackendFixture>
    {
    }
}
