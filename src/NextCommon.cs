/*
 * Frames Steam networking messages by appending a channel byte on send and stripping it on
 * receive, so both ends must use this layout.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using Steamworks;

public abstract class NextCommon {
	protected const int MAX_MESSAGES = 256;

	protected EResult SendSocket(HSteamNetConnection conn, byte[] data, int channelId) {
		// Resize allocates a new array, so the caller's buffer is left unchanged and the extra
		// last byte carries the channel.
		Array.Resize<byte>(ref data, data.Length + 1);
		data[data.Length - 1] = (byte)channelId;

		GCHandle gch = GCHandle.Alloc(data, GCHandleType.Pinned);
		IntPtr pData = gch.AddrOfPinnedObject();
		// Channel 1 is sent unreliable and any other channel reliable; the pin keeps the buffer in
		// place for the native send until gch.Free.
		int nSendFlags = (channelId == 1 ? Constants.k_nSteamNetworkingSend_Unreliable : Constants.k_nSteamNetworkingSend_Reliable);
		EResult res = SteamNetworkingSockets.SendMessageToConnection(conn, pData, (uint)data.Length, nSendFlags, out long _);
		if (res != EResult.k_EResultOK)
			Debug.LogWarning($"Send issue: {res}");
		gch.Free();
		return res;
	}

	protected (byte[], int) ProcessMessage(IntPtr ptrs) {
		SteamNetworkingMessage_t msg = Marshal.PtrToStructure<SteamNetworkingMessage_t>(ptrs);
		byte[] data = new byte[msg.m_cbSize];
		Marshal.Copy(msg.m_pData, data, 0, msg.m_cbSize);
		// The native message is released once copied; the copy's last byte is then read as the
		// channel and trimmed off.
		NativeMethods.SteamAPI_SteamNetworkingMessage_t_Release(ptrs);
		int chanNum = data[data.Length - 1];
		Array.Resize(ref data, data.Length - 1);
		return (data, chanNum);
	}
}
