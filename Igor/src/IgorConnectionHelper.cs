/*
 * Adds extension methods on IConnection in the global namespace: a Send of a whole array, and
 * tests for the Connected, Disconnected and Connecting states.
 */
using Igor;

public static class IgorConnectionHelper
{
    public static void Send(this IConnection conn, byte[] data)
    {
        conn.Send(data, data.Length);
    }

    public static bool IsConnected(this IConnection conn)
    {
        return conn.State == ConnectionState.Connected;
    }

    public static bool IsDisconnected(this IConnection conn)
    {
        return conn.State == ConnectionState.Disconnected;
    }

    public static bool IsConnecting(this IConnection conn)
    {
        return conn.State == ConnectionState.Connecting;
    }
}
