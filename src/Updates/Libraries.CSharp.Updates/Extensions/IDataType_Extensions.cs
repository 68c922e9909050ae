/*
 * Sets an entity's soft-delete flag, stamping DeletedAt with the current UTC time when deleting.
 */
using System;
using Cyvatra.Libraries.CSharp.Abstractions.Db;

namespace Cyvatra.Libraries.CSharp.Updates.Extensions
{
    internal static class IDataType_Extensions
    {
        #region Methods

        internal static void UpdateDeleted(this IDataType<long> entity, bool deleted)
        {
            if (deleted)
            {
                entity.Deleted = deleted;
                entity.DeletedAt = DateTimeOffset.UtcNow;

                return;
            }

            entity.Deleted = deleted;
            // Undeleting clears the timestamp, so DeletedAt is set only while Deleted is true.
            entity.DeletedAt = null;
        }

        #endregion
    }
}
