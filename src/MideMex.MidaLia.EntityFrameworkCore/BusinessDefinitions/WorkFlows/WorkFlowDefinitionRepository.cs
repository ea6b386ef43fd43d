using Microsoft.EntityFrameworkCore;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.EntityFrameworkCore.BusinessDefinitions.WorkFlows;

/// <summary>保存流程设计时以新设计替换原有的节点、连线与状态（设计器给出节点Id，新节点也带Id）</summary>
public class WorkFlowDefinitionRepository : EfCoreRepository<WorkFlowDefinition, Guid>, ITransientDependency
{
    public WorkFlowDefinitionRepository(DbContext dbContext) : base(dbContext) { }

    public override async Task<WorkFlowDefinition> UpdateAsync(WorkFlowDefinition entity, bool autoSave = false, CancellationToken cancellationToken = default)
    {
        await DbContext.Set<WorkFlowNode>().Where(a => a.WorkFlowDefinitionId == entity.Id).ExecuteDeleteAsync(cancellationToken);
        await DbContext.Set<WorkFlowLink>().Where(a => a.WorkFlowDefinitionId == entity.Id).ExecuteDeleteAsync(cancellationToken);
        await DbContext.Set<WorkFlowStatus>().Where(a => a.WorkFlowDefinitionId == entity.Id).ExecuteDeleteAsync(cancellationToken);
        DbContext.ChangeTracker.TrackGraph(entity, n => n.Entry.State = n.Entry.Entity == entity ? EntityState.Modified : EntityState.Added);
        await DbContext.SaveChangesAsync(cancellationToken);
        return entity;
    }
}
