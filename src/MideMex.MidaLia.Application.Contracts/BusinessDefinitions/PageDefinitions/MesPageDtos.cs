/*
 * Lightweight page listing returned by GetMesPage, pairing each page with its print buttons and
 * the print definition each may be bound to.
 */
namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages.Mes;

/// <summary>MES 页面及其打印</summary>
public class MesPageDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public List<PrintDto> Prints { get; set; } = new();
}

/// <summary>打印按钮</summary>
public class PrintDto
{
    public Guid Id { get; set; }
    public Guid? BindPrintId { get; set; }
}
