using System.Threading.Tasks;
using ZXing.Mobile;

namespace de.norrilin.welsalor
{
    /// <summary>
    /// Liest einen QR-Code mit der Kamera; null wenn der Scan abgebrochen wurde
    /// </summary>
    public class QrScanningService
    {
        public async Task<string> ScanAsync()
        {
            MobileBarcodeScanner Scanner = new MobileBarcodeScanner();
            ZXing.Result Ergebnis = await Scanner.Scan();
            return Ergebnis?.Text;
        }
    }
}
