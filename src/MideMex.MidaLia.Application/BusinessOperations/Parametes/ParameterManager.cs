/*
 * Declares a domain service with no members beyond an empty constructor.
 */
namespace MideMex.MidaLia.BusinessOperations.Parametes;

public class ParameterManager:DomainService
{
    public ParameterManager()
    {
        
    }
}
