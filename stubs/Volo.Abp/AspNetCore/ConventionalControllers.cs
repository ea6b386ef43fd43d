// Stand-in for the ABP framework (Volo.Abp.AspNetCore.Mvc): every application service is a controller at
// /api/app/{service}/…, with the verb and route taken from the method name, and the error answers of ABP.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Uow;

namespace Volo.Abp.AspNetCore.Mvc
{
    public class AbpConventionalControllerFeatureProvider : ControllerFeatureProvider
    {
        protected override bool IsController(TypeInfo typeInfo) =>
            base.IsController(typeInfo) ||
            typeInfo.IsClass && typeInfo.IsPublic && !typeInfo.IsAbstract && !typeInfo.IsGenericType && typeof(IApplicationService).IsAssignableFrom(typeInfo);
    }

    public class AbpServiceConvention : IApplicationModelConvention
    {
        /// <summary>
        /// No Patch prefix: ABP maps a method starting with Patch to PATCH, while here it falls to
        /// the POST default with its whole name as the route segment.
        /// </summary>
        private static readonly (string Prefix, string Verb)[] Verbs =
        {
            ("GetList", "GET"), ("GetAll", "GET"), ("Get", "GET"),
            ("Create", "POST"), ("Add", "POST"), ("Insert", "POST"), ("Post", "POST"),
            ("Update", "PUT"), ("Put", "PUT"),
            ("Delete", "DELETE"), ("Remove", "DELETE"),
        };

        public static string ToKebabCase(string str)
        {
            if (string.IsNullOrEmpty(str)) return str;
            str = char.ToLowerInvariant(str[0]) + str.Substring(1);
            return Regex.Replace(str, "[a-z0-9][A-Z]", m => m.Value[0] + "-" + char.ToLowerInvariant(m.Value[1]));
        }

