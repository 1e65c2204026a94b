/*
 * A target that runs a quick find from find-replace parameters.
 */
namespace Jalvador.SharedLibrary
{
    public interface IQuickFindTarget
    {
        void QuickFind(IFindReplaceTextParams p); 
    }
}
