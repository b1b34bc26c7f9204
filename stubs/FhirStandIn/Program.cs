// Stand-in for the FHIR R4 server and its OAuth sign-in, used for local runs and tests.
FhirStandIn.StandIn.Build(args).Run();
