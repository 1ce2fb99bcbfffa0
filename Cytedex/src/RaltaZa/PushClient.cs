/*
 * Asks the user once for push-notification consent, stores the answer in isolated storage, and
 * keeps the phone's notification channel URI registered with a remote push service.
 * EnsureChannelOpen prompts on the first call and on later calls registers only if consent was
 * given. Registration and unregistration run on new threads. They post URL-encoded forms through a
 * chain of async callbacks (request stream, form body, response) that carries a
 * RegistrationRequest as state. The registered URI and its time are cached, so an unchanged URI is
 * not posted again within ten days. Success and unregister bookkeeping runs on the UI dispatcher,
 * which also raises RegistrationState.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using Cytedex;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Notification;
using Newtonsoft.Json;


namespace RaltaZa
{
    class PushClient
    {

        /// <summary>
        /// Invoked once consent is settled: after the prompt's follow-up message box, or at once
        /// when consent was already asked.
        /// </summary>
        public delegate void PromptCompleted();

        /// <summary>
        /// Only the presence of this key is checked; its stored value is never read.
        /// </summary>
        private static readonly string PERMISSION_PROMPTED_KEY = "push_permission_prompted";
        /// <summary>
        /// Stored bool consent; set false by the No button and by Unregister, true by Yes and by
        /// each successful registration.
        /// </summary>
        private static readonly string PERMISSION_KEY = "push_permission";

        /// <summary>
        /// Raised on the UI dispatcher, with Enabled true after a successful registration and false
        /// after an unregister reply.
        /// </summary>
        public static event EventHandler<PushStateChangedEventArgs> RegistrationState;

        /// <summary>
        /// Last registered channel URI and the DateTime of that registration, which
        /// RegisterChannelUri uses to skip repeat posts.
        /// </summary>
        private static readonly string SETTINGS_TOKEN_KEY = "push_registration_successful_token";
        private static readonly string SETTINGS_TIME_KEY = "push_registration_successful_time";


        /// <summary>
        /// Identifier taken from the first successful register reply and then appended to every
        /// later request.
        /// </summary>
        private static readonly string PUSH_CLIENTUUID = "push_clientuuid";

        private static readonly string ApiUrl = "https://push.example/push";

        private static readonly string appId = "YOUR_APP_ID";
        private static readonly string ClientSecret = "YOUR_CLIENT_SECRET";

        /// <summary>
        /// Same as the overload below with an empty tag list, so no tags field is sent.
        /// </summary>
        public static void EnsureChannelOpen(string name, PushClient.PromptCompleted promptCompletedCallback = null)
        {
            EnsureChannelOpen(name, Enumerable.Empty<string>(), promptCompletedCallback);
        }

        /// <summary>
        /// The callback runs before RegisterAsync starts, and any exception, including a non-bool
        /// value under the consent key, is swallowed.
        /// </summary>
        public static void EnsureChannelOpen(string name, IEnumerable<string> tags, PromptCompleted promptCompletedCallback)
        {
            try
            {
                if (!PushClient.IsPrompted())
                {
                    // On the first call, consent is recorded and registration is started from the
                    // prompt's Dismissed handler instead.
                    ShowPrompt(name, tags, promptCompletedCallback);
                }
                else
                {

                    if (promptCompletedCallback != null)
                    {   
                        promptCompletedCallback();
                    }
                    if (IsolatedStorageSettings.ApplicationSettings.Contains(PERMISSION_KEY))
                    {
                        bool isPermitted = (bool)IsolatedStorageSettings.ApplicationSettings[PERMISSION_KEY];
                        if (isPermitted)
                        {
                            RegisterAsync(name, tags);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public static bool IsPrompted()
        {
            return IsolatedStorageSettings.ApplicationSettings.Contains(PERMISSION_PROMPTED_KEY);
        }

        /// <summary>
        /// True only when consent was recorded as true; a missing key gives false without a cast.
        /// </summary>
        public static bool IsEnabled()
        {
            return (IsolatedStorageSettings.ApplicationSettings.Contains(PERMISSION_KEY) &&
                ((bool)IsolatedStorageSettings.ApplicationSettings[PERMISSION_KEY] == true));
        }

        private static void ShowPrompt(string channelName, IEnumerable<string> tags, PromptCompleted promptCompletedCallback)
        {
            CustomMessageBox prompt = new CustomMessageBox()
            {
                Caption = AppResources.PushNotifications,
                Message = AppResources.PushNotificationQuestion,
                LeftButtonContent = AppResources.PushNotificationPromptYes,
                RightButtonContent = AppResources.PushNotificationPromptNo,
                IsFullScreen = false
            };

            prompt.Dismissed += (s, args) =>
            {
                bool permitted = true;
                // Only the right (No) button withholds consent; any other result, such as closing
                // without choosing, leaves permitted true.
                if (args.Result == CustomMessageBoxResult.RightButton)
                {
                    permitted = false;
                }
                IsolatedStorageSettings.ApplicationSettings[PERMISSION_PROMPTED_KEY] = true;
                IsolatedStorageSettings.ApplicationSettings[PERMISSION_KEY] = permitted;
                IsolatedStorageSettings.ApplicationSettings.Save();

                if (permitted)
                {
                    RegisterAsync(channelName, tags);
                }
                else
                {
                    // Declining closes any existing channel and sends an unregister with no tags.
                    UnregisterAsync(channelName, null);
                }

                // Nulling Tag makes showMessageBox's Dismissing handler cancel any later dismissal
                // of this box.
                prompt.Tag = null;

                MessageBox.Show(AppResources.PushNotificationSettingsMessage,
                    AppResources.PushNotifications,
                    MessageBoxButton.OK);

                // The callback runs only after the modal MessageBox above has been closed with OK.
                if (promptCompletedCallback != null)
                {
                    promptCompletedCallback();
                }
            };            
            showMessageBox(prompt);                                    
        }

        /// <summary>
        /// Starts Register on a new thread and returns at once; exceptions there are swallowed, so
        /// callers learn of success only through RegistrationState.
        /// </summary>
        public static void RegisterAsync(string channelName, IEnumerable<string> tags)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    PushClient.Register(channelName, tags);
                }
                catch (Exception)
                {
                }
            });

            thread.Start();
        }

        /// <summary>
        /// A new channel has no URI yet, so registration waits for ChannelUriUpdated after Open; an
        /// existing channel with a URI is registered straight away.
        /// </summary>
        private static void Register(string channelName, IEnumerable<string> tags)
        {
            HttpNotificationChannel channel = HttpNotificationChannel.Find(channelName);

            if (channel == null)
            {
                channel = new HttpNotificationChannel(channelName);

                // The lambda captures tags so the later URI update registers with the same tags.
                channel.ChannelUriUpdated += (sender, e) => PushChannel_ChannelUriUpdated(sender, e, tags);

                channel.ErrorOccurred += PushChannel_ErrorOccurred;


                channel.ShellToastNotificationReceived += ((App)App.Current).PushChannel_ShellToastNotificationReceived;

                channel.Open();
                channel.BindToShellToast();
            }
            else
            {
                // Handlers are attached here too, so a later URI change on the found channel is
                // still posted with these tags.
                channel.ChannelUriUpdated += (sender, e) => PushChannel_ChannelUriUpdated(sender, e, tags);
                

                channel.ShellToastNotificationReceived += ((App)App.Current).PushChannel_ShellToastNotificationReceived;
                channel.ErrorOccurred += PushChannel_ErrorOccurred;

                // ChannelUri is null until the service issues one; the ChannelUriUpdated handler
                // covers that case.
                if (channel.ChannelUri != null)
                {
                    var channelUri = channel.ChannelUri.ToString();
                    RegisterChannelUri(channelUri, tags);
                }
            }
        }

        /// <summary>
        /// Same thread-and-swallow pattern as RegisterAsync; tags may be null, in which case no
        /// tags field is sent.
        /// </summary>
        public static void UnregisterAsync(string channelName, IEnumerable<string> tags)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    PushClient.Unregister(channelName, tags);
                }
                catch (Exception)
                {
                }
            });
            thread.Start();
        }

        private static void Unregister(string channelName, IEnumerable<string> tags)
        {
            // If no channel is found, nothing is posted, but the local state below is still
            // cleared.
            HttpNotificationChannel channel = HttpNotificationChannel.Find(channelName);

            if (channel != null)
            {
                // The URI is read before Close, because after closing it is no longer available to
                // send in the unregister request; before it has arrived, the registered one is sent.
                var channelUri = channel.ChannelUri != null ? channel.ChannelUri.ToString() : GetChannelUri();

                channel.Close();

                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(PushClient.ApiUrl);
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    // The request continues on callback threads; UnregisterSuccessCallback reads
                    // the reply.
                    request.BeginGetRequestStream(result => PushClient.GetRequestStreamCallback(
                        result, PushClient.UnregisterSuccessCallback, "unregister", channelUri, tags), request);
                }
                catch (Exception ex)
                {
                    PushClient.Error(ex.ToString());
                }
            }

            // Queued on the UI dispatcher once the request has started, not once it finishes. It
            // drops the cached URI and time so a later register is not skipped, and stores consent
            // as false.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                IsolatedStorageSettings.ApplicationSettings.Remove(PushClient.SETTINGS_TOKEN_KEY);
                IsolatedStorageSettings.ApplicationSettings.Remove(PushClient.SETTINGS_TIME_KEY);
                IsolatedStorageSettings.ApplicationSettings[PERMISSION_KEY] = false;
                IsolatedStorageSettings.ApplicationSettings.Save();
                return;
            });
        }

        private static void PushChannel_ChannelUriUpdated(object sender, NotificationChannelUriEventArgs e, IEnumerable<string> tags)
        {
            string channelUri = e.ChannelUri.ToString();
            RegisterChannelUri(channelUri, tags);
        }

        private static void RegisterChannelUri(string channelUri, IEnumerable<string> tags)
        {
            try
            {
                // Skips the post when the same URI was registered less than ten days ago:
                // registered at day 0, a call at day 4 returns, one at day 11 posts again.
                if (IsolatedStorageSettings.ApplicationSettings.Contains(PushClient.SETTINGS_TOKEN_KEY)
                    && IsolatedStorageSettings.ApplicationSettings.Contains(PushClient.SETTINGS_TIME_KEY))
                {
                    var registeredChannelUri = (string)IsolatedStorageSettings.ApplicationSettings[PushClient.SETTINGS_TOKEN_KEY];
                    var registeredTime = (DateTime)IsolatedStorageSettings.ApplicationSettings[PushClient.SETTINGS_TIME_KEY];

                    if (registeredChannelUri.Equals(channelUri) && registeredTime.AddDays(10) > DateTime.Now)
                    {
                        // Channel already registered
                        return;
                    }
                }
            }
            catch (Exception)
            {
                // Registration needed
            }

            // Reached when nothing is cached, the cache is stale or of the wrong type, or the URI
            // changed.
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(PushClient.ApiUrl);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.BeginGetRequestStream(result => PushClient.GetRequestStreamCallback(result, 
                    PushClient.RegisterSuccessCallback, "register", channelUri, tags), request);
            }
            catch (Exception ex)
            {
                PushClient.Error(ex.ToString());
            }
        }

        /// <summary>
        /// First async step. It adds the stored clientUuid if there is one, writes the form via
        /// GetRequestStream and chains to callback with a RegistrationRequest, so the response
        /// handler knows the URI and tags.
        /// </summary>
        private static void GetRequestStreamCallback(IAsyncResult result, AsyncCallback callback,
            string action, string channelUri, IEnumerable<string> tags)
        {
            try
            {
                string deviceDataParams = null;
                
                if (IsolatedStorageSettings.ApplicationSettings.Contains(PUSH_CLIENTUUID))
                {
                    deviceDataParams = "&clientUuid=" + IsolatedStorageSettings.ApplicationSettings[PUSH_CLIENTUUID];
                }

                HttpWebRequest request = PushClient.GetRequestStream(result, action, channelUri, deviceDataParams, tags);
                request.BeginGetResponse(callback, new RegistrationRequest(request, channelUri, tags));
            }
            catch (Exception ex)
            {
                PushClient.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Second async step for register: on a 2xx status it records the URI and time, then stores
        /// a clientUuid from the reply if none is stored yet.
        /// </summary>
        private static void RegisterSuccessCallback(IAsyncResult callbackResult)
        {
            try
            {
                RegistrationRequest state = (RegistrationRequest)callbackResult.AsyncState;
                HttpWebRequest request = state.Request;
                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(callbackResult);

                bool success = false;

                // Integer division keeps the hundreds digit: 201 / 100 = 2 counts as success, 302
                // / 100 = 3 does not.
                if ((int)response.StatusCode / 100 == 2)
                {
                    success = true;
                    PushClient.RegisterSuccess(state.ChannelUri, state.Tags);
                }

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string json = reader.ReadToEnd();

                    // The reply is parsed only when it starts with the eight characters for(;;);
                    // and the JSON after that prefix is read as a string-keyed dictionary. A body
                    // shorter than eight characters makes Substring throw into the catch below.
                    if (success && !IsolatedStorageSettings.ApplicationSettings.Contains(PUSH_CLIENTUUID) && json.Substring(0, 8).Equals("for(;;);"))
                    {
                        IDictionary<string, object> obj = JsonConvert.DeserializeObject<IDictionary<string, object>>(json.Substring(8));

                        // A missing clientUuid key throws from the indexer into the catch; a null
                        // value is skipped.
                        if (obj["clientUuid"] != null)
                        {
                            IsolatedStorageSettings.ApplicationSettings[PUSH_CLIENTUUID] = obj["clientUuid"];
                            IsolatedStorageSettings.ApplicationSettings.Save();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PushClient.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Reads and discards the reply, then raises RegistrationState with false on the UI
        /// dispatcher; the status code is not checked.
        /// </summary>
        private static void UnregisterSuccessCallback(IAsyncResult callbackResult)
        {
            try
            {
                RegistrationRequest state = (RegistrationRequest)callbackResult.AsyncState;
                HttpWebRequest request = state.Request;
                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(callbackResult);

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    reader.ReadToEnd();
                }
                
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (RegistrationState != null)    
                    {
                        RegistrationState(null, new PushStateChangedEventArgs(false));
                    }
                });
            }
            catch (Exception ex)
            {
                PushClient.Error(ex.ToString());
            }
        }

        private static void PushChannel_ErrorOccurred(object sender, NotificationChannelErrorEventArgs e)
        {
            
        }

        /// <summary>
        /// Posted to the UI dispatcher from a response thread: marks consent true, replaces the
        /// cached URI and time, saves, then raises RegistrationState with true.
        /// </summary>
        private static void RegisterSuccess(string channelUri, IEnumerable<string> tags)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    IsolatedStorageSettings.ApplicationSettings[PERMISSION_KEY] = true; 
                    // Remove comes before Add because IsolatedStorageSettings.Add throws when the
                    // key already exists; the stored time feeds the ten-day check.
                    IsolatedStorageSettings.ApplicationSettings.Remove(SETTINGS_TOKEN_KEY);
                    IsolatedStorageSettings.ApplicationSettings.Add(SETTINGS_TOKEN_KEY, channelUri);
                    IsolatedStorageSettings.ApplicationSettings.Remove(SETTINGS_TIME_KEY);
                    IsolatedStorageSettings.ApplicationSettings.Add(SETTINGS_TIME_KEY, DateTime.Now);
                    IsolatedStorageSettings.ApplicationSettings.Save();
                                    
                    if (RegistrationState != null)
                    {
                        RegistrationState(null, new PushStateChangedEventArgs(true));   
                    }
                }
                catch (Exception)
                {
                }
                return;
                
            });
        }

        private static void Error(string message)
        {
        }

        /// <summary>
        /// Tag starts non-null, so the first dismissal goes through; once the Dismissed handler
        /// sets Tag to null, any further Dismissing is cancelled.
        /// </summary>
        private static void showMessageBox(CustomMessageBox messageBox)
        {
            messageBox.Tag = string.Empty;
            messageBox.Dismissing += (s1, e1) => e1.Cancel = messageBox.Tag == null;
            messageBox.Show();
        }

        /// <summary>
        /// Last registered URI, or null when none is cached or the stored value is not a string.
        /// </summary>
        public static string GetChannelUri()
        {
            if (!IsolatedStorageSettings.ApplicationSettings.Contains(SETTINGS_TOKEN_KEY))
                return null;
            return IsolatedStorageSettings.ApplicationSettings[SETTINGS_TOKEN_KEY] as string;
        }

        public static string GetApiUrl()
        {
            return PushClient.ApiUrl;
        }

        /// <summary>
        /// Ends the stream request, writes the UTF-8 form and closes the stream. For register with
        /// tags a and b and no clientUuid, the body is
        /// action=register&amp;appId=…&amp;clientSecret=…&amp;type=wp&amp;token=&lt;escaped
        /// URI&gt;&amp;tags=a%2Cb.
        /// </summary>
        public static HttpWebRequest GetRequestStream(IAsyncResult result, string action, string channelUri, string data, IEnumerable<string> tags)
        {
            HttpWebRequest request = (HttpWebRequest)result.AsyncState;
            Stream postStream = request.EndGetRequestStream(result);

            string requestParams =
                "action=" + Uri.EscapeDataString(action) + 
                "&appId=" + Uri.EscapeDataString(PushClient.appId) +
                "&clientSecret=" + Uri.EscapeDataString(PushClient.ClientSecret) +
                "&type=wp" +
                "&token=" + Uri.EscapeDataString(channelUri);

            if (data != null)
            {
                requestParams += data;
            }
            // An empty tag list sends no tags field.
            if (tags != null && tags.Count() > 0)
            {
                requestParams += "&tags=" + Uri.EscapeDataString(string.Join(",", tags));
            }

            byte[] formDataBytes = Encoding.UTF8.GetBytes(requestParams);

            postStream.Write(formDataBytes, 0, formDataBytes.Length);
            postStream.Close();

            return request;
        }
        
    }

    /// <summary>
    /// State carried through BeginGetResponse, so the response callbacks get the request to end
    /// plus the URI and tags that were posted.
    /// </summary>
    public class RegistrationRequest
    {

        public HttpWebRequest Request { get; set; }
        public string ChannelUri { get; set; }
        public IEnumerable<string> Tags { get; set; }

        public RegistrationRequest(HttpWebRequest request, string channelUri, IEnumerable<string> tags)
        {
            this.Request = request;
            this.ChannelUri = channelUri;
            this.Tags = tags;
        }

    }

    public class PushStateChangedEventArgs : EventArgs
    {
        public bool Enabled { get; set; }
        public PushStateChangedEventArgs(bool enabled)
        {
            Enabled = enabled;
        }
    }
    
}
