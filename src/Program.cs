/*
 * Sets up and runs the web API. Every repository and service is registered as scoped, so within
 * one request they share a single tenant provider and database context. That context gets an
 * interceptor built from the same provider, and JWT authentication checks tokens with the key that
 * TokenService signs with. Before serving, the app creates the public tables in a throwaway scope.
 * Each request then passes an outer handler that turns any exception into a 400 JSON reply, then
 * authentication, then the route groups, which hand their bound inputs to one service method each.
 */
using Melrarex.Application.DTO;
using Melrarex.Application.DTO.Admin;
using Melrarex.Application.DTO.BankAccount;
using Melrarex.Application.DTO.Category;
using Melrarex.Application.DTO.Client;
using Melrarex.Application.DTO.ClientEvent;
using Melrarex.Application.DTO.Event;
using Melrarex.Application.DTO.Financial;
using Melrarex.Application.DTO.License;
using Melrarex.Application.DTO.Member;
using Melrarex.Application.DTO.Supplier;
using Melrarex.Application.DTO.Transaction;
using Melrarex.Application.DTO.User;
using Melrarex.Application.Interfaces;
using Melrarex.Application.Interfaces.Repositories;
using Melrarex.Application.Interfaces.Services;
using Melrarex.Application.Interfaces.Services.BankAccount;
using Melrarex.Application.Interfaces.Services.BankAccountHistory;
using Melrarex.Application.Interfaces.Services.Category;
using Melrarex.Application.Interfaces.Services.ClientEvent;
using Melrarex.Application.Interfaces.Services.Financial;
using Melrarex.Application.Interfaces.Services.Supplier;
using Melrarex.Application.Interfaces.Services.Transaction;
using Melrarex.Application.Interfaces.Services.TransactionHistory;
using Melrarex.Application.Services;
using Melrarex.Application.Services.Financial;
using Melrarex.Domain.Enums;
using Melrarex.Domain.Interfaces.Repositories;
using Melrarex.Infrastructure.Persistence;
using Melrarex.Infrastructure.Repositories;
using Melrarex.Infrastructure.Services;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;

// Stores and compares dates without a zone beside DateTime.UtcNow values.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;

// TenantProvider reads claims through IHttpContextAccessor, so the accessor must be registered.
// Without an HttpContext, TenantProvider returns the public schema and zero ids.
services.AddHttpContextAccessor();
// Scoped, so each request gets its own provider, and a schema set with SetTenantSchema lasts for
// that request only.
services.AddScoped<ITenantProvider, TenantProvider>();
// The options lambda runs for every context created and takes the ITenantProvider of that same
// scope, so each context's interceptor is tied to its own request's tenant.
services.AddDbContext<AppDbContext>((provider, options) => options
    .UseNpgsql(builder.Configuration.GetConnectionString("Default"))
    .AddInterceptors(new TenantSchemaInterceptor(provider.GetRequiredService<ITenantProvider>())));
services.AddScoped<IDbTransactionRunner, DbTransactionRunner>();
// Tokens are validated against the key from TokenService.SigningKey, the same one used to sign
// them, so both follow Jwt:Key. Issuer and audience checks are off because TokenService sets
// neither, while signature and lifetime are still checked.
services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
    options.TokenValidationParameters = new()
    {
        ValidateIssuer = false,
        ValidateAudience = false,
        IssuerSigningKey = TokenService.SigningKey(builder.Configuration)
    });

// Each repository is scoped, so all the repositories in one request share the scoped AppDbContext,
// its change tracker and its interceptor's tenant.
services.AddScoped<IAdminRepository, AdminRepository>();
services.AddScoped<IClientRepository, ClientRepository>();
services.AddScoped<ILicenseRepository, LicenseRepository>();
services.AddScoped<IEventRepository, EventRepository>();
services.AddScoped<IUserSchemaIndexRepository, UserSchemaIndexRepository>();
services.AddScoped<IUserRepository, UserRepository>();
services.AddScoped<IMemberRepository, MemberRepository>();
services.AddScoped<IBankAccountRepository, BankAccountRepository>();
services.AddScoped<ICategoryRepository, CategoryRepository>();
services.AddScoped<ISupplierRepository, SupplierRepository>();
services.AddScoped<ITransactionRepository, TransactionRepository>();
services.AddScoped<IClientEventRepository, ClientEventRepository>();
// ReportRepository is registered under both interfaces it implements. These are two registrations,
// so a request that asks for both gets two instances that hold the same scoped context.
services.AddScoped<IReportRepository, ReportRepository>();
services.AddScoped<IFinancialReportRepository, ReportRepository>();

