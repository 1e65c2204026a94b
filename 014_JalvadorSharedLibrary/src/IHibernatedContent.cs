namespace Jalvador.SharedLibrary
{
    public interface IHibernatedContent
    {
    }
}
