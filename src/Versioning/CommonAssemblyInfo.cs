using System.Reflection;

[assembly: AssemblyProduct("jalneLio")]
[assembly: AssemblyVersion("9.4.2.4378")]
