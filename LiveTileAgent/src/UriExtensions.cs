using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LiveTileAgent
{
    public static class UriExtensions
    {
        /// <summary>
        /// Parses a query string into its component key-value pairs.
        /// </summary>
        /// <param name="uri">The <see cref="System.Uri"/> for which to parse
        /// the query string.  Must not be null, otherwise
        /// an <see cref="ArgumentException"/> will be raised.</param>
        /// <returns>An enumerable sequence of key-value pairs.</returns>
        public static IEnumerable<KeyValuePair<string, string>> ParseQueryString(this Uri uri)
        {
            // A null uri throws ArgumentException, not ArgumentNullException. Because this is an
            // iterator, it throws only once enumeration starts.
            if (uri == null)
            {
                throw new ArgumentException("uri");
            }

            // OriginalString is matched as written, so values stay percent-encoded and never get
            // decoded. Pairs with an empty value, such as "?a=", are skipped, and a fragment after
            // "#" is folded into the last value.
            var matches = QueryStringRegex.Matches(uri.OriginalString);
            for (var i = 0; i < matches.Count; i++)
            {
                var match = matches[i];
                yield return new KeyValuePair<string, string>(
                    match.Groups["name"].Value,
                    match.Groups["value"].Value
                );
            }
        }

        // Static and reused repeatedly for efficiency
        // Matches key-value pairs that look like this:
        // - ?var=value
        // - &var=value
        private static readonly Regex QueryStringRegex = new Regex(@"[\?&](?<name>[^&=]+)=(?<value>[^&=]+)");
    }
}
