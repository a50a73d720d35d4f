/*
 * Picks at most one promotional event to show per run, and keeps a JSON history file next to the
 * patch data that records when each event may appear again. ShowEventPopup first calls
 * LoadEventList. That method filters the patch data's event list by date window, language,
 * country, purchase state and installed apps, then pairs each remaining event with its saved
 * history record in two collections that share the same index. The coroutine walks those
 * collections and shows the first due event as a native alert or a downloaded image popup. It then
 * moves that event's next time forward according to its expose type and calls SaveEventHistory.
 * Button callbacks reach back into the same static collections by index through
 * OnClickPopupButton, and a static flag limits the whole sequence to one pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Firebase;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Globalization;

namespace ZaldeVik.Util.Patcher
{
    public class EventPopupManager : MonoBehaviour
    {
        /// <summary>
        /// Name of the history file, joined with PatchManager.localFolderPath both when reading and
        /// when writing.
        /// </summary>
        const string eventHistoryFile = "event_history.json";
        /// <summary>
        /// Hours between showings of a "period" event; ShowEventPopup writes it into exposeValue
        /// and then adds that many hours to nextTime.
        /// </summary>
        const int periodExposeTime = 3;

        /// <summary>
        /// Events that passed LoadEventList's filters, in patch data order; index i here always
        /// matches index i in m_eventHistroyList.
        /// </summary>
        static List<JObject> m_eventJObjectList = null;
        /// <summary>
        /// History record for each filtered event, with the same length and order as
        /// m_eventJObjectList; entries are shared objects, so edits made through a local variable
        /// change the array too.
        /// </summary>
        static EventHistoryData[] m_eventHistroyList;

        /// <summary>
        /// Serialization shape of one history record; Newtonsoft writes the private fields because
        /// of their JsonProperty attributes, and the key names match what GetData reads back.
        /// </summary>
        class EventHistoryJson
        {
            [JsonProperty("event_id")] private string eventId;
            [JsonProperty("next_time")] private string nextTime;
            [JsonProperty("expose_value")] private int exposeValue;

            public EventHistoryJson(string eventId, string nextTime, int exposeValue)
            {
                this.eventId = eventId;
                this.nextTime = nextTime;
                this.exposeValue = exposeValue;
            }
        }

        /// <summary>
        /// In-memory history record: nextTime is the earliest moment the event may show again, and
        /// exposeValue is a remaining count for "times" and "until_ok" or an hour interval for
        /// "period".
        /// </summary>
        class EventHistoryData
        {
            public string eventId;
            public DateTime nextTime;
            public int exposeValue;

            public EventHistoryData(string eventId, DateTime nextTime, int exposeValue)
            {
                this.eventId = eventId;
                this.nextTime = nextTime;
                this.exposeValue = exposeValue;
            }

            /// <summary>
            /// Uses the same fourteen-digit year-to-second layout as the patch data dates, with
            /// invariant culture so the stored text does not depend on the device locale.
            /// </summary>
            public static string DateToString(DateTime date)
            {
                return date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// When the string does not match the layout, this logs and returns default(DateTime),
            /// the earliest possible DateTime; that value is always before now, so the event counts
            /// as due right away.
            /// </summary>
            public static DateTime StringToDate(string str)
            {
                DateTime time;
                if (DateTime.TryParseExact(str, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                {
                    return time;
                }
                else
                {
                    Debug.LogError($"{str}(를)을 DateTime으로 변환하는데 실패하였습니다.");
                    return new DateTime();
                }
            }

            public EventHistoryJson ToJson()
            {
                return new EventHistoryJson(eventId, DateToString(nextTime), exposeValue);
            }

            /// <summary>
            /// Reads one saved history object; a record missing any of the three keys throws here.
            /// </summary>
            public static EventHistoryData GetData(JObject jObject)
            {
                var data = new EventHistoryData(jObject["event_id"].ToString(), StringToDate(jObject["next_time"].ToString()), jObject["expose_value"].Value<int>());
                
                return data;
            }
        }

        //구매팝업창을 열어주는 델리게이트
        public delegate void OpenPurchasePageDel();
        /// <summary>
        /// Invoked by the OK action of an event whose url contains the purchase-open marker, so it
        /// has to be assigned before such a popup's OK is pressed.
        /// </summary>
        public static OpenPurchasePageDel OpenPuchasePageDelegate;
        

        /// <summary>
        /// Rebuilds both static collections from scratch on every call; history records of events
        /// that no longer pass the filters are left out, so the next SaveEventHistory drops them
        /// from the file.
        /// </summary>
        static void LoadEventList()
        {
            // The local version data is read as a JSON object holding an "event" array, with one
            // event definition per element.
            string eventJson = PatchDataManager.GetLocalVersionData(PatchManager.localFolderPath);
            JObject[] eventArray = JObject.Parse(eventJson)["event"].ToObject<JObject[]>();
            List<JObject> eventFilterList = new List<JObject>();
            // One timestamp is used for every date check below and as the nextTime of newly seen
            // events.
            DateTime currentTime = DateTime.Now;
            string countryCode = NativeManager.GetCountryCodeFromNative();
            string languageCode = LanguageManager.GetLanguageCode(SystemLanguage.Unknown);           
            bool isPaid = PlayerPrefs.GetInt("isPurchased", 0) == 1;

            //현재 이벤트인 것, 언어가 알맞는 것, 조건에 맞는 것(국가, 앱설치, 유료/무료)만 필터링
            foreach (var eventData in eventArray)
            {
                //이벤트 기간인지 확인
                if (!eventData.TryGetValue("end_date", out JToken endDate)) continue;
                // Events without both dates are skipped.
                if (!eventData.TryGetValue("start_date", out JToken startDate)) continue;

                if (!DateTime.TryParseExact(endDate.ToString(), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime endDateTime)) continue;
                if (!DateTime.TryParseExact(startDate.ToString(), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime startDateTime)) continue;
                // Keeps events where start <= now < end: an event whose start equals now passes,
                // while one whose end equals now is already out.
                if (DateTime.Compare(currentTime, endDateTime) >= 0 || DateTime.Compare(currentTime, startDateTime) < 0) continue;

                //유저 언어가 맞는지 확인
                if(eventData.TryGetValue("language", out JToken language))
                {
                    var languageArray = language.ToObject<JToken[]>();
                    bool isValidLanguage = false;
                    foreach(var item in languageArray)
                    {
                        // Only the first two characters of each listed entry are compared, so an
                        // entry such as "ko_KR" matches the language code "ko"; an event without a
                        // "language" key passes for any language.
                        var v = item.ToString().Substring(0, 2);
                        if (string.Equals(v, languageCode))
                        {
                            isValidLanguage = true;
                            break;
                        }
                    }

                    if (!isValidLanguage) continue;
                }

                //조건이 알맞는지 확인
                if(eventData.TryGetValue("condition", out JToken condition))
                {
                    JObject conditionObject = condition.ToObject<JObject>();
                    // Country entries must equal the native country code exactly, including case;
                    // without "allowed_country", every country passes.
                    if (conditionObject.TryGetValue("allowed_country", out JToken countries))
                    {
                        var countryArray = countries.ToObject<JToken[]>();
                        bool isValidCountry = false;
                        foreach (var item in countryArray)
                        {
                            if (string.Equals(item.ToString(), countryCode))
                            {
                                isValidCountry = true;
                                break;
                            }
                        }
                        if (!isValidCountry) continue;
                    }

                    if(conditionObject.TryGetValue("paid", out JToken paid))
                    {
                        // "free" events are hidden from purchasers and "paid" events from everyone
                        // else; any other value hides nothing.
                        if (isPaid && paid.ToString() == "free") continue;
                        if (!isPaid && paid.ToString() == "paid") continue;
                    }

                    if (conditionObject.TryGetValue("installed", out JToken installed))
                    {
                        // An install condition without a "check_scheme" in the same condition
                        // object excludes the event.
                        if (!conditionObject.TryGetValue("check_scheme", out JToken checkScheme)) continue;

                        // "installed" requires the app found by that scheme and "not" requires it
                        // absent; any other value skips both checks.
                        if (installed.ToString() == "installed" && !NativeManager.DetectAppInstalled(checkScheme.ToString())) continue;
                        if (installed.ToString() == "not" && NativeManager.DetectAppInstalled(checkScheme.ToString())) continue;
                    }
                }

                // Required because the history pairing below looks events up by this id.
                if (!eventData.TryGetValue("event_id", out JToken id)) continue;

                eventFilterList.Add(eventData);
            }

            //마지막 ExposeDate 가져옴
            Dictionary<string, EventHistoryData> historyDictionary = new Dictionary<string, EventHistoryData>();
            FileInfo eventHistoryFileData = new FileInfo(Path.Combine(PatchManager.localFolderPath, eventHistoryFile));
            if (eventHistoryFileData.Exists)
            {
                var eventHistoryJson = File.ReadAllText(Path.Combine(PatchManager.localFolderPath, eventHistoryFile));
                var eventHistoryJArray = JObject.Parse(eventHistoryJson)["event_history"].ToObject<List<JObject>>();

                foreach (var historyData in eventHistoryJArray)
                {
                    var data = EventHistoryData.GetData(historyData);
                    // Dictionary.Add throws if the file holds two records with the same event_id.
                    historyDictionary.Add(data.eventId, data);
                }
            }            

            //이벤트 리스트에 넣음(기존에 있던것도 있으면 갱신해줌)
            EventHistoryData[] newEventHistoryList = new EventHistoryData[eventFilterList.Count];
            // Builds the history array in the same order as eventFilterList, reusing a saved
            // record when one exists so its nextTime and exposeValue carry over.
            for (int i = 0; i < eventFilterList.Count; i++)
            {
                Debug.Log("setting data..." + i);
                string eventId = eventFilterList[i]["event_id"].ToString();
                if (historyDictionary.ContainsKey(eventId))
                {
                    newEventHistoryList[i] = historyDictionary[eventId];
                }
                else
                {
                    // A first sighting is due immediately, with its starting count or interval
                    // taken from expose.value; for example, a "times" event with value 2 gets two
                    // showings. An event without that key throws here.
                    newEventHistoryList[i] = new EventHistoryData(eventId, currentTime, eventFilterList[i]["expose"]["value"].Value<int>());
                }
            }

            // Both fields are assigned together so the index pairing stays intact.
            m_eventJObjectList = eventFilterList;
            m_eventHistroyList = newEventHistoryList;

            foreach(var history in m_eventHistroyList)
            {
                Debug.Log(history.eventId + " : " + history.exposeValue + " : " + history.nextTime);
            }
        }

        /// <summary>
        /// Rewrites the whole file from m_eventHistroyList, replacing any earlier content, so
        /// LoadEventList has to have run first.
        /// </summary>
        static void SaveEventHistory()
        {
            EventHistoryJson[] eventHistroyJsonList = new EventHistoryJson[m_eventHistroyList.Length];
            for (int i = 0; i < m_eventHistroyList.Length; i++)
            {
                eventHistroyJsonList[i] = m_eventHistroyList[i].ToJson();
            }

            JObject eventHistoryJObject = new JObject();
            eventHistoryJObject.Add("event_history", JToken.FromObject(eventHistroyJsonList));
            var eventHistoryJson = eventHistoryJObject.ToString();

            File.WriteAllText(Path.Combine(PatchManager.localFolderPath, eventHistoryFile), eventHistoryJson);
            Debug.Log("save!");
        }

        /// <summary>
        /// Set only after a full pass of ShowEventPopup, so later calls in the same run return at
        /// once; the flag is not persisted.
        /// </summary>
        static bool isPopupShown = false;

        /// <summary>
        /// The loop breaks after the first event that reaches the history update, and the history
        /// is saved after the loop. The coroutine does not wait for the user to press a button.
        /// </summary>
        public static IEnumerator ShowEventPopup()
        {
            if (isPopupShown) yield break;
            Debug.Log("Show Popup!");

            LoadEventList();
            for (int i = 0; i < m_eventJObjectList.Count; i++)
            {
                //값 셋팅
                EventHistoryData eventHistory = m_eventHistroyList[i];
                // eventHistory and eventData belong to the same event through the shared index;
                // the check below passes over events whose nextTime is still in the future,
                // without touching their history.
                JObject eventData = m_eventJObjectList[i];

                //이벤트 출력 시기인지 확인
                if (DateTime.Compare(eventHistory.nextTime, DateTime.Now) > 0) continue;

                //Expose Type에 따라 값 셋팅
                string exposeType = eventData["expose"]["type"].ToString();
                switch (exposeType)
                {
                    case "times":
                    // A remaining count below 1 means the event is used up: for "times" after its
                    // last showing, and for "until_ok" after OnClickPopupButton zeroed it on OK.
                    case "until_ok": if (eventHistory.exposeValue < 1) continue; break;

                    // Writing the interval here also updates the array entry, since eventHistory
                    // is the same object; the update below reads it back as the hour count.
                    case "period": eventHistory.exposeValue = periodExposeTime; break;

                    default:
                        // Unknown expose types are logged and skipped, and their history is left
                        // as it is.
                        Debug.LogError($"Expose Type Error : {exposeType}(은)는 지원하지 않는 키값입니다."); continue;
                }

                Debug.Log(eventHistory.eventId + "가 뜨는 중 ...");


                // By default OK does nothing; the steps below replace this depending on the
                // event's url and condition.
                Action okAction = delegate { return; };
                if (eventData.TryGetValue("url", out JToken urlJt))
                {
                    // The url is read when the button is pressed, not now; a url containing the
                    // purchase-open marker goes to OpenPuchasePageDelegate instead of the browser.
                    okAction = delegate
                    {
                        var url = urlJt.ToString();
                        if (url.Contains("api?action=purchaseopen"))
                        {
                            Debug.Log("구매팝업 열기 : " + url);
                            OpenPuchasePageDelegate();
                        }
                        else
                        {
                            Debug.Log("Open URL : " + url);
                            Application.OpenURL(url);
                        }
                       

                    };

                }

                if(eventData.TryGetValue("condition", out JToken conditionJt))
                {
                    if(conditionJt.ToObject<JObject>().TryGetValue("run_installed_app", out JToken runInstalledAppJt))
                    {
                        // This check_scheme is read from the event's top level, not from the
                        // condition object used in LoadEventList; without it, run_installed_app
                        // has no effect.
                        if (eventData.TryGetValue("check_scheme", out JToken urlschemeJt))
                        {

                            Debug.Log(urlschemeJt.ToString());
                            if (runInstalledAppJt.Value<bool>())
                            {
                                // Replaces the url action: tries to open the installed app by its
                                // scheme and falls back to opening the url when that returns
                                // false.
                                okAction = delegate
                                {
                                    if (!NativeManager.DetectAppInstalledAndOpen(urlschemeJt.ToString()))
                                    {
                                        Application.OpenURL(urlJt.ToString());
                                    }
                                    Debug.Log(urlJt.ToString());

                                };
                            }
                        }
                    }

                    
                }

                // Events without a dialog are skipped before the history update, so they stay due.
                if (!eventData.TryGetValue("dialog", out JToken dialogJt)) continue;

                var dialogJo = dialogJt.ToObject<JObject>();
                var dialogType = dialogJo["type"].ToString();
                // A dialog type other than "alert" or "image" shows nothing, but it still falls
                // through to the history update and ends the loop.
                switch (dialogType)
                {
                    case "alert":
                        // A missing text is passed as null, and an empty close_btn is also turned
                        // into null. The close callback does nothing, so closing keeps the history
                        // as saved after the loop.
                        NativePopupController.ShowPopupCustom
                            (
                                dialogJo.TryGetValue("title", out JToken titleJt) ? titleJt.ToString() : null,
                                dialogJo.TryGetValue("message", out JToken messageJt) ? messageJt.ToString() : null,
                                dialogJo.TryGetValue("ok_btn", out JToken okBtnJt) ? okBtnJt.ToString() : null,
                                dialogJo.TryGetValue("close_btn", out JToken closeBtnJt) ? closeBtnJt.ToString().Length > 0 ? closeBtnJt.ToString() : null : null,
                                delegate
                                {
                                    // The lambdas here and on the image buttons capture the loop
                                    // variable i; it still holds the shown event's index because
                                    // the loop breaks right after this iteration without
                                    // incrementing i.
                                    OnClickPopupButton(i, true);
                                    okAction();
                                },
                                delegate { return; }
                            );
                        Debug.Log(closeBtnJt?.ToString().Length);
                        Debug.Log(closeBtnJt?.ToString());
                        break;
                    case "image":
                        // Marks the popup controller active while the image popup is being built;
                        // both failure branches and both buttons turn it off again.
                        Sc_PopupController.Instance.SetActiveState(true);
                        //팝업 띄우기
                        string imageUrl;
                        // All three keys are required; otherwise the popup is abandoned and the
                        // loop tries the next event, leaving this one's history untouched.
                        if (dialogJo.TryGetValue("image", out JToken imageJt) && dialogJo.TryGetValue("ok_rect", out JToken okRectJt) && dialogJo.TryGetValue("close_rect", out JToken closeRectJt))
                        {
                            imageUrl = imageJt["url"].ToString();
                            Rect okRectData = new Rect(okRectJt[0].Value<int>(), okRectJt[1].Value<int>(), okRectJt[2].Value<int>(), okRectJt[3].Value<int>());
                            Rect closeRectData = new Rect(closeRectJt[0].Value<int>(), closeRectJt[1].Value<int>(), closeRectJt[2].Value<int>(), closeRectJt[3].Value<int>());
                        }
                        else
                        {
                            Sc_PopupController.Instance.SetActiveState(false);
                            continue;
                        }
                        Debug.Log(imageUrl);
                        WWW imageWww = new WWW(imageUrl);
                        // Suspends the coroutine until the download finishes.
                        yield return imageWww;
                        // A failed download also abandons this event and moves on without changing
                        // its history.
                        if (imageWww.error != null)
                        {
                            Debug.LogError(imageWww.error);
                            Sc_PopupController.Instance.SetActiveState(false);
                            continue;
                        }
                        // LoadImageIntoTexture resizes the 0x0 texture to the downloaded image's
                        // size, and that size then sets the popup's size.
                        Texture2D texture = new Texture2D(0, 0);
                        imageWww.LoadImageIntoTexture(texture);
                        Sprite popupSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                        imageWww.Dispose();

                        // A new overlay canvas is built for each image popup and destroyed by
                        // either button; destroying it also removes the EventSystem parented under
                        // it.
                        GameObject canvasObject = new GameObject("PopupCanvas");
                        Canvas canvas = canvasObject.AddComponent<Canvas>();
                        var scaler = canvasObject.AddComponent<CanvasScaler>();
                        canvasObject.AddComponent<GraphicRaycaster>();

                        GameObject eventSystem = new GameObject("EventSystem");
                        eventSystem.AddComponent<EventSystem>();
                        eventSystem.AddComponent<StandaloneInputModule>();
                        eventSystem.transform.parent = canvas.transform;

                        // The high sorting order draws the popup above overlay canvases with a
                        // lower order.
                        canvas.sortingOrder = 999;
                        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                        scaler.referenceResolution = new Vector2(1663, 768);
                        scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                        // Landscape screens match height (1) and portrait screens match width (0)
                        // against the 1663x768 reference resolution.
                        scaler.matchWidthOrHeight = Screen.width > Screen.height ? 1 : 0;

                        // A 40% black layer stretched over the whole canvas, behind the image.
                        Image fadeImage = new GameObject("fade").AddComponent<Image>();
                        fadeImage.transform.SetParent(canvasObject.transform);
                        var fadeImageRect = fadeImage.GetComponent<RectTransform>();
                        fadeImageRect.anchoredPosition = Vector2.zero;
                        fadeImageRect.anchorMin = Vector2.zero;
                        fadeImageRect.anchorMax = Vector2.one;
                        fadeImageRect.sizeDelta = Vector2.zero;
                        fadeImage.color = new Color(0, 0, 0, 0.4f);

                        Image popupImage = new GameObject("popup").AddComponent<Image>();
                        popupImage.transform.SetParent(canvasObject.transform);
                        var imageRect = popupImage.GetComponent<RectTransform>();
                        // The image keeps its pixel size in reference units and is centered on
                        // screen.
                        imageRect.sizeDelta = new Vector2(texture.width, texture.height);
                        imageRect.anchorMax = new Vector2(0.5f, 0.5f);
                        imageRect.anchorMin = new Vector2(0.5f, 0.5f);
                        imageRect.pivot = new Vector2(0.5f, 0.5f);
                        imageRect.anchoredPosition = Vector2.zero;
                        popupImage.sprite = popupSprite;

                        Image okImage = new GameObject("ok").AddComponent<Image>();
                        okImage.transform.SetParent(popupImage.transform);
                        var okRect = okImage.GetComponent<RectTransform>();
                        // ok_rect is [x, y, width, height] in image pixels, measured from the
                        // image's top-left corner with y growing downward, hence the top-left
                        // anchor and pivot and the negated y. For example, [10, 20, 100, 40] puts
                        // a 100x40 area 10 right of and 20 below that corner.
                        okRect.sizeDelta = new Vector2(okRectJt[2].Value<int>(), okRectJt[3].Value<int>());
                        okRect.anchorMax = new Vector2(0f, 1f);
                        okRect.anchorMin = new Vector2(0f, 1f);
                        okRect.pivot = new Vector2(0f, 1f);
                        okRect.anchoredPosition = new Vector2(okRectJt[0].Value<int>(), -okRectJt[1].Value<int>());
                        // Fully transparent, so the button is an invisible hit area over the
                        // artwork.
                        okImage.color = new Color(0, 0, 0, 0);
                        var okButton = okImage.gameObject.AddComponent<Button>();
                        // okAction runs before OnClickPopupButton here, the reverse of the alert's
                        // order.
                        okButton.onClick.AddListener(delegate
                        {
                            okAction();
                            
                            OnClickPopupButton(i, true);
                            Destroy(canvasObject);
                            Sc_PopupController.Instance.SetActiveState(false);
                            Debug.Log("OK!");

                        });

                        Image closeImage = new GameObject("close").AddComponent<Image>();
                        closeImage.transform.SetParent(popupImage.transform);
                        var closeRect = closeImage.GetComponent<RectTransform>();
                        closeRect.sizeDelta = new Vector2(closeRectJt[2].Value<int>(), closeRectJt[3].Value<int>());
                        closeRect.anchorMax = new Vector2(0f, 1f);
                        closeRect.anchorMin = new Vector2(0f, 1f);
                        closeRect.pivot = new Vector2(0f, 1f);
                        closeRect.anchoredPosition = new Vector2(closeRectJt[0].Value<int>(), -closeRectJt[1].Value<int>());
                        closeImage.color = new Color(0, 0, 0, 0);
                        var closeButton = closeImage.gameObject.AddComponent<Button>();
                        // Close only tears down the popup; OnClickPopupButton ignores a false
                        // flag, so the history keeps the values saved after showing.
                        closeButton.onClick.AddListener(delegate
                        {
                            Destroy(canvasObject);
                            OnClickPopupButton(i, false);
                            Sc_PopupController.Instance.SetActiveState(false);
                            Debug.Log("close!");
                        });
                        break;
                }

                //히스토리 값 변경 expose type에 따라 변경 
                DateTime currentTime = DateTime.Now;
                // The history update runs only for the event that was just processed and works on
                // the shared array entry.
                switch (exposeType)
                {
                    case "times":
                        // "times" waits an hour and spends one showing; with expose.value 2, the
                        // event appears at most twice, at least an hour apart.
                        m_eventHistroyList[i].nextTime = currentTime.AddHours(1);
                        m_eventHistroyList[i].exposeValue--;
                        Debug.Log("Times :" + m_eventHistroyList[i].eventId);
                        break;

                    case "until_ok":
                        // "until_ok" waits an hour without spending anything; only pressing OK
                        // ends it.
                        m_eventHistroyList[i].nextTime = currentTime.AddHours(1);
                        Debug.Log("Times :" + m_eventHistroyList[i].eventId);
                        break;

                    case "period":
                        // "period" waits exposeValue hours, which was just set to
                        // periodExposeTime, giving 3 hours.
                        m_eventHistroyList[i].nextTime =currentTime.AddHours(m_eventHistroyList[i].exposeValue);
                        Debug.Log("Times :" + m_eventHistroyList[i].eventId);
                        break;

                    default:
                        Debug.LogError($"Expose Type Error : {exposeType}(은)는 지원하지 않는 키값입니다."); continue;
                }

                // Only the first event that reaches this point in a call is handled.
                break;
            }

            // Saved whether or not anything was shown, which also writes records for newly
            // filtered events and drops stale ones.
            SaveEventHistory();
            isPopupShown = true;
            yield return null;
        }

        /// <summary>
        /// Called from button callbacks after the coroutine has already saved. An OK press zeroes
        /// an "until_ok" count, so the expose check skips that event from then on, and then saves
        /// again; a close press changes nothing.
        /// </summary>
        static void OnClickPopupButton(int popupIndex, bool isOk)
        {
            if (isOk)
            {
                string exposeType = m_eventJObjectList[popupIndex]["expose"]["type"].ToString();
                if (exposeType == "until_ok")
                {
                    m_eventHistroyList[popupIndex].exposeValue = 0;
                }

                SaveEventHistory();
            }
        }
    }
}
