/*
 * Holds what a send produced: the response headers, the status code, the raw body bytes and an
 * Error set for failures, which HasError reports. Header lookups join repeated values with spaces
 * and return null when no headers are present. The body is decoded as UTF-8 text, and JsonResponse
 * deserializes that text into T with Json.NET.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace SydeVex.Networking
{
    public class NetworkResponse
    {
        public HttpResponseHeaders Headers { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public NetworkError Error { get; set; }

        public string GetHeader(string name)
        {
            if (Headers != null)
            {
                IEnumerable<string> headers;

                if (Headers.TryGetValues(name, out headers) && headers != null)
                {
                    return string.Join(" ", headers);
                }
            }

            return null;
        }

        public bool HasError
        {
            get { return Error != null; }
        }

        public byte[] Data { get; set; }

        public string DataAsString()
        {
            // A null Data gives null rather than an empty string.
            return Data == null ? null : Encoding.UTF8.GetString(Data, 0, Data.Length);
        }

        public string DataString
        {
            get { return DataAsString(); }
        }
    }

    public class JsonResponse<T> : NetworkResponse
        where T : new()
    {
        public T GetObject()
        {
            return JsonConvert.DeserializeObject<T>(DataString);
        }
    }
}