// TokenService is scoped too, so its signing key is read from configuration whenever a request
// first needs one.
services.AddScoped<ITokenService, TokenService>();
// The services are scoped as well and so receive the repositories of their own request.
services.AddScoped<IAdminService, AdminService>();
services.AddScoped<IClientService, ClientService>();
services.AddScoped<ILicenseService, LicenseService>();
services.AddScoped<IEventService, EventService>();
services.AddScoped<IUserService, UserService>();
services.AddScoped<IMemberService, MemberService>();
services.AddScoped<IBankAccountService, BankAccountService>();
services.AddScoped<IBankAccountHistoryService, BankAccountHistoryService>();
services.AddScoped<ICategoryService, CategoryService>();
services.AddScoped<ISupplierService, SupplierService>();
services.AddScoped<ITransactionService, TransactionService>();
services.AddScoped<ITransactionHistoryService, TransactionHistoryService>();
services.AddScoped<IClientEventService, ClientEventService>();
services.AddScoped<IReportService, ReportService>();
services.AddScoped<IFinancialDashboardService, FinancialDashboardService>();

var app = builder.Build();

// AppDbContext is scoped, so start-up needs a scope of its own to resolve it. No request is
// running here, so TenantProvider finds no claims and reports the public schema. The call is
// awaited before any middleware is added, so the tables exist before the app serves.
using (var scope = app.Services.CreateScope())
    await scope.ServiceProvider.GetRequiredService<AppDbContext>().CreatePublicTablesAsync();

// A service's exception becomes a 400 response carrying its message.
app.Use(async (context, next) =>
{
    // Added first, this wraps every later step, so exceptions from authentication and from any
    // endpoint land here.
    try
    {
        await next();
    }
    catch (Exception exception)
    {
        // Every exception type gets the same status, so callers can tell failures apart only by
        // the message text.
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        // The reply is a JSON object with a single message property that holds the exception's
        // Message.
        await context.Response.WriteAsJsonAsync(new { message = exception.Message });
    }
});
// Authentication fills HttpContext.User from the bearer token, and TenantProvider reads tenant,
// client and user claims from there. It runs inside the error handler, so its exceptions are
// caught too.
app.UseAuthentication();

// Every route group follows one shape: a URL prefix, then handlers that bind route values, query
// values or a JSON body, call one service method and return its task as the response.
var admins = app.MapGroup("/api/admins");
admins.MapPost("/login", (AdminLoginRequest request, IAdminService service) => service.LoginAsync(request));
admins.MapPost("", (AdminCreateRequest request, IAdminService service) => service.CreateAdminAsync(request));
admins.MapGet("", (IAdminService service) => service.GetAllAdminsAsync());
// The literal /deleted segment wins over /{id} whatever order they are mapped in. Because {id} has
// no constraint, a non-numeric id fails int binding and gets a 400.
admins.MapGet("/deleted", (IAdminService service) => service.GetDeletedAdminsAsync());
admins.MapGet("/{id}", (int id, IAdminService service) => service.GetAdminByIdAsync(id));
// Admins, clients, licenses, users and members take the id to update inside the request body. Bank
// accounts, categories, suppliers and transactions take it from the path instead.
admins.MapPut("", (AdminUpdateRequest request, IAdminService service) => service.UpdateAdminAsync(request));
admins.MapDelete("/{id}", (int id, IAdminService service) => service.DeleteAdminAsync(id));
admins.MapPut("/{id}/restore", (int id, IAdminService service) => service.RestoreAdminAsync(id));
// The status routes are PUTs with no body, so the service gets only the id and sets the new state
// itself.
admins.MapPut("/{id}/status", (int id, IAdminService service) => service.ChangeStatusAsync(id));
// Each resource has two DELETE routes, /{id} and /{id}/permanent, which call different service
// methods and differ only by path.
admins.MapDelete("/{id}/permanent", (int id, IAdminService service) => service.PermanentDeleteAdminAsync(id));

