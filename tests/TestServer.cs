// A small web service on this machine for the tests whose code posts to a server setting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// A web service on 127.0.0.1 that answers each post with Answer, records its path and form, and
/// the most posts to one path it was answering at once.
/// </summary>
sealed class TestServer : IDisposable
{
    public const string Ok = "{\"error\":{\"code\":0}}";
    readonly HttpListener _listener = new HttpListener();
    readonly Dictionary<string, int> _open = new Dictionary<string, int>();
    public readonly string Url;
    public readonly List<(string Path, Dictionary<string, string> Form)> Posts = new List<(string, Dictionary<string, string>)>();
    public int MostAtOnce;
    public Func<string, Dictionary<string, string>, string> Answer = (path, form) => Ok;

    public TestServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext c;
                try { c = await _listener.GetContextAsync(); } catch { return; }
                _ = Task.Run(() => Handle(c));
            }
        });
    }

    void Handle(HttpListenerContext c)
    {
        string path = c.Request.Url.AbsolutePath;
        var form = new StreamReader(c.Request.InputStream).ReadToEnd().Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Split('=')).ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p[1]));
        lock (Posts)
        {
            Posts.Add((path, form));
            _open[path] = _open.GetValueOrDefault(path) + 1;
            MostAtOnce = Math.Max(MostAtOnce, _open[path]);
        }
        Thread.Sleep(30);
        byte[] reply = Encoding.UTF8.GetBytes(Answer(path, form));
        lock (Posts) _open[path]--;
        c.Response.OutputStream.Write(reply);
        c.Response.Close();
    }

    public List<string> Sent(string path, string field)
    {
        lock (Posts) return Posts.Where(p => p.Path.EndsWith("/" + path)).Select(p => p.Form[field]).ToList();
    }

    public void Dispose() => _listener.Close();
}
