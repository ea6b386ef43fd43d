namespace MideMex.MidaLia.SystemDictionaries.Notifications;

/// <summary>
/// 通知类型
/// </summary>
public enum NotificationType
{
    /// <summary>消息</summary>
    Message = 0,
    /// <summary>待办</summary>
    Todo = 1
}

/// <summary>
/// 通知方式
/// </summary>
public enum NotificationProviderType
{
    /// <summary>站内</summary>
    InsideSite = 0
}
