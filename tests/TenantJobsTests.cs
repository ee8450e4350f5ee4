/*
 * Exercises the tenant's bookkeeping endpoints: members, bank accounts, categories, suppliers,
 * transactions, the audit log, reports and the dashboard. Almost every call goes through a
 * signed-in staff user's client. Most tests start from NewBooksAsync, which builds a fresh
 * licensed tenant with one account, two child categories, a supplier and a member, and packs their
 * ids into Books. Because every tenant is new, the balances, counts and totals the tests assert
 * start from known values, even though all tests share one database.
 */
using System.Text.Json;
using Xunit;

namespace Melrarex.Tests;

[Collection("api")]
public class TenantJobsTests
{
    private readonly ApiFixture _fixture;

    public TenantJobsTests(ApiFixture fixture)
    {
        _fixture = fixture;
    }

    /// <summary>
    /// A licensed tenant with a cash account of 1000, a child category under each root, a
    /// supplier and a member.
    /// </summary>
    private async Task<Books> NewBooksAsync()
    {
        var tenant = await _fixture.NewTenantAsync();
        var api = tenant.User;
        // The two roots seeded at registration are found by type. Single throws if a type has no
        // root or more than one.
        var roots = (await api.Get("/api/categories")).EnumerateArray().ToList();
        int Root(int type) => roots.Single(c => c.GetProperty("type").GetInt32() == type).GetProperty("id").GetInt32();
        // The arguments follow the positional order of Books, so a reordering here silently swaps
        // the ids.
        return new Books(
            tenant,
            api,
            Id(await api.Post("/api/bank-accounts", new { name = "Caixa", type = 2, initialBalance = 1000 })),
            Id(await api.Post("/api/categories", new { name = "Dízimos", type = 0, parentId = Root(0) })),
            Id(await api.Post("/api/categories", new { name = "Energia", type = 1, parentId = Root(1) })),
            Id(await api.Post("/api/suppliers", new { name = "Companhia de Luz", cnpjOrCpf = ApiFixture.NewDocument(cnpj: true), description = "energia" })),
            Id(await api.Post("/api/members", new { cpf = ApiFixture.NewDocument(), name = "Maria" })),
            Root(0),
            Root(1));
    }

    /// <summary>
    /// Holds the ids a test needs, plus helpers whose default dates fall in March 2026 and match
    /// the report range and dashboard month that the tests query.
    /// </summary>
    private record Books(Tenant Tenant, Api Api, int Account, int Income, int Expense, int Supplier, int Member, int IncomeRoot, int ExpenseRoot)
    {
        public async Task<int> IncomeAsync(decimal amount, string date = "2026-03-05", int? account = null) =>
            Id(await Api.Post("/api/transactions", new { type = 0, amount, categoryId = Income, accountId = account ?? Account, paymentMethod = 9, paymentDate = date, memberId = Member }));

        public async Task<int> ExpenseAsync(decimal amount, string date = "2026-03-10") =>
            Id(await Api.Post("/api/transactions", new { type = 1, amount, categoryId = Expense, accountId = Account, paymentMethod = 6, paymentDate = date, supplierId = Supplier }));

        public async Task<decimal> BalanceAsync(int? account = null) =>
            (await Api.Get($"/api/bank-accounts/{account ?? Account}")).GetProperty("balance").GetDecimal();
    }

    [Fact]
    public async Task Members_need_a_licence_issued_by_the_admin()
    {
        var tenant = await _fixture.NewTenantAsync(licensed: false);
        var member = new { cpf = ApiFixture.NewDocument(), name = "Maria" };
        // The staff user's token was issued before any licence existed, so member creation is
        // refused.
        Assert.Equal("Sua licença expirou ou está inativa.", await tenant.User.Fail(HttpMethod.Post, "/api/members", member));

        await _fixture.Client().Post("/api/licenses", new { clientId = tenant.ClientId, plan = 0, billing = 0 });
        // A fresh sign-in is needed after the licence is issued; the earlier token keeps the
        // claims it was issued with.
        var token = (await _fixture.Client().Post("/api/users/login", new { cpf = tenant.UserCpf, password = "usuario" })).GetProperty("token").GetString();
        var user = _fixture.Client(token);

        Assert.Equal("Maria", (await user.Post("/api/members", member)).GetProperty("name").GetString());
        Assert.Equal("Existing", await user.Fail(HttpMethod.Post, "/api/members", member));
        var other = await user.Post("/api/members", new { cpf = ApiFixture.NewDocument(), name = "Pedro" });
        // A duplicate CPF is refused both when creating a member and when updating another member
        // to that CPF.
        Assert.Equal("Existing", await user.Fail(HttpMethod.Put, "/api/members", new { id = Id(other), member.cpf }));
    }

