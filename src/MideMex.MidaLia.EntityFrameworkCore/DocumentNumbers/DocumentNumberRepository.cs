/*
 * Hands out document serial numbers by incrementing the counter in the database. The increment and
 * the read happen in one UPDATE ... RETURNING statement, so concurrent callers receive distinct
 * values.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using MideMex.MidaLia.BusinessDefinitions.DocumentNumbers;
using MideMex.MidaLia.BusinessOperations.DocumentNumbers;
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.EntityFrameworkCore.DocumentNumbers;

public class DocumentNumberRepository : EfCoreRepository<DocumentNumber, Guid>, IDocumentNumberRepository, ITransientDependency
{
    public DocumentNumberRepository(DbContext dbContext) : base(dbContext)
    {
    }

    public async Task<int> IncreaseSerialAsync(Guid id)
    {
        // Table and column names are read from the EF model, so the SQL follows the entity's
        // mapping.
        var entityType = DbContext.Model.FindEntityType(typeof(DocumentNumber))!;
        var column = entityType.FindProperty(nameof(DocumentNumber.CurrentSerial))!.GetColumnName();
        var connection = DbContext.Database.GetDbConnection();
        if (connection.State != System.Data.ConnectionState.Open) await DbContext.Database.OpenConnectionAsync();
        await using var command = connection.CreateCommand();
        // Joins the ambient EF transaction when there is one. Without it the statement runs on its
        // own.
        command.Transaction = DbContext.Database.CurrentTransaction?.GetDbTransaction();
        command.CommandText = $"UPDATE \"{entityType.GetTableName()}\" SET \"{column}\" = \"{column}\" + 1 WHERE \"Id\" = @id RETURNING \"{column}\"";
        var parameter = command.CreateParameter();
        parameter.ParameterName = "id";
        parameter.Value = id;
        command.Parameters.Add(parameter);
        // Returns the new value, e.g. 41 becomes 42 and 42 is returned. The row with this id must
        // exist.
        return (int)await command.ExecuteScalarAsync();
    }
}
