/*
 * Flag tests: IsSet is true only when every bit of mask is set, and AnyOf when at least one is
 * set; an empty mask gives true and false respectively.
 */
namespace Jalvador.SharedLibrary
{
    public static class ProjectItemTypeCapabilitiesExensions
    {
        public static bool IsSet(this ProjectItemTypeCapabilities flags, ProjectItemTypeCapabilities mask)
        {
            return ((flags & mask) == mask);
        }

        public static bool AnyOf(this ProjectItemTypeCapabilities flags, ProjectItemTypeCapabilities mask)
        {
            return ((flags & mask) != 0);
        }
    }
}