var clients = app.MapGroup("/api/clients");
clients.MapPost("/login", (ClientLoginRequest request, IClientService service) => service.LoginAsync(request));
clients.MapPost("", (ClientCreateRequest request, IClientService service) => service.CreateClientAsync(request));
clients.MapGet("", (IClientService service) => service.GetAllClientsAsync());
clients.MapGet("/deleted", (IClientService service) => service.GetDeletedClientsAsync());
clients.MapGet("/{id}", (int id, IClientService service) => service.GetClientByIdAsync(id));
clients.MapPut("", (ClientUpdateRequest request, IClientService service) => service.UpdateClientAsync(request));
clients.MapPut("/admin", (ClientUpdateByAdminRequest request, IClientService service) => service.UpdateClientByAdminAsync(request));
clients.MapDelete("/{id}", (int id, IClientService service) => service.DeleteClientAsync(id));
clients.MapPut("/{id}/restore", (int id, IClientService service) => service.RestoreClientAsync(id));
clients.MapPut("/{id}/status", (int id, IClientService service) => service.ChangeStatusAsync(id));
clients.MapDelete("/{id}/permanent", (int id, IClientService service) => service.PermanentDeleteClientAsync(id));

// Licenses have no read by id; they are read as a full list, as the deleted list, or per client.
var licenses = app.MapGroup("/api/licenses");
licenses.MapPost("", (LicenseCreateRequest request, ILicenseService service) => service.CreateLicenseAsync(request));
licenses.MapGet("", (ILicenseService service) => service.GetAllLicensesAsync());
licenses.MapGet("/deleted", (ILicenseService service) => service.GetDeletedLicensesAsync());
licenses.MapGet("/client/{clientId}", (int clientId, ILicenseService service) => service.GetClientLicensesAsync(clientId));
licenses.MapPut("", (LicenseUpdateRequest request, ILicenseService service) => service.UpdateLicenseAsync(request));
licenses.MapDelete("/{id}", (int id, ILicenseService service) => service.DeleteLicenseAsync(id));
licenses.MapPut("/{id}/restore", (int id, ILicenseService service) => service.RestoreLicenseAsync(id));
licenses.MapPut("/{id}/status", (int id, ILicenseService service) => service.ChangeStatusAsync(id));
licenses.MapDelete("/{id}/permanent", (int id, ILicenseService service) => service.PermanentDeleteLicenseAsync(id));

// Events can only be created and read, with no update or delete routes, in line with
// EventRepository.
var events = app.MapGroup("/api/events");
events.MapPost("", (EventCreateRequest request, IEventService service) => service.CreateEventAsync(request));
// Takes the same EventCreateRequest body as the plain POST and differs only in the service method
// it calls.
events.MapPost("/license-request", (EventCreateRequest request, IEventService service) => service.CreateLicenseRequestEventAsync(request));
events.MapGet("", (IEventService service) => service.GetAllEventsAsync());
events.MapGet("/{id}", (int id, IEventService service) => service.GetEventByIdAsync(id));

var users = app.MapGroup("/api/users");
users.MapPost("/login", (UserLoginRequest request, IUserService service) => service.LoginAsync(request));
users.MapPost("", (UserCreateRequest request, IUserService service) => service.CreateUserAsync(request));
users.MapGet("", (IUserService service) => service.GetAllUsersAsync());
users.MapGet("/deleted", (IUserService service) => service.GetDeletedUsersAsync());
users.MapGet("/{id}", (int id, IUserService service) => service.GetUserByIdAsync(id));
users.MapPut("", (UserUpdateRequest request, IUserService service) => service.UpdateUserAsync(request));
users.MapPut("/by-client", (UserUpdateByClientRequest request, IUserService service) => service.UpdateUserByClientAsync(request));
users.MapDelete("/{id}", (int id, IUserService service) => service.DeleteUserAsync(id));
users.MapPut("/{id}/restore", (int id, IUserService service) => service.RestoreUserAsync(id));
users.MapPut("/{id}/status", (int id, IUserService service) => service.ChangeStatusAsync(id));
users.MapDelete("/{id}/permanent", (int id, IUserService service) => service.PermanentDeleteUserAsync(id));

