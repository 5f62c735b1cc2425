/*
 * Browses a remote catalog and plays its entries. Each request is an HttpWebRequest with a Basic
 * Authorization header built from airable_com_auth, and every reply goes to AsyncContentHandler,
 * which reads a JSON id array and passes the body to a Sync handler chosen by the array's second
 * entry. When a step needs fresh credentials, it sets a pending flag or field and calls
 * GetCurrentPassword. SetPassword, given a message carrying the password, rebuilds the auth value
 * and resumes the first pending request its flag chain finds. Shared fields such as CurItem,
 * LoadPages, LoadingInterrupt, browseback and the per-service login flags link these steps across
 * thread-pool callbacks. The remaining members build the playable Items list, send the chosen item
 * to the player and mark which entry is playing.
 */
using System;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using Android.OS;
using Android.Views;
using Android.App;
using Android.Graphics;
using Android.Content;
using Android.Widget;
using Newtonsoft.Json;
using GarneTia;

namespace TELLAVEL
{
    public partial class TunInBrowser
    {
        #region public Methods
        /// <summary>
        /// Takes the password as the text after the last AIRABLE_PASSWORD marker and rebuilds
        /// airable_com_auth from airable_token and that password. It then resumes work in a fixed
        /// priority: queued page loads first, then a URL saved from an error reply, a browse event,
        /// a pending logout, the skip status, browse_url_request, the skip event, a search, and
        /// finally the current stream or item. Only the first matching branch runs, so each call
        /// resumes at most one pending request. For a message "&lt;marker&gt;abc", start equals the
        /// marker length and len is 3, so the password becomes "abc".
        /// </summary>
        public void SetPassword(string message)
        {
            WriteInLogFile("ucTuIn :\t\t\t", "SetPassword");

            // LastIndexOf gives -1 when the marker is absent, so start becomes Length - 1. For a
            // 5-character marker that is 4, which fails the start >= Length test below.
            int start = message.LastIndexOf(AIRABLE_PASSWORD) + AIRABLE_PASSWORD.Length;
            int len = message.Length;
            len = len - start;

            // When the marker is missing or nothing follows it, the old password is kept and the
            // auth value is rebuilt from it.
            if (start >= AIRABLE_PASSWORD.Length && len > 0)
                airable_password = message.Substring(start, len);

            // LoginREQ is set by an "error" reply in AsyncContentHandler. Receiving a password
            // clears it here, but only when a password request was flagged as sent.
            if (Password_Request_Is_Send == true)
            {
                Password_Request_Is_Send = false;
                LoginREQ = false;
            }

            // The counter goes back to zero on every received password, whether or not the message
            // contained one.
            Passwordrequestcounter = 0;

            // Every request built in this file sends "Basic " plus this value, so requests started
            // after this line use the new password.
            airable_com_auth = Base64Encode(airable_token + ":" + airable_password);

            // Queued page loads take precedence over all other pending work. With more than two
            // queued, the two oldest are dropped. For example, five entries shrink to three and
            // LoadPages[2] is browsed. IsLoadPage marks the request as a page load until
            // AsyncContentHandler clears it.
            if (LoadPages.Count > 0)
            {
                if (LoadPages.Count > 2)
                    LoadPages.RemoveRange(0, 2);

                IsLoadPage = true;
                TunInBrowsePage(LoadPages[LoadPages.Count - 1]);
            }
            else
            {
                // While any of the three service data requests is outstanding, nothing is resumed.
                // TunInBrowse and TunInBrowseStream set these flags before they fetch service
                // data.
                if (deezer_data_request == false && tidal_data_request == false && qobuz_data_request == false)
                {
                    // send_url_bool is raised by the "accesstoken" reply when an earlier error had
                    // saved ExceptionURL, so this branch retries the request that failed on its
                    // signature.
                    if (send_url_bool)
                    {
                        // URLs containing one of the four "/play/" paths are passed to
                        // TunInBrowseUrl with all three flags false. Any other URL is passed with
                        // the first and last flags true.
                        if (ExceptionURL.Contains("tidal/play/") || ExceptionURL.Contains("qobuz/play/") ||
                            ExceptionURL.Contains("deezer/play/") || ExceptionURL.Contains("airable/play/"))
                        {
                            TunInBrowseUrl(ExceptionURL, false, false, false);
                        }
                        else
                        {
                            TunInBrowseUrl(ExceptionURL, true, false, true);
                        }

                        // Both fields are cleared so the saved URL is retried only once. A later
                        // error can save a new one.
                        ExceptionURL = "";
                        send_url_bool = false;
                    }
                    else
                    {
                        if (BrowseEventReq)
                        {
                            BrowseEventReq = false;
                            // Calling with send true issues the stored event request and clears
                            // BrowseEventUrl.
                            BrowseEventURL(BrowseEventUrl, true);
                        }
                        else
                        {
                            // The three logout branches behave alike. Each goes back through
                            // ShowSelectBack only when a root URL is known, and clears its own
                            // flag in either case.
                            if (tidal_logout_req) //Tidal
                            {
                                MainEngine me = MainEngine.Instance;

                                if (airable_root_url != null && airable_root_url != "")
                                    ShowSelectBack();

                                tidal_logout_req = false;
                            }
                            else
                            {
                                if (deezer_logout_req) //Deezer
                                {
                                    MainEngine me = MainEngine.Instance;

                                    if (airable_root_url != null && airable_root_url != "")
                                        ShowSelectBack();

                                    deezer_logout_req = false;
                                }
                                else
                                {
                                    if (qobuz_logout_req) //Qobuz
                                    {
                                        MainEngine me = MainEngine.Instance;

                                        if (airable_root_url != null && airable_root_url != "")
                                            ShowSelectBack();

                                        qobuz_logout_req = false;
                                    }
                                    else
                                    {
                                        // SendItem sets this flag for a deezer stream sent with
                                        // SendIndex 1 when a status URL is known.
                                        // DeezerSkipStatusURL comes from a Skip reply in
                                        // AsyncContentHandler.
                                        if (DeezerGetSkipstatusRequest)
                                        {
                                            DeezerGetSkipstatusRequest = false;
                                            TunInBrowseSkip(DeezerSkipStatusURL, false);
                                        }
                                        else
                                        {
                                            if (browse_url_request)
                                            {
                                                if (BrowsingURL.Contains("tidal/play/") || 
                                                    BrowsingURL.Contains("qobuz/play/") || 
                                                    BrowsingURL.Contains("deezer/play/") || 
                                                    BrowsingURL.Contains("airable/play/"))
                                                {
                                                    TunInBrowseUrl(BrowsingURL, false, false, false);
                                                }
                                                else
                                                {
                                                    TunInBrowseUrl(BrowsingURL, true, false, true);
                                                }
                                                browse_url_request = false;
                                            }
                                            else
                                            {
                                                // DeezerSkipURL is the url taken from the last Skip
                                                // reply that had an available value.
                                                if (deezer_skip_event_req)
                                                {
                                                    deezer_skip_event_req = false;

                                                    TunInBrowseSkip(DeezerSkipURL, false);
                                                }
                                                else
                                                {
                                                    // The search runs with the stored search string, and
                                                    // then the flag is cleared.
                                                    if (tunein_search_request)
                                                    {
                                                        TuneInBrowseSearch(tunein_current_search_string);
                                                        tunein_search_request = false;
                                                    }
                                                    else
                                                    {
                                                        // The auth URL is browsed when it is the current
                                                        // item, or when the current item is the "root" entry
                                                        // with an empty BURL and an auth URL is known. With
                                                        // no auth URL known, this branch does nothing.
                                                        if (CurItem.BURL == airable_auth_url ||
                                                            (CurItem.BURL == "" && airable_auth_url != "" && CurItem.Name == "root"))
                                                        {
                                                            TunInBrowseUrl(airable_auth_url, true, false, true);
                                                        }
                                                        else
                                                        {
                                                            if (airable_auth_url != "")
                                                            {
                                                                if (CurrStreamItem != null)
                                                                {
                                                                    // StreamSync is raised by TunInBrowseStream's LogIn
                                                                    // path. Calling it again with LogIn false sends the
                                                                    // stream request that was waiting for this password.
                                                                    if (StreamSync == true)
                                                                    {
                                                                        StreamSync = false;

                                                                        TunInBrowseStream(CurrStreamItem, false);
                                                                    }
                                                                    else
                                                                    {
                                                                        // Passing CurItem itself makes the BURL and Name
                                                                        // comparison in TunInBrowse match. TunInBrowse
                                                                        // therefore sends the HTTP request instead of asking
                                                                        // for a password again.
                                                                        TunInBrowse(CurItem, true, 12);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    TunInBrowse(CurItem, true, 12);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Encodes the text as UTF-8 and then as Base64. For example, "t:p" becomes the bytes 74 3A
        /// 70 and then "dDpw". Characters outside ASCII take several bytes each, so they lengthen
        /// the result.
        /// </summary>
        public static string Base64Encode(string text)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// This is the completion callback for every request started in this file, and AsyncState
        /// holds the HttpWebRequest itself. The whole body is read as text. A reply without an id
        /// is tried as a Skip object. Otherwise the reply passes the interrupt and page-load
        /// bookkeeping and is dispatched on id[1]. The method then reports pending logins and
        /// raises the data-changed and load-completed events. Transport and HTTP failures from
        /// EndGetResponse, and any exceptions not handled inside, reach the outer catch, which
        /// re-browses or asks for a password.
        /// </summary>
        private void AsyncContentHandler(IAsyncResult result)
        {
            try
            {
                using (WebResponse response = ((HttpWebRequest)result.AsyncState).EndGetResponse(result))
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        String json = sr.ReadToEnd();

                        sr.Close();

                        try
                        {
                            // Of the id array, id[0] is compared with "qobuz", id[1] selects the
                            // handler, and id[2] is stored as ItemID. An array with fewer than
                            // three entries throws at the first index and ends in the outer catch.
                            ID ids = JsonConvert.DeserializeObject<ID>(json);

                            // The paging fields are reset before any handler runs, so a handler
                            // that reads paging data sets them fresh. Replies handled below that
                            // carry no paging keep them at zero.
                            NextPageUrl = "";
                            CurrentPage = 0;
                            MaxPage = 0;
                            TotalTracks = 0;

                            // A reply with no id is read as a Skip. When it parses to a non-null
                            // object, the handler ends here without raising any event. The three
                            // skip fields are copied only when available is non-null. A Skip
                            // deserialization error also ends the handler silently.
                            if (ids == null || ids.id == null)
                            {
                                try
                                {
                                    Skip skip = JsonConvert.DeserializeObject<Skip>(json);

                                    if (skip != null)
                                    {
                                        if (skip.available != null)
                                        {

                                            DeezerSkips = skip.available;
                                            DeezerSkipURL = skip.url;
                                            DeezerSkipStatusURL = skip.status;
                                        }

                                        return;
                                    }
                                }
                                catch (Exception)
                                {
                                    return;
                                }
                            }

                            ItemID = ids.id[2];

                            // TunInBrowse records LoadingInterruptURL when it sends a request
                            // while an interrupt is raised. The reply to that URL lowers the
                            // interrupt and is processed. Uri.ToString gives the unescaped form
                            // and OriginalString the text as created, so either spelling matches.
                            if (LoadingInterruptURL == response.ResponseUri.ToString() ||
                                LoadingInterruptURL == response.ResponseUri.OriginalString)
                            {
                                LoadingInterrupt = false;
                            }

                            // While the interrupt stays raised, replies to other URLs are dropped.
                            // No handler runs, no event is raised, and browseback keeps its value.
                            if (LoadingInterrupt == true)
                            {
                                return;
                            }

                            // For a queued page, its URL is recorded once in PagesAreLoaded. After
                            // 500 ms on the pool, the oldest recorded page is removed from both
                            // lists, and if pages remain, a password request starts the next load
                            // through SetPassword. For example, with LoadPages [A, B] and the
                            // reply for B, PagesAreLoaded becomes [B]. B is then removed from
                            // both, leaving LoadPages [A], and GetCurrentPassword(6) is called.
                            if (LoadPages.Contains(response.ResponseUri.ToString()))
                            {
                                IsLoadPage = false;


                                String pageUrl = response.ResponseUri.ToString();
                                if (!PagesAreLoaded.Contains(pageUrl))
                                    PagesAreLoaded.Add(pageUrl);

                                ThreadPool.QueueUserWorkItem(o =>
                                {

                                    Thread.Sleep(500);


                                    if (LoadPages.Contains(pageUrl))
                                    {
                                        try
                                        {
                                            // First on an empty PagesAreLoaded throws. The catch
                                            // logs both list counts and leaves the lists as they
                                            // are.
                                            LoadPages.Remove(PagesAreLoaded.First());
                                            PagesAreLoaded.Remove(PagesAreLoaded.First());
                                        }
                                        catch (Exception)
                                        {
                                            WriteInLogFile("ucTuIn :\t\t\t", "LoadPages.Remove + " + (LoadPages.Count).ToString() + "  /  " + PagesAreLoaded.Count.ToString());
                                        }
                                    }

                                    if (LoadPages.Count > 0)
                                    {
                                        GetCurrentPassword(6);
                                    }
                                });
                            }
                            else
                            {
                                // A reply to any other URL clears IsLoadPage after the same 500 ms
                                // delay.
                                ThreadPool.QueueUserWorkItem(o =>
                                {
                                    Thread.Sleep(500);

                                    if (IsLoadPage == true)
                                        IsLoadPage = false;
                                });
                            }

                            // Redirect replies leave IsQobuz unchanged. Every other reply sets it
                            // from whether id[0] is "qobuz".
                            if (ids.id[0] == "qobuz" && ids.id[1] != "redirect")
                            {
                                IsQobuz = true;
                            }
                            else if (ids.id[1] != "redirect")
                            {
                                IsQobuz = false;
                            }

                            switch (ids.id[1])
                            {
                                // When an error reply had saved a URL (exception_bool),
                                // send_url_bool is raised so that SetPassword retries that URL
                                // after the token is synced.
                                case "accesstoken":
                                    if (exception_bool == true)
                                    {
                                        send_url_bool = true;
                                        exception_bool = false;
                                    }

                                    SyncToken(json);

                                    break;

                                // The listing body comes from ids.content, not the raw JSON. This
                                // case and "redirect" return right after reporting pending logins,
                                // so neither raises tuninBrowserDataChanged or
                                // tuninBrowserLoadCompleted from this method.
                                case "listing":

                                    Content list = JsonConvert.DeserializeObject<Content>(ids.content.ToString());
                                    SyncAirable(list, ItemID);

                                    if (TidalLogInReq == true)
                                    {
                                        ShowAlert("Login " + tunein_tidal_username);
                                        SendMessageRasp("LogTidal", "SERVICE_LOGGED_IN: tidal " + tunein_tidal_username);
                                        TidalLogInReq = false;
                                    }

                                    if (DeezerLogInReq == true)
                                    {
                                        ShowAlert("Login " + tunein_deezer_username);
                                        SendMessageRasp("LogDeezer", "SERVICE_LOGGED_IN: deezer " + tunein_deezer_username);
                                        DeezerLogInReq = false;
                                    }

                                    if (QobuzLogInReq == true)
                                    {
                                        ShowAlert("Login " + tunein_qobuz_username);
                                        SendMessageRasp("LogQobuz", "SERVICE_LOGGED_IN: qobuz " + tunein_qobuz_username);
                                        QobuzLogInReq = false;
                                    }

                                    if (browseback == true)
                                    {
                                        browseback = false;
                                    }

                                    return;

                                // The remaining content cases pass the raw JSON to their Sync
                                // handler and continue to the common tail after the switch. Track
                                // also passes -1 and ItemID, and album passes the kind "album".
                                case "artist":

                                    SyncArtist(json);

                                    break;

                                case "track":

                                    SyncTrack(json, -1, ItemID);
                                    break;

                                case "radio":

                                    SyncRadio(json);

                                    break;

                                // A redirect reply is passed to SyncStream. Its login reports
                                // carry the "_1" tags, which tells them apart from the listing and
                                // tail reports.
                                case "redirect":

                                    SyncStream(json);

                                    if (TidalLogInReq == true)
                                    {
                                        ShowAlert("Login " + tunein_tidal_username);
                                        SendMessageRasp("LogTidal_1", "SERVICE_LOGGED_IN: tidal " + tunein_tidal_username);
                                        TidalLogInReq = false;
                                    }

                                    if (DeezerLogInReq == true)
                                    {
                                        ShowAlert("Login " + tunein_deezer_username);
                                        SendMessageRasp("LogDeezer_1", "SERVICE_LOGGED_IN: deezer " + tunein_deezer_username);
                                        DeezerLogInReq = false;
                                    }

                                    if (QobuzLogInReq == true)
                                    {
                                        ShowAlert("Login " + tunein_qobuz_username);
                                        SendMessageRasp("LogQobuz_1", "SERVICE_LOGGED_IN: qobuz " + tunein_qobuz_username);
                                        QobuzLogInReq = false;
                                    }

                                    if (browseback == true)
                                    {
                                        browseback = false;
                                    }

                                    return;

                                case "program":

                                    SyncProgram(json);

                                    break;

                                case "album":

                                    SyncAlbum(json, "album");

                                    break;

                                case "playlist":

                                    SyncPlayList(json);

                                    break;

                                case "genre":

                                    SyncGenre(json);

                                    break;

                                case "feed":

                                    SyncFeed(json);

                                    break;

                                case "form":

                                    SyncForm(json);

                                    break;

                                case "message":

                                    SyncMessage(json);

                                    break;

                                // An error reply sets LoginREQ, which SetPassword clears again.
                                // After this case the tail below still runs, so the events are
                                // raised for error replies too.
                                case "error":

                                    LoginREQ = true;


                                    WriteInLogFile("ucTuIn :\t\t\t", "AsConHand + " + json);


                                    // "Invalid signature", "Exception" and "Expired signature"
                                    // messages all take the same path: save the failing URL if
                                    // none is held, then call GetRaspAutUrl. Any other message is
                                    // only logged.
                                    if (ids.message != null)
                                    {
                                        if (ids.message.Contains("Invalid signature") == true)
                                        {
                                            // Only the first failing URL is kept until the
                                            // accesstoken reply clears exception_bool, so a burst
                                            // of errors retries one URL.
                                            if (exception_bool == false)
                                            {
                                                ExceptionURL = response.ResponseUri.ToString();
                                                exception_bool = true;
                                            }

                                            GetRaspAutUrl();
                                        }
                                        else
                                        {
                                            if (ids.message.Contains("Exception") == true)
                                            {
                                                if (exception_bool == false)
                                                {
                                                    ExceptionURL = response.ResponseUri.ToString();
                                                    exception_bool = true;
                                                }

                                                GetRaspAutUrl();
                                            }
                                            else
                                            {
                                                if (ids.message.Contains("Expired signature") == true)
                                                {
                                                    if (exception_bool == false)
                                                    {
                                                        ExceptionURL = response.ResponseUri.ToString();
                                                        exception_bool = true;
                                                    }

                                                    GetRaspAutUrl();
                                                }

                                            }
                                        }
                                    }

                                    break;

                                default:

                                    break;
                            }

                            // Each pending login flag produces exactly one alert and one message,
                            // here with the "_2" tag, and is then cleared. A login is therefore
                            // announced once, by whichever reply arrives first.
                            if (TidalLogInReq == true)
                            {
                                ShowAlert("Login " + tunein_tidal_username);
                                SendMessageRasp("LogTidal_2", "SERVICE_LOGGED_IN: tidal " + tunein_tidal_username);
                                TidalLogInReq = false;
                            }

                            if (DeezerLogInReq == true)
                            {
                                ShowAlert("Login " + tunein_deezer_username);
                                SendMessageRasp("LogDeezer_2", "SERVICE_LOGGED_IN: deezer " + tunein_deezer_username);
                                DeezerLogInReq = false;
                            }

                            if (QobuzLogInReq == true)
                            {
                                ShowAlert("Login " + tunein_qobuz_username);
                                SendMessageRasp("LogQobuz_2", "SERVICE_LOGGED_IN: qobuz " + tunein_qobuz_username);
                                QobuzLogInReq = false;
                            }

                            // The events are raised only when a handler is attached. The
                            // data-changed event always carries the fixed text "AsnyContent".
                            if (tuninBrowserDataChanged != null)
                                tuninBrowserDataChanged("AsnyContent");

                            if (tuninBrowserLoadCompleted != null)
                                tuninBrowserLoadCompleted();

                            if (browseback == true)
                            {
                                browseback = false;
                            }
                        }
                        catch (FormatException exc)
                        {
                            // A FormatException or JsonException from parsing or any handler ends
                            // processing here. No event is raised. browseback is reset and the
                            // exception is logged with its own tag.
                            if (browseback == true)
                            {
                                browseback = false;
                            }

                            WriteInLogFile("ucTuIn :\t\t\t", "AsyncCoHa_0 :\t\t" + exc.ToString());
                        }
                        catch (JsonException exc)
                        {
                            if (browseback == true)
                            {
                                browseback = false;
                            }

                            WriteInLogFile("ucTuIn :\t\t\t", "AsyncCoHa_1 :\t\t" + exc.ToString());
                        }

                        response.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                // If no page loads are queued and the current item is not a Stream or Station, the
                // current item is browsed again. Because it is CurItem itself, TunInBrowse sends
                // the request directly. Otherwise a password request after 500 ms lets SetPassword
                // resume the queued page loads or another pending request.
                WriteInLogFile("ucTuIn :\t\t\t", "AsyncCoHa_2 :\t\t" + exc.ToString());

                if (browseback == true)
                {
                    browseback = false;
                }

                if (LoadPages.Count == 0 && CurItem.ItemType != "Stream" && CurItem.ItemType != "Station")
                {
                    TunInBrowse(CurItem, true, 13);
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        Thread.Sleep(500);

                        GetCurrentPassword(7);
                    });
                }
            }
        }

        /// <summary>
        /// Raising LoadingInterrupt makes AsyncContentHandler drop replies from earlier requests
        /// until the reply for the URL that TunInBrowse records. Queued page loads are discarded so
        /// SetPassword will not resume them.
        /// </summary>
        public void TunInBrowseBack(VTunerItem item)
        {
            WriteInLogFile("ucTuIn :\t\t\t", "BrowBack");

            LoadingInterrupt = true;
            LoadPages.Clear();
            TunInBrowse(item, true, 14);
        }

        /// <summary>
        /// Works in two phases. With LogIn true, the item becomes CurrStreamItem and credentials
        /// are requested: service data for a service URL whose stored username and password are
        /// both empty, otherwise a password with StreamSync raised. SetPassword then calls back
        /// with LogIn false, which sends the request. A null item or a null URL is logged and
        /// ignored.
        /// </summary>
        public void TunInBrowseStream(VTunerItem item, bool LogIn)
        {
            if (item == null)
            {
                WriteInLogFile("ucTuIn :\t\t\t", "BrowSt return_1");

                return;
            }

            if (item.URL == null)
            {
                WriteInLogFile("ucTuIn :\t\t\t", "BrowSt return_0");
                return;
            }

            WriteInLogFile("ucTuIn :\t\t\t", "BrowStr :\t\t" + LogIn.ToString() + "  /  " + item.Name);

            if (LogIn)
            {
                CurrStreamItem = new VTunerItem();
                CurrStreamItem = item;

                // The checks run in the order tidal, deezer, qobuz. A URL whose service already
                // has credentials falls through to the next check and finally to the StreamSync
                // path.
                if (item.URL.Contains("tidal") && tunein_tidal_password == "" && tunein_tidal_username == "")
                {
                    tidal_data_request = true;
                    GetCurrentPassword(8);
                    Thread.Sleep(100);
                    GetTidalData();
                }
                else
                {
                    if (item.URL.Contains("deezer") && tunein_deezer_password == "" && tunein_deezer_username == "")
                    {
                        deezer_data_request = true;
                        GetCurrentPassword(9);
                        Thread.Sleep(100);
                        GetDeezerData();
                    }
                    else
                    {
                        if (item.URL.Contains("qobuz") && tunein_qobuz_password == "" && tunein_qobuz_username == "")
                        {
                            qobuz_data_request = true;
                            GetCurrentPassword(10);
                            Thread.Sleep(100);
                            GetQobuzData();
                        }
                        else
                        {
                            StreamSync = true;
                            GetCurrentPassword(11);
                        }
                    }
                }
            }
            else
            {
                // StreamSync is cleared so that a later SetPassword does not send this stream a
                // second time.
                StreamSync = false;
                try
                {
                    httpsStream = (HttpWebRequest)WebRequest.Create(item.URL);

                    httpsStream.Headers["Accept-Language"] = "Accept-Language: " + MainActivity.TuneInLanguage;
                    httpsStream.Headers["Authorization"] = "Basic " + airable_com_auth;

                    httpsStream.BeginGetResponse(new AsyncCallback(AsyncContentHandler), httpsStream);
                }
                catch
                {
                    // One retry after 1 s on the pool, using the https field. A failing retry is
                    // only logged.
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        Thread.Sleep(1000);

                        try
                        {
                            https = (HttpWebRequest)WebRequest.Create(item.URL);

                            https.Headers["Accept-Language"] = "Accept-Language: " + MainActivity.TuneInLanguage;
                            https.Headers["Authorization"] = "Basic " + airable_com_auth;

                            https.BeginGetResponse(new AsyncCallback(AsyncContentHandler), https);
                        }
                        catch (Exception asx)
                        {
                            WriteInLogFile("ucTuIn :\t\t\t", "BrowSt retry :\t\t" + asx.ToString());
                        }
                    });
                }

                // SetMediaListToItemList compares StreamURL with entry URLs to find PlayIndex.
                // StreamURL is taken from CurrStreamItem, not from the item argument.
                StreamURL = CurrStreamItem.URL;
            }

            // The two checks below only log which interface part is absent. Both outcomes end the
            // method.
            MainEngine me = MainEngine.Instance;

            if (me.ucInternetRadio == null)
            {
                WriteInLogFile("ucTuIn :\t\t\t", "BrowSt return_2");
                return;
            }

            if (me.ucInternetRadio.adapter == null)
            {
                WriteInLogFile("ucTuIn :\t\t\t", "BrowSt return_3");
                return;
            }
        }

        public void SetItemsID(string items_id)
        {
            ItemsID = items_id;
        }

        /// <summary>
        /// Runs only when SendIndex is 0. MediaList is copied on the calling thread, and Items is
        /// rebuilt from the copy on the pool. Only entries with a URL and one of the types
        /// ProgramTrack, Stream, Track or NoStream are kept. PlayIndex is the position in Items of
        /// the entry whose URL equals StreamURL. For example, [Folder, Track a, Track b] with b
        /// matching gives Items [a, b] and PlayIndex 1. With no match, PlayIndex keeps its old
        /// value.
        /// </summary>
        private void SetMediaListToItemList()
        {
            MainEngine me = MainEngine.Instance;

            int temp_playindex = 0;

            if (SendIndex == 0)
            {
                // The copy means later changes to MediaList, such as the Clear in TunInBrowse or
                // search, do not alter the list this loop walks.
                TempDeezerItems = new List<VTunerItem>(MediaList);

                ThreadPool.QueueUserWorkItem(o =>
                {
                    Items.Clear();

                    foreach (VTunerItem item in TempDeezerItems)
                    {
                        if (item != null)
                        {
                            if (item.URL != null)
                            {
                                if (item.ItemType != null)
                                {
                                    if (item.ItemType == "ProgramTrack" || item.ItemType == "Stream" || 
                                        item.ItemType == "Track" || item.ItemType == "NoStream")
                                    {
                                        // ItemsID ends as the ItemID of the last entry kept.
                                        ItemsID = item.ItemID;

                                        Items.Add(item);

                                        if (item.URL == StreamURL)
                                        {
                                            PlayIndex = temp_playindex;
                                        }

                                        temp_playindex++;
                                    }
                                }
                            }
                        }
                    }

                    WriteInLogFile("ucTuIn :\t\t\t", "BrowStIt :\t\t" + PlayIndex + "  /  " + Items.Count);

                });
            }
        }

        /// <summary>
        /// Works like SetMediaListToItemList, but reads the adapter's items and keeps only Stream,
        /// Track and NoStream. ProgramTrack entries are not kept. The parameter StreamURL hides the
        /// field of the same name, so the match uses the value passed in.
        /// </summary>
        public void SetItemList(string StreamURL)
        {
            MainEngine me = MainEngine.Instance;

            int temp_playindex = 0;

            if (SendIndex == 0)
            {
                List<VTunerItem> TempItems = new List<VTunerItem>(me.ucInternetRadio.adapter.Items);

                ThreadPool.QueueUserWorkItem(o =>
                {
                    Items.Clear();

                    foreach (VTunerItem item in TempItems)
                    {
                        if (item != null)
                        {
                            if (item.URL != null)
                            {
                                if (item.ItemType != null)
                                {
                                    if (item.ItemType == "Stream" || item.ItemType == "Track" || item.ItemType == "NoStream")
                                    {
                                        ItemsID = item.ItemID;

                                        Items.Add(item);

                                        if (item.URL == StreamURL)
                                        {
                                            PlayIndex = temp_playindex;
                                        }

                                        temp_playindex++;
                                    }
                                }
                            }
                        }
                    }

                    WriteInLogFile("ucTuIn :\t\t\t", "BrowStIt :\t\t" + PlayIndex + "  /  " + Items.Count);

                });
            }
        }

        /// <summary>
        /// Builds the search URL from tunein_search_url and makes a synthetic item of type
        /// "SeachString" the current item, so SetPassword re-browses the search. For example, "rock
        /// &amp; roll" becomes "?q=rock%20%26%20roll&amp;t=all". The request uses the current
        /// airable_com_auth without a password step.
        /// </summary>
        public void TuneInBrowseSearch(string search_string)
        {
            WriteInLogFile("ucTuIn :\t\t\t", "BrowSea :\t\t" + search_string);

            MainEngine me = MainEngine.Instance;

            me.ucInternetRadio.SetLabelTitle("Streaming");

            // The interrupt stays raised from here until the pool thread has started the search
            // request, so earlier replies arriving in between are dropped. No LoadingInterruptURL
            // is set for the search.
            LoadingInterrupt = true;

            VTunerItem searchItem = new VTunerItem();

            searchItem.BURL = tunein_search_url + "?q=" + Uri.EscapeDataString(search_string) + "&t=all";
            searchItem.ItemType = "SeachString";
            searchItem.Name = search_string;

            CurItem = searchItem;

            MediaList.Clear();

            ThreadPool.QueueUserWorkItem(o =>
            {
                httpsSearch = (HttpWebRequest)WebRequest.Create(searchItem.BURL);

                httpsSearch.Headers["Accept-Language"] =
                    "Accept-Language: " + MainActivity.TuneInLanguage;
                httpsSearch.Headers["Authorization"] = "Basic "
                    + airable_com_auth;

                httpsSearch.BeginGetResponse(new AsyncCallback(AsyncContentHandler), httpsSearch);

                LoadingInterrupt = false;
            });
        }

        /// <summary>
        /// Works in two phases. An item whose BURL or Name differs from CurItem only becomes
        /// CurItem and triggers a credential step: service data when that service's stored
        /// credentials are empty, otherwise a password request. SetPassword then calls back with
        /// CurItem, which matches, and the HTTP request is sent. A null item or a null BURL is
        /// logged and ignored.
        /// </summary>
        public void TunInBrowse(VTunerItem item, bool ClearList, int id)
        {
            MainEngine me = MainEngine.Instance;
            
            if (item == null)
            {
                WriteInLogFile("ucTuIn :\t\t\t", "BrowIt return_0");
                return;
            }

            if (item.BURL == null)
            {
                WriteInLogFile("ucTuIn :\t\t\t", "BrowIt return_1");
                return;
            }

            

            WriteInLogFile("ucTuIn :\t\t\t", "BrowSt :\t\t" + item.ItemType + "  /  " + item.Name);

            #region Loginterrupt

            // Track, Stream and root items leave LoadingInterrupt unchanged, so replies already on
            // their way are still processed.
            if (item.ItemType != "Track" && item.ItemType != "Stream" && item.Name != "root")
            {
                LoadingInterrupt = true;
            }

            #endregion
            #region IsSetLogout

            // When a Logout item is passed twice in a row, as happens when SetPassword re-browses
            // CurItem, the logout runs on the first call and the second call only resets
            // IsSetLogout.
            if (item.ItemType == "Logout" && IsSetLogout == false)
            {
                IsSetLogout = true;

                // In a paid-service play mode, the stop command goes to the selected device and the play
                // list is emptied before the credentials are dropped.
                if (TA_Net_API.PlayMode == "TIDAL" || TA_Net_API.PlayMode == "DEEZER" || TA_Net_API.PlayMode == "QOBUZ")
                {
                    TA_Net_API.net_api.SendCmdCheckMaster(TA_CMD.CMD_STOP, TA_Net_API.net_api.SelectedDevice);
                    Items.Clear();
                }

                // These comparisons use upper-case ItemIDType values, while SendItem compares
                // lower-case ones. All three branches send the tag "LogOutTidal" and differ in the
                // message text.
                if (item.ItemIDType == "TIDAL")
                {
                    SendMessageRasp("LogOutTidal", "SERVICE_LOGGED_OUT: tidal " + tunein_tidal_logout_url);

                    tunein_tidal_username = "";
                    tunein_tidal_password = "";

                    ShowAlert("Tidal logged out");
                }
                else if (item.ItemIDType == "DEEZER")
                {
                    SendMessageRasp("LogOutTidal", "SERVICE_LOGGED_OUT: deezer " + tunein_deezer_logout_url);

                    tunein_deezer_username = "";
                    tunein_deezer_password = "";

                    ShowAlert("Deezer logged out");
                }
                else if (item.ItemIDType == "QOBUZ")
                {
                    SendMessageRasp("LogOutTidal", "SERVICE_LOGGED_OUT: qobuz " + tunein_qobuz_logout_url);

                    tunein_qobuz_username = "";
                    tunein_qobuz_password = "";

                    ShowAlert("Qobuz logged out");
                }
            }
            else
            {
                if (item.ItemType == "Logout" && IsSetLogout == true)
                {
                    IsSetLogout = false;
                }
            }

            #endregion
            #region if root clear search bar

            // Returning to the root clears the search URL and disables the search button.
            if (item.BURL == airable_root_url)
            {
                tunein_search_url = "";

                me.ucInternetRadio.DisableSearchButton();
            }

            #endregion

            ThreadPool.QueueUserWorkItem(o =>
            {
                if (CurItem.BURL != item.BURL || CurItem.Name != item.Name)
                {
                    CurItem = item;

                    if (CurItem.BURL.Contains("tidal") && tunein_tidal_password == "" && tunein_tidal_username == "")
                    {
                        tidal_data_request = true;

                        GetTidalData();
                    }
                    else
                    {
                        if (CurItem.BURL.Contains("deezer") && tunein_deezer_password == "" && tunein_deezer_username == "")
                        {
                            deezer_data_request = true;
                            GetDeezerData();
                        }
                        else
                        {
                            if (CurItem.BURL.Contains("qobuz") && tunein_qobuz_password == "" && tunein_qobuz_username == "")
                            {
                                qobuz_data_request = true;
                                GetQobuzData();
                            }
                            else
                            {
                                GetCurrentPassword(12);
                            }
                        }
                    }
                }
                else
                {
                    // Recording the URL lets AsyncContentHandler accept this reply even though the
                    // interrupt raised above is still set.
                    if (LoadingInterrupt == true)
                    {
                        LoadingInterruptURL = item.BURL;
                    }

                    try
                    {
                        https = (HttpWebRequest)WebRequest.Create(item.BURL);

                        https.Headers["Accept-Language"] = "Accept-Language: " + MainActivity.TuneInLanguage;
                        https.Headers["Authorization"] = "Basic " + airable_com_auth;

                        https.BeginGetResponse(new AsyncCallback(AsyncContentHandler), https);
                    }
                    catch (Exception exc)
                    {
                        WriteInLogFile("ucTuIn :\t\t\t", "BrowItexc : " + exc.ToString());

                        if (browseback == true)
                        {
                            browseback = false;
                        }

                        // When the request for a root item fails to start, the root URL and the
                        // auth URL are requested again.
                        if (item.Name.Contains("root"))
                        {
                            SendMessageRasp("TunInBrowse", "GET AIRABLE_ROOT_URL");
                            GetRaspAutUrl();
                        }
                    }
                }

                // MediaList is cleared on the pool thread after the request or credential step has
                // been started.
                if (ClearList == true)
                    MediaList.Clear();

                // tuninitemclick is raised only for browsable kinds. Stream, Track, Action and
                // ChoosePlaylist items do not raise it.
                if (item.ItemType != "Stream" && item.ItemType != "Track" && item.ItemType != "Action" && item.ItemType != "ChoosePlaylist")
                {
                    if (tuninitemclick != null)
                        tuninitemclick();
                }
            });
        }

        /// <summary>
        /// Sends SendCurItem to the player only when SURL, Name and MIME are all set. The service
        /// is chosen by SURL text or ItemIDType, checked as tidal, then deezer, then qobuz. Service
        /// streams go through SendCryptURL with metadata "Name\x1DInterpret\x1DAlbum", e.g.
        /// "Song\x1DBand\x1DLP". Everything else is sent as IRADIO with the name only.
        /// </summary>
        private void SendItem()
        {
            MainEngine me = MainEngine.Instance;

            if (SendCurItem != null)
            {
                if (SendCurItem.SURL != null)
                {
                    if (SendCurItem.Name != null)
                    {
                        if (SendCurItem.MIME != null)
                        {
                            // A send with SendIndex 0 marks a track as selected, unless
                            // SendNetTrackDirekt was set. That flag is consumed by this send.
                            if (SendIndex == 0 && SendNetTrackDirekt == false)
                            {
                                TA_Net_API.net_api.TrackIsSelected = true;

                                me.SetTrackIsSelected();
                            }
                            else
                            {
                                SendNetTrackDirekt = false;
                            }

                            WriteInLogFile("ucTuIn :\t\t\t", "SendItem :\t\t" + SendIndex + "  /  " + SendCurItem.Name);

                            #region TidalStream

                            string streamUrl = SendCurItem.SURL;

                            if (streamUrl.Contains("tidal") || (SendCurItem.ItemIDType != null && SendCurItem.ItemIDType == "tidal"))
                            {
                                string MetaData = SendCurItem.Name + "\x1D" + SendCurItem.Interpret + "\x1D" + SendCurItem.Album;

                                TA_Net_API.net_api.SendCryptURL(SendCurItem.SURL, SendIndex, MetaData,
                                    SendCurItem.MimeType(), "TIDAL");

                                me.SetTrackIsSelected();
                                me.mainActivity.SetSidebarPlayerPlayButton(false);
                                me.currentFocus = MainEngine.FOCUS_IR;
                            }
                            else
                            {
                                if (streamUrl.Contains("deezer") || (SendCurItem.ItemIDType != null && SendCurItem.ItemIDType == "deezer"))
                                {
                                    uint str_hash = 0;
                                    // The decimal text of this hash is stored on the matching
                                    // entry by SetHashOfSong, and SetPlayingSongOfHash later finds
                                    // the entry by it.
                                    str_hash = hash.hashlittle(SendCurItem.SURL, 1192298517);

                                    SetHashOfSong(str_hash.ToString(), SendCurItem.ItemID, SendCurItem.BURL);


                                    string MetaData = SendCurItem.Name + "\x1D" + SendCurItem.Interpret + "\x1D" + SendCurItem.Album;

                                    TA_Net_API.net_api.SendCryptURL(SendCurItem.SURL, SendIndex, MetaData,
                                        SendCurItem.MimeType(), "DEEZER");

                                    me.mainActivity.SetSidebarPlayerPlayButton(false);
                                    me.SetTrackIsSelected();
                                    me.currentFocus = MainEngine.FOCUS_IR;
                                    
                                    if (ucIntertRadioItem.DeezerFlowIsActive)
                                        me.ucInternetRadio.RefreshPlaylistDisplay();

                                    // After a send with SendIndex 1, a skip status fetch is queued
                                    // behind a password request, and SetPassword resumes it
                                    // through DeezerGetSkipstatusRequest.
                                    if (SendIndex == 1)
                                    {
                                        if (DeezerSkipStatusURL != "")
                                        {
                                            DeezerGetSkipstatusRequest = true;
                                            GetCurrentPassword(23);
                                        }
                                    }

                                }
                                else
                                {
                                    if (streamUrl.Contains("qobuz") || (SendCurItem.ItemIDType != null && SendCurItem.ItemIDType == "qobuz"))
                                    {
                                        string MetaData = SendCurItem.Name + "\x1D" + SendCurItem.Interpret + "\x1D" + SendCurItem.Album;

                                        TA_Net_API.net_api.SendCryptURL(SendCurItem.SURL, SendIndex, MetaData,
                                            SendCurItem.MimeType(), "QOBUZ");

                                        me.mainActivity.SetSidebarPlayerPlayButton(false);
                                        me.SetTrackIsSelected();
                                        me.currentFocus = MainEngine.FOCUS_IR;
                                    }
                                    else
                                    {
                                        // Any stream not tied to a service goes out as IRADIO with
                                        // its name only, and the sidebar play button is set to
                                        // true instead of false.
                                        TA_Net_API.net_api.SendURL(SendCurItem.SURL, SendIndex, SendCurItem.Name, SendCurItem.MimeType(), "IRADIO");

                                        me.mainActivity.SetSidebarPlayerPlayButton(true);
                                        me.currentFocus = MainEngine.FOCUS_IR;
                                    }
                                }
                            }

                            #endregion
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears IsPlaying on every non-null entry. SetPlayingSong calls this before SelectItem,
        /// so at most the one selected entry stays marked.
        /// </summary>
        public void DeselectItems()
        {
            WriteInLogFile("ucTuIn :\t\t\t", "DeselctItems");

            foreach (VTunerItem ai in Items)
            {
                if (ai != null)
                {
                    ai.IsPlaying = false;
                }
            }
        }

        /// <summary>
        /// Marks one entry as playing. An index that is negative or past the end ends in the catch,
        /// which logs the index, the count and the exception.
        /// </summary>
        public void SelectItem(int play_index)
        {
            WriteInLogFile("ucTuIn :\t\t\t", "SelectItem : " + play_index);

            if (Items != null && Items.Count != 0 && Items.Count >= play_index)
            {
                try
                {
                    if (Items[play_index] != null)
                        Items[play_index].IsPlaying = true;
                }
                catch (Exception exc)
                {
                    WriteInLogFile("ucTuIn :\t\t\t", "SelectItem_e : " + play_index + "  /  " + Items.Count + "  /  " + exc.ToString());
                }
            }
        }

        /// <summary>
        /// With send false, the URL is stored and a password is requested, and SetPassword later
        /// calls back with send true. With send true, the request goes out at once and the stored
        /// event is cleared.
        /// </summary>
        public void BrowseEventURL(String url, Boolean send)
        {
            if (send)
            {
                httpsEvent = (HttpWebRequest)WebRequest.Create(url);

                httpsEvent.Headers["Accept-Language"] = "Accept-Language: " + MainActivity.TuneInLanguage;
                httpsEvent.Headers["Authorization"] = "Basic " + airable_com_auth;

                httpsEvent.BeginGetResponse(new AsyncCallback(AsyncContentHandler), httpsEvent);

                BrowseEventUrl = "";
                BrowseEventReq = false;
            }
            else
            {
                BrowseEventUrl = url;
                BrowseEventReq = true;

                GetCurrentPassword(13);
            }
        }

        #endregion
        #region Set Play

        /// <summary>
        /// Finds the first Items entry whose hash matches and that MediaList also contains, and
        /// marks it as "ProgramTrackPlayed" both there and in MediaList. A matching entry that
        /// MediaList does not contain is skipped and the search goes on.
        /// </summary>
        public void SetPlayingSongOfHash(string hash)
        {
            foreach (VTunerItem ai in Items)
            {
                if (hash == ai.ItemHash)
                {
                    int index = MediaList.IndexOf(ai);
                    if (index >= 0 && index < MediaList.Count)
                    {
                        MediaList[index].ItemType = "ProgramTrackPlayed";
                        ai.ItemType = "ProgramTrackPlayed";
                        return;
                    }
                }
            }

        }

        /// <summary>
        /// Stores the hash on the first Items entry whose ItemTrackID equals id and that MediaList
        /// also contains. The burl argument is not read.
        /// </summary>
        public void SetHashOfSong(string hash, string id, string burl)
        {
            foreach (VTunerItem ai in Items)
            {
                if (id == ai.ItemTrackID)
                {
                    int index = MediaList.IndexOf(ai);
                    if (index >= 0 && index < MediaList.Count)
                    {
                        MediaList[index].ItemHash = hash;

                        ai.ItemHash = hash;
                        return;
                    }
                }
            }
        }

        public void SetPlayingSong()
        {
            DeselectItems();
            SelectItem(PlayIndex);
        }

        /// <summary>
        /// Copies the entry at PlayIndex into a new mediaItem, mapping BigLogo to AlbumBigArtURL,
        /// Logo to AlbumArtURL and URL to ContentURI. The result is null when Items is null, when
        /// PlayIndex is not below the count, or when the entry is null.
        /// </summary>
        public mediaItem GetSongAsMediaItem()
        {
            WriteInLogFile("ucTuIn :\t\t\t", "GetSongAsMediaItem");

            if (Items != null)
            {
                if (Items.Count > PlayIndex)
                {
                    if (Items[PlayIndex] != null)
                    {
                        VTunerItem item = Items[PlayIndex];


                        mediaItem mediaitem = new mediaItem();

                        mediaitem.Name = item.Name;
                        mediaitem.AlbumBigArtURL = item.BigLogo;
                        mediaitem.Album = item.Album;
                        mediaitem.Interpret = item.Interpret;
                        mediaitem.AlbumArtURL = item.Logo;
                        mediaitem.ContentURI = item.URL;


                        return mediaitem;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        #endregion
    }
}
