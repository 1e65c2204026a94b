namespace Jalvador.SharedLibrary
{
    public interface IIntelligentDrive
    {
    }
}
