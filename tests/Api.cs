/*
 * Runs the program in memory against a PostgreSQL database whose name is fixed once per test run.
 * It hands tests HTTP clients that may carry a bearer token, and drops that database when the
 * shared fixture is disposed. NewTenantAsync chains the calls that register a client, issue its
 * licence and sign in a staff user, and returns the results as a Tenant. Api wraps each client: a
 * call either asserts 200 and yields the JSON body, or, through Fail, asserts 400 and yields the
 * refusal message.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Npgsql;
using Xunit;

namespace Melrarex.Tests;

/// <summary>
/// xUnit builds a single ApiFixture for every test class marked with the "api" collection, so they
/// all share one program and one database, and it disposes the fixture after the last of those
/// tests.
/// </summary>
[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFixture>
{
}

/// <summary>
/// The program on a fresh database of the local PostgreSQL, shared by the HTTP tests.
/// </summary>
public class ApiFixture : IDisposable
{
    public const string Server = "Host=localhost;Username=postgres;Password=postgres;Database=";
    public static readonly string Database = "melrarex_tests_" + Guid.NewGuid().ToString("N");
    private static int _counter;

    public WebApplicationFactory<Program> Factory { get; }

    public ApiFixture()
    {
        // The variable must be set before the factory starts the program; ASP.NET configuration
        // reads the double underscore as the key ConnectionStrings:Default.
        Environment.SetEnvironmentVariable("ConnectionStrings__Default", Server + Database);
        Factory = new WebApplicationFactory<Program>();
    }

    public Api Client(string? token = null)
    {
        var http = Factory.CreateClient();
        // A null token leaves the header empty, which gives an anonymous client; admin-level calls
        // in the tests use such clients.
        http.DefaultRequestHeaders.Authorization = token == null ? null : new AuthenticationHeaderValue("Bearer", token);
        return new Api(http);
    }

    /// <summary>
    /// A new valid CPF (11 digits) or CNPJ (14 digits): a fresh base with its two check digits.
    /// </summary>
    public static string NewDocument(bool cnpj = false)
    {
        // Interlocked.Increment gives each concurrent caller its own counter value, so bases
        // differ by multiples of 7919; with a counter of 1 a CPF base is 100000000 + 7919 =
        // 100007919.
        var digits = (cnpj ? 100000000000L : 100000000L) + Interlocked.Increment(ref _counter) * 7919L;
        var text = digits.ToString();
        for (int n = 0; n < 2; n++)
        {
            int sum = 0;
            for (int i = 0; i < text.Length; i++)
                sum += (text[text.Length - 1 - i] - '0') * (i % (cnpj ? 8 : 10) + 2);
            // A remainder below 2 gives check digit 0. Tracing 100007919: the sum is 102, 102 % 11
            // = 3, so the digit is 8; the second pass over 1000079198 sums to 138, the remainder
            // is 6, the digit is 5, and the result is 10000791985.
            text += sum % 11 < 2 ? 0 : 11 - sum % 11;
        }
        return text;
    }

    /// <summary>
    /// The sign-in chain: a client registered and signed in, a licence issued unless told not to,
    /// and a staff user created and signed in.
    /// </summary>
    public async Task<Tenant> NewTenantAsync(bool licensed = true)
    {
        var cnpj = NewDocument(cnpj: true);
        var schema = "t" + cnpj;
        var client = await Client().Post("/api/clients", new { cnpj, name = "Igreja " + cnpj, schemaName = schema, password = "cliente" });
        var clientId = client.GetProperty("id").GetInt32();
        if (licensed)
            await Client().Post("/api/licenses", new { clientId, plan = 0, billing = 0 });
        var clientToken = (await Client().Post("/api/clients/login", new { cnpj, password = "cliente" })).GetProperty("token").GetString()!;
        var cpf = NewDocument();
        // The staff user is created with the client's token, so it belongs to that client's
        // schema.
        await Client(clientToken).Post("/api/users", new { cpf, name = "Joana", password = "usuario" });
        var userToken = (await Client().Post("/api/users/login", new { cpf, password = "usuario" })).GetProperty("token").GetString()!;
        return new Tenant(clientId, schema, cpf, clientToken, Client(userToken));
    }

    public void Dispose()
    {
        Factory.Dispose();
        // Factory disposal comes first so the program releases its connections. The session opens
        // on the postgres database because PostgreSQL will not drop the database a session is
        // connected to; FORCE ends any connections still open.
        using var connection = new NpgsqlConnection(Server + "postgres");
        connection.Open();
        new NpgsqlCommand($"DROP DATABASE IF EXISTS {Database} WITH (FORCE)", connection).ExecuteNonQuery();
    }
}

public record Tenant(int ClientId, string Schema, string UserCpf, string ClientToken, Api User);

/// <summary>
/// JSON calls that expect 200, and Fail, which expects the 400 of a refused call and returns its
/// message.
/// </summary>
public class Api
{
    private readonly HttpClient _http;

    public Api(HttpClient http)
    {
        _http = http;
    }

    public Task<JsonElement> Get(string url) => Send(HttpMethod.Get, url);
    public Task<JsonElement> Post(string url, object body) => Send(HttpMethod.Post, url, body);
    public Task<JsonElement> Put(string url, object? body = null) => Send(HttpMethod.Put, url, body);
    public Task<JsonElement> Delete(string url) => Send(HttpMethod.Delete, url);

    public async Task<JsonElement> Send(HttpMethod method, string url, object? body = null)
    {
        var response = await Call(method, url, body);
        // On failure the assertion message carries the method, the URL and the response body, so a
        // refused call shows the server's reason.
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"{method} {url}: {await response.Content.ReadAsStringAsync()}");
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    public async Task<string> Fail(HttpMethod method, string url, object? body = null)
    {
        var response = await Call(method, url, body);
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // A refusal body must be a JSON object with a string "message"; otherwise the lookup
        // throws and the test fails.
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString()!;
    }

    private async Task<HttpResponseMessage> Call(HttpMethod method, string url, object? body)
    {
        // Without a body the request has no content at all, so GET, DELETE and body-less PUT calls
        // send no JSON.
        return await _http.SendAsync(new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) });
    }
}
