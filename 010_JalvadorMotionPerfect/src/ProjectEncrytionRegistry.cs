/*
 * Maps arbitrary keys to item encryptors and finds the one whose input type matches an item's
 * descriptor.
 */
using System.Collections.Generic;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class ProjectEncrytionRegistry : Dictionary<object, IProjectItemEncryptor>
    {
        public IProjectItemEncryptor FindEncryptorFor(IProjectItem item)
        {
            foreach (var e in this.Values)
            {
                // The first match in dictionary order wins, and null is returned when none match.
                if (e.InputType == item.Descriptor)
                    return e;
            }

            return null;
        }
    }
}
