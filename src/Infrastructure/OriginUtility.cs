/*
 * Rewrites browser origin rules into one canonical form so that equal origins compare equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WebPrintAgent.Infrastructure
{
    public static class OriginUtility
    {
        public static List<string> NormalizeOriginRules(IEnumerable<string> values)
        {
            List<string> result = new List<string>();
            if (values == null) return result;

            foreach (string value in values)
            {
                string item = NormalizeOriginRule(value);
                if (string.IsNullOrWhiteSpace(item))
                    continue;
                if (!result.Contains(item, StringComparer.OrdinalIgnoreCase))
                    result.Add(item);
            }

            return result;
        }

        public static string NormalizeOriginRule(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return string.Empty;
            string trimmed = value.Trim();
            if (trimmed.IndexOf('*') >= 0 || trimmed.StartsWith("[", StringComparison.Ordinal))
                return trimmed.TrimEnd('/');

            Uri uri;
            if (Uri.TryCreate(trimmed, UriKind.Absolute, out uri) &&
                (uri.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
                 uri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)))
            {
                return uri.GetLeftPart(UriPartial.Authority).TrimEnd('/');
            }

            return trimmed.TrimEnd('/');
        }
    }
}
