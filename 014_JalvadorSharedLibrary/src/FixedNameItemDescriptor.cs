/*
 * Narrows a suffix-based item descriptor to a single item name. The name is stored without its
 * suffix, and IsDescriptorOfItem accepts an item only if the base check passes and its
 * suffix-stripped name equals that name, ignoring case.
 */
using System;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>A kind of item that exists under one fixed name only.</summary>
    public abstract class FixedNameItemDescriptor : FixedSuffixItemDescriptor
    {
        protected FixedNameItemDescriptor(string fixedName, string file_ext, Uri smallIconUri, string explainerText, bool canBeDuplicated, string name,
            ProgramType_t type, ProgramStorage_t storage, ProjectItemTypeCapabilities capabilities, List<string> fileExtensions)
            : base(file_ext, smallIconUri, explainerText, canBeDuplicated, name, type, storage, capabilities, fileExtensions)
        {
            // Stored without the suffix so that comparisons and display names work on the bare
            // name.
            FixedItemName = GetNameNoSuffix(fixedName);
        }

        public string FixedItemName { get; protected set; }

        public string FixedDisplayName
        {
            get { return GetDisplayName(FixedItemName); }
        }

        /// <summary>Only the fixed name, with or without the suffix, belongs to this descriptor.</summary>
        public override bool IsDescriptorOfItem(string name, ProgramType_t? type, ProgramStorage_t? storage)
        {
            // Both the base type, storage and name check and the name comparison must hold. The
            // comparison is ordinal and ignores case, so a name differing from the fixed name only
            // in letter case still matches.
            return base.IsDescriptorOfItem(name, type, storage)
                && String.Equals(GetNameNoSuffix(name), FixedItemName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
