// Stand-in for the app's web service; start it with --urls http://127.0.0.1:PORT.
WebService.Server.Build(args).Run();
