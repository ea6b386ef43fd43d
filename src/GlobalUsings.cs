global using AutoMapper;
global using Microsoft.Extensions.Options;
global using Volo.Abp;
global using Volo.Abp.AutoMapper;
global using Volo.Abp.Domain.Repositories;
global using Volo.Abp.Domain.Services;
global using MideMex.MidaLia.SystemDictionaries.JoinConditions;
global using MideMex.MidaLia.SystemDictionaries.PageDefinitions;
// ASP.NET Core's shared framework has an IdentityUser of its own; the project means ABP's
global using IdentityUser = Volo.Abp.Identity.IdentityUser;
global using ClosedXML.Excel;
global using MideMex.MidaLia.BusinessBase;
