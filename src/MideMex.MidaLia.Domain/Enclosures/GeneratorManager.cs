/*
 * Makes fixed-size WebP thumbnails with SkiaSharp by scaling to cover the target box and cropping
 * the centre.
 */
using SkiaSharp;

namespace MideMex.MidaLia.BusinessBase.ImageHelper;

/// <summary>
/// 图片处理
/// </summary>
public class GeneratorManager : DomainService
{
    /// <summary>按比例缩放并居中裁剪为 width×height 的 WebP 缩略图</summary>
    public void GenerateThumbnail(string sourcePath, string targetPath, int width, int height)
    {
        // Decode returns null for files it cannot read as images; that case becomes an exception
        // naming the path.
        using var source = SKBitmap.Decode(sourcePath) ?? throw new InvalidOperationException($"Not an image: {sourcePath}");
        // Takes the larger ratio so the target box is filled. Example: a 400×200 source to 100×100
        // gives scale 0.5 and a 200×200 crop at x=100, y=0.
        var scale = Math.Max((float)width / source.Width, (float)height / source.Height);
        var cropWidth = width / scale;
        var cropHeight = height / scale;
        var crop = SKRect.Create((source.Width - cropWidth) / 2, (source.Height - cropHeight) / 2, cropWidth, cropHeight);

        using var surface = SKSurface.Create(new SKImageInfo(width, height));
        using var image = SKImage.FromBitmap(source);
        surface.Canvas.DrawImage(image, crop, SKRect.Create(width, height), new SKSamplingOptions(SKFilterMode.Linear));
        using var thumbnail = surface.Snapshot();
        // WebP at quality 80.
        using var data = thumbnail.Encode(SKEncodedImageFormat.Webp, 80);
        // File.Create overwrites any existing file at targetPath.
        using var stream = File.Create(targetPath);
        data.SaveTo(stream);
    }
}
