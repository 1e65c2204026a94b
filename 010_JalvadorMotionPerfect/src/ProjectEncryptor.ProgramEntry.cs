using System.ComponentModel;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public partial class ProjectEncryptor
    {
        /// <summary>
        /// One item of the source project as the project encryptor lists it: the item itself and
        /// whether the user marked it for encryption. Nested, since ProgramProtocol.ProgramEntry
        /// (013) is the ProgramEntry of the files that import ProgramProtocol.
        /// </summary>
        public class ProgramEntry : NotifyPropertyChangedBase
        {
            private readonly IProjectItem _program;
            private bool _markForEncryption;

            public ProgramEntry(IProjectItem program)
            {
                _program = program;
                // Group changes of the item are passed on, the pages watch them on the entry.
                _program.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "EncryptionGroup")
                        NotifyPropertyChanged("EncryptionGroup");
                };
            }

            public IProjectItem Program
            {
                get { return _program; }
            }

            public string Name
            {
                get { return _program.DisplayName; }
            }

            public string EncryptionGroup
            {
                get { return _program.EncryptionGroup; }
            }

            /// <summary>
            /// An item already encrypted, or one that no registered encryptor handles, cannot be marked.
            /// </summary>
            public bool CanBeMarkedForEncryption
            {
                get { return !_program.IsItemEncrypted && _program.Project != null && _program.Project.CanProtectItem(_program); }
            }

            public bool MarkForEncryption
            {
                get { return _markForEncryption; }
                set
                {
                    if (_markForEncryption != value)
                    {
                        _markForEncryption = value;
                        NotifyPropertyChanged("MarkForEncryption");
                    }
                }
            }
        }
    }
}
