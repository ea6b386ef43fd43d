/*
 * Holds one ordered join condition of a given type, attached through JoinConditionId to the object
 * that owns it.
 */
using MideMex.MidaLia.SystemDictionaries.JoinConditions;
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// 关联条件
/// </summary>
public class JoinCondition : Entity<Guid>
{
    /// <summary>所属对象（视图）</summary>
    public Guid JoinConditionId { get; set; }

    public JoinConditionType JoinConditionType { get; set; }

    public int SortNo { get; set; }
}
