/*
 * Prints a document string and returns a string result asynchronously.
 */
using System.Threading.Tasks;

namespace MobileHR.Data
{
    public interface IPrintService
    {
        Task<string> PrintDocument(string document);
    }
}
