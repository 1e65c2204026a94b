/*
 * Operation outcomes; OK is zero, so a default value of this type reads as success.
 */
namespace Jalvador.SharedLibrary
{
    public enum OperationResult
    {
        OK,
        UserCancel,
        Error,
        None,
        Retry
    }
}
