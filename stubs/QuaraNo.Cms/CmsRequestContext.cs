// Stand-in for the CMS framework that loads the module: the request context, its URL helpers,
// the key-value store and the ORM's unit of work, with the members the module calls.
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Http;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms
{
    public class CmsDomain
    {
        public uint Id { get; set; }
    }

    /// <summary>The current request, and the domain that its host name maps to in Cms:Domains.</summary>
    public class CmsRequestContext
    {
        private readonly IConfiguration Configuration;

        public CmsRequestContext(IHttpContextAccessor httpContextAccessor, IConfiguration configuration)
        {
            HttpContext = httpContextAccessor.HttpContext;
            Configuration = configuration;
        }

        public HttpContext HttpContext { get; }

        public CmsDomain Domain => uint.TryParse(Configuration[$"Cms:Domains:{HttpContext.Request.Host.Host}"], out var id)
            ? new CmsDomain { Id = id }
            : throw new PageNotFoundException();
    }

    public static class CmsUrlHelperExtensions
    {
        public static IUrlHelper UrlHelper(this CmsRequestContext requestContext)
        {
            var httpContext = requestContext.HttpContext;
            return httpContext.RequestServices.GetRequiredService<IUrlHelperFactory>()
                .GetUrlHelper(new ActionContext(httpContext, httpContext.GetRouteData(), new ActionDescriptor()));
        }

        /// <summary>The URL of the action that the expression calls on the controller.</summary>
        public static string Action<TController>(this IUrlHelper url, Expression<Action<TController>> call)
            => url.Action(((MethodCallExpression)call.Body).Method.Name, typeof(TController).Name.Replace("Controller", ""));

        public static string Canonical<TController>(this IUrlHelper url, Expression<Action<TController>> call, CmsRequestContext requestContext)
        {
            var request = requestContext.HttpContext.Request;
            return $"{request.Scheme}://{request.Host}{url.Action(call)}";
        }
    }
}

namespace QuaraNo.Cms.Common
{
    public enum AvailableCultures { en, nl, de, fr }

    public static class EnumerableExtensions
    {
        public static string Combine(this IEnumerable<string> values, string separator) => string.Join(separator, values);
    }

    /// <summary>Keeps one JSON value per domain and key, in memory where the CMS uses its database.</summary>
    public class CmsKeyValueStoreHelper
    {
        private readonly ConcurrentDictionary<(uint, string), string> Values = new();

        public T Deserialize<T>(EntityHelper entityHelper, uint domainId, string key)
            => Values.TryGetValue((domainId, key), out var json) ? JsonSerializer.Deserialize<T>(json) : default;

        public void SetSerialized<T>(EntityHelper entityHelper, uint domainId, string key, T value)
            => Values[(domainId, key)] = JsonSerializer.Serialize(value);
    }
}

namespace QuaraNo.Cms.Entities
{
    public enum DomainFieldIndex { Key }

    public class DomainFieldAttribute : Attribute
    {
        public DomainFieldAttribute(DomainFieldIndex index) { }
    }
}

namespace QuaraNo.Orm.Entities
{
    /// <summary>The ORM's unit of work; the stand-in holds nothing.</summary>
    public class EntityHelper : IDisposable
    {
        public static EntityHelper Create() => new();

        public void Dispose() { }
    }
}
