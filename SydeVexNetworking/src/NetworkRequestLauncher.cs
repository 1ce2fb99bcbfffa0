/*
 * Sends NetworkRequest objects through one shared HttpClient and turns each outcome into a
 * NetworkResponse. ExecuteAsync is the entry point: it checks the cancellation token, runs
 * InnerExecuteAsync on the thread pool to reach CreateHttpTask, and maps faults and cancellations
 * to responses whose Error is set. CreateHttpTask builds the message from GetHttpMethod,
 * GetHttpUri and GetHttpContent, sends it, flags status codes of 400 and above through
 * HandleStatusCode and reads the body as bytes. Default headers, including the User-Agent, live on
 * the shared client and go with every request. Initialize has to supply the file access before any
 * request with a file parameter is sent, since GetHttpContent opens those files through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace SydeVex.Networking
{
    public class NetworkRequestLauncher
    {
        private readonly HttpClient _httpClient;
        private IFileAccess _fileAccess;
        private bool _isInitialized;

        /// <summary>
        /// Shared by every launcher and used only under the lock in RandomString, because Random
        /// does not support concurrent calls.
        /// </summary>
        private static Random random = new Random((int)DateTime.Now.Ticks);

        private IUserAgentGenerator _userAgentGenerator;
        public IUserAgentGenerator UserAgentGenerator
        {
            get { return _userAgentGenerator; }
            // Setting a generator appends its current user agent to the client's default headers
            // once; later changes in the generator are not picked up, setting null leaves an
            // earlier value in place, and a second assignment adds another value beside the first
            // rather than replacing it.
            set
            {
                _userAgentGenerator = value;
                if (_userAgentGenerator != null)
                {
                    _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", _userAgentGenerator.GetUserAgent());
                }
            }
        }

        /// <summary>
        /// Must run before any request with a FilePath parameter is sent, because GetHttpContent
        /// opens those files through _fileAccess; the user agent is applied through the property
        /// setter.
        /// </summary>
        public void Initialize(IFileAccess fileAccess, IUserAgentGenerator userAgentGenerator = null)
        {
            UserAgentGenerator = userAgentGenerator;
            _isInitialized = true;
            _fileAccess = fileAccess;
        }

        public NetworkRequestLauncher()
        {
            _httpClient = GetDefaultHttpClient();
        }

        public NetworkRequestLauncher(HttpClient customHttpClient)
        {
            // A null client falls back to the same default client that the parameterless
            // constructor builds.
            _httpClient = customHttpClient ?? GetDefaultHttpClient();
        }

        private HttpClient GetDefaultHttpClient()
        {
            // Redirects are followed and gzip or deflate bodies are decompressed before
            // ReadAsByteArrayAsync sees them; the 30 second timeout applies to each send.
            var httpClientHandler = new HttpClientHandler
            {
                AllowAutoRedirect = true,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };

            var httpClient = new HttpClient(httpClientHandler);
            httpClient.Timeout = TimeSpan.FromSeconds(30);

            return httpClient;
        }

        /// <summary>
        /// Several values for one header come back joined by single spaces, so values a and b give
        /// "a b"; a header that is absent gives null.
        /// </summary>
        public string GetDefaultRequestHeader(string name)
        {
            IEnumerable<string> values;
            var success = DefaultRequestHeaders.TryGetValues(name, out values);
            if (success)
            {
                if (values != null)
                {
                    return string.Join(" ", values);
                }
            }

            return null;
        }

        public void AddDefaultRequestHeader(string name, string value)
        {
            // The value is not validated, and a name that is already present gets this value added
            // beside the existing ones rather than replacing them.
            _httpClient.DefaultRequestHeaders.TryAddWithoutValidation(name, value);
        }

        public void RemoveDefaultHeader(string name)
        {
            if (_httpClient.DefaultRequestHeaders.Contains(name))
                _httpClient.DefaultRequestHeaders.Remove(name);
        }

        public HttpRequestHeaders DefaultRequestHeaders
        {
            get { return _httpClient.DefaultRequestHeaders; }
        }

        private HttpMethod GetHttpMethod(NetworkRequest request)
        {
            switch (request.RequestType)
            {
                case RequestType.Get:
                    return HttpMethod.Get;
                case RequestType.Post:
                    return HttpMethod.Post;
                case RequestType.Delete:
                    return HttpMethod.Delete;
                case RequestType.Put:
                    return HttpMethod.Put;
                default:
                    // ExecuteAsync turns this exception into an error response because it is
                    // thrown inside the running task.
                    throw new ArgumentOutOfRangeException(request.RequestType.ToString());
            }
        }

        private Uri GetHttpUri(NetworkRequest request)
        {
            // Put sends the bare URL and ignores Parameters here. Get, Post and Delete put the
            // parameters in the query string.
            if (request.RequestType == RequestType.Put)
                return new Uri(request.Url);

            // Each Parameters entry holds a Parameter as its Value. For Get, Post and Delete every
            // entry must be text/plain, so a Post with a byte or file parameter throws here, and
            // only Put reaches the multipart branch of GetHttpContent.
            var allTextParams = request.Parameters.All(parameter => parameter.Value.MimeType == Parameter.MimeTypeTextPlain);
            if (!allTextParams)
            {
                throw new ArgumentException("Http Get request had arguments which were not string types");
            }

            // For a Post, these same text parameters are also sent in the form body that
            // GetHttpContent builds, unless CustomContent is set.
            var paramstring = request.ToPercentEscapedParameterString();

            if (!string.IsNullOrEmpty(paramstring))
            {
                var url = string.Format("{0}?{1}", request.Url, paramstring);
                return new Uri(url, UriKind.Absolute);
            }

            return new Uri(request.Url, UriKind.Absolute); // no params on url.
        }

        private async Task<TResponse> CreateHttpTask<TRequest, TResponse>(TRequest request)
            where TRequest : NetworkRequest
            where TResponse : NetworkResponse, new()
        {
            var response = new TResponse();

            // Method and URI are resolved before the try, so an unknown type or a non-text
            // parameter throws before any header or content work starts.
            var message = new HttpRequestMessage(GetHttpMethod(request), GetHttpUri(request));
            
            try
            {
                foreach (var header in request.Headers)
                {
                    // Request headers are added without validation, on top of the client's default
                    // headers.
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                HttpContent content = await GetHttpContent(request);

                try
                {
                    message.Content = content;

                    // The token goes to SendAsync, so cancelling it or calling CancelAllRequests
                    // ends this send with a cancellation.
                    await Task.Run(async delegate
                    {
                        using (var httpResponse = await _httpClient.SendAsync(message, request.CancelToken))
                        {
                            response.Headers = httpResponse.Headers;
                            response.StatusCode = httpResponse.StatusCode;

                            // The status is checked before the body is read, so an error response
                            // such as 404 still has its body in Data while Error carries the
                            // message NotFound.
                            HandleStatusCode(response);

                            response.Data = await httpResponse.Content.ReadAsByteArrayAsync();
                        }
                    });
                }
                finally
                {
                    // Disposing multipart content also disposes its parts and the file streams
                    // opened for them; a request's CustomContent is disposed here too, so that
                    // instance cannot be sent again.
                    if (content != null)
                    {
                        content.Dispose();
                    }
                }
            }
            finally
            {
                message.Dispose();
            }

            return response;
        }

        private void HandleStatusCode(NetworkResponse response)
        {
            // Any code from 400 up, client and server errors alike, sets Error to a protocol-error
            // WebException whose message is the status name; codes below 400 leave Error
            // unchanged.
            if (response.StatusCode >= HttpStatusCode.BadRequest)
            {
                var exception = new WebException(response.StatusCode.ToString(), WebExceptionStatus.ProtocolError);
                response.Error = NetworkError.FromException(exception);
            }
        }

        private async Task<HttpContent> GetHttpContent(NetworkRequest request)
        {
            // Get and Delete never carry a body; Post and Put use CustomContent when it is set and
            // otherwise build content from Parameters.
            if (request.RequestType == RequestType.Get || request.RequestType == RequestType.Delete) return null;

            if (request.CustomContent != null) 
                return request.CustomContent; 

            // A non-empty set of parameters that are all text becomes a url-encoded form built
            // from each key and its Parameter.Value; an empty set falls through to a multipart
            // body with no parts.
            var createUrlEncodedContent = request.Parameters.Any()
                && request.Parameters.All(parameter => parameter.Value.MimeType == Parameter.MimeTypeTextPlain);

            if (createUrlEncodedContent)
            {
                return new FormUrlEncodedContent(request.Parameters.ToDictionary(param => param.Key, param => param.Value.Value));
            }

            // The multipart boundary is ten random capital letters from RandomString.
            var content = new MultipartFormDataContent(RandomString(10));

            foreach (var parameter in request.Parameters)
            {
                HttpContent parameterContent = null;
                // A non-blank FilePath is streamed through _fileAccess; otherwise the parameter's
                // Buffer is sent as raw bytes.
                if (!string.IsNullOrWhiteSpace(parameter.Value.FilePath))
                {
                    var fileStream = await _fileAccess.GetFileStream(parameter.Value.FilePath);
                    parameterContent = new StreamContent(fileStream);
                }
                else
                    parameterContent = new ByteArrayContent(parameter.Value.Buffer);

                parameterContent.Headers.Add("Content-Type", parameter.Value.MimeType);

                // A non-null FileName adds a filename to the part's disposition. The file
                // constructor defaults FileName to an empty string, which is not null, so it takes
                // this path.
                if (parameter.Value.FileName != null)
                    content.Add(parameterContent, parameter.Key, parameter.Value.FileName);
                else
                    content.Add(parameterContent, parameter.Key);
            }

            return content;
        }

        private string RandomString(int size)
        {
            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < size; i++)
            {
                char ch;
                // NextDouble lies in [0, 1), so 26 times it plus 65, floored, lies between 65 and
                // 90, the codes of A to Z; for example, 0.5 gives 78, which is 'N'.
                lock (random) ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                builder.Append(ch);
            }

            return builder.ToString();
        }

        public void CancelAllRequests()
        {
            // Cancels every send in flight on the shared client, not just one request; each of
            // those sends ends with a cancellation.
            _httpClient.CancelPendingRequests();
        }

        protected virtual Task<TResponse> InnerExecuteAsync<TRequest, TResponse>(TRequest request)
            where TRequest : NetworkRequest
            where TResponse : NetworkResponse, new()
        {
            // Runs the send on the thread pool, and Task.Run unwraps the inner task so its result,
            // fault or cancellation passes straight through. Subclasses can override this to
            // change how a request is carried out.
            return Task.Run(() => CreateTask<TRequest, TResponse>(request));
        }

        public Task<TResponse> CreateTask<TRequest, TResponse>(TRequest request)
            where TRequest : NetworkRequest
            where TResponse : NetworkResponse, new()
        {
            return CreateHttpTask<TRequest, TResponse>(request);
        }

        public async Task<TResponse> ExecuteAsync<TRequest, TResponse>(TRequest request)
            where TRequest : NetworkRequest
            where TResponse : NetworkResponse, new()
        {
            NetworkError networkError = null;
            TResponse response = default(TResponse);
            Task<TResponse> responseTask = null;

            // Cancellation is checked before the request is started and passed on to the send.
            if (request.CancelToken.IsCancellationRequested)
            {
                response = CancelResponse<TRequest, TResponse>();
            }
            else
            {
                try
                {
                    responseTask = this.InnerExecuteAsync<TRequest, TResponse>(request);
                    response = await responseTask;
                }
                catch (Exception e)
                {
                    // Awaiting a faulted or canceled task throws; the exception is kept here, and
                    // the task's state below decides which response is returned.
                    networkError = NetworkError.FromException(e);
                }

                if (responseTask != null)
                {
                    // A faulted task yields a fresh response with only Error set, so StatusCode,
                    // Headers and Data keep their defaults.
                    if (responseTask.IsFaulted)
                    {
                        response = new TResponse();
                        response.Error = networkError;
                    }
                    else if (responseTask.IsCanceled)
                    {
                        // A canceled task replaces the recorded exception with the fixed
                        // cancellation message.
                        response = CancelResponse<TRequest, TResponse>();
                    }
                }
            }

            return response;
        }

        private static TResponse CancelResponse<TRequest, TResponse>()
            where TRequest : NetworkRequest
            where TResponse : NetworkResponse, new()
        {
            return new TResponse
            {
                Error = new NetworkError { Message = "Request was cancelled" }
            };
        }
    }
}
