#pragma warning disable 1591

using System;
using System.Reflection;

[System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.7.115.8147")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyFileVersion = "0.4.7.55680";
    internal const string AssemblyInformationalVersion = "0.4.7+d9804b943e";
    internal const string AssemblyName = "Resto.Front.Api.VELRERIA.Debone";
    internal const string AssemblyTitle = "Resto.Front.Api.VELRERIA.Debone";
    internal const string AssemblyVersion = "0.4.0.0";
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "Resto.Front.Api.VELRERIA.DebonePlugin";
    internal static readonly DateTime GitCommitAuthorDate = new DateTime(639229034760000000, DateTimeKind.Utc);
    internal const string GitCommitId = "d9804b943ee8a0b993ab1edda795212cdd7e6c7a";
    internal static readonly DateTime GitCommitDate = new DateTime(639229034760000000, DateTimeKind.Utc);
}

#pragma warning restore 1591
