/*
 * Checks how ICE server lists reach the game: from the test server, whose STUN entry loses its
 * query; from a hand-served JSON reply whose url, urls and urlsArray fields are merged; from an
 * unreachable address; and, with none configured, the host's fallback STUN server. Fetch drives
 * AwrtcHelpers.FetchIceServers as a coroutine and blocks until its success or error callback has
 * fired.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Byn.Awrtc;
using UnityEngine;
using Xunit;

public class IceTests : GameTest
{
    public IceTests() : base("stun:127.0.0.1:3478?transport=udp", "turn:127.0.0.1:3478?transport=tcp") { }

    List<IceServer> Fetch(string iceBase, out string error)
    {
        List<IceServer> servers = null;
        string err = null;
        // Any MonoBehaviour can host the coroutine, so a fresh object is made just to run it.
        var runner = new GameObject().AddComponent<NotificationManager>();
        runner.StartCoroutine(AwrtcHelpers.FetchIceServers(iceBase, s => servers = s, e => err = e));
        Run(() => servers != null || err != null);
        error = err;
        return servers;
    }

    [Fact]
    public void IceServersComeFromTheServerWithStunQueriesCut()
    {
        var servers = Fetch(Url + "/", out _);
        Assert.Equal(new[] { "stun:127.0.0.1:3478", "turn:127.0.0.1:3478?transport=tcp" }, servers.Select(s => s.Urls[0]));
    }

    [Fact]
    public void UrlUrlsAndUrlsArrayAreMergedAndAnUnreachableServerIsAnError()
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + (new System.Uri(Url).Port + 1) + "/");
        listener.Start();
        Task.Run(() =>
        {
            var ctx = listener.GetContext();
            // One entry carries all three URL fields; the blank urlsArray item and the null server
            // entry are expected to be dropped, and the query on stun:b cut.
            var body = Encoding.UTF8.GetBytes("{\"iceServers\":[{\"url\":\"stun:a\",\"urls\":\"stun:b?x=1\",\"urlsArray\":[\"turn:c\",\" \"],\"username\":\"u\",\"credential\":\"p\"},null]}");
            ctx.Response.OutputStream.Write(body);
            ctx.Response.Close();
        });
        var servers = Fetch(listener.Prefixes.First(), out _);
        listener.Stop();
        Assert.Equal(new[] { "stun:a", "stun:b", "turn:c" }, servers.Select(s => s.Urls[0]));
        Assert.All(servers, s => Assert.Equal(("u", "p"), (s.Username, s.Credential)));

        // Port 1 has no listener, so only the error callback fires and no list comes back.
        Assert.Null(Fetch("http://127.0.0.1:1", out var error));
        Assert.NotNull(error);
    }
}

public class NoIceTests : GameTest
{
    [Fact]
    public void WithoutIceServersTheHostFallsBackToStun()
    {
        var coms = Build(PeerRole.Host).GetComponent<ComsManager>();
        Assert.True(Run(() => Logs.Contains("No IceServer found. Defaulting to google server")));
        Assert.Equal("stun:stun.l.google.com:19302", Field<NetworkConfig>(coms.hostPeer, "_netCfg").IceServers.Single().Urls[0]);
    }
}
