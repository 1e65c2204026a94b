namespace Jalvador.SharedLibrary
{
    /// <summary>An intelligent device that holds some of the controller's IO lines.</summary>
    public interface IIntelligentIODevice
    {
        bool OwnsIOLine(IIOLine line);
    }
}
