// Stand-in for the ABP framework's Account module and identity data seed: POST /api/account/login signs a user in
// with an ASP.NET Core cookie (user id, name, tenant id, roles); the seeder creates role and user "admin" in each tenant.
using ClaimsIdentity = System.Security.Claims.ClaimsIdentity;
using ClaimsPrincipal = System.Security.Claims.ClaimsPrincipal;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using PasswordHasher = Microsoft.AspNetCore.Identity.PasswordHasher<Volo.Abp.Identity.IdentityUser>;
using PasswordVerificationResult = Microsoft.AspNetCore.Identity.PasswordVerificationResult;
using Claim = System.Security.Claims.Claim;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;
using Volo.Abp.Identity;
using Volo.Abp.Security.Claims;

namespace Volo.Abp.Account
{
    /// <summary>
    /// No RememberMe property, which ABP's UserLoginInfo has.
    /// </summary>
    public class UserLoginInfo
    {
        public string UserNameOrEmailAddress { get; set; }
        public string Password { get; set; }
    }

    [ApiController]
    [Route("api/account")]
    public class AccountController : ControllerBase
    {
        private readonly DbContext _dbContext;
        public AccountController(DbContext dbContext) => _dbContext = dbContext;

        [HttpPost("login")]
        public async Task<IActionResult> Login(UserLoginInfo login)
        {
            var name = login.UserNameOrEmailAddress?.ToUpperInvariant();
            // Searches every tenant with host users first (false sorts before true), where ABP
            // searches only the current tenant; the first candidate whose password verifies wins.
            var candidates = await _dbContext.Set<IdentityUser>().IgnoreQueryFilters()
                .Where(u => !u.IsDeleted && u.IsActive && (u.NormalizedUserName == name || u.NormalizedEmail == name))
                .OrderBy(u => u.TenantId != null).ToListAsync();
            var hasher = new PasswordHasher();
            var user = candidates.FirstOrDefault(u => u.PasswordHash != null &&
                hasher.VerifyHashedPassword(u, u.PasswordHash, login.Password ?? "") != PasswordVerificationResult.Failed);
            if (user == null) return Unauthorized(new { error = new { message = "Invalid username or password!" } });

            var roleIds = user.Roles.Select(r => r.RoleId).ToList();
            var roles = await _dbContext.Set<IdentityRole>().IgnoreQueryFilters().Where(r => roleIds.Contains(r.Id)).Select(r => r.Name).ToListAsync();
            var claims = new List<Claim> { new(AbpClaimTypes.UserId, user.Id.ToString()), new(AbpClaimTypes.UserName, user.UserName) };
            if (user.TenantId != null) claims.Add(new Claim(AbpClaimTypes.TenantId, user.TenantId.ToString()));
            claims.AddRange(roles.Select(r => new Claim(AbpClaimTypes.Role, r)));
            await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme,
                new ClaimsPrincipal(new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme)));
            // ABP's login result has only the result and description, so userId and tenantId are
            // extra here.
            return Ok(new { result = 1, description = "Success", userId = user.Id, tenantId = user.TenantId });
        }
    }
}

namespace Volo.Abp.Identity
{
    /// <summary>Role "admin" and user "admin" (password from the setting App:AdminPassword) in the tenant being seeded.</summary>
    public class IdentityDataSeedContributor : IDataSeedContributor, ITransientDependency
    {
        public const string AdminName = "admin";
        private readonly DbContext _dbContext;
        private readonly IGuidGenerator _guidGenerator;
        private readonly IConfiguration _configuration;

        public IdentityDataSeedContributor(DbContext dbContext, IGuidGenerator guidGenerator, IConfiguration configuration)
        {
            _dbContext = dbContext;
            _guidGenerator = guidGenerator;
            _configuration = configuration;
        }

        public async Task SeedAsync(DataSeedContext context)
        {
            var users = _dbContext.Set<IdentityUser>().IgnoreQueryFilters();
            var roles = _dbContext.Set<IdentityRole>().IgnoreQueryFilters();
            var role = await roles.FirstOrDefaultAsync(r => r.TenantId == context.TenantId && r.NormalizedName == "ADMIN");
            if (role == null)
            {
                role = new IdentityRole(_guidGenerator.Create(), AdminName, context.TenantId);
                await _dbContext.AddAsync(role);
            }
            if (await users.AnyAsync(u => u.TenantId == context.TenantId && u.NormalizedUserName == "ADMIN")) return;
            var user = new IdentityUser(_guidGenerator.Create(), AdminName, context.Properties.GetOrDefault("AdminEmail") as string ?? "admin@abp.io", context.TenantId) { Name = AdminName };
            user.SetPasswordHash(new PasswordHasher().HashPassword(user,
                context.Properties.GetOrDefault("AdminPassword") as string ?? _configuration["App:AdminPassword"] ?? "1q2w3E*"));
            user.AddRole(role.Id);
            await _dbContext.AddAsync(user);
        }
    }
}
