/*
 * Covers the endpoints that sit outside any tenant's books: administrators, client registration
 * and management, events, licence terms and staff sign-in. Most calls go through one anonymous
 * client. Two tests reach around the HTTP surface: one edits a stored row through the program's
 * own DbContext, and another counts tables and rows with Npgsql. Because every test in the
 * collection shares one database, each test builds its own documents, emails and tenants so that
 * no two collide.
 */
using System.Text;
using System.Text.Json;
using Melrarex.Infrastructure.Persistence;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Xunit;

namespace Melrarex.Tests;

[Collection("api")]
public class GlobalJobsTests
{
    private readonly ApiFixture _fixture;
    private readonly Api _api;

    public GlobalJobsTests(ApiFixture fixture)
    {
        _fixture = fixture;
        _api = fixture.Client();
    }

    [Fact]
    public async Task Admin_is_created_and_signs_in()
    {
        // The email is sent padded and mixed-case; the lower-case sign-in below only succeeds if
        // the address is stored trimmed and lower-cased.
        await _api.Post("/api/admins", new { name = "Ana", email = " Ana@Igreja.org ", password = "segredo" });

        var login = await _api.Post("/api/admins/login", new { email = "ana@igreja.org", password = "segredo" });

        Assert.Equal("Admin", login.GetProperty("roleType").GetString());
        Assert.NotEmpty(login.GetProperty("token").GetString()!);
        Assert.Equal("Senha inválida.", await _api.Fail(HttpMethod.Post, "/api/admins/login", new { email = "ana@igreja.org", password = "errada" }));
    }

    [Fact]
    public async Task Older_admin_password_signs_in_and_is_rehashed()
    {
        var id = (await _api.Post("/api/admins", new { name = "Bia", email = "bia@igreja.org", password = "nova" })).GetProperty("id").GetInt32();
        // AppDbContext is resolved from a scope of its own, and the scope is disposed before the
        // next HTTP call, so the password is already saved when the program reads it.
        using (var scope = _fixture.Factory.Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            (await context.Set<Domain.Entities.Admin>().FindAsync(id))!.Password = UtilsTests.OldFormat("antiga", 2019);
            await context.SaveChangesAsync();
        }

        await _api.Post("/api/admins/login", new { email = "bia@igreja.org", password = "antiga" });

        // The older password was accepted, and the stored value now begins with "pbkdf2:", so the
        // sign-in replaced the hash.
        Assert.StartsWith("pbkdf2:", (await _api.Get($"/api/admins/{id}")).GetProperty("password").GetString());
    }

    [Fact]
    public async Task Admin_account_is_managed()
    {
        var id = (await _api.Post("/api/admins", new { name = "Caio", email = "caio@igreja.org", password = "velha" })).GetProperty("id").GetInt32();

        // A blank email leaves the stored address unchanged, while the name and the password are
        // replaced.
        await _api.Put("/api/admins", new { id, name = "Caio Lima", email = " ", password = "nova" });
        var updated = await _api.Get($"/api/admins/{id}");
        Assert.Equal("Caio Lima", updated.GetProperty("name").GetString());
        Assert.Equal("caio@igreja.org", updated.GetProperty("email").GetString());
        await _api.Post("/api/admins/login", new { email = "caio@igreja.org", password = "nova" });

        await _api.Delete($"/api/admins/{id}");
        // A soft-deleted admin moves from the main list to the deleted list, and restore moves it
        // back.
        Assert.DoesNotContain(id, Ids(await _api.Get("/api/admins")));
        Assert.Contains(id, Ids(await _api.Get("/api/admins/deleted")));
        await _api.Put($"/api/admins/{id}/restore");
        Assert.Contains(id, Ids(await _api.Get("/api/admins")));

        // With no body this call flips the status; one flip from the default leaves the admin
        // inactive, and sign-in then refuses with "Conta inativa.".
        await _api.Put($"/api/admins/{id}/status");
        Assert.False((await _api.Get($"/api/admins/{id}")).GetProperty("status").GetBoolean());
        Assert.Equal("Conta inativa.", await _api.Fail(HttpMethod.Post, "/api/admins/login", new { email = "caio@igreja.org", password = "nova" }));

        await _api.Delete($"/api/admins/{id}/permanent");
        // After a permanent delete even a soft delete finds nothing, and the refusal message is
        // "NotFound".
        Assert.Equal("NotFound", await _api.Fail(HttpMethod.Delete, $"/api/admins/{id}"));
    }

