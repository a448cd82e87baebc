// Stand-in for the CMS framework that loads the module: its controller base, authorization
// filter, response type, request exceptions and action markers.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using QuaraNo.Cms.Authentication;
using QuaraNo.Cms.Http;

namespace QuaraNo.Cms.Authentication
{
    public enum CmsAuthorizationRoles { System }
}

namespace QuaraNo.Cms.Controllers
{
    /// <summary>Gives actions the request context and turns the request exceptions into 400 and 404.</summary>
    public abstract class CmsRequestContextControllerBase : Controller
    {
        protected CmsRequestContextControllerBase(CmsRequestContext requestContext) => RequestContext = requestContext;

        public CmsRequestContext RequestContext { get; }

        public override void OnActionExecuted(ActionExecutedContext context)
        {
            if (context.Exception is InvalidRequestException) context.Result = BadRequest();
            else if (context.Exception is PageNotFoundException) context.Result = NotFound();
            else return;
            context.ExceptionHandled = true;
        }
    }

    /// <summary>The most specific one on an action decides: a required role must be one of the user's roles.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthorizationRequiredAttribute : Attribute, IAuthorizationFilter
    {
        public AuthorizationRequiredAttribute(bool required) => Required = required;

        public AuthorizationRequiredAttribute(CmsAuthorizationRoles role) : this(true) => Role = role;

        public bool Required { get; }

        public CmsAuthorizationRoles? Role { get; }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            if (!Required || context.Filters.OfType<AuthorizationRequiredAttribute>().Last() != this) return;
            var user = context.HttpContext.User;
            if (Role == null ? user.Identity?.IsAuthenticated != true : !user.IsInRole(Role.ToString()))
                context.Result = new StatusCodeResult(403);
        }
    }

    public class AjaxRequestAttribute : Attribute { }
}

namespace QuaraNo.Cms.Session
{
    public class SessionUpdateAttribute : Attribute { }

    public class SessionRequestValidatorAttribute : Attribute { }
}

namespace QuaraNo.Cms.Http
{
    public class InvalidRequestException : Exception { }

    public class PageNotFoundException : Exception { }

    public class CmsResponse<T>
    {
        public T Data { get; set; }

        public bool Succes { get; set; }

        public string Error { get; set; }

        public void SetError(ModelStateDictionary modelState)
            => Error = string.Join("\n", modelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage));
    }

    public static class ControllerExtensions
    {
        public static CmsResponse<T> CreateResponse<T>(this Controller controller) => new();
    }
}
