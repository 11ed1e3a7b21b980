// Stand-in for the game's control-plane server and its signaling server, in one program bound to
// the loopback address on its command line: dotnet run -- http://127.0.0.1:PORT [ICE URL ...]
// Control plane (JSON bodies as in Game/src/CpResponseTypes.cs):
//   POST /host/register {hostKey}  -> {hostId, room}   (a known key keeps its id and room)
//   POST /host/heartbeat {hostKey: hostId} -> {ok}
//   POST /host/unregister {hostKey: hostId} -> {ok}
//   POST /user/claim -> {hostId, room} of a free host that heartbeats, else 503
//   POST /user/leave {room, hostId} -> {ok}   (the host is free again)
//   GET  /ice -> {iceServers: [{urls}]} from the command line, none by default
// Signaling relay: WebSocket /ws with JSON messages {type, room, data}. A room has one listener
// ("listen") and one caller ("call"); "signal" passes to the other side, and each side is told
// "left" when the other goes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

if (args.Length < 1 || !Uri.TryCreate(args[0], UriKind.Absolute, out var address) ||
    !IPAddress.TryParse(address.Host, out var ip) || !IPAddress.IsLoopback(ip))
{
    Console.Error.WriteLine("usage: Server http://127.0.0.1:PORT [ICE server URL ...]");
    return 2;
}

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
app.Urls.Add(args[0].TrimEnd('/'));
app.UseWebSockets();

var json = new JsonSerializerOptions { IncludeFields = true };
var hosts = new Dictionary<string, Host>();
var staleAfter = TimeSpan.FromSeconds(10);
var rooms = new ConcurrentDictionary<string, Room>();
int next = 0;

async Task<T> Body<T>(HttpRequest r) where T : new()
{
    try { return await JsonSerializer.DeserializeAsync<T>(r.Body, json) ?? new T(); }
    catch (JsonException) { return new T(); }
}

Task Reply(HttpContext c, object body, int status = 200)
{
    c.Response.StatusCode = status;
    return c.Response.WriteAsJsonAsync(body, body.GetType(), json);
}

app.MapPost("/host/register", async c =>
{
    var body = await Body<Key>(c.Request);
    Host host;
    lock (hosts)
    {
        if (body.hostKey == null || !hosts.TryGetValue(body.hostKey, out host))
        {
            int n = ++next;
            host = new Host { hostId = "host-" + n + "-" + Guid.NewGuid().ToString("N")[..8], room = "room-" + n };
            hosts[host.hostId] = host;
        }
        host.seen = DateTime.UtcNow;
    }
    await Reply(c, new { host.hostId, host.room });
});
app.MapPost("/host/heartbeat", async c =>
{
    var body = await Body<Key>(c.Request);
    Host host = null;
    lock (hosts)
    {
        if (body.hostKey != null && hosts.TryGetValue(body.hostKey, out host)) host.seen = DateTime.UtcNow;
    }
    await Reply(c, new { ok = host != null }, host != null ? 200 : 404);
});
app.MapPost("/host/unregister", async c =>
{
    var body = await Body<Key>(c.Request);
    bool ok;
    lock (hosts) ok = body.hostKey != null && hosts.Remove(body.hostKey);
    await Reply(c, new { ok });
});
app.MapPost("/user/claim", async c =>
{
    Host host;
    lock (hosts)
    {
        host = hosts.Values.FirstOrDefault(h => !h.claimed && DateTime.UtcNow - h.seen < staleAfter);
        if (host != null) host.claimed = true;
    }
    if (host == null) await Reply(c, new { error = "no host free" }, 503);
    else await Reply(c, new { host.hostId, host.room });
});
app.MapPost("/user/leave", async c =>
{
    var body = await Body<Leave>(c.Request);
    Host host;
    lock (hosts)
    {
        host = hosts.Values.FirstOrDefault(h => h.hostId == body.hostId || (body.hostId == null && h.room == body.room));
        if (host != null) host.claimed = false;
    }
    await Reply(c, new { ok = host != null });
});
app.MapGet("/ice", c => Reply(c, new { iceServers = args.Skip(1).Select(u => new { urls = u }).ToArray() }));

app.Map("/ws", async context =>
{
    if (!context.WebSockets.IsWebSocketRequest)
    {
        context.Response.StatusCode = 400;
        return;
    }
    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    var me = new Side(socket);
    Room room = null;
    try
    {
        while (await me.Receive(json) is Message m)
        {
            if (room == null && m.type == "listen" && m.room != null)
            {
                var fresh = new Room { name = m.room, listener = me };
                if (rooms.TryAdd(m.room, fresh))
                {
                    room = fresh;
                    await me.Send(new Message { type = "listening", room = m.room }, json);
                }
                else await me.Send(new Message { type = "error", data = "room taken" }, json);
            }
            else if (room == null && m.type == "call" && m.room != null)
            {
                if (rooms.TryGetValue(m.room, out var found) && Interlocked.CompareExchange(ref found.caller, me, null) == null)
                {
                    room = found;
                    await me.Send(new Message { type = "connected", room = m.room }, json);
                    await found.listener.Send(new Message { type = "joined", room = m.room }, json);
                }
                else await me.Send(new Message { type = "error", data = "no listener in room" }, json);
            }
            else if (room != null && m.type == "signal")
            {
                var other = room.listener == me ? room.caller : room.listener;
                if (other != null) await other.Send(m, json);
            }
        }
    }
    finally
    {
        if (room != null && room.listener == me)
        {
            rooms.TryRemove(new KeyValuePair<string, Room>(room.name, room));
            if (room.caller != null) await room.caller.Send(new Message { type = "left" }, json);
        }
        else if (room != null)
        {
            room.caller = null;
            await room.listener.Send(new Message { type = "left" }, json);
        }
    }
});

Console.WriteLine("server listening on " + args[0]);
app.Run();
return 0;

class Host { public string hostId = "", room = ""; public DateTime seen; public bool claimed; }
class Key { public string hostKey; }
class Leave { public string room, hostId; }
class Message { public string type, room, data; }
class Room { public string name; public Side listener; public Side caller; }

/// <summary>One side of a room: sends one at a time, reads whole messages.</summary>
class Side
{
    readonly WebSocket _socket;
    readonly SemaphoreSlim _sending = new(1);
    public Side(WebSocket socket) { _socket = socket; }

    public async Task Send(Message m, JsonSerializerOptions json)
    {
        await _sending.WaitAsync();
        try { await _socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(m, json), WebSocketMessageType.Text, true, CancellationToken.None); }
        catch (Exception) { }
        finally { _sending.Release(); }
    }

    public async Task<Message> Receive(JsonSerializerOptions json)
    {
        var buffer = new byte[64 * 1024];
        using var message = new MemoryStream();
        try
        {
            while (true)
            {
                var r = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close) return null;
                message.Write(buffer, 0, r.Count);
                if (r.EndOfMessage) return JsonSerializer.Deserialize<Message>(message.ToArray(), json);
            }
        }
        catch (Exception) { return null; }
    }
}
