namespace Jalvador.SharedLibrary
{
    /// <summary>Builds a plug-in's UI element (menu item, toolbar button...) for the main window element it goes into.</summary>
    public delegate object FetchUIObjectDelegate(object parent);
}