        public void Apply(ApplicationModel application)
        {
            foreach (var controller in application.Controllers.Where(c => typeof(IApplicationService).IsAssignableFrom(c.ControllerType)))
            {
                var serviceName = Regex.Replace(controller.ControllerType.Name, "(ApplicationService|AppService|Service)$", "");
                controller.ControllerName = serviceName;
                foreach (var action in controller.Actions.ToList())
                {
                    var name = Regex.Replace(action.ActionMethod.Name, "Async$", "");
                    var (prefix, verb) = Verbs.FirstOrDefault(v => name.StartsWith(v.Prefix));
                    var rest = prefix == null ? name : name.Substring(prefix.Length);
                    if (prefix == "GetList" || prefix == "GetAll") rest = rest.Length == 0 ? "" : prefix.Substring(3) + rest;
                    verb ??= "POST";

                    var template = "api/app/" + ToKebabCase(serviceName);
                    if (action.Parameters.Any(p => p.ParameterName.Equals("id", StringComparison.OrdinalIgnoreCase))) template += "/{id}";
                    if (rest.Length > 0) template += "/" + ToKebabCase(rest);

                    // the new selector keeps the method's endpoint metadata ([Authorize], [AllowAnonymous])
                    var selector = new SelectorModel(action.Selectors[0])
                    {
                        AttributeRouteModel = new AttributeRouteModel { Template = template },
                        ActionConstraints = { new HttpMethodActionConstraint(new[] { verb }) }
                    };
                    action.Selectors.Clear();
                    action.Selectors.Add(selector);

                    var bodyTaken = false;
                    foreach (var parameter in action.Parameters)
                    {
                        if (parameter.BindingInfo?.BindingSource != null) continue;
                        var type = parameter.ParameterType;
                        BindingSource source;
                        if (parameter.ParameterName.Equals("id", StringComparison.OrdinalIgnoreCase)) source = BindingSource.Path;
                        else if (typeof(IFormFile).IsAssignableFrom(type) || typeof(IFormFileCollection).IsAssignableFrom(type)) source = BindingSource.Form;
                        else if (IsSimple(type) || verb is "GET" or "DELETE" || bodyTaken) source = BindingSource.Query;
                        else { source = BindingSource.Body; bodyTaken = true; }
                        parameter.BindingInfo = new BindingInfo { BindingSource = source };
                    }
                }
            }
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid) || type == typeof(decimal) ||
                type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(DateOnly) || type == typeof(TimeOnly))
                return true;
            if (type.IsArray) return IsSimple(type.GetElementType());
            return type.IsGenericType && typeof(System.Collections.IEnumerable).IsAssignableFrom(type) && type.GetGenericArguments().Length == 1 && IsSimple(type.GetGenericArguments()[0]);
        }
    }

    /// <summary>
    /// An application service's action is a unit of work: one transaction for the writing verbs, its changes saved and
    /// committed when the action ends without error, rolled back otherwise.
    /// </summary>
    public class AbpUowActionFilter : IAsyncActionFilter
    {
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            if (context.ActionDescriptor is not ControllerActionDescriptor d || !typeof(IApplicationService).IsAssignableFrom(d.ControllerTypeInfo)) { await next(); return; }
            var http = context.HttpContext;
            await using var transaction = HttpMethods.IsGet(http.Request.Method) ? null
                : await http.RequestServices.GetRequiredService<DbContext>().Database.BeginTransactionAsync(http.RequestAborted);
            var executed = await next();
            if (executed.Exception != null && !executed.ExceptionHandled) return;
            await http.RequestServices.GetRequiredService<IUnitOfWork>().SaveChangesAsync(http.RequestAborted);
            if (transaction != null) await transaction.CommitAsync(http.RequestAborted);
        }
    }

    /// <summary>ABP's error answers: {"error":{"message":…}} with 403, 404, 401 or 500.</summary>
    public class AbpExceptionFilter : IAsyncExceptionFilter
    {
        public Task OnExceptionAsync(ExceptionContext context)
        {
            var exception = context.Exception;
            // Fewer cases than ABP, which also answers 400 for its validation exception and 501
            // for NotImplementedException; both give 500 here.
            var status = exception switch
            {
                UserFriendlyException => StatusCodes.Status403Forbidden,
                BusinessException => StatusCodes.Status403Forbidden,
                EntityNotFoundException => StatusCodes.Status404NotFound,
                AbpAuthorizationException => context.HttpContext.User.Identity?.IsAuthenticated == true ? StatusCodes.Status403Forbidden : StatusCodes.Status401Unauthorized,
                _ => StatusCodes.Status500InternalServerError
            };
            if (status == StatusCodes.Status500InternalServerError)
                context.HttpContext.RequestServices.GetRequiredService<ILogger<AbpExceptionFilter>>().LogError(exception, "{Message}", exception.Message);
            // For a 500 this stub adds the exception's own message after the generic text, while
            // ABP by default sends only the generic text and keeps the details from the client.
            var message = status == StatusCodes.Status500InternalServerError ? "An internal error occurred during your request! " + exception.Message : exception.Message;
            var code = (exception as BusinessException)?.Code;
            context.Result = new ObjectResult(new { error = new { code, message, details = (exception as BusinessException)?.Details } }) { StatusCode = status };
            context.ExceptionHandled = true;
            return Task.CompletedTask;
        }
    }

    /// <summary>Reads JSON values into object-typed members as plain .NET values (string, long, decimal, bool, lists, dictionaries).</summary>
    public class ObjectToInferredTypesConverter : JsonConverter<object>
    {
        public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => ToValue(JsonElement.ParseValue(ref reader));

        private static object ToValue(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Number => e.TryGetInt64(out var l) ? l : e.GetDecimal(),
            JsonValueKind.String => e.GetString(),
            JsonValueKind.Array => e.EnumerateArray().Select(ToValue).ToList(),
            JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => ToValue(p.Value)),
            _ => null
        };

        public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
        {
            if (value.GetType() == typeof(object)) { writer.WriteStartObject(); writer.WriteEndObject(); }
            else JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }

    public static class AbpMvcServiceCollectionExtensions
    {
        /// <summary>MVC with the conventional controllers, the unit of work, the error answers and the sign-in cookie.</summary>
        public static IServiceCollection AddAbpMvc(this IServiceCollection services, params Assembly[] assemblies)
        {
            services.AddHttpContextAccessor();
            var mvc = services.AddControllers(options =>
            {
                options.Conventions.Add(new AbpServiceConvention());
                options.Filters.Add<AbpUowActionFilter>();
                options.Filters.Add<AbpExceptionFilter>();
            }).AddJsonOptions(o => o.JsonSerializerOptions.Converters.Add(new ObjectToInferredTypesConverter()));
            mvc.ConfigureApplicationPartManager(manager =>
            {
                foreach (var assembly in assemblies.Append(typeof(AbpMvcServiceCollectionExtensions).Assembly).Distinct())
                    if (manager.ApplicationParts.OfType<AssemblyPart>().All(p => p.Assembly != assembly))
                        manager.ApplicationParts.Add(new AssemblyPart(assembly));
                foreach (var provider in manager.FeatureProviders.OfType<ControllerFeatureProvider>().ToList()) manager.FeatureProviders.Remove(provider);
                manager.FeatureProviders.Add(new AbpConventionalControllerFeatureProvider());
            });
            services.Replace(ServiceDescriptor.Transient<IControllerActivator, ServiceBasedControllerActivator>());
            services.TryAddTransient(typeof(Volo.Abp.Account.AccountController));

            services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie(options =>
            {
                options.Events.OnRedirectToLogin = context => WriteError(context.Response, StatusCodes.Status401Unauthorized, "The user is not signed in.");
                options.Events.OnRedirectToAccessDenied = context => WriteError(context.Response, StatusCodes.Status403Forbidden, "Access denied.");
            });
            services.AddAuthorization();
            return services;
        }

        private static Task WriteError(HttpResponse response, int status, string message)
        {
            response.StatusCode = status;
            return response.WriteAsJsonAsync(new { error = new { message } });
        }
    }
}
