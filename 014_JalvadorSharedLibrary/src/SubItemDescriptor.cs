using System;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A kind of item that lives inside another item (a page in a design, a program in an IEC
    /// task); the owner's factory functions create and import its items.
    /// </summary>
    public class SubItemDescriptor : ItemDescriptorBase, ISubItemDescriptor
    {
        private readonly bool _itemNameIsFileName;
        private readonly ItemDescriptorBase _parentItemDescriptor;
        private readonly Func<IProject, string, ProgramStorage_t?, ISubItem> _creator;
        private readonly Func<IProject, string, string, ProgramStorage_t?, ISubItem> _importer;

        public SubItemDescriptor(Uri iconUri, string friendlyName, bool itemNameIsFileName, ItemDescriptorBase parentItemDescriptor,
            Func<IProject, string, ProgramStorage_t?, ISubItem> creator, Func<IProject, string, string, ProgramStorage_t?, ISubItem> importer,
            List<string> fileExtensions)
            : base(iconUri, friendlyName, true, friendlyName, fileExtensions)
        {
            _itemNameIsFileName = itemNameIsFileName;
            _parentItemDescriptor = parentItemDescriptor;
            _creator = creator;
            _importer = importer;
        }

        public override IItemDescriptorBase ParentItemDescriptor
        {
            get { return _parentItemDescriptor; }
        }

        /// <summary>When the item name is the file name, no extension is added.</summary>
        public override string GetFileName(string name)
        {
            return _itemNameIsFileName ? name : base.GetFileName(name);
        }

        public ISubItem CreateSubItem(IProject project, string name, ProgramStorage_t? storage)
        {
            return _creator(project, name, storage);
        }

        public ISubItem ImportSubItem(IProject project, string name, string fileName, ProgramStorage_t? storage)
        {
            return _importer(project, name, fileName, storage);
        }
    }
}
