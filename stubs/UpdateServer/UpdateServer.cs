// Stand-in for the game's servers (update, server list, game config, announcements, error logs, activation, GM
// questions): plain HTTP on 127.0.0.1. A GET (or HEAD) without a query is a file of the served folder, with byte ranges
// for resumed downloads; any other request (a POST, or a GET carrying a query) is a message the client sends: it is
// recorded and answered with its number. Every request is kept in Requests and printed.
// Run: UpdateServer [--port N] FOLDER   (port 8765 by default, the one Data/Resources/Start/url_define.txt names)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public sealed class UpdateServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly string root;
    int messages;
    public readonly List<string> Requests = new List<string>();

    public UpdateServer(string folder, int port)
    {
        root = Path.GetFullPath(folder) + Path.DirectorySeparatorChar;
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Task.Run(Serve);
    }

    static int Main(string[] args)
    {
        int port = 8765;
        string folder = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
            else folder = args[i];
        }
        if (folder == null || !Directory.Exists(folder)) { Console.WriteLine("usage: UpdateServer [--port N] FOLDER"); return 2; }
        new UpdateServer(folder, port);
        Console.WriteLine("UpdateServer: serving " + Path.GetFullPath(folder) + " on http://127.0.0.1:" + port + "/");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext c;
            try { c = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Handle(c));
        }
    }

    void Handle(HttpListenerContext c)
    {
        HttpListenerRequest req = c.Request;
        HttpListenerResponse res = c.Response;
        try
        {
            string path = Uri.UnescapeDataString(req.Url.AbsolutePath);
            string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            string line = (req.HttpMethod + " " + path + req.Url.Query + " " + body).Trim();
            lock (Requests) Requests.Add(line);
            Console.WriteLine("UpdateServer: " + line);
            byte[] data;
            int from = 0;
            string file = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
            if ((req.HttpMethod != "GET" && req.HttpMethod != "HEAD") || req.Url.Query.Length > 0)
                data = Encoding.UTF8.GetBytes(Interlocked.Increment(ref messages).ToString());
            else if (!file.StartsWith(root) || !File.Exists(file))
            {
                res.StatusCode = 404;
                data = Encoding.UTF8.GetBytes("not found");
            }
            else
            {
                data = File.ReadAllBytes(file);
                string range = req.Headers["Range"];
                if (range != null && range.StartsWith("bytes=") && int.TryParse(range.Substring(6).TrimEnd('-'), out from) && from < data.Length)
                {
                    res.StatusCode = 206;
                    res.AddHeader("Content-Range", "bytes " + from + "-" + (data.Length - 1) + "/" + data.Length);
                }
                else from = 0;
            }
            res.ContentLength64 = data.Length - from;
            if (req.HttpMethod != "HEAD") res.OutputStream.Write(data, from, data.Length - from);
        }
        catch (Exception) { }
        finally { try { res.Close(); } catch (Exception) { } }
    }

    public void Dispose() { listener.Close(); }
}
