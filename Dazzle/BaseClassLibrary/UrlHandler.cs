using System;

namespace Dazzle.BaseClassLibrary
{
    public static class UrlHandler
    {
        /// <summary>
        /// The URL without its query and fragment, which may carry tokens, for writing to logs.
        /// </summary>
        public static string GetUrlForLogs(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                return uri.GetLeftPart(UriPartial.Path);
            int cut = url?.IndexOfAny(new[] { '?', '#' }) ?? -1;
            return cut < 0 ? url : url.Substring(0, cut);
        }
    }
}
