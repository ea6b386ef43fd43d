/*
 * Lets a tenant read or save its company record, and registers a new company as its own tenant.
 * UpdateAsync and GetAsync treat the first CompanyInfo visible to the current tenant as that
 * tenant's company, and create one when none exists. RegisterAsync first checks the legal name and
 * phone number across all tenants. It then creates and saves a tenant and publishes
 * TenantCreatedEto with the admin email and password. Finally it switches into the new tenant to
 * seed data and create a phone-number user with the "admin" role. The tenant is saved before the
 * event and before the switch, so later steps work against a persisted tenant id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Volo.Abp.Application.Services;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Identity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.TenantManagement;
using MideMex.MidaLia.BusinessBase.Company;
using MideMex.MidaLia.SystemBase.User;

namespace MideMex.MidaLia.BusinessBases.Company
{
    // 为了修改系统代码，添加关联的类，进行sass系统设计
    public class CompanyAppService : ApplicationService, ICompanyAppService
    {
        // 公司
        private readonly IRepository<CompanyInfo, Guid> _companyInfoRepository;

        /// <summary>
        /// Used only by RegisterAsync, to switch off per-tenant filtering while checking for
        /// duplicates.
        /// </summary>
        private readonly IDataFilter _dataFilter; // 租户筛选器

        //租户
        private readonly ITenantRepository _tenantRepository;
        private readonly ITenantManager _tenantManager;


        /// <summary>
        /// Serves two steps: the cross-tenant username check, and creating the admin user inside
        /// the new tenant.
        /// </summary>
        private readonly IdentityUserManager _identityUserManager;
        /// <summary>
        /// 分布式事件总线:
        // 框架已经自动实现的类:ABP 框架的默认设置下，并不包含将 TenantCreatedEto 自动映射为分布式事件的机制。
        /// 创建租户并发布事件
        /// (defaults.DistributedEventsToPublish.Add<TenantCreatedEto>();)
        /// </summary>
        private readonly IDistributedEventBus _distributedEventBus;


        // 租户种子类
        private readonly IDataSeeder _dataSeeder;

        // 租户相关用户自定义仓储
        private readonly IUserExpandStore _userRepository;
        public CompanyAppService(
            IRepository<CompanyInfo, Guid> companyInfoRepository,
            IDataFilter dataFilter,
            ITenantRepository tenantRepository,
            ITenantManager tenantManager,
            IDistributedEventBus distributedEventBus, // 分布式事件
            IUserExpandStore userRepository,
            IDataSeeder dataSeeder,
            IdentityUserManager identityUserManager
            )
        {
            _companyInfoRepository = companyInfoRepository;
            _dataFilter = dataFilter;
            _tenantRepository = tenantRepository;
            _tenantManager = tenantManager;
            _distributedEventBus = distributedEventBus;
            _userRepository = userRepository;
            _dataSeeder = dataSeeder;
            _identityUserManager = identityUserManager;
        }

        /// <summary>
        /// 更新或创建所属公司信息
        /// </summary>
        /// <param name="companyDto"></param>
        /// <returns></returns>
        [Authorize]
        public async Task<CompanyDto> UpdateAsync(CreateOrUpdateCompanyDto companyDto)
        {
            // The tenant filter is active here, so only companies of the current tenant are
            // visible, and the first one found is treated as the tenant's single company.
            var company = await _companyInfoRepository.FirstOrDefaultAsync();

            if (company == null)
            {
                // No record yet, so the DTO becomes a new entity, which is inserted.
                company = ObjectMapper.Map<CreateOrUpdateCompanyDto, CompanyInfo>(companyDto);
                await _companyInfoRepository.InsertAsync(company);
            }
            else
            {
                // Mapping onto the loaded entity keeps its Id and any fields the DTO mapping does
                // not touch.
                ObjectMapper.Map(companyDto, company);
                await _companyInfoRepository.UpdateAsync(company);
            }
            return ObjectMapper.Map<CompanyInfo, CompanyDto>(company);
        }

        /// <summary>
        /// 获取公司信息
        /// </summary>
        /// <returns></returns>
        [Authorize]
        public async Task<CompanyDto> GetAsync()
        {
            // A read can insert a row: if the tenant has no company yet, an empty CompanyInfo is
            // inserted and returned.
            var company = await _companyInfoRepository.FirstOrDefaultAsync() ?? await _companyInfoRepository.InsertAsync(new CompanyInfo());
            return ObjectMapper.Map<CompanyInfo, CompanyDto>(company);
        }


        /// <summary>
        /// 公司注册
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task RegisterAsync(CompanyRegisterDto input)
        {

            // With IMultiTenant filtering disabled, both lookups see the rows of every tenant, so
            // a name or phone used by any company is rejected; filtering comes back when the using
            // block ends.
            using (_dataFilter.Disable<IMultiTenant>())
            {
                // Only an exact LegalName match counts as a duplicate; the same name is also used
                // as the tenant name below.
                var company = await _companyInfoRepository.FirstOrDefaultAsync(a => a.LegalName == input.LegalName);
                if (company != null)
                {
                    throw new Exception($"公司：{input.LegalName}  已注册，请勿重复注册");
                }
                // The phone number becomes the user name of the new admin user, so a user with
                // that name anywhere stops registration before a tenant is created.
                if (await _identityUserManager.FindByNameAsync(input.PhoneNo) != null)
                {
                    throw new Exception($"手机号 {input.PhoneNo} 已被注册为用户名");
                }
            }

            //1、创建租户

            // 通过调用 TenantManager.CreateAsync(name) 方法来创建租户
            var tenant = await _tenantManager.CreateAsync(input.LegalName);

            // 通过 TenantRepository 插入新创建的租户
            await _tenantRepository.InsertAsync(tenant);

            // 在插入租户后保存更改（以确保租户已被持久化）
            await CurrentUnitOfWork.SaveChangesAsync();

            // 发布租户创建事件,作为监听者会创建角色和用户
            // 创建租户时，“发布”TenantCreatedEto 事件和监听该事件，这意味着一旦租户被创建，系统会自动进行一系列的初始化操作。
            await _distributedEventBus.PublishAsync(
            new TenantCreatedEto
            {
                Id = tenant.Id,
                Name = tenant.Name,
                Properties =
                {
                    {"AdminEmail", input.Email},
                    {"AdminPassword", input.Password}
                }
            }
            );

            //2、注册用户


            using (CurrentTenant.Change(tenant.Id, tenant.Name))
            {
                // 2.1、用户种子操作  
                await _dataSeeder.SeedAsync(
                    new DataSeedContext(tenant.Id)
                    .WithProperty("AdminEmail", input.Email)
                    .WithProperty("AdminPassword", input.Password));


                var newUser = new IdentityUser(GuidGenerator.Create(), input.PhoneNo, input.PhoneNo + "@company.example", CurrentTenant.Id);

                (await _identityUserManager.CreateAsync(newUser, input.Password)).CheckErrors();

                //用户添加租户管理员权限
                await _identityUserManager.AddToRoleAsync(newUser, "admin");
            }
        }


    }
}
