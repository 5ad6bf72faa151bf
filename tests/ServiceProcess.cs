using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One of the program's exes in bin/, started under Mono as the README's start command starts
    /// it (a .py stand-in under python3), and ended with the test.
    /// </summary>
    public sealed class ServiceProcess : IDisposable
    {
        public static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(ServiceProcess).Assembly.CodeBase).LocalPath);
        private readonly Process process;

        public ServiceProcess(string exe, params (string name, string value)[] environment)
        {
            var start = new ProcessStartInfo(exe.Contains(".py") ? "python3" : "mono", exe)
            {
                WorkingDirectory = Bin,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            foreach (var (name, value) in environment) start.EnvironmentVariables[name] = value;
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Output) Output.WriteLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (Output) Output.WriteLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public StringWriter Output { get; } = new StringWriter();

        /// <summary>Waits until something listens on the TCP port of this machine.</summary>
        public void WaitForPort(int port)
        {
            for (int i = 0; i < 100; i++)
            {
                Assert.False(process.HasExited, "the program ended: " + Output);
                try { new TcpClient("127.0.0.1", port).Close(); return; }
                catch (SocketException) { Thread.Sleep(200); }
            }
            throw new TimeoutException("nothing listens on " + port + ": " + Output);
        }

        /// <summary>Waits until the program has printed the text.</summary>
        public void WaitFor(string text)
        {
            for (int i = 0; i < 300 && !Output.ToString().Contains(text); i++)
            {
                Assert.False(process.HasExited, "the program ended: " + Output);
                Thread.Sleep(100);
            }
            Assert.Contains(text, Output.ToString());
        }

        /// <summary>A TCP port of this machine that nothing listens on now.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The service's HTTPS port, from its configuration in bin/.</summary>
        public static readonly int HttpsPort = int.Parse(System.Text.RegularExpressions.Regex.Match(
            File.ReadAllText(Path.Combine(Bin, "velsaTor.exe.config")), "key=\"Port\" value=\"(\\d+)\"").Groups[1].Value);

        public static HttpClient Https()
        {
            var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => true };
            return new HttpClient(handler) { BaseAddress = new Uri("https://localhost:" + HttpsPort + "/"), Timeout = TimeSpan.FromSeconds(60) };
        }

        public void Dispose()
        {
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.WaitForExit();
        }
    }

    public static class ServiceCalls
    {
        /// <summary>
        /// Calls the service's /Service/action: a GET without json, else a POST of the json. The
        /// answer must be 200 OK; its body is returned.
        /// </summary>
        public static string CallService(this HttpClient http, string action, string json = null)
        {
            var answer = json == null ? http.GetAsync("Service/" + action).Result
                : http.PostAsync("Service/" + action, new StringContent(json, System.Text.Encoding.UTF8, "application/json")).Result;
            Assert.Equal(System.Net.HttpStatusCode.OK, answer.StatusCode);
            return answer.Content.ReadAsStringAsync().Result;
        }
    }
}
