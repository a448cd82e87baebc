// Stand-in host: the CMS's domain editor, reduced to a page that shows one registered tab.
using Microsoft.AspNetCore.Mvc;
using QuaraNo.Cms.Portal;

namespace QuaraNo.Cms.Host;

public class CmsTabController(CmsExtenderService extender, CmsRequestContext requestContext) : Controller
{
    [Route("/cms/tab/{formReference}")]
    public IActionResult Tab(string formReference)
    {
        var tab = extender.Tabs.Select(t => t.Tab).FirstOrDefault(t => t.FormReference == formReference);
        if (tab == null) return NotFound();
        tab.OnBeforeUsage?.Invoke(requestContext, tab);
        return View(tab.ViewPath, Activator.CreateInstance(tab.FormModelType));
    }
}
