/*
 * Adds one fixed file suffix to an item descriptor and bases its name conversions on it.
 * GetItemName removes the suffix from a name and GetFileName adds it, both through the base
 * helpers with FileSuffix. Subclasses use GetNameNoSuffix to compare names without the suffix.
 */
using System;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A kind of item whose files carry one fixed suffix: the item name is the name without it and
    /// the file name the name with it.
    /// </summary>
    public abstract class FixedSuffixItemDescriptor : ItemDescriptor
    {
        protected FixedSuffixItemDescriptor(string file_ext, Uri smallIconUri, string explainerText, bool canBeDuplicated, string name,
            ProgramType_t type, ProgramStorage_t storage, ProjectItemTypeCapabilities capabilities, List<string> fileExtensions)
            : this(file_ext, smallIconUri, explainerText, canBeDuplicated, name, type, storage, capabilities, 0, fileExtensions)
        {
        }

        protected FixedSuffixItemDescriptor(string file_ext, Uri smallIconUri, string explainerText, bool canBeDuplicated, string name,
            ProgramType_t type, ProgramStorage_t storage, ProjectItemTypeCapabilities capabilities, uint canCreateTestOrderId, List<string> fileExtensions)
            : base(smallIconUri, explainerText, canBeDuplicated, name, type, storage, capabilities, canCreateTestOrderId, fileExtensions)
        {
            // Set once here; GetItemName, GetFileName and GetNameNoSuffix all rely on this value.
            FileSuffix = file_ext;
        }

        public string FileSuffix { get; private set; }

        protected string GetNameNoSuffix(string name)
        {
            // Overload that fills in this descriptor's own suffix for the static helper.
            return GetNameNoSuffix(name, FileSuffix);
        }

        public override string GetItemName(string name)
        {
            return GetNameNoSuffix(name);
        }

        /// <summary>
        /// The opposite of GetItemName: it yields the name with the suffix added through the base
        /// helper.
        /// </summary>
        public override string GetFileName(string name)
        {
            return GetNameWithSuffix(name, FileSuffix);
        }
    }
}
