/*
 * Sends template-based notifications, marks one read for the current user, lists a notification's
 * recipients with their user names, and pages notifications. Sending and reading are handed to
 * NotificationManager, while the queries read the repositories directly. Listing is limited to
 * notifications the current user received, unless the caller asks for all of them or has the ADMIN
 * role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MideMex.MidaLia.SystemDictionaries.Notifications;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Identity;
using Volo.Abp.Users;
using MideMex.MidaLia.BusinessDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.Notifications
{
    /// <summary>
    /// 通知相关的应用程序服务
    /// </summary>
    public class NotificationAppService : MidaLiaAppService, INotificationAppService
    {
        private readonly NotificationManager _notificationManager;
        private readonly IRepository<Notification, Guid> _notificationRepository;
        private readonly IRepository<NotificationTemplate, Guid> _notificationTemplateRepository;
        private readonly IRepository<NotificationRecipient, Guid> _notificationRecipientRepository;
        private readonly IIdentityUserRepository _identityUserRepository;

        public NotificationAppService(
            NotificationManager notificationManager,
            IRepository<NotificationTemplate, Guid> notificationTemplateRepository,
            IRepository<Notification, Guid> notificationRepository,
            IRepository<NotificationRecipient, Guid> notificationRecipientRepository,
            IIdentityRoleRepository identityRoleRepository,
            IIdentityUserRepository identityUserRepository) 
        {
            _notificationManager = notificationManager;
            _notificationTemplateRepository = notificationTemplateRepository;
            _notificationRepository = notificationRepository;
            _notificationRecipientRepository = notificationRecipientRepository;
            _identityUserRepository = identityUserRepository;
        }

        /// <summary>
        /// Builds an unsent Notification whose subject and subtitle come from the template's
        /// formulas. The receivers are stored as one comma-joined string, so ["a","b"] becomes
        /// "a,b". GetAsync throws when TemplateId matches no template, so nothing is sent.
        /// </summary>
        public async Task SendNotificationAsync(SendNotificationDto input)
        {
            var template = await _notificationTemplateRepository.GetAsync(input.TemplateId);
            var notify = new Notification()
            {
                Subject = template.TitleFormula,
                SubTitle = template.SubTitleFormula,
                SenderId = CurrentUser.Id,
                Receivers = input.Receivers.JoinAsString(","),
                Details = input.Message,
                NotificationType = input.NotificationType,
                Url = input.Url,
                IsSend = false,
                TemplateId = template.Id
            };
            // Only the in-site provider is listed, so only that one is enabled for this send.
            var dicNotificationProvider = new Dictionary<NotificationProviderType, bool>() {
                {NotificationProviderType.InsideSite,true}
            };
            // Set on the template before the notification is passed to the manager.
            template.SetEnabledProvider(dicNotificationProvider);
            await _notificationManager.SendNotification(notify);
        }
        /// <summary>
        /// 通知已读
        /// </summary>
        public async Task NotificationReadAsync(Guid notificationId)
        {
            // Anonymous callers have no Id and are silently ignored, and GetId, which throws on a
            // null Id, is never reached for them.
            if (CurrentUser.Id != null)
            {
                await _notificationManager.ReadNotification(notificationId,CurrentUser.GetId());
            }
        }

        public async Task<  List<NotificationRecipientDto>> GetNotificationRecipientsAsync(Guid notificationId) 
        {
            // Loads the recipient rows, then fetches their users in one batch of distinct ids, so
            // rows for users A, A and B query only [A, B].
            var recipients = await _notificationRecipientRepository.GetListAsync(a => a.NotificationId == notificationId);
            var users = await _identityUserRepository.GetListByIdsAsync(recipients.Select(a => a.UserId).Distinct().ToList());

            // UserName stays null when no fetched user matches the recipient's UserId.
            return recipients.Select(a => new NotificationRecipientDto
            {
                Id = a.Id,
                NotificationId = a.NotificationId,
                UserId = a.UserId,
                UserName = users.FirstOrDefault(b => b.Id == a.UserId)?.UserName,
                IsRead = a.IsRead,
                ReadTime = a.ReadTime
            }).ToList();

        }

        public async Task<PagedResultDto<OutNotificationDto>> GetListAsync(GetListNotificationDto input)
        {
            var query = await _notificationRepository.GetQueryableAsync();
            // When GetAll is null or false and the caller is not ADMIN, results are limited to the
            // current user's received notifications; the IsRead filter applies only in this
            // branch.
            if (input.GetAll != true && !CurrentUser.IsInRole("ADMIN"))
            {
                var subQuery = (await _notificationRecipientRepository.GetQueryableAsync())
                    .Where(r => r.UserId == CurrentUser.GetId())
                    .WhereIf(input.IsRead!=null,r=>r.IsRead == input.IsRead)
                    .Select(r => r.NotificationId);
                query = query.Where(n => subQuery.Contains(n.Id));
            }

            // Message matches as a substring of Details, SubTitle or Subject, and each WhereIf
            // adds its condition only when that input is set.
            query = query.WhereIf(!input.Message.IsNullOrEmpty(), a => a.Details.Contains(input.Message) || a.SubTitle.Contains(input.Message) || a.Subject.Contains(input.Message))
                .WhereIf(input.NotificationType != null, a => a.NotificationType == input.NotificationType)
                .WhereIf(input.NotificationTemplateId != null, a => a.TemplateId == input.NotificationTemplateId);

            // Oldest first by CreationTime. PageBy skips SkipCount and takes MaxResultCount, so
            // skip 20 and take 10 yields rows 21 to 30.
            var data = query.OrderBy(a => a.CreationTime).PageBy(input);

            // TotalCount counts the filtered query before paging, so 45 matches report 45 while
            // Items holds one page.
            return new PagedResultDto<OutNotificationDto>
            {
                Items = ObjectMapper.Map<List<Notification>, List<OutNotificationDto>>(data.ToList()),
                TotalCount = query.Count()
            };
        }
    }
}
