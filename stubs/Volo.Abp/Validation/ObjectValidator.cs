// Stand-in for the ABP framework (Volo.Abp.Validation): validates an object by its data annotations.
using System.ComponentModel.DataAnnotations;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Validation
{
    public interface IObjectValidator
    {
        Task ValidateAsync(object validatingObject, string name = null, bool allowNull = false);
    }

    public class ObjectValidator : IObjectValidator, ITransientDependency
    {
        public Task ValidateAsync(object validatingObject, string name = null, bool allowNull = false)
        {
            if (validatingObject == null && !allowNull) throw new ArgumentNullException(name ?? nameof(validatingObject));
            // Errors surface here as ValidationException, unlike ABP, which throws
            // AbpValidationException listing every error.
            if (validatingObject != null) Validator.ValidateObject(validatingObject, new ValidationContext(validatingObject), true);
            return Task.CompletedTask;
        }
    }
}
