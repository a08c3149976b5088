using System.Reflection;
using System.Runtime.InteropServices;

// Company, product and version name the program's settings folder (EW4App/EW4App/4.0.0.0), where
// the log EW4AppLog and the database EW4.sdf live.
[assembly: AssemblyTitle("EW4App")]
[assembly: AssemblyDescription("The acquisition application")]
[assembly: AssemblyCompany("EW4App")]
[assembly: AssemblyProduct("EW4App")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("4.0.0.0")]
[assembly: AssemblyFileVersion("4.0.0.0")]
