using System.Threading.Tasks;

namespace de.norrilin.welsalor
{
    /// <summary>
    /// QR-Code Scanner (placeholder until the scanner lands: every scan is cancelled)
    /// </summary>
    public class QrScanningService
    {
        public Task<string> ScanAsync()
        {
            return Task.FromResult<string>(null);
        }
    }
}
