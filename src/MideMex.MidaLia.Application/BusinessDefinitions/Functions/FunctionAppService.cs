/*
 * Returns the page functions held by the function manager, optionally limited to one function
 * type, as DTOs carrying name, description and type. The projection is written by hand, so the
 * profile below, which maps PageFunctionDto and PageFunction both ways, is not used by this
 * method.
 */
using AutoMapper;
using System.Collections.Generic;
using System.Linq;
using MideMex.MidaLia.Functions;


namespace MideMex.MidaLia.BusinessDefinitions.Functions
{


    /// <summary>
    /// 功能应用服务
    /// </summary>
    public class FunctionAppService : MidaLiaAppService, IFunctionAppService
    {
        private readonly FunctionManager _functionManager;

        public FunctionAppService(FunctionManager functionManager)
        {                                
           _functionManager = functionManager;
        }
        /// <summary>
        /// A null functionType is handed to the manager as is, and the manager decides which
        /// functions that returns.
        /// </summary>
        public List<PageFunctionDto> GetPageFunctions(FunctionType? functionType)
        {
           return _functionManager.GetFunctions(functionType).Select(a=>new PageFunctionDto { 
                Describe=a.Describe,
                FunctionName=a.FunctionName,
                FunctionType=a.FunctionType                          
           }).ToList();
        }

        
    }

    /// <summary>
    /// 功能模型映射配置
    /// </summary>
    public class FunctionProfile : Profile
    {

        public FunctionProfile()
        {
            CreateMap<PageFunctionDto, PageFunction>().ReverseMap();
        }
    }

}
