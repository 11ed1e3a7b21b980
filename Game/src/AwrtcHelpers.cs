/*
 * Fetches the ICE server list over HTTP inside a Unity coroutine and turns the JSON reply into
 * IceServer objects, handing them to onSuccess. Each JSON entry may give its addresses as url,
 * urls or urlsArray; every non-blank address becomes its own IceServer that carries that entry's
 * username and credential. Network and parse failures go to onError as a message rather than
 * surfacing as exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Byn.Awrtc;

[Serializable]
public class IceServerDTO
{
    public string url;
    public string urls;
    public string[] urlsArray;
    public string username;
    public string credential;
}

[Serializable]
public class IceResponse
{
    public IceServerDTO[] iceServers;
}

public static class AwrtcHelpers
{
    public static IEnumerator FetchIceServers(string iceBase, Action<List<IceServer>> onSuccess, Action<string> onError)
    {
        string url = iceBase.TrimEnd('/') + "/ice";
        using (var req = UnityWebRequest.Get(url))
        {
            // Timeout is in seconds; a timed-out request ends with a non-success result and takes
            // the onError path.
            req.timeout = 15;
            yield return req.SendWebRequest();

            if (req.result != UnityWebRequest.Result.Success)
            {
                onError?.Invoke(req.error ?? "Network error");
                yield break;
            }

            try
            {
                // Fields missing from the JSON stay null on the DTO, which is why each one is
                // null-checked below.
                var wrapped = JsonUtility.FromJson<IceResponse>(req.downloadHandler.text);
                var list = new List<IceServer>();
                if (wrapped?.iceServers != null)
                {
                    foreach (var i in wrapped.iceServers)
                    {
                        if (i == null) continue;
                        var allUrls = new List<string>();
                        if (!string.IsNullOrEmpty(i.url)) allUrls.Add(i.url);
                        if (!string.IsNullOrEmpty(i.urls)) allUrls.Add(i.urls);
                        if (i.urlsArray != null && i.urlsArray.Length > 0)
                            allUrls.AddRange(i.urlsArray);

                        foreach (var u in allUrls)
                        {
                            if (string.IsNullOrWhiteSpace(u)) continue;
                            // Only STUN addresses lose their query string, e.g.
                            // "stun:h:3478?transport=udp" becomes "stun:h:3478"; other schemes are
                            // passed through unchanged.
                            string clean = u.StartsWith("stun:", StringComparison.OrdinalIgnoreCase)
                                ? u.Split('?')[0]
                                : u;
                            list.Add(new IceServer(clean, i.username, i.credential));
                        }
                    }
                }

                // The list can be empty, when there is no iceServers array or every address is
                // blank.
                onSuccess?.Invoke(list);
            }
            catch (Exception ex)
            {
                onError?.Invoke("ICE JSON parse error: " + ex.Message);
            }
        }
    }
}
