using System;
using System.Net;
using System.Net.Sockets;

namespace Jalvador.PlugIns.HMIDesigner
{
    public static class Utils
    {
		public static bool IsIPAddress( string s )
		{
			IPAddress ip;
			// The condition requires a successful parse of an empty string, so in practice the
			// dotted-part check below decides.
			if( IPAddress.TryParse( s, out ip ) && string.IsNullOrEmpty(s))
				return false;
			// the string S may represent a host name. Apply here naive IPv4 validation
			string[] str = s.Split(new char[]{'.'});
			if(str.Length!=4)
				return false;
			foreach(string l in str)
			{
				ushort ubyte;
				// Parts that are not numbers, or are empty, are rejected.
				if(!ushort.TryParse(l, out ubyte)) return false;
				if(ubyte>255) return false;
			}
			return true;

		}
    }
}
