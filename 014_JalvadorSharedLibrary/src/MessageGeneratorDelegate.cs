/*
 * Callback with no arguments that returns a string, built only when it is invoked.
 */
namespace Jalvador.SharedLibrary
{
    public delegate string MessageGeneratorDelegate();
}
