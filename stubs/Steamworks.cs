// Stand-in for Steamworks.NET (the Steam client's networking), plain and with no Steam: a message sent on a
// connection is queued for that connection, as its peer would receive it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultInvalidParam = 8 }

    public record struct HSteamNetConnection(uint m_HSteamNetConnection);

    public static class Constants
    {
        public const int k_nSteamNetworkingSend_Unreliable = 0;
        public const int k_nSteamNetworkingSend_Reliable = 8;
    }

    public struct SteamNetworkingMessage_t
    {
        public IntPtr m_pData;
        public int m_cbSize;
        public int m_nFlags;
    }

    public static class SteamNetworkingSockets
    {
        static readonly Dictionary<HSteamNetConnection, Queue<IntPtr>> queued = new();

        /// <summary>
        /// Message number is always 0 here, where Steam numbers each sent message. Any nonzero
        /// handle is accepted and size is unchecked, while Steam returns k_EResultInvalidParam for
        /// an invalid handle or an oversize message.
        /// </summary>
        public static EResult SendMessageToConnection(HSteamNetConnection hConn, IntPtr pData, uint cbData, int nSendFlags, out long pOutMessageNumber)
        {
            pOutMessageNumber = 0;
            if (hConn.m_HSteamNetConnection == 0)
                return EResult.k_EResultInvalidParam;
            byte[] data = new byte[cbData];
            Marshal.Copy(pData, data, 0, data.Length);
            var message = new SteamNetworkingMessage_t { m_pData = Marshal.AllocHGlobal(data.Length), m_cbSize = data.Length, m_nFlags = nSendFlags };
            Marshal.Copy(data, 0, message.m_pData, data.Length);
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf<SteamNetworkingMessage_t>());
            Marshal.StructureToPtr(message, ptr, false);
            if (!queued.TryGetValue(hConn, out var queue))
                queued[hConn] = queue = new Queue<IntPtr>();
            queue.Enqueue(ptr);
            return EResult.k_EResultOK;
        }

        public static int ReceiveMessagesOnConnection(HSteamNetConnection hConn, IntPtr[] ppOutMessages, int nMaxMessages)
        {
            int count = 0;
            if (queued.TryGetValue(hConn, out var queue))
                while (count < nMaxMessages && queue.Count > 0)
                    ppOutMessages[count++] = queue.Dequeue();
            return count;
        }
    }

    public static class NativeMethods
    {
        public static void SteamAPI_SteamNetworkingMessage_t_Release(IntPtr msg)
        {
            Marshal.FreeHGlobal(Marshal.PtrToStructure<SteamNetworkingMessage_t>(msg).m_pData);
            Marshal.FreeHGlobal(msg);
        }
    }
}
