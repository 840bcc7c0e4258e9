// Stand-in for the game's analytics server (the collector src/Analytics.cs posts EventBatch JSON to): prints each event and answers the eventUuids it received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

public static class Collector
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
        HttpListener listener = Start(port, Console.Out);
        Console.WriteLine("Collector: listening on http://127.0.0.1:" + port + "/; Enter stops it");
        Console.ReadLine();
        listener.Stop();
    }

    public static HttpListener Start(int port, TextWriter log)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() => Serve(listener, log)) { IsBackground = true }.Start();
        return listener;
    }

    static void Serve(HttpListener listener, TextWriter log)
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; } // stopped
            List<string> received = new List<string>();
            int status = 200;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                foreach (JsonElement e in JsonDocument.Parse(body).RootElement.GetProperty("events").EnumerateArray())
                {
                    received.Add(Get(e, "eventUuid"));
                    lock (log) log.WriteLine("Collector: " + Get(e, "type") + " '" + Get(e, "levelName") + "' " + Get(e, "levelPercentage") + "% event " + Get(e, "eventUuid"));
                }
            }
            catch (Exception ex)
            {
                status = 400;
                lock (log) log.WriteLine("Collector: bad batch: " + ex.Message);
            }
            byte[] reply = Encoding.UTF8.GetBytes("{\"result\": " + JsonSerializer.Serialize(received) + "}");
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
            catch (Exception) { } // the client went away
        }
    }

    static string Get(JsonElement e, string name)
    {
        JsonElement value;
        return e.TryGetProperty(name, out value) ? value.ToString() : "";
    }
}
