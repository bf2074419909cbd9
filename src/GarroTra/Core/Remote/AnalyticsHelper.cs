/*
 * Collects analytics page views and events on the calling threads and sends them from one
 * background worker thread. StartAnalyticsTrack creates the shared queue and starts the worker
 * with a Tracker. TrackEvent and TrackPageView add items to that queue under a lock. The worker
 * takes at most one item per 500 ms pass and calls Tracker.TrackPageView or Tracker.TrackEvent
 * according to the item's type. Until StartAnalyticsTrack has run with a non-empty tracking ID,
 * the queue is null and every Track call returns without doing anything. The nested Screens,
 * Categories, Action and Label classes hold the names callers pass in.
 */
using GarroTra.Utilities.GA;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using GarroTra.Utilities;

namespace GarroTra.Core.Remote
{
    /// <summary>
    /// AnalyticsHelper 统计
    /// 统计的方法：1、屏幕显示：TrackPageView 2、事件触发：TrackEvent
    /// </summary>
    public static class AnalyticsHelper
    {
        /// <summary>
        /// Besides holding the worker, a non-null value marks tracking as started, which
        /// StartAnalyticsTrack uses to reject a second call.
        /// </summary>
        private static Thread _thread;
        /// <summary>
        /// Shared by the worker and every caller, and used as the lock object. It stays null until
        /// StartAnalyticsTrack runs, and the worker's finally block sets it back to null, so a null
        /// check here means "not accepting items".
        /// </summary>
        private static Queue<TrackItem> _trackItemQueue;
        /// <summary>
        /// Kept only to hand to the Tracker constructor when the worker is set up.
        /// </summary>
        private static string _lang;
        private static Log _log = new Log("GoogleAnalytics", false);

        #region Defines

        /// <summary>
        /// Track Item
        /// </summary>
        public class TrackItem
        {
            /// <summary>
            /// Chooses which Tracker method the worker calls: Sceen sends a page view with only the
            /// title, and Event sends title, action, label and value.
            /// </summary>
            public enum TrackItemType
            {
                /// <summary>
                /// 屏幕显示
                /// </summary>
                Sceen = 0,
                /// <summary>
                /// 事件
                /// </summary>
                Event = 1
            }

            /// <summary>
            /// Type
            /// </summary>
            public TrackItemType Type { get; private set; }

            /// <summary>
            /// Title
            /// </summary>
            public string Title { get; private set; }

            /// <summary>
            /// Action
            /// </summary>
            public string Action { get; private set; }

            /// <summary>
            /// Label
            /// </summary>
            public string Label { get; private set; }

            /// <summary>
            /// Value
            /// </summary>
            public string Value { get; private set; }

            /// <summary>
            /// constructor
            /// </summary>
            public TrackItem(string title, string action = "", string label = "", string value = "1", TrackItemType type = TrackItemType.Sceen)
            {

                // With the defaults, new TrackItem("Home") is a page view with value "1" and empty
                // action and label. Every Screens entry is built this way. The setters are
                // private, so one instance can be queued many times without being changed.
                this.Title = title;
                this.Action = action;
                this.Label = label;
                this.Value = value;
                this.Type = type;
            }
        }

        #endregion

        /// <summary>
        /// 开启统计
        /// </summary>
        /// <param name="trackingID">trackingID</param>
        /// <param name="lang">lang</param>
        public static void StartAnalyticsTrack(string trackingID, string clientID, string lang = "en-us")
        {
            // An empty tracking ID leaves the queue null, so all later Track calls are dropped
            // silently instead of failing.
            if (string.IsNullOrEmpty(trackingID))
            {
                return;
            }

            // _thread is never reset in this class, so tracking can be started only once per
            // process, even after the worker has ended.
            if (_thread != null)
            {
                throw new InvalidOperationException("Don't call StartAnalyticsTrack twice.");
            }

            // The version of the executing assembly is passed to the Tracker as the app version.
            var appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            if (string.IsNullOrEmpty(appVersion))
            {
                appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }

            // The queue must exist before the thread starts, because the worker locks on it in its
            // first pass.
            _lang = lang;
            _trackItemQueue = new Queue<TrackItem>();
            _thread = new Thread(AnalyticsTrackThread);
            // As a background thread, the endless worker loop does not keep the process alive when
            // the app exits.
            _thread.IsBackground = true;
            _thread.Name = "Analytics Track";
            // The Tracker is built here and handed to the worker as the thread's start argument.
            // It is never stored in a field, so only the worker uses it.
            var tracker = new Tracker(trackingID, appVersion, _lang, false) { CId = clientID };
            _thread.Start(tracker);
        }

