// Stand-in for the app's crash-reporting helper, whose service is a server that isn't here:
// breadcrumbs are kept in memory and sent nowhere.
using System.Collections.Generic;

namespace SentryCrashReportingHelper
{
    public static class SentryCrashReporting
    {
        public enum BreadcrumbLevel
        {
            Debug,
            Info,
            Warning,
            Error
        }

        public static List<string> Breadcrumbs { get; } = new List<string>();

        public static void AddBreadCrumb(string message, string category = null, BreadcrumbLevel level = BreadcrumbLevel.Info)
        {
            lock (Breadcrumbs)
                Breadcrumbs.Add($"{level} {category}: {message}");
        }
    }
}
