/*
 * Shared fixtures for the tests. Item is the entity, keyed for synchronization by Group and Code.
 * TestContext maps it with EF Core, and Reporter records every reported exception. Database holds
 * one open SQLite in-memory connection for its whole lifetime, so the schema and rows survive
 * across contexts. Each Context, Rows and Services call builds new objects over that same
 * connection.
 */
using Cyvatra.Libraries.CSharp.Abstractions.Db;
using Cyvatra.Libraries.CSharp.Abstractions.Reports;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Cyvatra.Libraries.CSharp.Updates.Tests;

public class Item : IDataType<long>
{
    public long Id { get; set; }
    public string Group { get; set; } = "g1";
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public int Price { get; set; }
    public bool Deleted { get; set; }
    public DateTimeOffset? DeletedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }

    /// <summary>
    /// The defaults (name "n", price 1, group "g1") are what the tests' expected strings such as
    /// "b:n" rely on.
    /// </summary>
    public static Item Of(string code, string name = "n", int price = 1, string group = "g1")
        => new() { Code = code, Name = name, Price = price, Group = group };

    /// <summary>
    /// Returns false when nothing differs, so the synchronizer counts the entity as not updated.
    /// For example, a:n,1 against a:changed,1 copies both fields and returns true. Code, Group and
    /// Id are never touched.
    /// </summary>
    public static bool Copy(Item entity, Item update)
    {
        if (entity.Name == update.Name && entity.Price == update.Price) return false;
        entity.Name = update.Name;
        entity.Price = update.Price;
        return true;
    }
}

public class TestContext(DbContextOptions<TestContext> options) : DbContext(options)
{
    public DbSet<Item> Items => Set<Item>();
}

public class Reporter : IBugReporter
{
    public List<(string Tag, Exception Exception)> Reports { get; } = [];

    public Task ProcessExceptionAsync(string tag, Exception exception)
    {
        Reports.Add((tag, exception));
        return Task.CompletedTask;
    }
}

/// <summary>A SQLite database in memory, alive while the test holds it.</summary>
public sealed class Database : IDisposable
{
    /// <summary>
    /// An in-memory SQLite database exists only while a connection to it is open. This connection
    /// therefore keeps the data alive until Dispose.
    /// </summary>
    private readonly SqliteConnection _connection = new("DataSource=:memory:");

    public Database(params Item[] seed)
    {
        // The connection is opened before any context uses it, so EnsureCreated and later contexts
        // all see the same database.
        _connection.Open();
        using var context = Context();
        context.Database.EnsureCreated();
        context.Items.AddRange(seed);
        // Seeded rows get their Ids here in seeding order, and Rows orders by those Ids.
        context.SaveChanges();
    }

    public TestContext Context() => new(new DbContextOptionsBuilder<TestContext>().UseSqlite(_connection).Options);

    public Item[] Rows()
    {
        using var context = Context();
        // The read runs on a fresh untracked context, so it shows only what was saved, not pending
        // changes in a test's own context.
        return context.Items.AsNoTracking().OrderBy(e => e.Id).ToArray();
    }

    public ServiceProvider Services(Reporter reporter)
    {
        var services = new ServiceCollection();
        // The context is registered on the same connection, so the providers write into the
        // database that Rows reads.
        services.AddDbContext<TestContext>(o => o.UseSqlite(_connection));
        services.AddSingleton<IBugReporter>(reporter);
        services.AddSynchronizationProvider<TestContext>();
        services.AddExtendedSynchronizationProvider<TestContext>();
        return services.BuildServiceProvider();
    }

    public void Dispose() => _connection.Dispose();
}
