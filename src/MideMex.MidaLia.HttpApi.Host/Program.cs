/*
 * Builds the host from the ABP module tree, initializes the modules, then serves requests.
 */
using MideMex.MidaLia;

var builder = WebApplication.CreateBuilder(args);
await builder.AddApplicationAsync<MidaLiaHttpApiHostModule>();
var app = builder.Build();
await app.InitializeApplicationAsync();
await app.RunAsync();

public partial class Program
{
}
