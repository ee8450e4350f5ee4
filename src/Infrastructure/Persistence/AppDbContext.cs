using Melrarex.Domain.Entities;
using Melrarex.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Storage;

namespace Melrarex.Infrastructure.Persistence;

/// <summary>
/// Maps every entity: the global ones to the public schema, the tenant ones to unqualified tables
/// that resolve in the schema set on the connection by TenantSchemaInterceptor.
/// </summary>
public class AppDbContext : DbContext
{
    public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Admin>().ToTable("Admins", "public");
        modelBuilder.Entity<License>().ToTable("Licenses", "public");
        modelBuilder.Entity<Event>().ToTable("Events", "public");
        modelBuilder.Entity<UserSchemaIndex>().ToTable("UserSchemaIndexes", "public").HasKey(u => u.Cpf);
        modelBuilder.Entity<Client>().ToTable("Clients", "public")
            .HasOne(c => c.CurrentLicense).WithMany().HasForeignKey(c => c.CurrentLicenseId).OnDelete(DeleteBehavior.SetNull);

        modelBuilder.Entity<User>().ToTable("Users");
        modelBuilder.Entity<Member>().ToTable("Members");
        modelBuilder.Entity<BankAccount>().ToTable("BankAccounts");
        modelBuilder.Entity<Supplier>().ToTable("Suppliers");
        modelBuilder.Entity<ClientEvent>().ToTable("ClientEvents");
        modelBuilder.Entity<Category>().ToTable("Categories")
            .HasMany(c => c.Children).WithOne().HasForeignKey(c => c.ParentId);
        modelBuilder.Entity<Transaction>().ToTable("Transactions")
            .HasDiscriminator(t => t.Type)
            .HasValue<IncomeTransaction>(TransactionType.Income)
            .HasValue<ExpenseTransaction>(TransactionType.Expense);
    }

    /// <summary>
    /// Creates the database and its public tables when absent.
    /// </summary>
    public async Task CreatePublicTablesAsync()
    {
        var creator = this.GetService<IRelationalDatabaseCreator>();
        if (!await creator.ExistsAsync())
            await creator.CreateAsync();
        if (!await creator.HasTablesAsync())
            await CreateTablesAsync("public");
    }

    /// <summary>
    /// Creates the schema with every tenant table and the two root categories.
    /// </summary>
    public async Task CreateTenantSchemaAsync(string schemaName)
    {
        var schema = Quote(schemaName);
        await Database.OpenConnectionAsync();
        try
        {
            await Database.ExecuteSqlRawAsync("CREATE SCHEMA " + schema + "; SET search_path TO " + schema);
            await CreateTablesAsync(null);
            Set<Category>().AddRange(
                new Category { Name = "Receitas", Type = CategoryType.Income, Level = 1 },
                new Category { Name = "Despesas", Type = CategoryType.Expense, Level = 1 });
            await SaveChangesAsync();
        }
        finally
        {
            await Database.CloseConnectionAsync();
        }
    }

    /// <summary>
    /// Quotes a schema name as an SQL identifier.
    /// </summary>
    public static string Quote(string schemaName)
    {
        return "\"" + schemaName.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// Runs the CREATE TABLE and CREATE INDEX statements of the tables mapped to the given schema
    /// (null for the tenant tables).
    /// </summary>
    private async Task CreateTablesAsync(string? schema)
    {
        var model = this.GetService<IDesignTimeModel>().Model;
        var operations = this.GetService<IMigrationsModelDiffer>()
            .GetDifferences(null, model.GetRelationalModel())
            .Where(o => o is CreateTableOperation t && t.Schema == schema || o is CreateIndexOperation i && i.Schema == schema)
            .ToList();
        foreach (var command in this.GetService<IMigrationsSqlGenerator>().Generate(operations, model))
            await Database.ExecuteSqlRawAsync(command.CommandText);
    }
}
