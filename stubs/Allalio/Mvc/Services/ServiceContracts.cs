// Stand-in for the maker's framework: contracts of the messaging, timer and tray-icon services.
using System;
using System.Collections.Generic;
using Allalio.Components.MessageDialog;

namespace Allalio.Bf.Client.Mvc.Services
{
    /// <summary>Something that shows wait feedback (the splash form, the wait form).</summary>
    public interface IMvcWaitPresenter
    {
        void BeginWait(string text);
        void UpdateWait(string text, double position);
        void EndWait();
    }

    /// <summary>Plain message dialogs and wait feedback; localized texts are the keys formatted with their arguments.</summary>
    public interface IMvcMessagingService
    {
        object Configuration { get; set; }
        System.Windows.Forms.IWin32Window OwnerWindow { get; set; }
        string ButtonOk { get; }
        string ButtonCancel { get; }
        DevExpress.XtraBars.Alerter.AlertControl AlertControl { get; }
        event EventHandler CancelKeyPressed;

        void ShowError(Exception exception);
        void ShowError(string text);
        void ShowWarning(string text, params object[] args);
        void ShowLocalizedError(string key, params object[] args);
        void ShowLocalizedWarning(string key, params object[] args);
        void ShowLocalizedNotification(string key, params object[] args);
        void ShowLocalizedMessage(string key, params object[] args);
        bool ShowLocalizedQuery(string key, params object[] args);
        bool ShowLocalizedWarningQuery(string key, params object[] args);
        bool ShowLocalizedConfirmation(string key, params object[] args);
        bool ShowConfirmation(string key, params object[] args);
        int ShowMessage(string text, int defaultButton, int cancelButton, params string[] buttons);
        int ShowMessage(string text, int defaultButton, int cancelButton, string[] buttons, AllalioMessageBoxSymbol symbol);
        int ShowLocalizedMessageEx(string key, object[] args, AllalioMessageBoxSymbol symbol, string detailsKey, string link,
            string linkText, string checkText, int defaultButton, int cancelButton, IEnumerable<string> buttons);

        IDisposable BeginWait(string key, params object[] args);
        IDisposable BeginWaitWithButton(string buttonKey, Action onButton, string key, params object[] args);
        void UpdateWait(double position);
        void UpdateWait(double position, string key, params object[] args);
        void SuppressWait();
        void RestoreWait();
        void SuppressWaitForThread();
        void RestoreWaitForThread();
        /// <summary>Runs process on the ids in blocks of blockSize, showing the progress under the wait message.</summary>
        void ProcessDataByPortionWithProgress<T>(string waitKey, IEnumerable<T> ids, Action<T[]> process, int blockSize = 100);
        /// <summary>Runs process on two parallel id lists in blocks of blockSize, showing the progress.</summary>
        void ProcessDataByPortionWithProgress<T1, T2>(string waitKey, IEnumerable<T1> firstIds, IEnumerable<T2> secondIds, Action<T1[], T2[]> process, int blockSize = 100);
        void RegisterWaitPresenter(IMvcWaitPresenter presenter);
        void UnregisterWaitPresenter(IMvcWaitPresenter presenter);
    }

    /// <summary>Named one-shot timers run on the UI thread.</summary>
    public interface IMvcTimerManager
    {
        void SetTimer(string key, int milliseconds, Action<object> callback, object data = null);
        void ResetTimer(string key);
        void Invoke(Action action);
    }

    public interface IMvcNotifyIconService { }
}
