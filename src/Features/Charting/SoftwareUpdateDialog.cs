/*
 * Lets the user check for an application update, download it and hand it off for installation, and
 * set preferences for automatic checking or ignoring a release. The constructor ties each checkbox
 * change to a preference write that rolls the box back if saving fails, and ties the buttons to
 * the check and download/install flows. Each operation runs under a token linked to the form's
 * lifetime token. SetBusy turns the close button into a cancel button, and the _busy guards stop a
 * second operation from starting. Pressing the action button again after a finished download asks
 * to confirm, stores the download in Installer and closes with OK.
 */
using System.Drawing;
using System.Windows.Forms;
using CallaRio.Configuration;
using CallaRio.Infrastructure.Updates;
using static CallaRio.Localization.LocalizationProvider;

namespace CallaRio.Features.Charting;

internal class SoftwareUpdateDialog : AntdUI.BorderlessForm
{
    private readonly SoftwarePreferencesStore _store;
    private readonly UpdateService? _service;
    /// <summary>
    /// Cancelled when the form closes or is disposed, and every operation's token is linked to it,
    /// so closing the form stops a running check or download.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Token source of the running check or download, which the close button cancels; it is null
    /// whenever no operation is running.
    /// </summary>
    private CancellationTokenSource? _operation;
    private UpdateManifest? _manifest;
    /// <summary>
    /// Set once a download of _manifest completes, and its presence switches the action button from
    /// downloading to installing; ShowRelease and a new check clear it.
    /// </summary>
    private DownloadedUpdate? _download;
    /// <summary>
    /// _loading stops the checkbox handlers from saving during programmatic changes, and
    /// _resourcesDisposed makes the Dispose body run once.
    /// </summary>
    private bool _loading = true, _busy, _resourcesDisposed;
    private AntdUI.PageHeader header;
    private AntdUI.Checkbox autoCheck;
    private AntdUI.Checkbox ignoreVersion;
    private AntdUI.Label status;
    private AntdUI.Input notes;
    private AntdUI.Progress progress;
    private AntdUI.Button checkButton;
    private AntdUI.Button actionButton;
    private AntdUI.Button closeButton;

    /// <summary>
    /// Set only when the user confirms the install, just before the dialog closes with OK.
    /// </summary>
    public DownloadedUpdate? Installer { get; private set; }

    private static string T(string key) => CallaRio.Localization.LocalizationProvider.T(key);

    public SoftwareUpdateDialog(SoftwarePreferencesStore store, UpdateManifest? available = null)
    { _store = store; InitializeComponent();
      header.Text = T("SoftwareUpdates"); Text = header.Text; autoCheck.Text = T("UpdateAutoCheck"); ignoreVersion.Text = T("UpdateIgnoreVersion");
      checkButton.Text = T("UpdateCheckNow"); closeButton.Text = T("UpdateLater"); actionButton.Text = T("UpdateDownload"); actionButton.Enabled = false; ignoreVersion.Visible = false; progress.Visible = false;
      status.Text = Format("UpdateCurrentVersion", UpdateService.CurrentVersion);
      try { autoCheck.Checked = store.ReadUpdates().AutoCheck; }
      catch { status.Text = T("ErrorPreferences"); autoCheck.Enabled = false; }
      // Without a configured endpoint there is no service, so checking and downloading stay
      // disabled.
      if (UpdateEndpoint.IsConfigured) _service = new(UpdateEndpoint.ManifestUrl, UpdateEndpoint.PublicKeyPem);
      else { status.Text = T("UpdateNotConfigured"); checkButton.Enabled = false; }
      // A release passed in by the caller is shown before the handlers are attached, so setting
      // its ignore box here saves nothing.
      if (available is not null) ShowRelease(available);
      _loading = false;

      // If the save fails, the box is flipped back under _loading so the revert does not trigger
      // another save.
      autoCheck.CheckedChanged += (_, _) => { if (!_loading && !SavePreference(p => p with { AutoCheck = autoCheck.Checked })) { _loading = true; autoCheck.Checked = !autoCheck.Checked; _loading = false; } };
      // Ticking stores the shown release's version as ignored, and unticking clears it to null.
      ignoreVersion.CheckedChanged += (_, _) => { if (!_loading && _manifest is not null && !SavePreference(p => p with { IgnoredVersion = ignoreVersion.Checked ? _manifest.Version : null })) { _loading = true; ignoreVersion.Checked = !ignoreVersion.Checked; _loading = false; } };
      checkButton.Click += async (_, _) => await CheckAsync();
      actionButton.Click += async (_, _) => await DownloadOrInstallAsync();
      // While busy this button reads Cancel and only cancels the operation, leaving the dialog
      // open.
      closeButton.Click += (_, _) => { if (_busy) _operation?.Cancel(); else Close(); };
      FormClosed += (_, _) => _lifetime.Cancel();
    }

    /// <summary>
    /// Returns false and shows an error status instead of throwing when the store fails.
    /// </summary>
    private bool SavePreference(Func<UpdatePreferences, UpdatePreferences> update)
    {
        try { _store.UpdateUpdates(update); return true; }
        catch { status.Text = T("ErrorPreferences"); return false; }
    }

