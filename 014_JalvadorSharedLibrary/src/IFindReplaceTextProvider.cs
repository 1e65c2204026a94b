namespace Jalvador.SharedLibrary
{
    /// <summary>An editor that the find and replace commands search in.</summary>
    public interface IFindReplaceTextProvider
    {
        bool FindNext(IFindReplaceTextParams search, bool forward);
        bool ReplaceNext(IFindReplaceTextParams search, bool forward);
        int ReplaceAll(IFindReplaceTextParams search);
        bool CanReplace { get; }
        bool CanSearchBackwards { get; }
        string SelectedText { get; }
    }
}
