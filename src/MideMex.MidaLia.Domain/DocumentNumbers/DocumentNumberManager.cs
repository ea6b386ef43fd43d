/*
 * Issues the next document number for a definition by combining its prefix, a date part from the
 * server's local time and a freshly advanced serial.
 */
using MideMex.MidaLia.SystemDictionaries.DocumentNumbers;

namespace MideMex.MidaLia.BusinessOperations.DocumentNumbers;

/// <summary>
/// 文档编号生成
/// </summary>
public class DocumentNumberManager : DomainService
{
    private readonly IDocumentNumberRepository _repository;

    public DocumentNumberManager(IDocumentNumberRepository repository)
    {
        _repository = repository;
    }

    public async Task<string> GetDocNoAsync(Guid id)
    {
        var definition = await _repository.GetAsync(id);
        // The serial comes from the repository's increment and not from definition.CurrentSerial,
        // which was read before the increment.
        var serial = await _repository.IncreaseSerialAsync(id);
        var dateFormat = definition.DateType switch
        {
            DocumentNumberDateType.Year => "yyyy",
            DocumentNumberDateType.YearMonth => "yyyyMM",
            DocumentNumberDateType.YearMonthDay => "yyyyMMdd",
            _ => null
        };
        // None, or any value outside the three formats, gives an empty date part.
        var datePart = dateFormat == null ? "" : DateTime.Now.ToString(dateFormat);
        // PadLeft only pads and never truncates: serial 42 with length 4 gives "0042", while 12345
        // stays "12345".
        return $"{definition.Prefix}{datePart}{serial.ToString().PadLeft(definition.SerialLength, '0')}";
    }
}
