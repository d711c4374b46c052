/*
 * Tests the version handshake over two joined in-memory RPC ends. A client sends its version under
 * WeaponHolsterOverhaul_VersionCheck before its peer info, and a mismatch is answered with an
 * Error call carrying ErrorVersion. A refused client is kept out of the server's peers. On the
 * client side, the plug-in sends its own version on connect and adds both versions to the connect
 * error text.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace WeaponHolsterOverhaul.Tests;

public class VersionCheckTests : Host {
    /// <summary>
    /// The status as the int an Error call carries.
    /// </summary>
    private const int ErrorVersion = (int)ZNet.ConnectionStatus.ErrorVersion;

    // A client connects to the server, sends this version and then its peer info. Returns both ends and the errors it got.
    private static (ZRpc server, ZRpc client, List<int> errors) Connect(ZNet znet, string version) {
        var (server, client) = ZRpc.CreatePair("server", "client");
        var errors = new List<int>();
        // Only the client end has an Error handler, so every error the server sends lands in this
        // list; calls without a handler are dropped.
        client.Register<int>("Error", (_, error) => errors.Add(error));
        // OnNewConnection registers the server's handlers before the client calls; as server it
        // sends no peer info first.
        znet.OnNewConnection(new ZNetPeer(server));
        client.Invoke("WeaponHolsterOverhaul_VersionCheck", Package(version));
        client.Invoke("PeerInfo", new ZPackage());
        return (server, client, errors);
    }

    private static ZPackage Package(string text) {
        var pkg = new ZPackage();
        pkg.Write(text);
        return pkg;
    }

    [Fact]
    public void ServerAcceptsPeersOfItsVersionRefusesOthersAndForgetsThemOnDisconnect() {
        ZNet.m_isServer = true;
        var znet = new GameObject("ZNet").AddComponent<ZNet>();
        // "1.0.1" matches the plug-in; "1.0.0" draws two ErrorVersion calls, and only the matching
        // client's server end counts as a peer.
        var same = Connect(znet, "1.0.1");
        var other = Connect(znet, "1.0.0");
        Assert.Empty(same.errors);
        Assert.Equal(new[] { ErrorVersion, ErrorVersion }, other.errors);
        Assert.Equal(new[] { same.server }, znet.m_peers.Select(peer => peer.m_rpc));

        // After a disconnect, that client's next peer info is refused as if no version had been
        // sent, and no peer is added.
        znet.Disconnect(znet.m_peers[0]);
        same.client.Invoke("PeerInfo", new ZPackage());
        Assert.Equal(new[] { ErrorVersion }, same.errors);
        Assert.Empty(znet.m_peers);
    }

    [Fact]
    public void ClientShowsTheNeededVersionOnTheConnectErrorScreen() {
        ZNet.m_isServer = false;
        var znet = new GameObject("ZNet").AddComponent<ZNet>();
        var (client, server) = ZRpc.CreatePair("client", "server");
        string sentVersion = null;
        // Records the version the plug-in sends when the connection opens, then answers with a
        // needed 1.2.0 and an error that sets the status.
        server.Register<ZPackage>("WeaponHolsterOverhaul_VersionCheck", (_, pkg) => sentVersion = pkg.ReadString());
        znet.OnNewConnection(new ZNetPeer(client));
        server.Invoke("WeaponHolsterOverhaul_VersionCheck", Package("1.2.0"));
        server.Invoke("Error", ErrorVersion);

        var startup = new GameObject("FejdStartup").AddComponent<FejdStartup>();
        startup.m_connectionFailedPanel = new GameObject("Connection failed");
        startup.m_connectionFailedPanel.SetActive(false);
        startup.m_connectionFailedError = new GameObject("Error").AddComponent<Text>();
        // The panel opens only for a status at or above ErrorVersion; the text is the status name
        // followed by the installed and needed versions.
        startup.ShowConnectError();
        Assert.Equal("1.0.1", sentVersion);
        Assert.True(startup.m_connectionFailedPanel.activeSelf);
        Assert.Equal("ErrorVersion\nWeaponHolsterOverhaul Installed: 1.0.1\n Needed: 1.2.0", startup.m_connectionFailedError.text);
    }
}
