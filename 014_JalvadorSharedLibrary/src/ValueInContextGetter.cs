using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>Reads a value from the controller through the given communications context.</summary>
    public delegate bool ValueInContextGetter<T>(ICommunicationsContext context, out T value);

    /// <summary>Reads a value from the controller into a value that keeps its old content on failure.</summary>
    public delegate bool ValueInContextRefGetter<T>(ICommunicationsContext context, ref T value);
}
