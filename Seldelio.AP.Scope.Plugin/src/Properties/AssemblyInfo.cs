using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Seldelio.Tests")]
