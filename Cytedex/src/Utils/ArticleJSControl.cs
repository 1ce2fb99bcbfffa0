/*
 * Connects a WebBrowser page to article view models in both directions. When the page at the
 * target URL finishes loading, the video media of each registered view model is serialized to JSON
 * and passed to the page's injectVideo script. Later additions to that media are passed the same
 * way. Messages from the page arrive as JSON objects with "event" and "data" fields; video clicks
 * go to the static ArticleViewModel.OnVideoClicked and tag clicks raise onTagWordClicked. View
 * models must be set before loading completes, or they are not injected.
 */
using Cytedex.EmbeddedVideo;
using Cytedex.ViewModels;
using Microsoft.Phone.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PressEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Navigation;

namespace Cytedex.Utils
{
    public class ArticleJSControl
    {
        string _targetUrl;
        WebBrowser _browser;
        
        public ArticleJSControl(WebBrowser browser, string targetUrl)
        {
            _targetUrl = targetUrl;
            _browser = browser;

            browser.LoadCompleted += ArticleContentBrowser_LoadCompleted;
            browser.ScriptNotify += ArticleContentBrowser_ScriptNotify;
        }

        public delegate void TagWordClicked(ArticleCategory category);
        public event TagWordClicked onTagWordClicked;

        List<ArticleViewModel> _viewModels = new List<ArticleViewModel>();
        public void SetViewModel(ArticleViewModel vm)
        {
            // Clears the existing list in place, so exactly one view model remains; SetViewModels
            // instead replaces the list with a new copy.
            _viewModels.Clear();
            _viewModels.Add(vm);
        }

        public void SetViewModels(IEnumerable<ArticleViewModel> vms)
        {
            _viewModels = new List<ArticleViewModel>(vms);
        }

        void ArticleContentBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Only an exact string match with the target URL counts, so other navigations in the
            // same browser inject nothing.
            if (e.Uri.ToString() == _targetUrl)
            {
                foreach (var v in _viewModels)
                {
                    TryInjectVideoContent(v);
                }
            }
        }

        void ArticleContentBrowser_ScriptNotify(object sender, NotifyEventArgs e)
        {
            // A notification that is not a JSON object makes Parse throw, and that exception is
            // not caught here.
            var scriptMessage = JObject.Parse(e.Value);
            var command = (string)scriptMessage["event"];
            switch (command)
            {
                case "log":
                case "error":
                    break;
                case "videoClicked":
                    // The "data" token is turned back into JSON text and then deserialized into
                    // the concrete type.
                    var serializedVideo = scriptMessage["data"].ToString();
                    ArticleViewModel.OnVideoClicked(JsonConvert.DeserializeObject<Media>(serializedVideo));
                    break;
                case "tagWordClicked":
                    var serializedTagWord = scriptMessage["data"].ToString();
                    var cat = JsonConvert.DeserializeObject<ArticleCategory>(serializedTagWord);
                    // Skipped when nothing has subscribed.
                    if (onTagWordClicked != null) onTagWordClicked(cat);
                    break;
                default:
                    break;
            }
        }

        void TryInjectVideoContent(ArticleViewModel vm)
        {
            // View models without video content are skipped and get no media subscription.
            if (!vm.HasVideoContent) return;

            InjectMedia(vm.Media);
            // Media fetched later (Arkena) is injected as it is added. The handler is never
            // removed, so every later addition injects too.
            vm.Media.CollectionChanged += (s, ev) => InjectMedia(ev.NewItems.Cast<Media>());
        }

        void InjectMedia(IEnumerable<Media> media)
        {
            foreach (Media m in media)
            {
                InjectVideo(m);
            }
        }

        /// <summary>
        /// Any exception from the script call, for example when the page defines no injectVideo, is
        /// dropped, so a failed injection goes unnoticed.
        /// </summary>
        void InjectVideo(Media media)
        {
            var serializedMedia = JsonConvert.SerializeObject(media);
            try
            {
                _browser.InvokeScript("injectVideo", serializedMedia);
            }
            catch (Exception)
            {
            }
        }
    }
}
