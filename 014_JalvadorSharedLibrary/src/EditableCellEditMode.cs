namespace Jalvador.SharedLibrary
{
    /// <summary>The click that puts an EditableCell into edit mode.</summary>
    public enum EditableCellEditMode
    {
        SingleClick,
        DoubleClick
    }
}
