// Starts the content server stand-in on http://localhost:5000/, or on the address given as the
// first argument.
red.teltavex.ar.Server.ContentServer.Create(args.Length > 0 ? args[0] : "http://localhost:5000").Run();
