/*
 * Defines a button on a page or on one of its views, with its category, an optional print template
 * and the stored-procedure parameters it passes.
 */
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// 页面按钮（ViewControlId 为空时是页面全局按钮，否则是视图按钮）
/// </summary>
public class PageButton : Entity<Guid>
{
    /// <summary>
    /// Always set, view buttons included, since the type is non-nullable.
    /// </summary>
    public Guid PageDefinitionId { get; set; }

    public Guid? ViewControlId { get; set; }

    public int SortNo { get; set; }

    /// <summary>按钮类别</summary>
    public ButtonType ButtonCategory { get; set; }

    /// <summary>绑定的打印模板</summary>
    public Guid? BindPrintId { get; set; }

    /// <summary>存储过程参数</summary>
    public List<ButtonProcedureParameter> ButtonProcedureParameters { get; set; } = new();
}

/// <summary>
/// 按钮的存储过程参数
/// </summary>
public class ButtonProcedureParameter : Entity<Guid>
{
}
