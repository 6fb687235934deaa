/*
 * Seven parameterless asynchronous signals, named for outcomes and intensities, which the platform
 * layer carries out.
 */
using System.Threading.Tasks;

namespace MobileHR.Data
{
    public interface IFeedbackService
    {
        Task PerformSuccess();
        Task PerformFailure();
        Task PerformWarning();
        Task PerformSelection();
        Task PerformLight();
        Task PerformMedium();
        Task PerformHeavy();
    }
}
