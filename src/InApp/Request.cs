namespace CarScannerXamarinForms.InApp
{
    /// <summary>
    /// What the verification servers are asked about a purchase, sent as JSON.
    /// </summary>
    public class Request
    {
        public string packageName { get; set; }
        public string productId { get; set; }
        public string purchaseToken { get; set; }
    }

    /// <summary>
    /// A verification server's answer for a valid purchase.
    /// </summary>
    public class ResponseV2
    {
        public string orderId { get; set; }

        /// <summary>
        /// When a subscription ends, in Unix milliseconds.
        /// </summary>
        public long expirityTime { get; set; }

        /// <summary>
        /// CheckSumm.VerifyChecksummV2 checks it against the request and the answer.
        /// </summary>
        public string checksum { get; set; }
    }
}