    [Fact]
    public async Task Members_stop_at_the_plan_limit()
    {
        var tenant = await _fixture.NewTenantAsync();
        // Plan 0 allows 250 members, so all 250 posts succeed and only the 251st is refused.
        for (int i = 0; i < 250; i++)
            await tenant.User.Post("/api/members", new { cpf = ApiFixture.NewDocument(), name = "Membro" });

        Assert.Equal("Limite de 250 membros atingido para o seu plano atual.",
            await tenant.User.Fail(HttpMethod.Post, "/api/members", new { cpf = ApiFixture.NewDocument(), name = "Outro" }));
    }

    [Fact]
    public async Task Linked_records_cannot_be_deleted()
    {
        var books = await NewBooksAsync();
        await books.IncomeAsync(10);
        await books.ExpenseAsync(5);

        // Once records carry a transaction, each delete below is refused with its own code. A
        // member is refused on both soft and permanent delete.
        Assert.Equal("MemberHasTransactionsCannotDelete", await books.Api.Fail(HttpMethod.Delete, $"/api/members/{books.Member}"));
        Assert.Equal("MemberHasTransactionsCannotDelete", await books.Api.Fail(HttpMethod.Delete, $"/api/members/{books.Member}/permanent"));
        Assert.Equal("AccountInUse", await books.Api.Fail(HttpMethod.Delete, $"/api/bank-accounts/{books.Account}"));
        Assert.Equal("CannotDeleteResourceWithLinkedData", await books.Api.Fail(HttpMethod.Delete, $"/api/suppliers/{books.Supplier}"));
        Assert.Equal("CannotDeleteResourceWithLinkedData", await books.Api.Fail(HttpMethod.Delete, $"/api/categories/{books.Expense}/permanent"));
    }

    [Fact]
    public async Task Bank_accounts_keep_bank_details_and_an_audit_trail()
    {
        var books = await NewBooksAsync();
        // An account of type 0 that has a bank but no agency or account number is refused.
        Assert.Equal("InvalidRequest", await books.Api.Fail(HttpMethod.Post, "/api/bank-accounts", new { name = "Corrente", type = 0, bank = "Banco" }));
        var cash = await books.Api.Post("/api/bank-accounts", new { name = "Cofre", type = 2, bank = "Banco", agency = "1", accountNumber = "2" });
        // An account of type 2 drops bank details it was given, so the bank comes back empty.
        Assert.Equal("", cash.GetProperty("bank").GetString());

        var id = Id(await books.Api.Post("/api/bank-accounts", new { name = "Corrente", type = 0, bank = "Banco", agency = "1", accountNumber = "2" }));
        await books.Api.Put($"/api/bank-accounts/{id}", new { name = "Conta principal", agency = "9" });

        var timeline = await books.Api.Get($"/api/client-events/{books.Tenant.ClientId}/timeline/BankAccount/{id}");
        var updated = timeline.EnumerateArray().Single(e => e.GetProperty("type").GetString() == "BankAccountUpdated");
        // Only the fields actually sent in the update are logged, as "name" and "agency" in that
        // order.
        Assert.Equal(["name", "agency"], updated.GetProperty("data").GetProperty("changedFields").EnumerateArray().Select(f => f.GetString()));
    }

