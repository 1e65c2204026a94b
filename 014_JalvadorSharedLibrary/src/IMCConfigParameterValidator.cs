/*
 * A single yes-or-no check applied to one configuration parameter.
 */
namespace Jalvador.SharedLibrary
{
    public interface  IMCConfigParameterValidator
    {
        bool Validate(IMCConfigParameter parameter);
    }
}
