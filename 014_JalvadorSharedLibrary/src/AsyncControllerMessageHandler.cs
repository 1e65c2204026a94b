namespace Jalvador.SharedLibrary
{
    /// <summary>A message the controller sent on its own (not as a reply), such as a channel 9 event line.</summary>
    public delegate void AsyncControllerMessageHandler(IController controller, string message);
}