    [Fact]
    public async Task Client_is_registered_with_its_own_schema_and_signs_in()
    {
        var cnpj = ApiFixture.NewDocument(cnpj: true);
        // Builds the punctuated form 12.345.678/9012-34 from the 14 bare digits to show that the
        // formatted input is accepted.
        var formatted = $"{cnpj[..2]}.{cnpj[2..5]}.{cnpj[5..8]}/{cnpj[8..12]}-{cnpj[12..]}";
        await _api.Post("/api/clients", new { cnpj = formatted, name = "Igreja", schemaName = "Sede" + cnpj, password = "cliente" });

        // The mixed-case schema name comes back in lower case. The schema holds 7 tables, and the
        // query passes the schema name as a parameter.
        Assert.Equal(7L, await Scalar("SELECT count(*) FROM information_schema.tables WHERE table_schema = @schema", "sede" + cnpj));
        // A quoted identifier cannot be a parameter, so the schema name is concatenated. The count
        // shows that registration seeds exactly two root categories at level 1, one of each type 0
        // and 1.
        Assert.Equal(2L, await Scalar("SELECT count(*) FROM \"sede" + cnpj + "\".\"Categories\" WHERE \"ParentId\" IS NULL AND \"Level\" = 1 AND \"Type\" IN (0, 1)", null));
        var login = await _api.Post("/api/clients/login", new { cnpj = formatted, password = "cliente" });
        Assert.Equal("sede" + cnpj, login.GetProperty("schema").GetString());
        // The bare digits collide with the punctuated registration above, so duplicates are
        // detected on the normalised CNPJ.
        Assert.Equal("AlreadyExiste", await _api.Fail(HttpMethod.Post, "/api/clients", new { cnpj, name = "Outra", schemaName = "outra" + cnpj, password = "x" }));
        Assert.Equal("InvalidCnpj", await _api.Fail(HttpMethod.Post, "/api/clients", new { cnpj = "11.222.333/0001-82", name = "Outra", schemaName = "invalida", password = "x" }));

        var other = ApiFixture.NewDocument(cnpj: true);
        // A fresh CNPJ with a schema name that is already taken is refused. The next call reuses
        // that CNPJ successfully, which shows that the refused registration left no client behind.
        Assert.Contains("already exists", await _api.Fail(HttpMethod.Post, "/api/clients", new { cnpj = other, name = "Outra", schemaName = "sede" + cnpj, password = "x" }));
        await _api.Post("/api/clients", new { cnpj = other, name = "Outra", schemaName = "outra" + other, password = "x" });
    }

    [Fact]
    public async Task Admin_manages_a_client()
    {
        // A tenant without a licence is enough here, and no licence state affects the admin calls.
        var tenant = await _fixture.NewTenantAsync(licensed: false);
        var newCnpj = ApiFixture.NewDocument(cnpj: true);

        await _api.Put("/api/clients/admin", new { id = tenant.ClientId, cnpj = newCnpj });
        Assert.Equal(newCnpj, (await _api.Get($"/api/clients/{tenant.ClientId}")).GetProperty("cnpj").GetString());
        Assert.Equal("InvalidCnpj", await _api.Fail(HttpMethod.Put, "/api/clients/admin", new { id = tenant.ClientId, cnpj = "11222333000182" }));

        await _api.Delete($"/api/clients/{tenant.ClientId}");
        Assert.Contains(tenant.ClientId, Ids(await _api.Get("/api/clients/deleted")));
        Assert.DoesNotContain(tenant.ClientId, Ids(await _api.Get("/api/clients")));
        await _api.Put($"/api/clients/{tenant.ClientId}/restore");
        Assert.Contains(tenant.ClientId, Ids(await _api.Get("/api/clients")));

        await _api.Put($"/api/clients/{tenant.ClientId}/status");
        Assert.False((await _api.Get($"/api/clients/{tenant.ClientId}")).GetProperty("isActive").GetBoolean());
        // Sign-in with the new CNPJ reaches the inactive account, which shows that the admin
        // update replaced the document used to sign in.
        Assert.Equal("Conta inativa.", await _api.Fail(HttpMethod.Post, "/api/clients/login", new { cnpj = newCnpj, password = "cliente" }));
    }

    [Theory]
    [InlineData("https://res.cloudinary.com/demo/recibo.pdf", null)]
    [InlineData("https://example.com/recibo.pdf", "URL de comprovante inválida.")]
    [InlineData("https://res.cloudinary.com/demo/recibo.exe", "Formato de arquivo não permitido.")]
    public async Task Licence_request_needs_a_receipt_link(string receipt, string? refusal)
    {
        var request = new { type = 1, text = "Pedido de licença", data = new { receipt } };

        if (refusal != null)
            Assert.Equal(refusal, await _api.Fail(HttpMethod.Post, "/api/events/license-request", request));
        else
            Assert.Contains(receipt, (await _api.Post("/api/events/license-request", request)).GetProperty("dataJson").GetString());
    }