    [Fact]
    public async Task Category_tree_follows_its_rules()
    {
        var books = await NewBooksAsync();
        var child = await books.Api.Post("/api/categories", new { name = "Ofertas", type = 0, parentId = books.IncomeRoot });
        // A child of a root sits at level 2.
        Assert.Equal(2, child.GetProperty("level").GetInt32());
        // A child must have its parent's type, so an expense category under the income root is
        // refused.
        Assert.Equal("InvalidData", await books.Api.Fail(HttpMethod.Post, "/api/categories", new { name = "Errada", type = 1, parentId = books.IncomeRoot }));

        var level3 = Id(await books.Api.Post("/api/categories", new { name = "Missões", type = 0, parentId = Id(child) }));
        var level4 = Id(await books.Api.Post("/api/categories", new { name = "África", type = 0, parentId = level3 }));
        // Level 4 is the deepest allowed, so a child under level 4 is refused.
        Assert.Equal("InvalidData", await books.Api.Fail(HttpMethod.Post, "/api/categories", new { name = "Quinto", type = 0, parentId = level4 }));

        var tree = await books.Api.Get($"/api/categories/{Id(child)}/children");
        // The children endpoint returns a nested tree: child, then level 3, then level 4.
        Assert.Equal(level4, tree.GetProperty("children")[0].GetProperty("children")[0].GetProperty("id").GetInt32());

        // A root cannot be deleted, and a category that still has a child cannot be deleted
        // permanently.
        Assert.Equal("InvalidData", await books.Api.Fail(HttpMethod.Delete, $"/api/categories/{books.IncomeRoot}"));
        Assert.Equal("InvalidData", await books.Api.Fail(HttpMethod.Delete, $"/api/categories/{level3}/permanent"));

        await books.Api.Delete($"/api/categories/{level4}");
        await books.Api.Delete($"/api/categories/{level3}");
        // A category cannot be restored while its parent is deleted, and a category cannot become
        // its own parent.
        Assert.Equal("InvalidData", await books.Api.Fail(HttpMethod.Put, $"/api/categories/{level4}/restore"));
        Assert.Equal("InvalidData", await books.Api.Fail(HttpMethod.Put, $"/api/categories/{books.Income}", new { parentId = books.Income }));

        await books.Api.Put($"/api/categories/{level3}/restore");
        await books.Api.Put($"/api/categories/{level3}", new { parentId = books.ExpenseRoot });
        await books.Api.Put($"/api/categories/{level4}/restore");
        var restored = await books.Api.Get($"/api/categories/{level4}");
        // Moving level 3 under the expense root brings its subtree along: level 4 takes type 1 and
        // drops to level 3, because its parent is now at level 2.
        Assert.Equal((1, 3), (restored.GetProperty("type").GetInt32(), restored.GetProperty("level").GetInt32()));
    }

    [Theory]
    [InlineData(false, null)]
    [InlineData(true, null)]
    [InlineData(false, "InvalidCpfCnpj")]
    public async Task Supplier_document_is_checked_as_cpf_or_cnpj(bool cnpj, string? refusal)
    {
        var books = await NewBooksAsync();
        var document = ApiFixture.NewDocument(cnpj);
        // The refused case changes only the last check digit, to '1' if it was '0' and to '0'
        // otherwise, so the document always differs from the valid one.
        var supplier = new { name = "Gráfica Central", cnpjOrCpf = refusal == null ? document : document[..^1] + (document[^1] == '0' ? '1' : '0'), description = "impressos" };

        if (refusal != null)
        {
            Assert.Equal(refusal, await books.Api.Fail(HttpMethod.Post, "/api/suppliers", supplier));
            return;
        }
        await books.Api.Post("/api/suppliers", supplier);
        Assert.Equal("Já existe um fornecedor cadastrado com este CNPJ ou CPF.", await books.Api.Fail(HttpMethod.Post, "/api/suppliers", supplier));
        // The name search ignores case and matches part of the name.
        Assert.Equal("Gráfica Central", (await books.Api.Get("/api/suppliers/search?name=CENTRAL"))[0].GetProperty("name").GetString());
    }

