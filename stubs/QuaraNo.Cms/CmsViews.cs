// Stand-in for the CMS framework that loads the module: the view helpers its editor views use.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using QuaraNo.Cms.Environment;

namespace QuaraNo.Cms.Environment
{
    /// <summary>The CMS's view state; the stand-in has no master layout to offer.</summary>
    public class CmsViewHelper { }
}

namespace QuaraNo.Cms.Extensions
{
    public static class CmsViewHelperExtensions
    {
        public static string DetectLayout(CmsViewHelper viewHelper) => null;
    }
}

namespace QuaraNo.Cms.Html
{
    public static class CmsHtmlHelperExtensions
    {
        public static IHtmlContent CmsLabelFor<TModel, TResult>(this IHtmlHelper<TModel> html, Expression<Func<TModel, TResult>> expression)
            => html.LabelFor(expression);

        public static IHtmlContent CmsTextBox<TModel, TResult>(this IHtmlHelper<TModel> html, Expression<Func<TModel, TResult>> expression)
            => html.TextBoxFor(expression);

        public static IHtmlContent CmsDate<TModel, TResult>(this IHtmlHelper<TModel> html, Expression<Func<TModel, TResult>> expression)
            => html.TextBoxFor(expression, "{0:yyyy-MM-dd}", new { type = "date" });

        /// <summary>A jQuery selector for the nearest element of that tag around the script that writes it:
        /// the script's own text holds the selector's unique id.</summary>
        public static string ScriptUID(this IHtmlHelper html, string element) => $"{element}:has(script:contains(uid{Guid.NewGuid():N}))";

        public static IHtmlContent ScriptUnknownError(this IHtmlHelper html) => new HtmlString("\"An unknown error occurred.\"");
    }
}

namespace QuaraNo.Cms.Integration
{
    public enum SweetAlertIcon { Error }
}
