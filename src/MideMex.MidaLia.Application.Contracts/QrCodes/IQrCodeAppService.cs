/*
 * Single-method service that turns a URL into a QR code string.
 */
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessBases.QrCodes;

public interface IQrCodeAppService : IApplicationService
{
    Task<string> GetQrCode(string url);
}
