// Stand-in for Valheim's assembly_valheim: the network, within one process. Two ZRpc ends are joined by in-memory sockets;
// a call reaches the handler registered under its name at the other end, and is dropped where there is none.
// Also the start screen's connect error panel.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class ZPackage {
    private readonly MemoryStream m_stream = new();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage() {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data) : this() {
        m_writer.Write(data);
        m_stream.Position = 0;
    }

    public void Write(string data) => m_writer.Write(data);

    public void Write(int data) => m_writer.Write(data);

    public void Write(ZPackage pkg) {
        byte[] data = pkg.GetArray();
        m_writer.Write(data.Length);
        m_writer.Write(data);
    }

    public string ReadString() => m_reader.ReadString();

    public int ReadInt() => m_reader.ReadInt32();

    public ZPackage ReadPackage() => new(m_reader.ReadBytes(m_reader.ReadInt32()));

    public byte[] GetArray() => m_stream.ToArray();
}

public class ZSocket {
    private readonly string m_hostName;
    internal ZRpc m_remote;

    public ZSocket(string hostName) => m_hostName = hostName;

    // The host at the other end.
    public string GetHostName() => m_hostName;
}

public class ZRpc {
    private readonly Dictionary<string, Action<ZPackage>> m_functions = new();
    public ZSocket m_socket;

    // Two joined ends: the first is on hostA, the second on hostB.
    public static (ZRpc, ZRpc) CreatePair(string hostA, string hostB) {
        var a = new ZRpc { m_socket = new ZSocket(hostB) };
        var b = new ZRpc { m_socket = new ZSocket(hostA) };
        a.m_socket.m_remote = b;
        b.m_socket.m_remote = a;
        return (a, b);
    }

    public void Register<T>(string name, Action<ZRpc, T> f) =>
        m_functions[name] = pkg => f(this, (T)(typeof(T) == typeof(int) ? pkg.ReadInt() : (object)pkg.ReadPackage()));

    public void Invoke(string method, params object[] parameters) {
        var pkg = new ZPackage();
        foreach (object parameter in parameters) {
            if (parameter is ZPackage package) pkg.Write(package);
            else pkg.Write((int)parameter);
        }
        if (m_socket.m_remote.m_functions.TryGetValue(method, out var f)) f(new ZPackage(pkg.GetArray()));
    }
}

public class ZNetPeer {
    public ZRpc m_rpc;

    public ZNetPeer(ZRpc rpc) => m_rpc = rpc;
}

public class ZNet : MonoBehaviour {
    public static ZNet instance;
    public static bool m_isServer;
    private static ConnectionStatus m_connectionStatus;
    public readonly List<ZNetPeer> m_peers = new();

    public enum ConnectionStatus { None, Connected, ErrorVersion }

    private void Awake() {
        instance = this;
        m_connectionStatus = ConnectionStatus.None;
        ZRoutedRpc.instance = new ZRoutedRpc();
    }

    public bool IsServer() => m_isServer;

    public static ConnectionStatus GetConnectionStatus() => m_connectionStatus;

    public void OnNewConnection(ZNetPeer peer) {
        peer.m_rpc.Register<ZPackage>("PeerInfo", RPC_PeerInfo);
        peer.m_rpc.Register<int>("Error", RPC_Error);
        if (!m_isServer) peer.m_rpc.Invoke("PeerInfo", new ZPackage());
    }

    // The server answers a client's peer info with its own; each end then counts the other among its peers.
    public void RPC_PeerInfo(ZRpc rpc, ZPackage pkg) {
        m_peers.Add(new ZNetPeer(rpc));
        if (m_isServer) rpc.Invoke("PeerInfo", new ZPackage());
        else m_connectionStatus = ConnectionStatus.Connected;
    }

    private void RPC_Error(ZRpc rpc, int error) => m_connectionStatus = (ConnectionStatus)error;

    public void Disconnect(ZNetPeer peer) => m_peers.RemoveAll(p => p.m_rpc == peer.m_rpc);
}

public class ZRoutedRpc {
    public static ZRoutedRpc instance;
    private readonly Dictionary<string, Action<long, ZPackage>> m_functions = new();
    private readonly long m_id = DateTime.Now.Ticks;

    // Within one process this peer routes its own calls, as the server.
    public long GetServerPeerID() => m_id;

    public void Register(string name, Action<long, ZPackage> f) => m_functions[name] = f;

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters) {
        if (targetPeerID == m_id && m_functions.TryGetValue(methodName, out var f)) f(m_id, (ZPackage)parameters[0]);
    }
}

public class FejdStartup : MonoBehaviour {
    public GameObject m_connectionFailedPanel;
    public Text m_connectionFailedError;

    // An error status shows the panel with the status's text.
    public void ShowConnectError() {
        var status = ZNet.GetConnectionStatus();
        if (status < ZNet.ConnectionStatus.ErrorVersion) return;
        m_connectionFailedPanel.SetActive(true);
        m_connectionFailedError.text = status.ToString();
    }
}
