/*
 * Builds a platform-specific catalogue of components by copying entries from the standard TGT that
 * the repository returns for the platform. Components are copied on demand and are never
 * duplicated. Each copy keeps only the properties and events marked as used. PrivateProperty
 * remembers the default it copied, so a locally changed default can be detected and put back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Jalvador.TGDLib.Properties;

namespace Jalvador.TGDLib {
	public class PrivateTGT:TGT {		
		Platform _platform;
		TGT _parentTGT;
		public Platform Platform {
			get { return _platform; }
		}
		public TGT ParentTGT {
			get {
				return _parentTGT;
			}
		}

		public PrivateTGT(Platform platform) {
			_platform = platform;
			// If the repository has no TGT for the platform, the check below throws, so every
			// constructed instance has a non-null ParentTGT.
			_parentTGT = TGTRepository.GetItem(platform);//We take standard TGT here
			if(_parentTGT == null)
				throw new ApplicationException("No TGT for platform: " + _platform);
		}

		public  PrivateComponent AddComponent(Control control) {
			return AddComponent(control.GetType().FullName);
		}
		public PrivateComponent AddComponent(string typeName) {
			// If a copy with this type name already exists, it is returned as-is, so repeated
			// calls never add duplicates. If the parent has no such type, the result is null and
			// nothing is added.
			PrivateComponent c =  FindComponent(typeName) as PrivateComponent;
			if(c == null) {
				Component src = _parentTGT.FindComponent(typeName);
				if(src != null) {
					c = new PrivateComponent(this, src, true);
					Components.Add(c);
				}
			}
			return c;
		}
		/// <summary>
		/// Unlike AddComponent, this copies from the given component instead of looking the type up
		/// in the parent TGT.
		/// </summary>
		public PrivateComponent AddComponentDirectly(Component src) {
			PrivateComponent c = FindComponent(src.TypeName) as PrivateComponent;
			if (c == null) {
				c = new PrivateComponent(this, src, true);
				Components.Add(c);
			}
			return c;
		}

		public class PrivateComponent:Component {
			public PrivateComponent(TGT owner,  Component master, bool filterUnused)
				:base(owner, master.Assembly) {
					if(master == null)
						throw new ArgumentNullException("master cannot be null");
					_isVisible = master.IsVisible;
					_isUsed = master.IsUsed;
					_name = master.Name;
					_typeName = master.TypeName;

					foreach(var p in master.Properties) {
						// When filterUnused is true, a property is copied only if IsUsed is set on
						// it. Events below follow the same rule.
						if(!filterUnused || p.IsUsed) {
							_properties.Add(new PrivateProperty(p));
						}
					}
					foreach(var e in master.Events) {
						if (!filterUnused || e.IsUsed)
							_events.Add(new Event(e));
					}
			}
			public void SetDefaults(IEnumerable<Property> defaultPropertyValues) {
				if(defaultPropertyValues != null) {
					foreach(var srcP in defaultPropertyValues) {
						// Properties are matched by name only; source entries with no matching
						// property are ignored.
						var p = this.Properties.FirstOrDefault(prp => prp.Name == srcP.Name);
						if(p != null)
							p.DefaultValue = srcP.DefaultValue;
					}
				}
			}
			public class PrivateProperty : Property {
				string _masterDefaultValue;
				public PrivateProperty(Property src)
					: base(src) {
						if(src == null)
							throw new System.ArgumentNullException("src cannot be null");
						// The default is captured at copy time, and HasPrivateDefault compares the
						// current default against it.
						_masterDefaultValue = src.DefaultValue;
				}

				public bool HasPrivateDefault { get { return _masterDefaultValue != DefaultValue; } }

				public bool ResetPrivateDefault() {
					if(this.HasPrivateDefault) {
						this.DefaultValue = _masterDefaultValue;
						// The notification is raised only when a reset actually happens; if the
						// default already equals the copied one, the method returns false and
						// nothing changes.
						NotifyPropertyChanged("HasPrivateDefault");
						return true;
					}
					return false;
				}


			}
		}

	}
}
