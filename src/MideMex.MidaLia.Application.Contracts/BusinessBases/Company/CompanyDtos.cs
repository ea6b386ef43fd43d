/*
 * Contracts for the company record of the current context: reading it, changing its legal name,
 * and registering a new company. GetAsync and UpdateAsync take no id, so the service works out
 * which company is meant rather than the caller.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessBases.Company;

public class CompanyDto : EntityDto<Guid>
{
    /// <summary>公司名称</summary>
    public string LegalName { get; set; }
}

public class CreateOrUpdateCompanyDto
{
    public string LegalName { get; set; }
}

/// <summary>
/// 公司注册：创建租户、租户管理员和以手机号为用户名的管理员用户
/// </summary>
public class CompanyRegisterDto
{
    public string LegalName { get; set; }
    public string PhoneNo { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
}

public interface ICompanyAppService : IApplicationService
{
    Task<CompanyDto> GetAsync();
    Task<CompanyDto> UpdateAsync(CreateOrUpdateCompanyDto input);
    Task RegisterAsync(CompanyRegisterDto input);
}