    [Fact]
    public async Task Transactions_move_the_account_balance()
    {
        var books = await NewBooksAsync();
        var income = await books.IncomeAsync(500);
        var expense = await books.ExpenseAsync(120.5m);
        // 1000 + 500 − 120.5 = 1379.5.
        Assert.Equal(1379.5m, await books.BalanceAsync());

        await books.Api.Put($"/api/transactions/{expense}", new { amount = 100 });
        // Editing the expense takes out the old amount and puts in the new one: 1000 + 500 − 100 =
        // 1400.
        Assert.Equal(1400m, await books.BalanceAsync());

        var other = Id(await books.Api.Post("/api/bank-accounts", new { name = "Cofre", type = 2 }));
        await books.Api.Put($"/api/transactions/{income}", new { accountId = other });
        // The new account starts at 0. Moving the income takes 500 from the first account (1400 −
        // 500 = 900) and adds it to the second.
        Assert.Equal(900m, await books.BalanceAsync());
        Assert.Equal(500m, await books.BalanceAsync(other));

        // A permanent delete of a transaction that is not deleted is refused as "Conflict".
        Assert.Equal("Conflict", await books.Api.Fail(HttpMethod.Delete, $"/api/transactions/{income}/permanent"));
        await books.Api.Delete($"/api/transactions/{income}");
        Assert.Equal(0m, await books.BalanceAsync(other));
        await books.Api.Put($"/api/transactions/{income}", new { amount = 300 });
        // The soft delete removed the income from the balance, and editing the deleted transaction
        // leaves the balance untouched.
        Assert.Equal(0m, await books.BalanceAsync(other));
        await books.Api.Put($"/api/transactions/{income}/restore");
        // Restoring applies the amount as it is now, 300, not the original 500.
        Assert.Equal(300m, await books.BalanceAsync(other));
    }

    [Fact]
    public async Task Transactions_are_checked_against_category_and_supplier()
    {
        var books = await NewBooksAsync();

        // An expense sent without a supplier or a payment date is refused as "ValidationFailed".
        Assert.Equal("ValidationFailed", await books.Api.Fail(HttpMethod.Post, "/api/transactions", new { type = 1, amount = 10, categoryId = books.Expense, accountId = books.Account, paymentMethod = 0 }));
        Assert.Equal("Transação com tipo diferente da categoria.", await books.Api.Fail(HttpMethod.Post, "/api/transactions", new { type = 0, amount = 10, categoryId = books.Expense, accountId = books.Account, paymentMethod = 0 }));
    }

    [Fact]
    public async Task Audit_log_lists_a_transactions_events()
    {
        var books = await NewBooksAsync();
        var id = await books.IncomeAsync(50);
        await books.Api.Put($"/api/transactions/{id}", new { amount = 70 });
        await books.Api.Delete($"/api/transactions/{id}");

        var timeline = await books.Api.Get($"/api/client-events/{books.Tenant.ClientId}/timeline/Transaction/{id}");
        // The timeline lists the transaction's events in the order they happened.
        Assert.Equal(["TransactionCreated", "TransactionUpdated", "TransactionDeleted"], timeline.EnumerateArray().Select(e => e.GetProperty("type").GetString()));

        var page = await books.Api.Get($"/api/client-events/{books.Tenant.ClientId}?entityType=BankAccount");
        // The only BankAccount event so far is the creation of the account in NewBooksAsync.
        Assert.Equal(1, page.GetProperty("total").GetInt32());
        Assert.Equal("BankAccountCreated", page.GetProperty("items")[0].GetProperty("type").GetString());

        await _fixture.Client(books.Tenant.ClientToken).Post("/api/bank-accounts", new { name = "Cofre", type = 2 });
        page = await books.Api.Get($"/api/client-events/{books.Tenant.ClientId}?entityType=BankAccount");
        // The account created with the client's token appears first with no user name, and the
        // staff user's "Joana" second, so the page lists the newest event first.
        Assert.Equal([null, "Joana"], page.GetProperty("items").EnumerateArray().Select(e => e.GetProperty("userName").GetString()));
    }

