/*
 * Provides create, read, update, delete and list operations for device bindings, and keeps each
 * bound identity user's external logins with the provider name "Device" in step with them. Create
 * adds a login for the chosen user; update removes the stored user's login and adds one for the
 * new values; delete removes the stored login. An AutoMapper profile maps the binding and
 * dashboard binding entities to and from their DTOs.
 */
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Data;

using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using AutoMapper;

namespace MideMex.MidaLia.SystemBase.Devices
{
    public class DeviceBindAppService : AutoCrudAppService<
        DeviceBind,
        DeviceBindDto,
        DeviceBindDto,
        GetListDeviceBindDto,
        CreateOrUpdateDeviceBindDto,
        CreateOrUpdateDeviceBindDto>,
        IDeviceBindAppService
    {
        private readonly IdentityUserManager _identityUserManager;
        public DeviceBindAppService(IRepository<DeviceBind, Guid> repository, IdentityUserManager identityUserManager) : base(repository)
        {
            _identityUserManager = identityUserManager;
        }

        /// <summary>
        /// Each condition is added only when its input is non-empty, and matches by substring; for
        /// example, DeviceId "A1" matches a stored "XA12".
        /// </summary>
        protected override async Task<IQueryable<DeviceBind>> CreateFilteredQueryAsync(GetListDeviceBindDto input)
        {
            var query = await base.CreateFilteredQueryAsync(input);
            query = query.WhereIf(!input.DeviceId.IsNullOrEmpty(), l => l.DeviceId.Contains(input.DeviceId)).WhereIf(!input.DeviceName.IsNullOrEmpty(), l => l.DeviceName.Contains(input.DeviceName));
            return query;
        }

        public override async Task<DeviceBindDto> CreateAsync(CreateOrUpdateDeviceBindDto input)
        {
            var user = await _identityUserManager.GetByIdAsync(input.BindUser);
            user.AddLogin(new Microsoft.AspNetCore.Identity.UserLoginInfo("Device", input.DeviceId, input.DeviceName));
            return await base.CreateAsync(input);
        }

        public override async Task<DeviceBindDto> UpdateAsync(Guid id, CreateOrUpdateDeviceBindDto input)
        {
            // The stored binding is read before the base update overwrites it, because the old
            // user and device id are needed to find the old login. The old login is removed before
            // the new one is added, so a binding that keeps the same user and device id still ends
            // with one login.
            var deviceBind = await this.Repository.GetAsync(id);
            (await _identityUserManager.GetByIdAsync(deviceBind.BindUser)).RemoveLogin("Device", deviceBind.DeviceId);
            var user = await _identityUserManager.GetByIdAsync(input.BindUser);
            user.AddLogin(new Microsoft.AspNetCore.Identity.UserLoginInfo("Device", input.DeviceId, input.DeviceName));
            return await base.UpdateAsync(id, input);
        }

        public override async Task DeleteAsync(Guid id)
        {
            // The binding is read before the base delete, while its user and device id can still
            // be found.
            var deviceBind = await this.Repository.GetAsync(id);
            var user = await _identityUserManager.GetByIdAsync(deviceBind.BindUser);
            user.RemoveLogin("Device", deviceBind.DeviceId);
            await base.DeleteAsync(id);
        }
    }


    /// <summary>
    /// Each ReverseMap makes the map work in both directions.
    /// </summary>
    public class DeviceBindProfile : Profile
    {
        public DeviceBindProfile()
        {
            // source -> target
            CreateMap<DeviceBind, DeviceBindDto>().ReverseMap();
            CreateMap<DeviceBind, CreateOrUpdateDeviceBindDto>().ReverseMap();


            CreateMap<DashboardBind, DashboardBindDto>().ReverseMap();
        }
    }
}
