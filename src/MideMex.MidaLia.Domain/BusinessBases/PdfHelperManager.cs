using System.Diagnostics;

namespace MideMex.MidaLia.BusinessBase.PdfHelper;

/// <summary>
/// 以 LibreOffice 的无界面转换器（soffice --headless --convert-to pdf）把 Excel 文件转为 PDF
/// </summary>
public class PdfHelperManager : DomainService
{
    public void GeneratePdf(string inputFilePath, string outputFilePath)
    {
        // Each call gets its own directory for the LibreOffice profile and the output. This keeps
        // parallel conversions from sharing a profile or colliding on output file names.
        var workDirectory = Path.Combine(Path.GetTempPath(), "soffice-" + Guid.NewGuid().ToString("N"));
        var start = new ProcessStartInfo("soffice")
        {
            ArgumentList = { "-env:UserInstallation=file://" + workDirectory + "/profile", "--headless", "--convert-to", "pdf", "--outdir", workDirectory, inputFilePath },
            RedirectStandardError = true
        };
        try
        {
            using (var process = Process.Start(start)!)
            {
                // Stderr is read to the end before WaitForExit, so a full error pipe cannot block
                // the child process.
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                var pdf = Path.Combine(workDirectory, Path.GetFileNameWithoutExtension(inputFilePath) + ".pdf");
                // The exit code is not checked. A missing PDF is the failure signal, and stderr is
                // carried in the error message.
                if (!File.Exists(pdf)) throw new UserFriendlyException("PDF 生成失败：" + error);
                // Passing true overwrites any existing file at outputFilePath.
                File.Move(pdf, outputFilePath, true);
            }
        }
        finally
        {
            // Runs even when conversion fails, so temporary profiles never pile up.
            if (Directory.Exists(workDirectory)) Directory.Delete(workDirectory, true);
        }
    }
}
