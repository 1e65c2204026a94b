namespace Jalvador.SharedLibrary
{
    /// <summary>Marks a drive parameter value shown in the drive pages (implemented by the drive plug-ins' parameter values).</summary>
    public interface IDriveParamValue
    {
    }
}
