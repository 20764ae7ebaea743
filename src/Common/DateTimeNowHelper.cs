/*
 * Gives the current time as the platform service registered in DependencyService reports it, and
 * falls back to .NET's local clock when getting that value throws.
 */
using System;
using CarScannerXamarinForms.PlatformAdapters;
using Xamarin.Forms;

namespace CarScannerXamarinForms.Common
{
    public static class DateTimeNowHelper
    {
        /// <summary>
        /// The platform's clock, or .NET's when the platform can't answer.
        /// </summary>
        public static DateTime NowSafe
        {
            get
            {
                try
                {
                    return DependencyService.Get<IPlatformCommonService>().PlatformNowDateTime;
                }
                catch (Exception)
                {
                    // Any exception lands here, including the one thrown when no service is
                    // registered and Get returns null.
                    return DateTime.Now;
                }
            }
        }
    }
}
