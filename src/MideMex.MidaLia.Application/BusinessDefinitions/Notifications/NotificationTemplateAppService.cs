/*
 * Provides create, read, update, delete and paged listing of notification templates through the
 * ABP CrudAppService base, using one DTO for reads and one for both create and update, with only
 * the list filter customised.
 */
using AutoMapper;
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.AutoMapper;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.BusinessDefinitions.Notifications
{
    /// <summary>
    /// 消息通知模板应用服务
    /// </summary>
    public class NotificationTemplateAppService : CrudAppService<
        NotificationTemplate,
        NotificationTemplateDto,
        Guid,
        GetListNotificationTemplateDto,
        CreateOrUpdateNotificationTemplateDto>, INotificationTemplateAppService
    {
        public NotificationTemplateAppService(IRepository<NotificationTemplate, Guid> repository):base(repository)
		{
		}

        /// <summary>
        /// Each of the four text filters applies only when its input is non-empty, and all applied
        /// filters must hold together; for example Name "order" with every formula filter empty
        /// keeps each template whose Name contains "order". With all four empty the base query
        /// comes back unchanged.
        /// </summary>
        protected override async Task<IQueryable<NotificationTemplate>> CreateFilteredQueryAsync(GetListNotificationTemplateDto input)
        {
            return (await base.CreateFilteredQueryAsync(input))
                  .WhereIf(!string.IsNullOrEmpty(input.Name), a => a.Name.Contains(input.Name))
                  .WhereIf(!string.IsNullOrEmpty(input.TitleFormula), a => a.TitleFormula.Contains(input.TitleFormula))
                  .WhereIf(!string.IsNullOrEmpty(input.ContentFormula), a => a.ContentFormula.Contains(input.ContentFormula))
                  .WhereIf(!string.IsNullOrEmpty(input.SubTitleFormula), a => a.SubTitleFormula.Contains(input.SubTitleFormula));
        }
    }
}
