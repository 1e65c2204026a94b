/*
 * Extends the base find/replace parameters with one shared list of the item types that can be
 * searched. The list is built once from the registry descriptors, leaves out encrypted and
 * unsupported types, and starts with every entry selected. TargetItemTypes returns the descriptors
 * still ticked. The list is static, so every instance and every targets control sees the same
 * selections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    public class FindReplaceTextParams : FindReplaceTextParamsBase
    {
        /// <summary>
        /// List of all supported text types in the registry
        /// </summary>
        public static List<ProjectItemDescriptorType> DescriptorItems = new List<ProjectItemDescriptorType>(
            RegistryProjectItemDescriptors.Descriptors.Where(d => !ProgramTypeExtensions.IsEncrypted(d.Type) && ProgramTypeExtensions.IsSupportedType(d.Type)).Select(d => new ProjectItemDescriptorType(d) { IsSelected = true }));

        /// <summary>
        /// List of all text types the user has selected
        /// </summary>
        public IEnumerable<IProjectItemDescriptor> TargetItemTypes
        {
            // Deferred, so each enumeration reflects the current ticks.
            get
            {
                return from i in DescriptorItems where i.IsSelected select i.Descriptor;
            }
        }

        /// <summary>
        /// Wraps a descriptor with a selection flag that list checkboxes can bind to.
        /// </summary>
        public class ProjectItemDescriptorType : INotifyPropertyChanged
        {
            private bool _isSelected;
            private IProjectItemDescriptor _descriptor;

            public event PropertyChangedEventHandler PropertyChanged;
            protected void NotifyPropertyChanged(String propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }// NotifyPropertyChanged

            public ProjectItemDescriptorType(IProjectItemDescriptor descriptor)
            {
                _descriptor = descriptor;
            }

            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    // PropertyChanged is raised only when the value actually changes.
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        NotifyPropertyChanged("IsSelected");
                    }
                }
            }

            public IProjectItemDescriptor Descriptor
            {
                get
                {
                    return _descriptor;
                }
            }
        } // ProjectItemDescriptorType
    }// FindReplaceTextParams
}// Jalvador.MotionPerfect
