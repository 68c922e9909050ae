/*
 * Writes an index's changes to the database through EF Core. On SQL Server it uses
 * EFCore.BulkExtensions bulk insert, update and delete. Other providers go through change tracking
 * and one SaveChangesAsync call. SoftSaveAsync first turns removals into updates that set Deleted,
 * so those rows are kept rather than deleted.
 */
using EFCore.BulkExtensions;
using Microsoft.EntityFrameworkCore;
using Cyvatra.Libraries.CSharp.Abstractions.Db;
using System.Linq;
using System.Threading.Tasks;

namespace Cyvatra.Libraries.CSharp.Updates.Indexing
{
    public static class CyvatraUpdatesIndexExtensinos
    {
        public static async Task SoftSaveAsync<T>(this CyvatraUpdatesIndex<T> index, DbContext context)
            where T : class, IDataType<long>
        {
            // This mutates the caller's index: removed entities move into the updated queue.
            // Enumerating is fine because WasRemoved is a snapshot array, not the live queue.
            foreach (var entity in index.WasRemoved)
            {
                entity.Deleted = true;
                index.Update(entity);
            }

            // Without clearing, SaveAsync would still delete the removed rows after updating them.
            index.ClearRemoved();
            await index.SaveAsync(context);
        }

        public static async Task SaveAsync<T>(this CyvatraUpdatesIndex<T> index, DbContext context)
            where T : class
        {
            if (context.Database.IsSqlServer())
            {
                await BulkSaveAsync(context, index);
            }
            else
            {
                await StandartSaveAsync(context, index);
            }
        }

        private static async Task BulkSaveAsync<T>(DbContext context, CyvatraUpdatesIndex<T> index)
            where T : class
        {
            // For SqlBulkCopy, a timeout of 0 means no time limit.
            var config = new BulkConfig()
            {
                BulkCopyTimeout = 0
            };

            // Inserts, updates and deletes run as three separate bulk calls in that order.
            await context.BulkInsertAsync(index.WasAdded.ToList(), config);
            await context.BulkUpdateAsync(index.WasUpdated.ToList(), config);
            await context.BulkDeleteAsync(index.WasRemoved.ToList(), config);
        }

        private static async Task StandartSaveAsync<T>(DbContext context, CyvatraUpdatesIndex<T> index)
            where T : class
        {
            var dbSet = context.Set<T>();

            // These calls only mark tracked states; SaveChangesAsync then writes every pending
            // change in the context, including changes not made through this index.
            await dbSet.AddRangeAsync(index.WasAdded);
            dbSet.UpdateRange(index.WasUpdated);
            dbSet.RemoveRange(index.WasRemoved);

            await context.SaveChangesAsync();
        }
    }
}
