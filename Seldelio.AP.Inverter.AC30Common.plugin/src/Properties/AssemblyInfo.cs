using System.Runtime.CompilerServices;

// The tests enter at the internal classes below the host's and AC30Common's links.
[assembly: InternalsVisibleTo("Seldelio.Tests")]
