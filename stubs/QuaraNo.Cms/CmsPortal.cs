// Stand-in for the CMS framework that loads the module: the module interfaces and the
// extender service that keeps the editor tabs the module registers.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace QuaraNo.Cms.Portal;

public interface ICmsServiceInstance { }

public interface ICmsConfigureServices
{
    void ConfigureServices(IServiceCollection services);
}

public interface ICmsConfigure
{
    void Configure(IApplicationBuilder app, IWebHostEnvironment env, ILoggerFactory loggerFactory);
}

public enum CmsExtenderViewLocation { BeforeContent }

public class TabContainer
{
    public string Label { get; set; }

    public string FormReference { get; set; }

    public string ViewPath { get; set; }

    public Type FormModelType { get; set; }

    public Action<CmsRequestContext, TabContainer> OnBeforeUsage { get; set; }

    public string UrlDetails { get; set; }
}

public interface ICmsExtenderService
{
    void RegisterTab(CmsExtenderViewLocation location, TabContainer tab);
}

public class CmsExtenderService : ICmsExtenderService
{
    public List<(CmsExtenderViewLocation Location, TabContainer Tab)> Tabs { get; } = new();

    public void RegisterTab(CmsExtenderViewLocation location, TabContainer tab) => Tabs.Add((location, tab));
}
