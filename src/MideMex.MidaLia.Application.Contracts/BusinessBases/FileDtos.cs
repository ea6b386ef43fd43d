/*
 * Shared result shapes: RemoteDto names a generated file, and ExecuteResponse reports an outcome,
 * starting as success so only a failure has to set fields.
 */
namespace MideMex.MidaLia.BusinessBase;

/// <summary>生成的文件：名称及相对于站点目录的路径</summary>
public class RemoteDto
{
    public string FileName { get; set; }

    public string FilePath { get; set; }
}

/// <summary>执行结果：失败时带错误码和消息</summary>
public class ExecuteResponse
{
    public bool IsSuccess { get; set; } = true;

    public int ErrorCode { get; set; }

    public string ErrorMessage { get; set; }
}