        /// <summary>
        /// Runs for the life of the process. Each pass takes at most one item out under the lock,
        /// sends it outside the lock, then sleeps.
        /// </summary>
        private static void AnalyticsTrackThread(object obj)
        {
            try
            {
                var tracker = obj as Tracker;
                while (true)
                {
                    TrackItem item = null;
                    // The queue reference is copied to a local before locking, so the lock and the
                    // dequeue use the same object.
                    var queue = _trackItemQueue;
                    lock (queue)
                    {
                        if (_trackItemQueue.Count > 0)
                        {
                            // Only one item is taken per pass, even when more are waiting.
                            item = _trackItemQueue.Dequeue();
                        }
                    }

                    if (item != null)
                    {
                        // A send failure is logged and that item is dropped, but the loop keeps
                        // running, so one bad item does not stop later sends.
                        try
                        {
                            if (item.Type == TrackItem.TrackItemType.Sceen)
                            {
                                tracker.TrackPageView(item.Title);
                            }
                            else
                            {
                                tracker.TrackEvent(item.Title, item.Action, item.Label, item.Value);
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.E(ex);
                        }
                        item = null;
                    }

                    // The sleep runs on every pass, including after a send, which limits sending
                    // to about two items a second. For example, six items queued at once take
                    // about three seconds to drain.
                    Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                // Reached only when an exception escapes the per-item handling, for example one
                // raised by Sleep. The worker thread then ends for good.
                Debug.WriteLine(ex);
                return;
            }
            finally
            {
                // After the worker ends, each item still waiting is logged by title and type. The
                // queue is then cleared and set to null, so later Track calls become no-ops.
                if (_trackItemQueue != null && _trackItemQueue.Count > 0)
                {
                    foreach (var item in _trackItemQueue)
                    {
                        _log.I(string.Format("AnalyticsHelper's ({0}) {1} was pending.", item.Title, item.Type));
                    }

                    var queue = _trackItemQueue;
                    lock (queue)
                    {
                        _trackItemQueue.Clear();
                        _trackItemQueue = null;
                    }
                }
            }
        }

        /// <summary>
        /// 简单记录一个事件发生
        /// </summary>
        /// <param name="category"></param>
        /// <param name="action"></param>
        public static void TrackSimpleEvent(string category, string action = "")
        {
            // Sends an event with an empty label and value "0".
            TrackEvent(category, action, string.Empty, "0");
        }

        /// <summary>
        /// 记录成功与不成功
        /// </summary>
        /// <param name="category"></param>
        /// <param name="action"></param>
        /// <param name="isSuccess"></param>
        public static void TrackEvent(string category, string action = "", bool isSuccess = true)
        {
            // The bool goes into the label through ToString, so the label is "True" or "False",
            // and the value is "0".
            TrackEvent(category, action, isSuccess.ToString(), "0");
        }

        /// <summary>
        /// 记录事件
        /// </summary>
        /// <param name="category"></param>
        /// <param name="action"></param>
        /// <param name="label"></param>
        /// <param name="value"></param>
        public static void TrackEvent(string category,
            string action = "",
            string label = "",
            string value = "0")
        {
            // Returns silently before tracking is started, or after the worker has ended and set
            // the queue to null.
            if (_trackItemQueue == null)
            {
                return;
            }

            lock (_trackItemQueue)
            {
                // The category becomes the item's Title, which the worker passes as the first
                // argument of Tracker.TrackEvent.
                _trackItemQueue.Enqueue(new TrackItem(category, action, label, value, TrackItem.TrackItemType.Event));
            }

            // Logging happens after the lock is released, so callers do not hold the queue lock
            // while writing the log.
            _log.I(string.Format("AnalyticsHelper.TrackEvent({0}, {1},{2},{3})", category, action, label, value));
        }

        /// <summary>
        /// 记录屏幕信息
        /// </summary>
        /// <param name="screen"></param>
        public static void TrackPageView(AnalyticsHelper.TrackItem screen)
        {
            if (_trackItemQueue == null)
            {
                return;
            }

            // A null item is ignored rather than queued, because the worker would fail on
            // item.Type.
            if (screen == null)
            {
                return;
            }

            lock (_trackItemQueue)
            {
                // The caller's instance is queued as it is, so passing a Screens entry sends its
                // title with page-view type.
                _trackItemQueue.Enqueue(screen);
            }

            _log.I(string.Format("AnalyticsHelper.TrackPageView({0})", screen.Title));
        }

        #region static Screens

        /// <summary>
        /// Screens
        /// </summary>
        public static class Screens
        {
            /// <summary>
            /// Each entry is created with the TrackItem defaults, so it is a page view carrying
            /// only its title.
            /// </summary>
            public static TrackItem Home = new TrackItem("Home");
            public static TrackItem SettingWindow = new TrackItem("SettingWindow");
            public static TrackItem Feedback = new TrackItem("Feedback");
            public static TrackItem About = new TrackItem("About");
            public static TrackItem AD = new TrackItem("AD");
            public static TrackItem Active = new TrackItem("Active");
            public static TrackItem InstallAppGuidePage = new TrackItem("InstallAppGuidePage");
            public static TrackItem LicenseWindow = new TrackItem("LicenseWindow");
            public static TrackItem MainSetupPage = new TrackItem("MainSetupPage");
            public static TrackItem MirrorPopup = new TrackItem("MirrorPopup");
            public static TrackItem NoUSBDevicePage = new TrackItem("NoUSBDevicePage");
            public static TrackItem USBPostSetupPage = new TrackItem("USBPostSetupPage");
            public static TrackItem USBPreSetupPage = new TrackItem("USBPreSetupPage");
            public static TrackItem USBSetupPage = new TrackItem("USBSetupPage");
            public static TrackItem WiFiGuidePage = new TrackItem("WiFiGuidePage");
            public static TrackItem FromPCModePage = new TrackItem("FromPCModePage");
            public static TrackItem AdbErrorPage = new TrackItem("AdbErrorPage");
            public static TrackItem CloseDialog = new TrackItem("CloseDialog");
            public static TrackItem PairDeviceDialog = new TrackItem("PairDeviceDialog");
            public static TrackItem UpdateWindow = new TrackItem("UpdateWindow");
            public static TrackItem Toast = new TrackItem("Toast");
            public static TrackItem PCToTVConnectingPage = new TrackItem("PCToTVConnectingPage");
            public static TrackItem PCToTVFailToConnect = new TrackItem("PCToTVFailToConnect");
            public static TrackItem PCToTCMirroring = new TrackItem("PCToTCMirroring");
            public static TrackItem PCToTVNoDevice = new TrackItem("PCToTVNoDevice");
            public static TrackItem PCToTVReadyForMirror = new TrackItem("PCToTVReadyForMirror");
            public static TrackItem PCToTVSearchTV = new TrackItem("PCToTVSearchTV");
        }

        #endregion
        
        #region static Categories

        /// <summary>
        /// Categories
        /// </summary>
        public static class Categories
        {
            /// <summary>
            /// Category names passed as the first argument of TrackEvent, which becomes the item's
            /// Title.
            /// </summary>
            public const string Application = "Application";
            public const string ScreenMirror = "ScreenMirror";
            public const string FileTransfer = "FileTransfer";
            public const string Feedback = "Feedback";
            public const string Setting = "Setting";
            public const string PCToTV = "PCToTV";

            public const string MainWindow = "MainWindow";
            public const string LicenseWindow = "LicenseWindow";
            public const string Dialog = "Dialog";
            public const string TechData = "TechData";

            public static string MainSetupPage = "MainSetupPage";
        }

        #endregion

        #region static Action
        /// <summary>
        /// static Action
        /// </summary>
        public static class Action
        {
            /// <summary>
            /// Action names passed as the action argument of TrackEvent.
            /// </summary>
            public const string Launch = "Launch";
            public const string LaunchFromEllemexSuite = "LaunchFromEllemexSuite";
            public const string MainWidnowInitialized = "MainWidnowInitialized";

            public const string Quit = "Quit";
            public const string Resend = "Resend";
            public const string Feedback = "Feedback";
            public const string ScreenShot = "ScreenShot";
            public const string AddAttachment = "AddAttachment";
            public const string RemoveAttachment = "RemoveAttachment";

            public const string Refresh = "Refresh";
            public const string SearchAgain = "SearchAgain";
            public const string LostConnection = "LostConnection";
            public const string NoDeviceFound = "NoDeviceFound";
            public const string AddDeviceManually = "AddDeviceManually";

            public const string StartScreenMirror = "StartScreenMirror";
            public const string StopScreenMirror = "StopScreenMirror";

            public const string StartCaptureScreen = "StartCaptureScreen";
            public const string StopCaptureScreen = "StopCaptureScreen";
            public const string MirrorTime = "MirrorTime";
            public const string ChangeQuality = "ChangeQuality";
            /// <summary>
            /// 启动镜像
            /// </summary>
            public const string InitMirror = "InitMirror";
            /// <summary>
            /// 启动ADB
            /// </summary>
            public const string InitADB = "InitADB";
            public const string Tap = "Tap";
            public const string Key = "Key";

            public const string ClickMenu = "ClickMenu";
            public const string ShowPage = "ShowPage";
            public const string ChangeAutoStart = "ChangeAutoStart";
            public const string ChangeAutoRestoreCustomSize = "ChangeAutoRestoreCustomSize";
            public const string ChangeAutoUpdate = "ChangeAutoUpdate";
            public const string CheckNewVersion = "CheckNewVersion";
            public const string DownloadNewVersion = "DownloadNewVersion";
            public const string CancelDownloadNewVersion = "CancelDownloadNewVersion";
            public const string ChangeCloseWindowAtOnce = "ChangeCloseWindowAtOnce";
            public const string ChangeLanguage = "ChangeLanguage";
            public const string ChangeSendLogFile = "ChangeSendLogFile";
            public const string ChangeFeedbackType = "ChangeFeedbackType";
            public const string SendFeedback = "SendFeedback";
            public const string ShowHelp = "ShowHelp";
            public const string ShowMarket = "ShowMarket";
            public const string CloseWindow = "CloseWindow";
            public const string MinWindow = "MinWindow";
            public const string MaxWindow = "MaxWindow";

            //全屏模式
            public const string ExitFullScreen = "ExitFullScreen";

            public const string Menu = "Menu";
            public const string OpenOfficialWebsite = "OpenOfficialWebsite";
            public const string NavigatePolicy = "NavigatePolicy";
            public const string NavigateLicense = "NavigateLicense";
            public const string AgreeLicense = "AgreeLicense";
            public const string DoubleClick = "DoubleClick";
            public const string EscFullScreen = "EscFullScreen";
            public const string SocketDisconnect = "SocketDisconnect";
            public const string CreateQRCode = "CreateQRCode";
            public const string NavigateBack = "NavigateBack";
            public const string PIN = "PIN";
            public const string Receive = "Receive";
            public const string Send = "Send";
            public const string PairDeviceRequest = "PairDeviceRequest";
            public const string OpenPhoneFolder = "OpenPhoneFolder";
            public const string OpenTransferFile = "OpenTransferFile";
            public const string OpenReceiveFolder = "OpenReceiveFolder";
            public const string ClearReceiveFiles = "ClearReceiveFiles";
            public const string ClearSendFiles = "ClearSendFiles";
            public const string SelectFile = "SelectFile";
            public const string DragFolder = "DragFolder";
            public const string DragFile = "DragFile";
            public const string GetDownloadListRequest = "GetDownloadListRequest";
            public const string QRCodeScanPair = "QRCodeScanPair";
            public const string MenuAds = "MenuAds";
        }

        #endregion

        #region static Label

        /// <summary>
        /// static Lable
        /// </summary>
        public static class Label
        {
            /// <summary>
            /// Label names passed as the label argument of TrackEvent.
            /// </summary>
            public const string NOPermission = "NOPermission";
            public const string BadData = "BadData";
            public const string Timeout = "Timeout";
            public const string Yes = "Yes";
            public const string NO = "NO";

            public const string SystemOS = "SystemOS";
        }

        #endregion
    }
}
