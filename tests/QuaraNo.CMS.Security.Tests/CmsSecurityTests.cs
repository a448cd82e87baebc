/*
 * Starts the host from CmsHost.Build on a free local port before each test and disposes it
 * afterwards. xUnit runs InitializeAsync for every test, so each test gets a fresh singleton
 * key-value store with nothing saved. The tests post JSON to the CmsSecurity actions, signing in
 * through the X-Cms-Role header. They read the served security.txt with GET, and the Host header
 * they send picks the domain.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Host;
using QuaraNo.Cms.Portal;
using Xunit;

namespace QuaraNo.CMS.Security.Tests;

/// <summary>Each test starts the stand-in host as the start command does and talks HTTP to it.</summary>
public class CmsSecurityTests : IAsyncLifetime
{
    /// <summary>
    /// A save body for domain 1 that the tests expect to pass validation; the asserted security.txt
    /// lines are these values written back.
    /// </summary>
    private const string Valid = """{"Id":1,"Contact":"security@example.org","Expires":"2027-06-01T00:00:00Z","PreferredLanguages":["en","nl"],"Policy":"https://example.org/policy"}""";

    private WebApplication App;
    private HttpClient Client;

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port. The second argument maps the host name
        // other.test to domain 2 in the Cms:Domains section that CmsRequestContext.Domain reads.
        App = CmsHost.Build(["--urls", "http://127.0.0.1:0", "--Cms:Domains:other.test=2"]);
        await App.StartAsync();
        // App.Urls only holds the bound port after StartAsync, so the client must be made after
        // it.
        Client = new HttpClient { BaseAddress = new Uri(App.Urls.First()) };
        Client.DefaultRequestHeaders.Host = "localhost";
    }

    public async Task DisposeAsync()
    {
        Client.Dispose();
        await App.DisposeAsync();
    }

    /// <summary>
    /// The role header is sent unless role is null, and the default System role is the one the
    /// stub's filter checks.
    /// </summary>
    private async Task<(HttpStatusCode Status, JsonElement Body)> Post(string action, string json, string role = "System")
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "/CmsSecurity/" + action) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        if (role != null) request.Headers.Add("X-Cms-Role", role);
        var response = await Client.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        // A response with no body gives a default JsonElement, so 400 and 403 answers can be
        // returned without a parse error.
        return (response.StatusCode, text.Length > 0 ? JsonDocument.Parse(text).RootElement : default);
    }

    private async Task<HttpResponseMessage> Get(string path, string host = "localhost")
    {
        var request = new HttpRequestMessage(HttpMethod.Get, path);
        // The Host header decides which Cms:Domains entry the request maps to.
        request.Headers.Host = host;
        return await Client.SendAsync(request);
    }

    [Fact]
    public async Task SavedDataIsServedAsSecurityTxtOnBothPaths()
    {
        await Post("DomainDetailsSave", Valid);

        // Both paths must serve the same saved record.
        foreach (var path in new[] { "/.well-known/security.txt", "/security.txt" })
        {
            var text = await (await Get(path)).Content.ReadAsStringAsync();
            Assert.Contains("Contact: mailto:security@example.org", text);
            // The expected Expires value carries seven fractional digits and a Z.
            Assert.Contains("Expires: 2027-06-01T00:00:00.0000000Z", text);
            Assert.Contains("Preferred-Languages: en, nl", text);
            // The canonical URL is built from the request's scheme and Host header, so it shows
            // localhost rather than 127.0.0.1.
            Assert.Matches(@"Canonical: http://localhost/(\.well-known/)?security\.txt", text);
            Assert.Contains("Policy: https://example.org/policy", text);
        }
    }

    [Fact]
    public async Task SecurityTxtIsNotFoundWhereTheDomainHasNothingStored()
    {
        Assert.Equal(HttpStatusCode.NotFound, (await Get("/.well-known/security.txt")).StatusCode);

        await Post("DomainDetailsSave", Valid);
        // The save went to Id 1, and other.test maps to domain 2, so that domain still has nothing
        // stored.
        Assert.Equal(HttpStatusCode.NotFound, (await Get("/.well-known/security.txt", "other.test")).StatusCode);
    }

    [Fact]
    public async Task SecurityTxtWritesExpiresAndCanonicalWhenNoneIsStored()
    {
        // Only Contact is saved, so Expires and Canonical must be filled in when security.txt is
        // served.
        await Post("DomainDetailsSave", """{"Id":2,"Contact":"a@other.test"}""");

        var text = await (await Get("/security.txt", "other.test")).Content.ReadAsStringAsync();
        Assert.Matches(@"Expires: \d{4}-\d\d-\d\dT", text);
        Assert.Matches(@"Canonical: http://other\.test/", text);
        Assert.DoesNotContain("Policy:", text);
    }

    [Fact]
    public async Task LoadGivesAnEmptyModelBeforeASaveAndTheStoredOneAfter()
    {
        // Before any save, the answer still succeeds and echoes the posted Id with a null Contact.
        var (status, body) = await Post("DomainDetails", """{"Id":1}""");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.True(body.GetProperty("Succes").GetBoolean());
        Assert.Equal(1, body.GetProperty("Data").GetProperty("Id").GetInt32());
        Assert.Equal(JsonValueKind.Null, body.GetProperty("Data").GetProperty("Contact").ValueKind);

        await Post("DomainDetailsSave", Valid);
        (_, body) = await Post("DomainDetails", """{"Id":1}""");
        Assert.Equal("security@example.org", body.GetProperty("Data").GetProperty("Contact").GetString());
    }

    [Fact]
    public async Task SaveStoresAValidModel()
    {
        var (_, body) = await Post("DomainDetailsSave", Valid);

        Assert.True(body.GetProperty("Succes").GetBoolean());
        Assert.Equal("security@example.org", body.GetProperty("Data").GetProperty("Contact").GetString());
        Assert.Equal(HttpStatusCode.OK, (await Get("/security.txt")).StatusCode);
    }

    [Fact]
    public async Task InvalidSaveAnswersTheMessagesAndStoresNothing()
    {
        // Contact is missing and Policy is not a URL. The model-state messages are joined into
        // Error, and the test expects both field names in it.
        var (_, body) = await Post("DomainDetailsSave", """{"Id":1,"Policy":"not a url"}""");

        Assert.False(body.GetProperty("Succes").GetBoolean());
        Assert.Contains("Contact", body.GetProperty("Error").GetString());
        Assert.Contains("Policy", body.GetProperty("Error").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Get("/security.txt")).StatusCode);
    }

    [Fact]
    public async Task ActionsAnswer400WithoutIdAnd403WithoutTheSystemRole()
    {
        foreach (var action in new[] { "DomainDetails", "DomainDetailsSave" })
        {
            // A body without Id is expected to give 400 for both actions.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(action, """{"Contact":"a@b.c"}""")).Status);
            // With no header the request is unauthenticated, and the stub filter answers 403, not
            // a challenge.
            Assert.Equal(HttpStatusCode.Forbidden, (await Post(action, Valid, role: null)).Status);
            Assert.Equal(HttpStatusCode.Forbidden, (await Post(action, Valid, role: "Editor")).Status);
        }
        // None of the refused requests may have stored anything.
        Assert.Equal(HttpStatusCode.NotFound, (await Get("/security.txt")).StatusCode);
    }

    [Fact]
    public async Task TabPageRendersTheRegisteredSecurityTxtTab()
    {
        var html = await (await Get("/cms/tab/cmsSecurityTxt")).Content.ReadAsStringAsync();

        Assert.Contains("id=\"bttnSave\"", html);
        Assert.Contains("id=\"Contact\"", html);
        Assert.Contains("type=\"date\"", html);
        Assert.Contains("url: \"/CmsSecurity/DomainDetailsSave\"", html);
        // The module must register exactly one tab, and its details URL must point at the load
        // action.
        var tab = Assert.Single(App.Services.GetRequiredService<CmsExtenderService>().Tabs).Tab;
        Assert.Equal("/CmsSecurity/DomainDetails", tab.UrlDetails);
    }
}
