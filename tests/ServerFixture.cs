using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace KNmPsuviBD.Tests
{
    /// <summary>
    /// Runs the application server stand-in under Mono on a free port, keeps its output lines and
    /// kills it at the end.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string User = "ana";
        public string Port { get; }
        public string Password { get; private set; } = "clave1";
        readonly List<string> output = new List<string>();
        Process process;

        public ServerFixture()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        void Start()
        {
            ManualResetEventSlim listening = new ManualResetEventSlim();
            process = new Process { StartInfo = new ProcessStartInfo("mono") { RedirectStandardOutput = true } };
            string exe = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/AppServer/bin/Debug/net48/AppServer.exe");
            foreach (string arg in new[] { exe, Port, User, Password })
                process.StartInfo.ArgumentList.Add(arg);
            process.OutputDataReceived += (sender, e) =>
            {
                lock (output)
                    output.Add(e.Data);
                if (e.Data == "listening")
                    listening.Set();
            };
            process.Start();
            process.BeginOutputReadLine();
            Assert.True(listening.Wait(30000), "the stand-in did not start");
        }

        /// <summary>
        /// Kills the stand-in and starts it again on the same port, which empties its tables.
        /// </summary>
        public void Restart(string password)
        {
            Dispose();
            Password = password;
            Start();
        }

        /// <summary>
        /// Sends the stand-in STOP or CONT, so that calls wait for it as for a slow server.
        /// </summary>
        public void Signal(string signal)
        {
            Process.Start("kill", new[] { "-" + signal, process.Id.ToString() }).WaitForExit();
        }

        public bool Printed(string line)
        {
            return SpinWait.SpinUntil(() => { lock (output) return output.Contains(line); }, 5000);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
