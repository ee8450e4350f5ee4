using Melrarex.Application.DTO;
using Melrarex.Application.DTO.Admin;
using Melrarex.Application.DTO.Client;
using Melrarex.Application.DTO.Event;
using Melrarex.Application.DTO.License;
using Melrarex.Application.DTO.User;
using Melrarex.Application.Interfaces;
using Melrarex.Application.Interfaces.Services;
using Melrarex.Application.Services;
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

services.AddHttpContextAccessor();
services.AddScoped<ITenantProvider, TenantProvider>();
services.AddDbContext<AppDbContext>((provider, options) => options
    .UseNpgsql(builder.Configuration.GetConnectionString("Default"))
    .AddInterceptors(new TenantSchemaInterceptor(provider.GetRequiredService<ITenantProvider>())));
services.AddScoped<IDbTransactionRunner, DbTransactionRunner>();
services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
    options.TokenValidationParameters = new()
    {
        ValidateIssuer = false,
        ValidateAudience = false,
        IssuerSigningKey = TokenService.SigningKey(builder.Configuration)
    });

services.AddScoped<IAdminRepository, AdminRepository>();
services.AddScoped<IClientRepository, ClientRepository>();
services.AddScoped<ILicenseRepository, LicenseRepository>();
services.AddScoped<IEventRepository, EventRepository>();
services.AddScoped<IUserSchemaIndexRepository, UserSchemaIndexRepository>();
services.AddScoped<IUserRepository, UserRepository>();

services.AddScoped<ITokenService, TokenService>();
services.AddScoped<IAdminService, AdminService>();
services.AddScoped<IClientService, ClientService>();
services.AddScoped<ILicenseService, LicenseService>();
services.AddScoped<IEventService, EventService>();
services.AddScoped<IUserService, UserService>();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
    await scope.ServiceProvider.GetRequiredService<AppDbContext>().CreatePublicTablesAsync();

// A service's exception becomes a 400 response carrying its message.
app.Use(async (context, next) =>
{
    try
    {
        await next();
    }
    catch (Exception exception)
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        await context.Response.WriteAsJsonAsync(new { message = exception.Message });
    }
});
app.UseAuthentication();

var admins = app.MapGroup("/api/admins");
admins.MapPost("/login", (AdminLoginRequest request, IAdminService service) => service.LoginAsync(request));
admins.MapPost("", (AdminCreateRequest request, IAdminService service) => service.CreateAdminAsync(request));
admins.MapGet("", (IAdminService service) => service.GetAllAdminsAsync());
admins.MapGet("/deleted", (IAdminService service) => service.GetDeletedAdminsAsync());
admins.MapGet("/{id}", (int id, IAdminService service) => service.GetAdminByIdAsync(id));
admins.MapPut("", (AdminUpdateRequest request, IAdminService service) => service.UpdateAdminAsync(request));
admins.MapDelete("/{id}", (int id, IAdminService service) => service.DeleteAdminAsync(id));
admins.MapPut("/{id}/restore", (int id, IAdminService service) => service.RestoreAdminAsync(id));
admins.MapPut("/{id}/status", (int id, IAdminService service) => service.ChangeStatusAsync(id));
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

var events = app.MapGroup("/api/events");
events.MapPost("", (EventCreateRequest request, IEventService service) => service.CreateEventAsync(request));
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

app.Run();
