/*
 * Models one HTTP request: a URL, a method that defaults to Get, headers, named parameters,
 * optional prebuilt content and a cancellation token. Each instance creates its own cancellation
 * source and a random GUID id when constructed. Parameters added through AddParameter can be
 * rendered as a percent-escaped query string. CancelRequest cancels through the internal source
 * only while the public token is still the one that source issued.
 */
using System.Linq;

namespace SydeVex.Networking
{
    public class NetworkRequest {
        private readonly System.Threading.CancellationTokenSource _tokenSource;

        public string RequestId { get; private set; }
        public string Url { get; set; }
        public RequestType RequestType { get; set; }
        public System.Threading.CancellationToken CancelToken { get; set; }
        public System.Collections.Generic.Dictionary<string, string> Headers { get; private set; }
        public System.Collections.Generic.Dictionary<string, Parameter> Parameters { get; private set; }
        public System.Net.Http.HttpContent CustomContent { get; set; }

        /// <summary>
        /// Serializers that follow the ShouldSerialize convention, such as Json.NET, call these and
        /// leave out the matching members, because each one returns false.
        /// </summary>
        public bool ShouldSerializeCustomContent() { return false; }
        public bool ShouldSerializePriority() { return false; }
        public bool ShouldSerializeUrl() { return false; }
        public bool ShouldSerializeCancelToken() { return false; }
        public bool ShouldSerializeHeaders() { return false; }
        public bool ShouldSerializeParameters() { return false; }
        public bool ShouldSerializeRequestType() { return false; }

        public NetworkRequest ()
        {
            RequestType = RequestType.Get;
            _tokenSource = new System.Threading.CancellationTokenSource();
            CancelToken = _tokenSource.Token;
            Headers = new System.Collections.Generic.Dictionary<string, string> ();
            Parameters = new System.Collections.Generic.Dictionary<string, Parameter> ();
            RequestId = System.Guid.NewGuid ().ToString ();
        }

        public NetworkRequest(string url) : this() {
            Url = url;
        }

        public void AddParameter (string name, string value) {
            // Dictionary.Add throws ArgumentException if a parameter with this name was already
            // added.
            Parameters.Add (name, new Parameter(name, value));
        }

        public string ToPercentEscapedParameterString () {
            var sb = new System.Text.StringBuilder ();
            // Entries whose Parameter is null are skipped, and the pairs come out in dictionary
            // enumeration order.
            foreach (var param in Parameters.Where(param => param.Value != null)) {
                if (sb.Length > 0) {
                    sb.Append ("&");
                }
                // A key 'a' whose Parameter.Value is 'x y' gives a=x+y, and each pair after the
                // first is preceded by &.
                sb.Append (string.Format ("{0}={1}",
                    System.Net.WebUtility.UrlEncode(param.Key),
                    System.Net.WebUtility.UrlEncode(param.Value.Value)));
            }
            return sb.ToString ();
        }

        /// <summary>
        /// Cancel the request using the original cancellation token that was generated
        /// </summary>
        public void CancelRequest () {
            // If a caller has assigned a different token to CancelToken, this method does nothing.
            if (CancelToken == _tokenSource.Token) {
                _tokenSource.Cancel();
            }
        }
    }
}
