// Stand-in for the DingTalk and WeCom sign-in services (endpoints in SignInProviderEndpoints.cs).
//   dotnet run --project stubs/SignInProviders --urls http://127.0.0.1:44390
var app = WebApplication.Create(args);
app.MapSignInProviders();
app.Run();
