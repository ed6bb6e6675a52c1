using System.Reflection;
[assembly: AssemblyVersion("2022.614.0.0")]
[assembly: AssemblyFileVersion("2022.6.14.0")] // Effects the File Properties
[assembly: AssemblyCopyright("2021")]
[assembly: AssemblyProduct("BenchVue 2")]
[assembly: AssemblyCompany("Keysight Technologies, Inc")]
[assembly: AssemblyDescription("BenchVue App. ")]
