/*
 * Variant of the business data contract that works through an authorization definition instead of
 * a page id. Each operation takes an AuthId, either on the DTO or as a parameter, and otherwise
 * reuses the view and query DTOs of the business data service. It also adds file import, export
 * and template download.
 */
using Microsoft.AspNetCore.Http;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessOperations.AuthBusinessDatas;

/// <summary>按授权定义保存或查询的页面数据</summary>
public class AuthBusinessDataDto
{
    /// <summary>授权定义Id</summary>
    public Guid AuthId { get; set; }

    public List<ViewDataDto> ViewDataList { get; set; } = new();
}

/// <summary>按授权定义查询页面各视图的数据</summary>
public class GetAuthPageDataDto
{
    /// <summary>授权定义Id</summary>
    public Guid AuthId { get; set; }

    public List<GetListViewDataDto> GetListViewDatas { get; set; } = new();
}

public interface IAuthBusinessDataAppService : IApplicationService
{
    Task SavePage(AuthBusinessDataDto input);
    Task SaveView(Guid authId, ViewDataDto input);
    Task<ViewDataDto> QueryViewData(Guid authId, GetListViewDataDto input);
    Task<AuthBusinessDataDto> QueryPageData(GetAuthPageDataDto input);
    Task<List<DynamicData>> QueryOpenWindowsData(Guid authId, GetListOpenWindowsDataDto input);
    Task<List<string>> QueryDropDownData(Guid authId, GetListDropDownDataDto input);
    Task<RemoteDto> ExportDataAsync(GetAuthPageDataDto input);
    /// <summary>
    /// The upload is an ASP.NET Core IFormFile, and the outcome comes back as an ExecuteResponse.
    /// </summary>
    Task<ExecuteResponse> ImportDataAsync(IFormFile file, Guid authId);
    Task<RemoteDto> ExportTemplateAsync(Guid authId);
}
