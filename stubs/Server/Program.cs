// Replacement for the app's web API, which can't be had here: see Server.cs.
// dotnet run --project stubs/Server -- stubs/Server/dati.json --urls http://127.0.0.1:5080
ServerBellaRia.Server.Crea(args[0], args[1..]).Run();
