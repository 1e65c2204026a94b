namespace Jalvador.SharedLibrary
{
    public interface IDocumentContentSerializer
    {
    }
}
