/*
 * AutoMapper maps view and button permission DTOs to their entities and, through ReverseMap, back
 * again.
 */
namespace MideMex.MidaLia.BusinessDefinitions.Authorizations;

/// <summary>授权定义的视图、按钮权限</summary>
public class AuthControlProfile : AutoMapper.Profile
{
    public AuthControlProfile()
    {
        CreateMap<AuthViewControlDto, AuthViewControl>().ReverseMap();
        CreateMap<AuthButtonControlDto, AuthButtonControl>().ReverseMap();
    }
}