var members = app.MapGroup("/api/members");
members.MapPost("", (MemberCreateRequest request, IMemberService service) => service.CreateMemberAsync(request));
members.MapGet("", (IMemberService service) => service.GetAllMembersAsync());
members.MapGet("/deleted", (IMemberService service) => service.GetDeletedMembersAsync());
members.MapGet("/{id}", (int id, IMemberService service) => service.GetMemberByIdAsync(id));
members.MapPut("", (MemberUpdateRequest request, IMemberService service) => service.UpdateMemberAsync(request));
members.MapDelete("/{id}", (int id, IMemberService service) => service.DeleteMemberAsync(id));
members.MapPut("/{id}/restore", (int id, IMemberService service) => service.RestoreMemberAsync(id));
members.MapPut("/{id}/status", (int id, IMemberService service) => service.ChangeStatusAsync(id));
members.MapDelete("/{id}/permanent", (int id, IMemberService service) => service.PermanentDeleteMemberAsync(id));

var bankAccounts = app.MapGroup("/api/bank-accounts");
bankAccounts.MapPost("", (BankAccountCreateRequest request, IBankAccountService service) => service.CreateBankAccountAsync(request));
bankAccounts.MapGet("", (IBankAccountService service) => service.GetAllBankAccountsAsync());
bankAccounts.MapGet("/deleted", (IBankAccountService service) => service.GetDeletedBankAccountsAsync());
bankAccounts.MapGet("/{id}", (int id, IBankAccountService service) => service.GetBankAccountByIdAsync(id));
bankAccounts.MapPut("/{id}", (int id, BankAccountUpdateRequest request, IBankAccountService service) => service.UpdateBankAccountAsync(id, request));
bankAccounts.MapDelete("/{id}", (int id, IBankAccountService service) => service.DeleteBankAccountAsync(id));
bankAccounts.MapPut("/{id}/restore", (int id, IBankAccountService service) => service.RestoreBankAccountAsync(id));
bankAccounts.MapPut("/{id}/status", (int id, IBankAccountService service) => service.ChangeStatusAsync(id));
bankAccounts.MapDelete("/{id}/permanent", (int id, IBankAccountService service) => service.PermanentDeleteBankAccountAsync(id));

var categories = app.MapGroup("/api/categories");
categories.MapPost("", (CategoryCreateRequest request, ICategoryService service) => service.CreateCategoryAsync(request));
categories.MapGet("", (ICategoryService service) => service.GetAllCategoriesAsync());
categories.MapGet("/deleted", (ICategoryService service) => service.GetDeletedCategoriesAsync());
categories.MapGet("/{id}", (int id, ICategoryService service) => service.GetCategoryByIdAsync(id));
// /{id}/children is one segment longer than /{id}, so the two routes never match the same path.
categories.MapGet("/{id}/children", (int id, ICategoryService service) => service.GetCategoryByIdWithChildrenAsync(id));
categories.MapPut("/{id}", (int id, CategoryUpdateRequest request, ICategoryService service) => service.UpdateCategoryAsync(id, request));
categories.MapDelete("/{id}", (int id, ICategoryService service) => service.DeleteCategoryAsync(id));
categories.MapPut("/{id}/restore", (int id, ICategoryService service) => service.RestoreCategoryAsync(id));
categories.MapDelete("/{id}/permanent", (int id, ICategoryService service) => service.PermanentDeleteCategoryAsync(id));

var suppliers = app.MapGroup("/api/suppliers");
suppliers.MapPost("", (SupplierCreateRequest request, ISupplierService service) => service.CreateSupplierAsync(request));
suppliers.MapGet("", (ISupplierService service) => service.GetAllSuppliersAsync());
suppliers.MapGet("/deleted", (ISupplierService service) => service.GetDeletedSuppliersAsync());
// /search is a literal segment and wins over /{id}. The non-nullable name is bound from the query
// string, so a request without it gets a 400 before the service runs.
suppliers.MapGet("/search", (string name, ISupplierService service) => service.GetSupplierByNameAsync(name));
suppliers.MapGet("/{id}", (int id, ISupplierService service) => service.GetSupplierByIdAsync(id));
suppliers.MapPut("/{id}", (int id, SupplierUpdateRequest request, ISupplierService service) => service.UpdateSupplierAsync(id, request));
suppliers.MapDelete("/{id}", (int id, ISupplierService service) => service.DeleteSupplierAsync(id));
suppliers.MapPut("/{id}/restore", (int id, ISupplierService service) => service.RestoreSupplierAsync(id));
suppliers.MapPut("/{id}/status", (int id, ISupplierService service) => service.ChangeStatusAsync(id));
suppliers.MapDelete("/{id}/permanent", (int id, ISupplierService service) => service.PermanentDeleteSupplierAsync(id));