    private void ShowRelease(UpdateManifest manifest)
    {
        _manifest = manifest; _download = null;
        status.Text = Format("UpdateAvailable", UpdateService.CurrentVersion, manifest.Version);
        notes.Text = manifest.LocalizedNotes(GetCultureForLanguage(CallaRio.Infrastructure.DbHelper.ModuleDeclare.LangugeID).Name);
        _loading = true;
        ignoreVersion.Visible = true;
        // Ticked only when the stored ignored version equals this release's version; if reading
        // fails it shows unticked.
        try { ignoreVersion.Checked = _store.ReadUpdates().IgnoredVersion == manifest.Version; }
        catch { ignoreVersion.Checked = false; }
        _loading = false;
        actionButton.Text = T("UpdateDownload"); actionButton.Enabled = _service is not null;
    }
    private void SetBusy(bool busy)
    {
        _busy = busy;
        checkButton.Enabled = !busy && _service is not null;
        // The action needs a release, so after a check that finds no newer version _manifest is
        // null and the button stays disabled.
        actionButton.Enabled = !busy && _service is not null && _manifest is not null;
        ignoreVersion.Enabled = !busy;
        closeButton.Text = T(busy ? "CommonCancel" : "UpdateLater");
    }
    private async Task CheckAsync()
    {
        if (_service is null || _busy) return;
        _operation = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token); SetBusy(true);
        // Clears the previous release and download so that a failed or cancelled check leaves no
        // stale action behind.
        _manifest = null; _download = null; ignoreVersion.Visible = false; notes.Text = string.Empty; progress.Visible = false;
        status.Text = T("UpdateChecking");
        try
        {
            var manifest = await _service.CheckAsync(_operation.Token);
            // The form may have closed during the await, and in that case the controls are left
            // untouched.
            if (IsDisposed) return;
            // The check time is saved even when no newer version exists.
            SavePreference(p => p with { LastCheckedAtUtc = DateTimeOffset.UtcNow });
            if (UpdateService.IsNewer(manifest.Version, UpdateService.CurrentVersion)) ShowRelease(manifest);
            else status.Text = T("UpdateLatest");
        }
        catch (OperationCanceledException) { if (!IsDisposed) status.Text = T("UpdateCancelled"); }
        catch { if (!IsDisposed) status.Text = T("UpdateCheckFailed"); }
        finally { _operation.Dispose(); _operation = null; if (!IsDisposed) SetBusy(false); }
    }
    private async Task DownloadOrInstallAsync()
    {
        if (_service is null || _manifest is null || _busy) return;
        // With a finished download this press becomes the install step, and nothing is downloaded
        // again.
        if (_download is not null)
        {
            // Stops early with an error status when the install target can't be written.
            try { UpdateInstaller.EnsureWritableTarget(); }
            catch { status.Text = T("UpdateInstallFailed"); return; }
            if (AntdUI.Modal.open(new AntdUI.Modal.Config(this, T("SoftwareUpdates"), T("UpdateInstallPrompt"), AntdUI.TType.Info)
            { OkText = T("UpdateExitInstall"), CancelText = T("UpdateLater") }) == System.Windows.Forms.DialogResult.OK)
            { Installer = _download; DialogResult = System.Windows.Forms.DialogResult.OK; Close(); }
            return;
        }
        _operation = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token); SetBusy(true);
        progress.Value = 0; progress.Visible = true; status.Text = T("UpdateDownloading");
        try
        {
            // Progress reports move the bar only while the dialog is open and still busy.
            _download = await _service.DownloadAsync(_manifest, new Progress<float>(value =>
            { if (!IsDisposed && _busy) progress.Value = value; }), _operation.Token);
            if (IsDisposed) return;
            progress.Value = 1;
            status.Text = Format("UpdateAvailable", UpdateService.CurrentVersion, _manifest.Version)
                + Environment.NewLine + T("UpdateReady");
            actionButton.Text = T("UpdateExitInstall");
        }
        catch (OperationCanceledException) { if (!IsDisposed) status.Text = T("UpdateCancelled"); }
        catch { if (!IsDisposed) status.Text = T("UpdateDownloadFailed"); }
        finally { _operation.Dispose(); _operation = null; if (!IsDisposed) { SetBusy(false); progress.Visible = _download is not null; } }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && !_resourcesDisposed)
        {
            _resourcesDisposed = true;
            // Cancelling first stops any linked operation before the service and the token source
            // are released.
            _lifetime.Cancel();
            _service?.Dispose();
            _lifetime.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The notes box stretches with the form, while the bottom row is anchored bottom-left and
    /// keeps its size.
    /// </summary>
    private void InitializeComponent()
    {
        header = new AntdUI.PageHeader(); autoCheck = new AntdUI.Checkbox(); ignoreVersion = new AntdUI.Checkbox();
        status = new AntdUI.Label(); notes = new AntdUI.Input(); progress = new AntdUI.Progress();
        checkButton = new AntdUI.Button(); actionButton = new AntdUI.Button(); closeButton = new AntdUI.Button();
        SuspendLayout();
        header.Dock = DockStyle.Top; header.Height = 48; header.ShowButton = true;
        autoCheck.SetBounds(20, 58, 520, 32);
        status.SetBounds(20, 98, 520, 58); status.TextMultiLine = true;
        notes.SetBounds(20, 162, 520, 190); notes.Multiline = true; notes.ReadOnly = true;
        notes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        progress.SetBounds(20, 362, 520, 22);
        ignoreVersion.SetBounds(20, 390, 520, 34);
        checkButton.SetBounds(20, 436, 160, 38);
        closeButton.SetBounds(190, 436, 150, 38);
        actionButton.SetBounds(350, 436, 190, 38); actionButton.Type = AntdUI.TTypeMini.Primary;
        foreach (Control control in new Control[] { progress, ignoreVersion, checkButton, closeButton, actionButton })
            control.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        ClientSize = new Size(560, 494); MinimumSize = new Size(560, 494);
        AutoScaleMode = AutoScaleMode.Font; StartPosition = FormStartPosition.CenterParent; ShowInTaskbar = false;
        Controls.AddRange(new Control[] { header, autoCheck, status, notes, progress, ignoreVersion, checkButton, closeButton, actionButton });
        ResumeLayout(false);
    }
}
