/*
 * Builds a QR code PNG for the given URL through QrCoreManager and writes it under
 * Enclosure/QrCode beneath the application base directory, using a new GUID as the file name. It
 * creates the folder if it is missing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using MideMex.MidaLia.BusinessBase.QrCodes;

namespace MideMex.MidaLia.BusinessBases.QrCodes;

public class QrCodeAppService:ApplicationService,IQrCodeAppService
{
    private readonly QrCoreManager _qrCoreManager;
    
    private string enclosureUrl = AppDomain.CurrentDomain.BaseDirectory;

    public QrCodeAppService(QrCoreManager qrCoreManager)
    {
        _qrCoreManager = qrCoreManager;
    }

    public async Task<string> GetQrCode(string url)
    {
        var imageBytes = _qrCoreManager.GenerateQrCodeBytes(url, 20);

        var fileDir = "/Enclosure/QrCode/";
        var filePath = $"{fileDir}{Guid.NewGuid()}.png";

        if (!Directory.Exists(enclosureUrl + fileDir))
        {
            Directory.CreateDirectory(enclosureUrl + fileDir);
        }

        await File.WriteAllBytesAsync(enclosureUrl + filePath, imageBytes);
        // The returned path is relative to the base directory, like /Enclosure/QrCode/{guid}.png.
        return filePath;
    }
}
