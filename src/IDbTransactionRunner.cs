/// <summary>
/// Runs an asynchronous action inside a database transaction, with or without a returned result.
/// </summary>
public interface IDbTransactionRunner
{
    Task RunTransactionAsync(Func<Task> action);
    Task<T> RunTransactionAsync<T>(Func<Task<T>> action);
}