var transactions = app.MapGroup("/api/transactions");
// Like categories, transactions have no /status route. /incomes, /expenses and /deleted are
// literal segments matched ahead of /{id}.
transactions.MapPost("", (TransactionCreateRequest request, ITransactionService service) => service.CreateTransactionAsync(request));
transactions.MapGet("", (ITransactionService service) => service.GetAllTransactionsAsync());
transactions.MapGet("/incomes", (ITransactionService service) => service.GetIncomeTransactionsAsync());
transactions.MapGet("/expenses", (ITransactionService service) => service.GetExpenseTransactionsAsync());
transactions.MapGet("/deleted", (ITransactionService service) => service.GetDeletedTransactionsAsync());
transactions.MapGet("/{id}", (int id, ITransactionService service) => service.GetTransactionByIdAsync(id));
transactions.MapPut("/{id}", (int id, TransactionUpdateRequest request, ITransactionService service) => service.UpdateTransactionAsync(id, request));
transactions.MapDelete("/{id}", (int id, ITransactionService service) => service.DeleteTransactionAsync(id));
transactions.MapPut("/{id}/restore", (int id, ITransactionService service) => service.RestoreTransactionAsync(id));
transactions.MapDelete("/{id}/permanent", (int id, ITransactionService service) => service.PermanentDeleteTransactionAsync(id));

// clientId sits in the group prefix, so every handler here binds it from the path. This group only
// reads events.
var clientEvents = app.MapGroup("/api/client-events/{clientId}");
// [AsParameters] binds each property of ClientEventFilterRequest as its own query-string value
// rather than reading a body.
clientEvents.MapGet("", (int clientId, [AsParameters] ClientEventFilterRequest filter, IClientEventService service) => service.GetEventsAsync(clientId, filter));
// The event id binds as a long, matching the ClientEvent key type, while clientId stays an int.
clientEvents.MapGet("/{id}", (int clientId, long id, IClientEventService service) => service.GetEventByIdAsync(clientId, id));
// entityType binds from its path segment by enum parsing, which accepts a member name or its
// number.
clientEvents.MapGet("/timeline/{entityType}/{entityId}", (int clientId, EventEntityType entityType, int entityId, IClientEventService service) => service.GetTimelineAsync(clientId, entityType, entityId));

// Every report route binds its inputs from required query-string values, so a missing startDate,
// endDate or year gets a 400 before the service runs.
var reports = app.MapGroup("/api/reports");
reports.MapGet("/incomes/by-category", (DateTime startDate, DateTime endDate, IReportService service) => service.GetIncomesByCategoryAsync(startDate, endDate));
reports.MapGet("/incomes/by-payment-method", (DateTime startDate, DateTime endDate, IReportService service) => service.GetIncomesByPaymentMethodAsync(startDate, endDate));
reports.MapGet("/expenses/by-category", (DateTime startDate, DateTime endDate, IReportService service) => service.GetExpensesByCategoryAsync(startDate, endDate));
reports.MapGet("/expenses/by-payment-method", (DateTime startDate, DateTime endDate, IReportService service) => service.GetExpensesByPaymentMethodAsync(startDate, endDate));
reports.MapGet("/expenses/by-account", (DateTime startDate, DateTime endDate, IReportService service) => service.GetExpensesByAccountAsync(startDate, endDate));
reports.MapGet("/expenses/by-supplier", (DateTime startDate, DateTime endDate, IReportService service) => service.GetExpensesBySupplierAsync(startDate, endDate));
reports.MapGet("/cash-flow", (int year, IReportService service) => service.GetAnnualCashFlowAsync(year));
reports.MapGet("/cash-flow/by-category", (int year, IReportService service) => service.GetAnnualCashFlowByCategoryAsync(year));

// The dashboard route sits outside any group, and [AsParameters] fills FinancialDashboardRequest
// from separate query-string values.
app.MapGet("/api/dashboard", ([AsParameters] FinancialDashboardRequest request, IFinancialDashboardService service) => service.GetDashboardDataAsync(request));

// Run starts the server and blocks until shutdown; all the setup above, including the public-table
// creation, has finished by then.
app.Run();
