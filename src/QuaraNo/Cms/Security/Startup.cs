/*
 * Adds a Security.Txt tab, shown before content and bound to SecurityTxtModel, to the CMS extender
 * during application configuration; service registration adds nothing.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Portal;
using QuaraNo.Cms.Security.Controllers;

namespace QuaraNo.Cms.Security;

public class Startup : ICmsServiceInstance, ICmsConfigureServices, ICmsConfigure
{

    public virtual void ConfigureServices(IServiceCollection services)
    {
    }

    public virtual void Configure(IApplicationBuilder app, IWebHostEnvironment env, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
    {
        // GetService yields null when no extender is registered, and the null-conditional call
        // then skips registering the tab.
        var extender = app.ApplicationServices.GetService<ICmsExtenderService>();

        extender?.RegisterTab(CmsExtenderViewLocation.BeforeContent, new TabContainer
        {
            Label = "Security.Txt",
            FormReference = "cmsSecurityTxt",
            ViewPath = "~/Views/Cms/Security/CmsSecurityTxt.cshtml",
            FormModelType = typeof(SecurityTxtModel),
            OnBeforeUsage = (requestContext, container) =>
            {
                // Fills UrlDetails with the DomainDetails action URL just before use, keeping any
                // value already set on the container.
                if (container.UrlDetails == null) container.UrlDetails = requestContext.UrlHelper().Action<CmsSecurityController>(c => c.DomainDetails(null));
            },
        });

    }
}
