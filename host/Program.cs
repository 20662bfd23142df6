// The short example host: it does the host's part for the sys module and no more.
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Moonlit.Boot;
using Moonlit.DependencyInjection;
using Moonlit.Messaging;
using Sysato.AspNetCore;
using Sysato.AspNetCore.AppRegistration;
using Sysato.Module.Sys.Api;

var builder = WebApplication.CreateBuilder(args);

// The boot context wraps this same service collection, so whatever the module's setup registers
// lands in the container built below, and the context's Boots are run against the built app once
// the auth middleware is in place.
var bootContext = new BootSetupContext(builder.Services);
new SysApiApplicationSetup().Setup(bootContext);

builder.Services.AddApp();
builder.Services.AddConventionalDependencies(typeof(SysApiApplicationSetup).Assembly);
builder.Services.AddConventionalDependencies(typeof(JwtHelper).Assembly);
// Code that asks for a plain DbContext gets the scope's SysDbContext, the same instance within one
// request.
builder.Services.AddScoped<DbContext>(sp => sp.GetRequiredService<SysDbContext>());
builder.Services.AddSingleton<IMessageBus, InProcessMessageBus>();
builder.Services.AddMemoryCache();
builder.Services.AddHttpContextAccessor();
builder.Services.AddHttpClient();
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
{
    // Keeps the token's claim names as written instead of mapping them to the framework's long
    // claim types.
    options.MapInboundClaims = false;
    options.TokenValidationParameters = JwtHelper.CreateValidationParameters(builder.Configuration);
});
builder.Services.AddAuthorization();
builder.Services.AddControllers(options => options.Filters.Add<MoonlitValidationFilter>())
    .AddApplicationPart(typeof(SysApiApplicationSetup).Assembly);
// With the automatic 400 that API controllers give for invalid models turned off, invalid models
// reach the MoonlitValidationFilter added above instead.
builder.Services.Configure<ApiBehaviorOptions>(options => options.SuppressModelStateInvalidFilter = true);

var app = builder.Build();
app.UseAuthentication();
app.UseAuthorization();
foreach (var boot in bootContext.Boots)
{
    boot.Use(app);
}

app.MapControllers();
await SysatoAppRegistration.PublishAsync(app.Services.GetRequiredService<IMessageBus>());
app.Run();

public partial class Program
{
}
