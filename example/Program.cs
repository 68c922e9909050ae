// A caller's part: a SQLite database with one entity type, a bug reporter that writes to the console and the
// library's providers; then two batches imported through IExtendedSynchronizationProvider.
using Cyvatra.Libraries.CSharp.Abstractions.Db;
using Cyvatra.Libraries.CSharp.Abstractions.Reports;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Providers;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Settings;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

// A ":memory:" SQLite database exists only while its connection stays open, so this one connection
// is opened here and shared by every context; a context opening its own would see a separate,
// empty database.
using var connection = new SqliteConnection("DataSource=:memory:");
connection.Open();

var services = new ServiceCollection();
// Passing the open connection makes every scoped ShopContext use the same in-memory database
// instead of opening a new one.
services.AddDbContext<ShopContext>(o => o.UseSqlite(connection));
services.AddSingleton<IBugReporter, ConsoleBugReporter>();
services.AddSynchronizationProvider<ShopContext>();
services.AddExtendedSynchronizationProvider<ShopContext>();
using var provider = services.BuildServiceProvider();

using (var scope = provider.CreateScope())
{
    // EnsureCreated builds the Products table from the ShopContext model before any import runs;
    // the scope is disposed right after, releasing that context.
    scope.ServiceProvider.GetRequiredService<ShopContext>().Database.EnsureCreated();
}

// Products are matched by Sku, and the callback copies only Price, returning true just when it
// differs; for example, A1 going from 10 to 12 returns true, while B2 at 25 against 25 returns
// false and leaves the row untouched.
var synchronizer = CollectionsSynchronizerBuilder.Custom<Product, string>(p => p.Sku, (stored, import) =>
{
    if (stored.Price == import.Price) return false;
    stored.Price = import.Price;
    return true;
});

await ImportAsync("First import", [new("A1", "Apple", 10), new("B2", "Bread", 25), new("C3", "Cheese", 40)]);
// Against the first batch, A1's price moves from 10 to 12, B2 is identical, C3 is absent and D4 is
// new.
await ImportAsync("Second import", [new("A1", "Apple", 12), new("B2", "Bread", 25), new("D4", "Dates", 30)]);

async Task ImportAsync(string title, Product[] import)
{
    // Each batch gets its own scope, so the importer and the context it resolves are fresh for
    // that batch.
    using var scope = provider.CreateScope();
    var importer = scope.ServiceProvider.GetRequiredService<IExtendedSynchronizationProvider>();
    var index = await importer.ImportAsync(SynchronizationProviderOptions.UseSoftRemoval, synchronizer, import);

    // An empty sequence joins to an empty string, so an empty group prints as [].
    static string Skus(IEnumerable<Product> products) => string.Join(",", products.Select(p => p.Sku));
    Console.WriteLine($"{title}: added [{Skus(index.WasAdded)}], updated [{Skus(index.WasUpdated)}], " +
        $"not updated [{Skus(index.WasNotUpdated)}], removed [{Skus(index.WasRemoved)}]");
    // AsNoTracking reads the rows straight from the database without tracking them, ordered by the
    // database-assigned Id.
    foreach (var row in scope.ServiceProvider.GetRequiredService<ShopContext>().Products.AsNoTracking().OrderBy(p => p.Id))
    {
        Console.WriteLine($"  #{row.Id} {row.Sku} {row.Name} price={row.Price} deleted={row.Deleted}");
    }
}

/// <summary>
/// Id follows EF Core's key convention and stays 0 until the database assigns it on save.
/// </summary>
class Product(string sku, string name, int price) : IDataType<long>
{
    public long Id { get; set; }
    public string Sku { get; set; } = sku;
    public string Name { get; set; } = name;
    public int Price { get; set; } = price;
    public bool Deleted { get; set; }
    public DateTimeOffset? DeletedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

class ShopContext(DbContextOptions<ShopContext> options) : DbContext(options)
{
    public DbSet<Product> Products => Set<Product>();
}

class ConsoleBugReporter : IBugReporter
{
    /// <summary>
    /// The exception's ToString output includes its message and stack trace; the task is already
    /// completed, so nothing runs asynchronously.
    /// </summary>
    public Task ProcessExceptionAsync(string tag, Exception exception)
    {
        Console.WriteLine($"[{tag}] {exception}");
        return Task.CompletedTask;
    }
}
