namespace MideMex.MidaLia.BusinessOperations.Authentications;

/// <summary>授权领域服务</summary>
public class AuthorizationManager : DomainService
{
}