    [Fact]
    public async Task General_event_is_created_and_read_back()
    {
        var id = (await _api.Post("/api/events", new { type = 0, text = "Aviso", data = new { Valor = 1 } })).GetProperty("id").GetInt32();

        var read = await _api.Get($"/api/events/{id}");

        Assert.Equal("Aviso", read.GetProperty("text").GetString());
        // The stored data is serialised with camelCase names, so the property Valor is read back
        // as "valor".
        Assert.Equal("{\"valor\":1}", read.GetProperty("dataJson").GetString());
    }

    [Theory]
    [InlineData(0, 0, 70.00, 250, 1)]
    [InlineData(2, 1, 2220.00, 1000, 12)]
    public async Task Licence_is_issued_with_the_plan_terms(int plan, int billing, decimal price, int memberLimit, int months)
    {
        var tenant = await _fixture.NewTenantAsync(licensed: false);

        var license = await _api.Post("/api/licenses", new { clientId = tenant.ClientId, plan, billing });

        Assert.Equal(price, license.GetProperty("pricePaid").GetDecimal());
        Assert.Equal(memberLimit, license.GetProperty("memberLimit").GetInt32());
        // The end date is exactly the start date plus the billing term, with no extra days.
        Assert.Equal(license.GetProperty("startDate").GetDateTime().AddMonths(months), license.GetProperty("endDate").GetDateTime());
        var client = await _api.Get($"/api/clients/{tenant.ClientId}");
        // Issuing a licence also updates the client: it points to the new licence and copies its
        // member limit.
        Assert.Equal(license.GetProperty("id").GetInt32(), client.GetProperty("currentLicenseId").GetInt32());
        Assert.Equal(memberLimit, client.GetProperty("memberLimit").GetInt32());
    }

    [Fact]
    public async Task Staff_user_signs_in_by_cpf_until_deleted()
    {
        var tenant = await _fixture.NewTenantAsync();
        var login = await _api.Post("/api/users/login", new { cpf = tenant.UserCpf, password = "usuario" });
        // The claims read here come from the payload of the returned token; 250 is the limit of
        // plan 0, which NewTenantAsync issues.
        var claims = Claims(login.GetProperty("token").GetString()!);
        Assert.Equal(tenant.Schema, claims.GetProperty("schema").GetString());
        Assert.True(claims.GetProperty("licenseActive").GetBoolean());
        Assert.Equal(250, claims.GetProperty("memberLimit").GetInt32());

        // The sign-in response carries the id as a string, so it is parsed.
        var id = int.Parse(login.GetProperty("id").GetString()!);
        var newCpf = ApiFixture.NewDocument();
        await tenant.User.Put("/api/users", new { id, cpf = newCpf });
        await _api.Post("/api/users/login", new { cpf = newCpf, password = "usuario" });
        // After the CPF changes, the old CPF no longer finds the user.
        Assert.Equal("Usuário não encontrado", await _api.Fail(HttpMethod.Post, "/api/users/login", new { cpf = tenant.UserCpf, password = "usuario" }));

        await tenant.User.Put($"/api/users/{id}/status");
        Assert.Equal("Conta inativa.", await _api.Fail(HttpMethod.Post, "/api/users/login", new { cpf = newCpf, password = "usuario" }));
        // A second status flip reactivates the user, so the refusal after the soft delete comes
        // from the deletion and not from the status.
        await tenant.User.Put($"/api/users/{id}/status");
        await tenant.User.Delete($"/api/users/{id}");
        Assert.Equal("Conta inativa.", await _api.Fail(HttpMethod.Post, "/api/users/login", new { cpf = newCpf, password = "usuario" }));

        await tenant.User.Delete($"/api/users/{id}/permanent");
        // Only the permanent delete makes the user unknown; a soft-deleted user is still reported
        // as inactive.
        Assert.Equal("Usuário não encontrado", await _api.Fail(HttpMethod.Post, "/api/users/login", new { cpf = newCpf, password = "usuario" }));
    }

    private static IEnumerable<int> Ids(JsonElement list) => list.EnumerateArray().Select(e => e.GetProperty("id").GetInt32());

    private static JsonElement Claims(string token)
    {
        // The payload is base64url, so '-' and '_' are mapped back to '+' and '/'.
        var payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
        // Padding brings the length up to a multiple of 4: a length of 10 gets (4 - 2) % 4 = 2 '='
        // signs, and a length of 12 gets (4 - 0) % 4 = 0.
        return JsonDocument.Parse(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '='))).RootElement;
    }

    private static async Task<long> Scalar(string sql, string? schema)
    {
        // Opens a connection of its own to the test database, outside the program, so the query
        // reads what the program has committed.
        await using var connection = new NpgsqlConnection(ApiFixture.Server + ApiFixture.Database);
        await connection.OpenAsync();
        var command = new NpgsqlCommand(sql, connection);
        if (schema != null)
            command.Parameters.AddWithValue("schema", schema);
        // PostgreSQL's count(*) returns bigint, which arrives as long.
        return (long)(await command.ExecuteScalarAsync())!;
    }
}
