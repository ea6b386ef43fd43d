namespace MideMex.MidaLia.BusinessBase;

/// <summary>
/// 上传文件的限制（appsettings 的 FileStorage 节）
/// </summary>
public class FileStorageOptions
{
    /// <summary>最大字节数</summary>
    public long MaxFileSize { get; set; }

    /// <summary>允许的扩展名，逗号分隔，如 .png,.jpg</summary>
    public string AllowedExtensions { get; set; }
}
