using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CarScannerXamarinForms.Common;

namespace CarScannerXamarinForms.OBD2
{
    /// <summary>
    /// Holds the requests to send to the adapter, and the debug log.
    /// </summary>
    public class OBDDataReader
    {
        readonly List<OBDRequest> queue = new List<OBDRequest>();

        public IReadOnlyList<OBDRequest> RequestQueue
        {
            get { lock (queue) return queue.ToList(); }
        }

        /// <summary>
        /// A request whose command is queued already is not added again.
        /// </summary>
        public void AddRequestToQueue(OBDRequest request)
        {
            lock (queue)
            {
                if (!queue.Any(x => x.Command == request.Command))
                    queue.Add(request);
            }
        }

        /// <summary>
        /// Appends the text to debug.log in the app's folder.
        /// </summary>
        public Task DebugWrite(string text)
        {
            return File.AppendAllTextAsync(FileSystemHelper.GetLocalFilePath("debug.log"), text);
        }
    }
}
