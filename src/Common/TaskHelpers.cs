using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace CarScannerXamarinForms.Common
{
    public static class TaskHelpers
    {
        /// <summary>
        /// Looks at the tasks every pollMs and gives the first that ran to completion; null when
        /// none did within timeoutMs, or all ended without success.
        /// </summary>
        public static async Task<Task> WhenAnyCompletedSuccessfulyWithTimeout(Task[] tasks, int timeoutMs, int pollMs)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var succeeded = tasks.FirstOrDefault(x => x.Status == TaskStatus.RanToCompletion);
                if (succeeded != null)
                    return succeeded;
                if (tasks.All(x => x.IsCompleted) || watch.ElapsedMilliseconds >= timeoutMs)
                    return null;
                await Task.Delay(pollMs);
            }
        }
    }
}
