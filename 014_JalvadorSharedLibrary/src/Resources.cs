using System;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.SharedLibrary {
	public static class Resources {
		/// <summary>
		/// Looks in the directory of this library's own assembly.
		/// </summary>
		public static Cursor LoadCursor(String cursorName) {
			return LoadCursor(cursorName, typeof(Resources).Assembly);
		}

		/// <summary>
		/// Loads a cursor located on the same directory of the containerAssembly
		/// </summary>
		/// <param name="cursorName">Name of the cursor file. For exemple "Cursor3.cur"</param>
		/// <param name="containerAssembly">The containing assembly</param>
		/// <returns>Cursor creates from the cursor file given</returns>
		public static Cursor LoadCursor(String cursorName, Assembly containerAssembly) {
			if (containerAssembly == null) {
				throw new ArgumentNullException("containerAssembly");
			}

			// If cursorName is a rooted path, Path.Combine returns it unchanged. The Cursor
			// constructor throws if the file is missing or unreadable.
			string assemblyPath = System.IO.Path.GetDirectoryName(containerAssembly.Location);
			string streamPath = System.IO.Path.Combine(assemblyPath, cursorName);
			return new Cursor(streamPath);
		}
	}
}
