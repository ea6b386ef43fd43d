/*
 * Renders text as PNG bytes of a QR code using QRCoder at error-correction level Q, drawing each
 * module as pixelsPerModule pixels per side.
 */
using QRCoder;

namespace MideMex.MidaLia.BusinessBase.QrCodes;

/// <summary>
/// 二维码生成
/// </summary>
public class QrCoreManager : DomainService
{
    /// <summary>生成文本的二维码 PNG</summary>
    public byte[] GenerateQrCodeBytes(string text, int pixelsPerModule)
    {
        using var generator = new QRCodeGenerator();
        using var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q);
        return new PngByteQRCode(data).GetGraphic(pixelsPerModule);
    }
}
