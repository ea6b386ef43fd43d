// Stand-in for the ABP framework (Volo.Abp.Domain.Repositories): the repository's async LINQ shortcuts.
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Entities;

namespace Volo.Abp.Domain.Repositories
{
    public static class RepositoryAsyncExtensions
    {
        public static async Task<T> FirstOrDefaultAsync<T>(this IReadOnlyRepository<T> repository, CancellationToken cancellationToken = default) where T : class, IEntity
            => await (await repository.GetQueryableAsync()).FirstOrDefaultAsync(cancellationToken);
    }
}
