/*
 * Configures and starts the web app. It registers Newtonsoft-based controllers, the Npgsql
 * NotesContext, a named pdf HTTP client and header authentication, then creates the database
 * schema before serving requests.
 */
using CoreMore.Example;
using Microsoft.AspNetCore.Authentication;
using Microsoft.EntityFrameworkCore;
using SignIn;

// CreateDateFilter ставит DateTimeOffset.Now с местным смещением: Npgsql пишет его только в прежнем режиме дат
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers().AddNewtonsoftJson();
builder.Services.AddDbContext<NotesContext>(o => o.UseNpgsql(builder.Configuration.GetConnectionString("Notes")));
builder.Services.AddHttpClient("pdf", c => c.BaseAddress = new Uri(builder.Configuration["PdfServiceUrl"]));
builder.Services.AddAuthentication(HeaderAuthenticationHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, HeaderAuthenticationHandler>(HeaderAuthenticationHandler.SchemeName, null);

var app = builder.Build();
using (var scope = app.Services.CreateScope())
{
    // EnsureCreated creates a missing database and its tables but applies no migrations. A scope
    // is needed because the context is registered as scoped.
    scope.ServiceProvider.GetRequiredService<NotesContext>().Database.EnsureCreated();
}

app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();
