/*
 * Handler shape for connection state changes, taking a sender and ConnectionStateChangeArgs.
 */
namespace Jalvador.SharedLibrary
{
    public delegate void OnConnectionStateChange(object sender, ConnectionStateChangeArgs e);
}
