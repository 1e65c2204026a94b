namespace Jalvador.SharedLibrary
{
    public interface IItemContentsManager
    {
    }
}
