/*
 * Exercises the request launcher in two ways. Against the shared backend it checks a success body,
 * a 404 error body and a request cancelled before sending. Against CapturingHandler, which records
 * the last outgoing request, it checks where text and binary parameters are encoded, that a binary
 * parameter on a DELETE ends as an error, and that a typed JSON response deserializes its body.
 * Launchers built with an HttpClient over CapturingHandler send only through that handler and
 * never reach the network.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SydeVex.Networking;
using Xunit;

namespace Cytedex.Tests
{
    public class NetworkingTests
    {
        /// <summary>
        /// The section id is appended to this address: "paauutiset" exists on the backend and
        /// "nosuch" does not.
        /// </summary>
        private const string LiveTileUrl = "http://app.newsdesk.example/pressengine/livetile?device=wp8&id=";

        [Fact]
        public async Task ExecuteAsyncReturnsTheBodyKeepsTheErrorBodyAndAnswersCancelled()
        {
            var backend = TestBackend.Server;
            var launcher = new NetworkRequestLauncher();

            var ok = await launcher.ExecuteAsync<NetworkRequest, NetworkResponse>(new NetworkRequest(LiveTileUrl + "paauutiset"));
            Assert.False(ok.HasError);
            Assert.Contains("<text>" + (string)backend.ArticlesOf("paauutiset").First()["title"] + "</text>", ok.DataString);

            // A 404 still yields a response rather than a thrown exception. HasError is set, and
            // DataString keeps the backend's error text.
            var missing = await launcher.ExecuteAsync<NetworkRequest, NetworkResponse>(new NetworkRequest(LiveTileUrl + "nosuch"));
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.True(missing.HasError);
            Assert.Equal("unknown section nosuch", missing.DataString);

            var cancelled = new NetworkRequest(LiveTileUrl + "paauutiset");
            // Cancelling before ExecuteAsync gives a response with no Data and an Error whose
            // message is the fixed cancellation text.
            cancelled.CancelRequest();
            var response = await launcher.ExecuteAsync<NetworkRequest, NetworkResponse>(cancelled);
            Assert.Equal("Request was cancelled", response.Error.Message);
            Assert.Null(response.Data);
        }

        /// <summary>
        /// Each SendAsync overwrites Request and Body and answers 200 with Answer, so every check
        /// reads the capture of the last ExecuteAsync only.
        /// </summary>
        private class CapturingHandler : HttpMessageHandler
        {
            public HttpRequestMessage Request;
            public string Body;
            public string Answer = "{}";

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Request = request;
                // A request without content, such as a GET, leaves Body null, which the GET check
                // relies on.
                Body = request.Content == null ? null : await request.Content.ReadAsStringAsync();
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(Answer) };
            }
        }

        [Fact]
        public async Task TextParametersGoInTheQueryAndAsFormAndBinaryOnesAsMultipart()
        {
            var handler = new CapturingHandler();
            var launcher = new NetworkRequestLauncher(new HttpClient(handler));

            var form = new NetworkRequest("http://app.newsdesk.example/form") { RequestType = RequestType.Post };
            form.AddParameter("a b", "x&y");
            await launcher.ExecuteAsync<NetworkRequest, NetworkResponse>(form);
            Assert.Equal("application/x-www-form-urlencoded", handler.Request.Content.Headers.ContentType.MediaType);
            // Worked example: "a b" and "x&y" encode the space as '+' and the ampersand as %26,
            // giving "a+b=x%26y". For a POST this appears both as the form body and in the query
            // string.
            Assert.Equal("a+b=x%26y", handler.Body);
            Assert.Equal("?a+b=x%26y", handler.Request.RequestUri.Query);

            var get = new NetworkRequest("http://app.newsdesk.example/form");
            get.AddParameter("a b", "x&y");
            await launcher.ExecuteAsync<NetworkRequest, NetworkResponse>(get);
            Assert.Equal("?a+b=x%26y", handler.Request.RequestUri.Query);
            // A GET carries the same pair only in the query, with no body.
            Assert.Null(handler.Body);

            var multipart = new NetworkRequest("http://app.newsdesk.example/upload") { RequestType = RequestType.Put };
            // Adding a byte-array Parameter straight to Parameters makes the PUT multipart. The
            // boundary checked next must be ten capital letters, with or without quotes.
            multipart.Parameters.Add("file", new Parameter("file", new byte[] { 1, 2 }));
            await launcher.ExecuteAsync<NetworkRequest, NetworkResponse>(multipart);
            Assert.Equal("multipart/form-data", handler.Request.Content.Headers.ContentType.MediaType);
            Assert.Matches("^\"?[A-Z]{10}\"?$", handler.Request.Content.Headers.ContentType.Parameters.Single(p => p.Name == "boundary").Value);
        }

        [Fact]
        public async Task ANonTextParameterOnADeleteFaultsIntoError()
        {
            var launcher = new NetworkRequestLauncher(new HttpClient(new CapturingHandler()));
            var request = new NetworkRequest("http://app.newsdesk.example/item") { RequestType = RequestType.Delete };
            // The byte parameter on a DELETE is expected to surface as an ArgumentException inside
            // response.Error, not to be thrown out of the await.
            request.Parameters.Add("blob", new Parameter("blob", new byte[] { 1 }));

            var response = await launcher.ExecuteAsync<NetworkRequest, NetworkResponse>(request);

            Assert.IsType<ArgumentException>(response.Error.Exception);
        }

        public class Item
        {
            public string Name { get; set; }
        }

        [Fact]
        public async Task JsonResponseGetObjectReadsTheBody()
        {
            // GetObject deserializes this answer into Item. The non-ASCII letter must come through
            // intact for the equality to hold.
            var launcher = new NetworkRequestLauncher(new HttpClient(new CapturingHandler { Answer = "{\"Name\":\"Pörssi\"}" }));

            var response = await launcher.ExecuteAsync<NetworkRequest, JsonResponse<Item>>(new NetworkRequest("http://app.newsdesk.example/item"));

            Assert.Equal("Pörssi", response.GetObject().Name);
        }
    }
}
