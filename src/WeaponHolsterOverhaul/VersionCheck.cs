/*
 * Checks that both ends of a connection run the same mod version before the game handshake may
 * finish. On each new connection a handler is registered and the local version is sent. The
 * receiving side compares the strings. On a mismatch it stores a message for the client's error
 * dialog, and the server also sends a version error. On a match the server records the peer in
 * ValidatedPeers. The server's peer-info prefix refuses any peer not in that list, and
 * disconnecting removes it again.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace WeaponHolsterOverhaul.WHO.Utils;

[HarmonyPatch]
internal class VersionCheck {
    [HarmonyPrefix] [HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
    private static void OnNewConnection_Prefix(ZNetPeer peer, ref ZNet __instance)
    {
        WHOPlugin.WHOLogger.LogDebug("Registering version RPC Handler.");
        // Server and client both run this, so each side sends its version and checks the one it
        // receives.
        peer.m_rpc.Register<ZPackage>("WeaponHolsterOverhaul_VersionCheck", RpcHandlers.RPC_WeaponHolsterOverhaul_Version);
        WHOPlugin.WHOLogger.LogDebug("Invoking version check");
        ZPackage package = new ZPackage();
        package.Write(WHOPlugin.modVersion);
        peer.m_rpc.Invoke("WeaponHolsterOverhaul_VersionCheck", package);
    }

    [HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_PeerInfo))]
    private static class ZnetRpcPeerInfoPatch
    {
        private static bool Prefix(ZRpc rpc, ZPackage pkg, ref ZNet __instance)
        {
            // Clients and already validated peers fall through to the game's own handler.
            // Returning false skips that handler, so an unvalidated peer never completes the
            // handshake.
            if (!__instance.IsServer() || RpcHandlers.ValidatedPeers.Contains(rpc)) return true;
            WHOPlugin.WHOLogger.LogWarning($"Peer ({rpc.m_socket.GetHostName()}) never sent version or couldn't due to previous disconnect, disconnecting.");
            rpc.Invoke("Error", (int)ZNet.ConnectionStatus.ErrorVersion);
            return false;
        }

        private static void Postfix(ZNet __instance) {
            // Runs after every peer-info call on client and server alike, sending an empty routed
            // request named RequestAdminSync to the server peer.
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), "RequestAdminSync", new ZPackage());
        }
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.ShowConnectError))]
    private static void ShowConnectionError_Postfix(FejdStartup __instance) {
        // The text is only appended while the failure panel is showing. ConnectionError stays
        // empty unless a version mismatch set it.
        if (!__instance.m_connectionFailedPanel.activeSelf) return;
        __instance.m_connectionFailedError.resizeTextMaxSize = 25;
        __instance.m_connectionFailedError.resizeTextMinSize = 15;
        __instance.m_connectionFailedError.text += "\n" + WHOPlugin.ConnectionError;
    }

    [HarmonyPrefix] [HarmonyPatch(typeof(ZNet), nameof(ZNet.Disconnect))]
    private static void ZNetDisconnect_Prefix(ZNetPeer peer, ref ZNet __instance) {
        if (!__instance.IsServer()) return;
        WHOPlugin.WHOLogger.LogInfo($"Peer ({peer.m_rpc.m_socket.GetHostName()}) disconnected, removing from validated list.");
        // Removal is by ZRpc reference. A peer that was never validated is simply absent, and
        // List.Remove then returns false without error.
        RpcHandlers.ValidatedPeers.Remove(peer.m_rpc);
    }

    private static class RpcHandlers {
        public static readonly List<ZRpc> ValidatedPeers = new();
        public static void RPC_WeaponHolsterOverhaul_Version(ZRpc rpc, ZPackage pkg) {
            string remoteVersion = pkg.ReadString();
            WHOPlugin.WHOLogger.LogInfo("Version check, local: " + WHOPlugin.modVersion + ", remote: " + remoteVersion);
            if (remoteVersion != WHOPlugin.modVersion){
                WHOPlugin.ConnectionError = $"WeaponHolsterOverhaul Installed: {WHOPlugin.modVersion}\n Needed: {remoteVersion}";
                if (!ZNet.instance.IsServer()) return;
                WHOPlugin.WHOLogger.LogWarning($"Peer ({rpc.m_socket.GetHostName()}) has incompatible version, disconnecting.");
                rpc.Invoke("Error", (int)ZNet.ConnectionStatus.ErrorVersion);
            } else {
                if (!ZNet.instance.IsServer())
                {
                    WHOPlugin.WHOLogger.LogInfo("Received same version from server!");
                }
                else
                {
                    WHOPlugin.WHOLogger.LogInfo($"Adding peer ({rpc.m_socket.GetHostName()}) to validated list.");
                    ValidatedPeers.Add(rpc);
                }
            }
        }
    }
}
