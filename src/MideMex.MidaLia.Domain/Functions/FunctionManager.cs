/*
 * Lists the HTTP endpoints of the platform's application services as page functions, built from
 * ASP.NET Core's action descriptors. Each endpoint's description comes from an XML documentation
 * file, read once per process and shared by all instances through the static Lazy. An endpoint
 * without a summary gets the Controller.Action name instead.
 */
using System.Reflection;
using System.Xml.Linq;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.Functions;

/// <summary>
/// 页面功能：平台各应用服务发布的接口，说明取自其 XML 注释
/// </summary>
public class FunctionManager : DomainService
{
    /// <summary>
    /// Lazy defers the XML read to first use and, in its default thread-safe mode, runs
    /// ReadSummaries at most once.
    /// </summary>
    private static readonly Lazy<Dictionary<string, string>> Summaries = new(ReadSummaries);
    private readonly IActionDescriptorCollectionProvider _actionDescriptorProvider;

    public FunctionManager(IActionDescriptorCollectionProvider actionDescriptorProvider)
    {
        _actionDescriptorProvider = actionDescriptorProvider;
    }

    public List<PageFunction> GetFunctions(FunctionType? functionType)
    {
        return _actionDescriptorProvider.ActionDescriptors.Items
            .OfType<ControllerActionDescriptor>()
            .Where(a => typeof(IApplicationService).IsAssignableFrom(a.ControllerTypeInfo) && a.ControllerTypeInfo.Namespace!.StartsWith(nameof(MideMex)))
            .Select(a => new PageFunction
            {
                FunctionName = a.AttributeRouteInfo?.Template,
                FunctionType = Enum.Parse<FunctionType>(a.ActionConstraints.OfType<HttpMethodActionConstraint>().First().HttpMethods.First(), true),
                Describe = Summaries.Value.GetValueOrDefault($"M:{a.MethodInfo.DeclaringType!.FullName}.{a.MethodInfo.Name}") ?? $"{a.ControllerName}.{a.ActionName}"
            })
            .Where(a => functionType == null || a.FunctionType == functionType)
            .OrderBy(a => a.FunctionName)
            .ToList();
    }

    /// <summary>方法名（不含参数）到 summary 的对照，读自程序集旁的 XML 文档</summary>
    private static Dictionary<string, string> ReadSummaries()
    {
        // Only the XML file named after this class's own assembly and lying beside it is read; if
        // it is absent, every description uses the fallback.
        var path = Path.ChangeExtension(typeof(FunctionManager).Assembly.Location, ".xml");
        if (!File.Exists(path)) return new Dictionary<string, string>();
        return XDocument.Load(path).Descendants("member")
            .Where(m => m.Element("summary") != null)
            .Select(m => (Name: m.Attribute("name")!.Value.Split('(')[0], Summary: string.Join(" ", m.Element("summary")!.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))))
            .DistinctBy(m => m.Name)
            .ToDictionary(m => m.Name, m => m.Summary);
    }
}
