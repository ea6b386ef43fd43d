/*
 * Repository for document number definitions, extended with an increment of the stored serial that
 * returns the new value.
 */
using MideMex.MidaLia.BusinessDefinitions.DocumentNumbers;

namespace MideMex.MidaLia.BusinessOperations.DocumentNumbers;

public interface IDocumentNumberRepository : IRepository<DocumentNumber, Guid>
{
    /// <summary>在数据库中原子地推进流水号，返回新的流水号</summary>
    Task<int> IncreaseSerialAsync(Guid id);
}
