using System.Runtime.CompilerServices;

// The csproj's InternalsVisibleTo item is not turned into this attribute while
// GenerateAssemblyInfo is false, so the test project gets it here.
[assembly: InternalsVisibleTo("UsbAnalyzer.Tests")]
