/*
 * Exception that carries the project item whose load failed, with the failure text as its message.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public class ProjectItemLoadFailedException : Exception
    {
        public IProjectItem Item
        {
            get;
            private set;
        }

        public ProjectItemLoadFailedException(IProjectItem item, string failure)
            : base(failure)
        {
            Item = item;
        }
    }
}
