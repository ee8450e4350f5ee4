namespace Melrarex.Infrastructure.Persistence;

/// <summary>
/// Runs the delegate in a database transaction on the request's context; the transaction rolls
/// back when the delegate throws.
/// </summary>
public class DbTransactionRunner : IDbTransactionRunner
{
    private readonly AppDbContext _context;

    public DbTransactionRunner(AppDbContext context)
    {
        _context = context;
    }

    public async Task RunTransactionAsync(Func<Task> action)
    {
        await RunTransactionAsync(async () => { await action(); return true; });
    }

    public async Task<T> RunTransactionAsync<T>(Func<Task<T>> action)
    {
        await using var transaction = await _context.Database.BeginTransactionAsync();
        var result = await action();
        await transaction.CommitAsync();
        return result;
    }
}
