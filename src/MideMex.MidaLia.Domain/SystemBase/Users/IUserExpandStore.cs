namespace MideMex.MidaLia.SystemBase.User;

/// <summary>
/// 租户相关用户自定义仓储
/// </summary>
public interface IUserExpandStore
{
}