    [Fact]
    public async Task Reports_sum_a_date_range_and_a_year()
    {
        var books = await NewBooksAsync();
        await books.IncomeAsync(500);
        await books.IncomeAsync(200, "2026-04-01");
        await books.ExpenseAsync(120);
        await books.IncomeAsync(999, "2025-03-05");
        const string range = "?startDate=2026-03-01&endDate=2026-03-31";

        // Only the March 2026 rows count: the 200 dated April and the 999 dated 2025 fall outside
        // the range, so each report has a single row.
        Assert.Equal(("Dízimos", 500m), Single(await books.Api.Get("/api/reports/incomes/by-category" + range)));
        Assert.Equal(("PIX", 500m), Single(await books.Api.Get("/api/reports/incomes/by-payment-method" + range)));
        Assert.Equal(("Energia", 120m), Single(await books.Api.Get("/api/reports/expenses/by-category" + range)));
        Assert.Equal(("Boleto", 120m), Single(await books.Api.Get("/api/reports/expenses/by-payment-method" + range)));
        Assert.Equal(("Caixa", 120m), Single(await books.Api.Get("/api/reports/expenses/by-account" + range)));
        Assert.Equal(("Companhia de Luz", 120m), Single(await books.Api.Get("/api/reports/expenses/by-supplier" + range)));

        var flow = await books.Api.Get("/api/reports/cash-flow?year=2026");
        // Index 2 is March: 500 − 120 = 380. Index 3 is April, with the 200 income only.
        Assert.Equal(380m, flow.GetProperty("netAmounts")[2].GetDecimal());
        Assert.Equal(200m, flow.GetProperty("netAmounts")[3].GetDecimal());

        var byCategory = await books.Api.Get("/api/reports/cash-flow/by-category?year=2026");
        // The year total for the income category is 500 + 200 = 700; the 2025 income is excluded.
        Assert.Equal(700m, byCategory.GetProperty("incomeCategories")[0].GetProperty("total").GetDecimal());
        Assert.Equal(120m, byCategory.GetProperty("expenseCategories")[0].GetProperty("months")[2].GetDecimal());
        Assert.Equal(380m, byCategory.GetProperty("netAmounts")[2].GetDecimal());
    }

    [Fact]
    public async Task Dashboard_shows_the_month_and_the_year()
    {
        var books = await NewBooksAsync();
        await books.IncomeAsync(500);
        await books.ExpenseAsync(100);
        var water = Id(await books.Api.Post("/api/categories", new { name = "Água", type = 1, parentId = books.ExpenseRoot }));
        await books.Api.Post("/api/transactions", new { type = 1, amount = 300, categoryId = water, accountId = books.Account, paymentMethod = 0, paymentDate = "2026-03-20", supplierId = books.Supplier });

        var dashboard = await books.Api.Get("/api/dashboard?month=3&year=2026");

        var summary = dashboard.GetProperty("summary");
        // Expense is 100 + 300 = 400, net is 500 − 400 = 100, and the balance is 1000 + 500 − 400
        // = 1100.
        Assert.Equal((500m, 400m, 100m, 1100m), (summary.GetProperty("monthIncome").GetDecimal(), summary.GetProperty("monthExpense").GetDecimal(), summary.GetProperty("monthNet").GetDecimal(), summary.GetProperty("totalBalance").GetDecimal()));
        Assert.Equal(12, dashboard.GetProperty("annualFlow").GetArrayLength());
        Assert.Equal(100m, dashboard.GetProperty("annualFlow")[2].GetProperty("net").GetDecimal());
        // The expense shares are 100/400 = 25% and 300/400 = 75%. They are sorted first so the
        // assertion does not depend on the response order.
        Assert.Equal([25m, 75m], dashboard.GetProperty("expensesByCategory").EnumerateArray().Select(c => c.GetProperty("percentage").GetDecimal()).Order());
    }

    private static int Id(JsonElement element) => element.GetProperty("id").GetInt32();

    private static (string?, decimal) Single(JsonElement list)
    {
        // Assert.Single fails unless the report has exactly one row; the row's label and total are
        // returned as a pair.
        var row = Assert.Single(list.EnumerateArray());
        return (row.GetProperty("label").GetString(), row.GetProperty("totalAmount").GetDecimal());
    }
}
