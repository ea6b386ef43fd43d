global using AutoMapper;
global using Microsoft.Extensions.Options;
global using Volo.Abp;
global using Volo.Abp.Domain.Repositories;
global using Volo.Abp.AutoMapper;
global using Volo.Abp.Domain.Services;
