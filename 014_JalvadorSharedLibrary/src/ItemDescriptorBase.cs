using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The names, icon and file extensions of a kind of item. An item's name is its name as given; its
    /// file name adds the first file extension.
    /// </summary>
    public abstract class ItemDescriptorBase : IItemDescriptorBase
    {
        private static readonly IItemDescriptorBase[] _none = new IItemDescriptorBase[0];

        protected ItemDescriptorBase(Uri smallIconUri, string explainerText, bool canBeDuplicated, string name, List<string> fileExtensions)
        {
            IconUri = smallIconUri;
            FriendlyName = explainerText;
            CanBeDuplicated = canBeDuplicated;
            ItemType = name;
            FileExtensions = fileExtensions ?? new List<string>();
        }

        public string ItemType { get; private set; }
        public string FriendlyName { get; private set; }
        public Uri IconUri { get; private set; }
        public bool CanBeDuplicated { get; private set; }
        public List<string> FileExtensions { get; private set; }

        IEnumerable<string> IItemDescriptorBase.FileExtensions
        {
            get { return FileExtensions; }
        }

        public virtual IEnumerable<IItemDescriptorBase> DependencyTypes
        {
            get { return _none; }
        }

        public virtual IEnumerable<IItemDescriptorBase> SubItemDescriptors
        {
            get { return _none; }
        }

        public virtual IItemDescriptorBase ParentItemDescriptor
        {
            get { return null; }
        }

        public virtual string GetItemName(string name)
        {
            return name;
        }

        public virtual string GetFileName(string name)
        {
            string ext = FileExtensions.FirstOrDefault();
            return String.IsNullOrEmpty(ext) ? name : name + ext;
        }

        public virtual string GetDisplayName(string name)
        {
            return name;
        }

        /// <summary>The name with the suffix added, unless it already ends with it (case ignored).</summary>
        protected static string GetNameWithSuffix(string name, string suffix)
        {
            if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(suffix) || name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                return name;
            return name + suffix;
        }

        /// <summary>The name without the suffix, if it ends with it (case ignored).</summary>
        protected static string GetNameNoSuffix(string name, string suffix)
        {
            if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(suffix) || !name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                return name;
            return name.Substring(0, name.Length - suffix.Length);
        }

        public override string ToString()
        {
            return FriendlyName;
        }
    }
}
