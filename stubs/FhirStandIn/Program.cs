// Stand-in for the FHIR R4 server and its OAuth sign-in, used for local runs and tests.
// An explicit entry class in the stand-in's namespace, so it does not clash with the programs' Program in their tests.
namespace FhirStandIn;

internal static class Program
{
    private static void Main(string[] args) => StandIn.Build(args).Run();
}
