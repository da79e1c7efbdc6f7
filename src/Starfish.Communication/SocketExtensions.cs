using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Starfish.Communication
{
  /// <summary>
  /// Extensions for <see cref="Socket"/>.
  /// </summary>
  internal static class SocketExtensions
  {
    // ReSharper disable once InconsistentNaming
    private const int WSAEWOULDBLOCK = 10035;

    /// <summary>
    /// Enables TCP keepalive, then sets the idle time before the first probe and the interval
    /// between probes, both in milliseconds.
    /// </summary>
    public static void SetTcpKeepAlive(Socket socket, TimeSpan keepAliveTime, TimeSpan keepAliveInterval)
    {
      socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);

      uint dummy = 0;
      // Milliseconds are truncated to uint, so 30 seconds gives 30000.
      uint on = (uint)keepAliveTime.TotalMilliseconds;
      uint interval = (uint)keepAliveInterval.TotalMilliseconds;

      int size = Marshal.SizeOf(dummy);
      // Three uint fields: on/off flag, keepalive time and keepalive interval.
      var inOptionValues = new byte[size * 3]; // 4 * 3 = 12

      BitConverter.GetBytes(on).CopyTo(inOptionValues, 0);
      // The on/off field takes any nonzero value, so the time is reused; a keepAliveTime of zero
      // turns keepalive off.
      BitConverter.GetBytes(on).CopyTo(inOptionValues, size);
      BitConverter.GetBytes(interval).CopyTo(inOptionValues, size * 2);

      socket.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);
    }

    /// <summary>
    /// Check whether <see cref="Socket"/> is connected or not.
    /// </summary>
    /// <returns><c>true</c> if <see cref="Socket"/> is connected, otherwise <c>false</c>.</returns>
    /// <remarks>
    /// The Client can become disconnected at any time.
    /// It is recommended that <see cref="IsConnected"/> is used just before sending packets,
    /// and socket error handling is carried out for all <see cref="Socket"/> operations.
    /// </remarks>
    public static bool IsConnected(Socket socket)
    {
      bool blockingState = socket.Blocking;
      try
      {
        byte[] tmp = new byte[0];
        // A zero-byte non-blocking send probes the connection without sending data. WSAEWOULDBLOCK
        // still means connected.
        socket.Blocking = false;
        socket.Send(tmp, 0, SocketFlags.None);
        return true;
      }
      catch (SocketException e)
      {
        return e.NativeErrorCode.Equals(WSAEWOULDBLOCK);
      }
      finally
      {
        // Restores the caller's blocking mode whatever the probe result.
        socket.Blocking = blockingState;
      }
    }
  }
}
