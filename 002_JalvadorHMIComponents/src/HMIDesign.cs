/*
 * Holds the target parameters of an HMI design: platform, screen size, and minimum client and
 * platform versions, each with change notification. Setters raise PropertyChanged only when the
 * value actually changes. Platform and ScreenSize also raise ShortDescription, because that text
 * is built from them. The compatibility checks and CopyParametersFrom consider only platform and
 * screen size; the versions and the owner are neither compared nor copied.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Jalvador.TGDLib;
using Jalvador.HMIComponents.Properties;
using System.ComponentModel;

namespace Jalvador.HMIComponents
{
    public class HMIDesign : INotifyPropertyChanged
    {
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot turn the call into a null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion 

        private static List<TGT> _tgTemplates = new List<TGT>();
        public object Owner
        {
            get
            {
                return _owner;
            }
            set
            {
                if (_owner != value)
                {
                    _owner = value;
                    NotifyPropertyChanged("Owner");
                }
            }
        }
        object _owner;

        public HMIDesign(object owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// New designs start on the Generic platform until a caller or CopyParametersFrom sets one.
        /// </summary>
        Platform _platform = Platform.Generic;

        /// <summary>
        /// The target platform of this HMI file
        /// </summary>
        public Platform Platform
        {
            get { return _platform; }
            set
            {
                if (_platform != value)
                {
                    _platform = value;
                    NotifyPropertyChanged("Platform");
                    NotifyPropertyChanged("ShortDescription");
                }
            }
        }


        /// <summary>
        /// Version overloads != to compare by value, so assigning an equal but separate Version
        /// instance raises no notification.
        /// </summary>
        Version _minClientVersion = new Version(1, 0, 0, 0);

        public Version MinClientVersion
        {
            get { return _minClientVersion; }
            set
            {
                if ( _minClientVersion != value)
                {
                    _minClientVersion = value;
                    NotifyPropertyChanged("MinClientVersion");
                }
            }
        }

        /// <summary>
        /// The comparison is an exact floating-point equality, so even a tiny difference counts as
        /// a change and raises the event.
        /// </summary>
        double _minPlatformVersion = 1.0;

        public double MinPlatformVersion
        {
            get { return _minPlatformVersion; }
            set
            {
                if (_minPlatformVersion != value)
                {
                    _minPlatformVersion = value;
                    NotifyPropertyChanged("MinPlatformVersion");
                }
            }
        }

        /// <summary>
        /// Left unset, the size is Size.Empty, 0x0, which ShortDescription renders as "0x0".
        /// </summary>
        Size _screenSize;

        public Size ScreenSize
        {
            get { return _screenSize; }
            set
            {
                if (_screenSize != value)
                {
                    _screenSize = value;
                    NotifyPropertyChanged("ScreenSize");
                    NotifyPropertyChanged("ShortDescription");
                }
            }
        }

        public string ShortDescription
        {
            // The platform enum value is printed by name; for example, Generic with an 800x480
            // screen gives "Generic, 800x480".
            get { return string.Format("{0}, {1}x{2}", Platform, ScreenSize.Width, ScreenSize.Height); }
        }

        public bool IsCompatibleTo(Platform platform, Size size)
        {
            // Size.Equals compares width and height, so only an exact match on both dimensions and
            // on the platform counts as compatible.
            return Platform == platform && size.Equals(ScreenSize);
        }

        public bool IsCompatibleTo(HMIDesign device)
        {
            return IsCompatibleTo(device.Platform, device.ScreenSize);
        }

        public void CopyParametersFrom(HMIDesign src)
        {
            // The check runs before any assignment, so a null source leaves this design unchanged.
            if (src == null) { throw new ArgumentNullException("src"); }

            // Each setter raises its own notifications, so copying a design that differs in both
            // platform and size raises ShortDescription twice.
            Platform = src.Platform;
            ScreenSize = src.ScreenSize;
        }
    }
}
