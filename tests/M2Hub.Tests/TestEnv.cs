using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using M2Hub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace M2Hub.Tests
{
    /// <summary>
    /// A fresh current directory for the code under test, and a file host on 127.0.0.1 that
    /// Util.dUrl and Util.rjUrl point at. Files maps a path below the host to its text.
    /// </summary>
    public sealed class TestEnv : IDisposable
    {
        public readonly string Dir;
        readonly Dictionary<string, string> Files = new Dictionary<string, string>();
        readonly HttpListener listener = new HttpListener();
        readonly string oldDir = Environment.CurrentDirectory;

        public TestEnv()
        {
            Dir = Path.Combine(Path.GetTempPath(), "m2hub-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Environment.CurrentDirectory = Dir;

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
            Util.dUrl = url + "d/";
            Util.rjUrl = url + "rj/";
        }

        void Listen()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).TrimStart('/');
                string text;
                lock (Files)
                {
                    Files.TryGetValue(path, out text);
                }
                if (text == null)
                {
                    ctx.Response.StatusCode = 404;
                }
                else
                {
                    byte[] body = Encoding.UTF8.GetBytes(text);
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                }
                ctx.Response.Close();
            }
        }

        public void Serve(string path, string text)
        {
            lock (Files)
            {
                Files[path] = text;
            }
        }

        /// <summary>Writes a file below Dir, given as parts of its path.</summary>
        public string Write(string text, params string[] parts)
        {
            string path = Path.Combine(Dir, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public string Read(params string[] parts)
        {
            return File.ReadAllText(Path.Combine(Dir, Path.Combine(parts)));
        }

        public void Dispose()
        {
            listener.Close();
            Environment.CurrentDirectory = oldDir;
            try
            {
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
