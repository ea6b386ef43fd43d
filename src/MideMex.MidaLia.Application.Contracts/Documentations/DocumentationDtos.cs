/*
 * Two empty transfer types; the output one only inherits a Guid Id.
 */
using Volo.Abp.Application.Dtos;

namespace MideMex.MidaLia.SystemBase.Documentations;

public class DocumentationDto : EntityDto<Guid>
{
}

public class CreateOrUpateDocumentationDto
{
}
