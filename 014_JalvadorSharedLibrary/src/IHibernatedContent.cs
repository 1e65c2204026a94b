using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>The saved state of a closed document, which can reopen it in a container.</summary>
    public interface IHibernatedContent
    {
        XElement ToXml();
        IDocumentControl AwakeIn(IDocumentContainer container, bool activate);
        bool Match(IHibernatedContent obj, out bool completeMatch);
    }
}
