// Stand-in for the voice-command web service: keeps the latest command for each device and app.
// GET getLatestCommand/{device}/{app}/ answers {"command":"..."} or {}; GET clearLatestCommand
// forgets it; GET setInactive records the device as inactive; POST setLatestCommand with the
// command as the body is the voice assistant's side.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

public sealed class VoiceCommandService : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly ConcurrentDictionary<string, string> commands = new ConcurrentDictionary<string, string>();
    public readonly ConcurrentBag<string> Inactive = new ConcurrentBag<string>();
    public string Url { get; }

    public VoiceCommandService(int port)
    {
        Url = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(Url);
        listener.Start();
        listener.BeginGetContext(Answer, null);
    }

    private void Answer(IAsyncResult result)
    {
        HttpListenerContext context;
        try
        {
            context = listener.EndGetContext(result);
            listener.BeginGetContext(Answer, null);
        }
        catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
        {
            return;
        }
        string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
        string key = path.Length == 3 ? path[1] + "/" + path[2] : null;
        string answer = "";
        if (key == null)
        {
            context.Response.StatusCode = 404;
        }
        else if (path[0] == "getLatestCommand")
        {
            answer = commands.TryGetValue(key, out string command) ? JsonSerializer.Serialize(new { command }) : "{}";
        }
        else if (path[0] == "clearLatestCommand")
        {
            commands.TryRemove(key, out _);
        }
        else if (path[0] == "setInactive")
        {
            Inactive.Add(key);
            Console.WriteLine("setInactive: " + key);
        }
        else if (path[0] == "setLatestCommand" && context.Request.HttpMethod == "POST")
        {
            commands[key] = new StreamReader(context.Request.InputStream).ReadToEnd();
        }
        else
        {
            context.Response.StatusCode = 404;
        }
        byte[] body = Encoding.UTF8.GetBytes(answer);
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    public void Dispose() => listener.Close();
}
