/*
 * Shows a PDF from a path and resolves where a file is located.
 */
using System.Threading.Tasks;

namespace MobileHR.Data
{
    public interface IPdfService
    {
        Task<bool> DisplayPdf(string filePath);
        string GetFileLocation(string FilePath);
    }
}
