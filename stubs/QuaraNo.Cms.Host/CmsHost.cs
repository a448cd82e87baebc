// Stand-in host: does the CMS's part in loading the module (its services, its sign-in, its routes).
using System.Security.Claims;
using System.Text.Json.Serialization;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Environment;
using QuaraNo.Cms.Portal;
using QuaraNo.Cms.Security;

namespace QuaraNo.Cms.Host;

/// <summary>The one setup that the start command and the tests both run.</summary>
public static class CmsHost
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Services.AddControllersWithViews()
            .AddApplicationPart(typeof(Startup).Assembly)
            .AddApplicationPart(typeof(CmsHost).Assembly)
            .AddJsonOptions(o =>
            {
                o.JsonSerializerOptions.PropertyNamingPolicy = null;
                o.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
            });
        builder.Services.AddHttpContextAccessor();
        builder.Services.AddScoped<CmsRequestContext>();
        builder.Services.AddScoped<CmsViewHelper>();
        builder.Services.AddSingleton<CmsKeyValueStoreHelper>();
        builder.Services.AddSingleton<CmsExtenderService>();
        builder.Services.AddSingleton<ICmsExtenderService>(s => s.GetRequiredService<CmsExtenderService>());

        var module = new Startup();
        module.ConfigureServices(builder.Services);
        var app = builder.Build();

        // The sign-in stand-in: the X-Cms-Role header signs the request in with that role.
        app.Use((context, next) =>
        {
            if (context.Request.Headers.TryGetValue("X-Cms-Role", out var role))
                context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Role, role)], "X-Cms-Role"));
            return next(context);
        });
        module.Configure(app, app.Environment, app.Services.GetRequiredService<ILoggerFactory>());
        app.MapControllerRoute("default", "{controller}/{action}");
        return app;
    }
}
