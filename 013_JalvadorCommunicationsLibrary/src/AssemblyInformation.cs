using System.Reflection;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("Ethernet iPort CML")]
[assembly: AssemblyDescription("Communication library for iPort encapsulating host to controller")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Example Automation Ltd")]
[assembly: AssemblyProduct("")]
[assembly: AssemblyCopyright("Copyright © Example Automation Ltd 2011")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyVersion("1.3.1.0")]


// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]
