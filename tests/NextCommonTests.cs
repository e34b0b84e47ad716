using System;
using System.Runtime.InteropServices;
using Steamworks;
using Xunit;

public class NextCommonTests
{
    // Como lo usa un transporte: envía por SendSocket y lee lo recibido con ProcessMessage
    class Transport : NextCommon
    {
        public EResult Send(uint conn, byte[] data, int channelId) => SendSocket(new HSteamNetConnection(conn), data, channelId);

        public (byte[] sent, int flags, byte[] data, int channel) Receive(uint conn)
        {
            var ptrs = new IntPtr[MAX_MESSAGES];
            Assert.Equal(1, SteamNetworkingSockets.ReceiveMessagesOnConnection(new HSteamNetConnection(conn), ptrs, MAX_MESSAGES));
            var msg = Marshal.PtrToStructure<SteamNetworkingMessage_t>(ptrs[0]);
            // The wire bytes and flags are copied before ProcessMessage so they can be compared
            // with what it returns.
            byte[] sent = new byte[msg.m_cbSize];
            Marshal.Copy(msg.m_pData, sent, 0, sent.Length);
            var (data, channel) = ProcessMessage(ptrs[0]);
            return (sent, msg.m_nFlags, data, channel);
        }
    }

    [Fact]
    public void SendSocketAppendsTheChannelAndProcessMessageTakesItOff()
    {
        var transport = new Transport();
        byte[] data = { 10, 20, 30 };
        // Channel 1 must go unreliable and channel 0 reliable.
        foreach (var (channel, flags) in new[] { (1, Constants.k_nSteamNetworkingSend_Unreliable), (0, Constants.k_nSteamNetworkingSend_Reliable) })
        {
            Assert.Equal(EResult.k_EResultOK, transport.Send(7, data, channel));
            var received = transport.Receive(7);
            // SendSocket appends the channel as one trailing byte, e.g. {10, 20, 30} on channel 1
            // goes out as {10, 20, 30, 1}.
            Assert.Equal(new byte[] { 10, 20, 30, (byte)channel }, received.sent);
            Assert.Equal(flags, received.flags);
            Assert.Equal(data, received.data);
            Assert.Equal(channel, received.channel);
        }
        // Connection handle 0 is the invalid handle in Steamworks.
        Assert.Equal(EResult.k_EResultInvalidParam, transport.Send(0, data, 0));
    }
}
