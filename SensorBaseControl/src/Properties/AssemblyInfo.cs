using System.Reflection;

// The program's version, which About shows; the window's title carries it too.
[assembly: AssemblyVersion("3.5.9.0")]
