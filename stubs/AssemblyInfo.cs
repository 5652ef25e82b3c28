// The tests project compiles the UnityTest stand-in, which reads the engine stand-in's internals.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("BreakFast.Tests")]
