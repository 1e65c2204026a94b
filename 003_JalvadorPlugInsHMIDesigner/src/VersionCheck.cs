namespace Jalvador.PlugIns.HMIDesigner
{
	using System;

	public class VersionCheck
	{
		// Update advised logic:
		//
		// The update check is controlled by two paramters: updateVersion and fieldCheck.
		// updateVersion ist he version stored of the device to compare the currentVersion against.
		// fieldCheck is 2,3, or 4 and controls how much detail we check, i.e:
		//
		// updateVersion=1.5.3.4711, fieldCheck=2
		//    currentVersion=1.5.3, behaves only major/minor must match, in our example!
		//    because fieldCheck is 2 only the upper and lower parts must match, the build and
		//    revision numbers are ignored in all calculations.
		//
		// updateVersion=1.5.3.4711, fieldCheck=4
		//    currentVersion=1.5.3.4326, only number 1-3 match so we will advice user.
		//
		// Note, version elements are integers so we can compare easily, we can get away
		// with very simple logic.
		//
		// The one thing to watch for is when updateVersion is undefined or elements are undefined
		// i.e. 1.5 (in that case the field check paramter determines if build and/or revision
		// should be checked, this obviously does not makes sense if build number in updateVersion is <0!
		//
		public static bool IsDeviceUpdateAdvised(Version updateVersion, Version currentVersion, int fieldCheck)
		{
			// Missing versions never advise an update.
			if ((updateVersion == null) || (currentVersion == null))
			{
				return false;
			}

			// A major difference in either direction advises an update, e.g. update 2.1 with
			// current 1.9 or 3.0.
			if (currentVersion.Major != updateVersion.Major)
			{
				return true;
			}

			// Only a lower current minor advises here: update 1.5 with current 1.4 gives true.
			if (currentVersion.Minor < updateVersion.Minor)
			{
				return true;
			}

			if (currentVersion.Minor > updateVersion.Minor)
			{
				return false;
			}

			if (fieldCheck > 2)
			{
				// A build of -1 (not specified) on either side skips this field, so 1.5 against
				// 1.5.3 is not advised even with fieldCheck 3.
				if ((currentVersion.Build >= 0) && (updateVersion.Build >= 0))
				{
					if (currentVersion.Build < updateVersion.Build)
					{
						return true;
					}
					if (currentVersion.Build > updateVersion.Build)
					{
						return false;
					}
				}
			}

			if (fieldCheck > 3)
			{
				if ((currentVersion.Revision >= 0) && (updateVersion.Revision >= 0))
				{
					if (currentVersion.Revision < updateVersion.Revision)
					{
						return true;
					}
				}
			}

			// fall through case nothing found that requried an update
			return false;
		}

		// When a device is deemed compatible, its HMI release level overlaps enough with the HMI Client version so that
		// the embedded client can show the induced HMI. A client may provide forword compatbility, i.e.
		// we are allowed to continue with higher minor versions to make deployment easier.
		//
		// 
		// HMI Shell version       Major     Minor   
		//      1.0			          1.0       1.0
		//      1.1				      1.0       1.1  compatible (forward compatible)
		//      2.0				      1.0       2.0  NOT compatible, major does not match
		//      1.0             0.0       2.0  NOT compatible, major of shell is lower		   
		public static bool IsDeviceCompatible(Version updateVersion, Version currentVersion)
		{
			// Needs the same major and a current minor no higher than the update's minor; build
			// and revision are ignored. With update 1.3, current 1.2 or 1.3 is compatible, but 1.4
			// or 2.3 is not.
			if ((updateVersion == null) || (currentVersion == null))
			{
				return false;
			}

			if (currentVersion.Major != updateVersion.Major)
			{
				return false;
			}

			if (currentVersion.Minor <= updateVersion.Minor)
			{
				return true;
			}

			// fall through case nothing found that requried an update
			return false;
		}

    // When an induced HMI release contained in a client bundle its HMI release level overlaps
    // enough with the HMI Shell version so that the embedded client can show the induced HMI. 
    // A client may provide forword compatbility, i.e.
    // we are allowed to continue with higher minor versions to make deployment easier.
    //
    // We assume that the Major Version of the Components are identical to the induced content (to be explored)
    // 
    // Content Client version	Content   Device (eventual)          
    //      1.0			          1.0       1.0				compatible
    //      1.1				      1.0       1.1				compatible (forward compatible)
    //      2.0				      1.0       2.0				NOT compatible, major does not match
    //      1.0             0.0       2.0				NOT compatible, major of shell is lower			   
    public static bool IsHMIContentCompatible(Version contentVersion, Version deviceVersion)
    {
      // Null on either side is incompatible.
      if ((contentVersion == null) || (deviceVersion == null))
      {
        return false;
      }

      if (contentVersion.Major != deviceVersion.Major)
      {
        return false;
      }

      if (contentVersion.Minor == deviceVersion.Minor)
      {
        return true;
      }
      return true;
    }

		// versions can be partially populated i.e. major.minor only!
		// return same = 0/ Different = -1
		public enum VersionCompare
		{
			/// <summary>
			/// Values follow the sign convention of CompareTo: negative, zero, positive.
			/// </summary>
			Match = 0,
			Lesser = -1,
			Greater = 1,
		}

		// Compare two versions
		// version can be optionally: 1. - Major only
		//                            1.0  Major.Minor
		//                            1.0.x Major.Minor.Build
		//                            1.0.x.y Major.Minor.Build.Revision
		// if we omit build or revision they are 32bit <0 so we must not use
		// them in compare -- not comp-1 -- so we can test either combination that
		// can be tested or we can opt not to test for teh undefined numbers
		// These are 32 bit signed ints
		// returns match - Lesser - Greater
		public static VersionCheck.VersionCompare Compare(Version v1, Version v2, int fieldCheck)
		{
			if (v1.Major > v2.Major)
			{
				return VersionCheck.VersionCompare.Greater;
			}
			else if (v1.Major < v2.Major)
			{
				return VersionCheck.VersionCompare.Lesser;
			}
			else
			{
				if (v1.Minor > v2.Minor)
				{
					return VersionCheck.VersionCompare.Greater;
				}
				else if (v1.Minor < v2.Minor)
				{
					return VersionCheck.VersionCompare.Lesser;
				}
				else
				{
					if (fieldCheck > 2)
					{
						if ((v1.Build >= 0) && (v2.Build >= 0))
						{
							if (v1.Build > v2.Build)
							{
								return VersionCheck.VersionCompare.Greater;
							}
							else if (v1.Build < v2.Build)
							{
								return VersionCheck.VersionCompare.Lesser;
							}
						}
					}
					if (fieldCheck > 3)
					{
						if ((v1.Revision >= 0) && (v2.Revision >= 0))
						{
							if (v1.Revision > v2.Revision)
							{
								return VersionCheck.VersionCompare.Greater;
							}
							else if (v1.Revision < v2.Revision)
							{
								return VersionCheck.VersionCompare.Lesser;
							}
						}
					}
				}
			}
			// all checked out in version so far, now decide how much detail to return
			return VersionCheck.VersionCompare.Match;
		}

		public static string FormatSmart(System.Version version)
		{
			return version.ToString(version.Build <= 0 ? 2 : 3);
		}

		public static string FormatSmart(int major, int minor, int build)
		{
			return (build <= 0) ? string.Format("{0}.{1}", major, minor) : string.Format("{0}.{1}.{2}", major, minor, build);
		}

		public static VersionCheck.VersionCompare CompareVersion(int v1, int v2)
		{
			if (v1 == v2)
			{
				return VersionCheck.VersionCompare.Match;
			}
			else
			{
				// Equality is handled above, so this branch means strictly less.
				if (v1 <= v2)
				{
					return VersionCheck.VersionCompare.Lesser;
				}
				else
				{
					return VersionCheck.VersionCompare.Greater;
				}
			}
		}
	}
}
