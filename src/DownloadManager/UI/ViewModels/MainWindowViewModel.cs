/*
 * Main-window view model for a download manager. It holds the list of download items, which the
 * constructor restores from RecoverDownloadService, and exposes commands for pause, resume,
 * delete, settings and a popup that adds a new download. A URL that arrives at start-up or through
 * the window's show event goes through InitializeUi, which fills the popup's name and folder and
 * then either starts the download at once (SkipConsent) or shows the popup. DownloadClick checks
 * the folder, asks the server for a file name and makes that name unique on disk;
 * CreateDownloadItem then starts the transfer, wraps it, and adds it to both the list and the
 * recovery store. Closing the window stops every running item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Forms;
using DownloadManager.Events;
using DownloadManager.UI.Commands;
using DownloadManager.UI.Core;
using DownloadManager.UI.Core.Constant;
using DownloadManager.UI.Core.Helpers;
using DownloadManager.UI.Core.Model;
using DownloadManager.UI.Core.Model.DownloadItems;
using DownloadManager.UI.Core.Services;
using DownloadManager.UI.Properties;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using Toqe.Downloader.Business.Contract;
using Toqe.Downloader.Business.Contract.Exceptions;

namespace DownloadManager.UI.ViewModels
{
  /// <summary>
  ///   Implements public methods that should be accessible from appliaction layer.
  /// </summary>
  public class MainWindowViewModel : BaseViewModel
  {
    #region Private Fields

    /// <summary>
    /// Shared by all instances; every caught exception in this class is logged here with its
    /// message and the exception itself.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(MainWindowViewModel));

    /// <summary>
    /// The URL and location validation messages are both hidden by InitializeUi, and each is hidden
    /// again whenever its matching popup field is edited.
    /// </summary>
    private Visibility _errorIsVisibleURL;
    private Visibility _errorIsVisibleLoc;
    /// <summary>
    /// Starts as an empty collection, so CanPerformClick and the restore loop work before any
    /// assignment; DeleteItemClick replaces the whole instance instead of removing items.
    /// </summary>
    private ObservableCollection<IDownloadItem> _downloadItemList = new ObservableCollection<IDownloadItem>();
    /// <summary>
    /// Read inside each item's completion handler at the moment it finishes, so a later change from
    /// the show event also affects downloads already running.
    /// </summary>
    private bool _launchDownloadOnComplete;
    private Visibility _mainContentIsVisible;
    /// <summary>
    /// 1.0 while the popup is hidden and 0.2 while it is shown, set by HidePopup and ShowPopup.
    /// </summary>
    private double _opacity;
    private string _popupFileLocation;
    private string _popupFileName;
    private Visibility _popupIsVisible;
    private string _popupUrl;
    private string _requestedFileDownloadUrl;
    private Visibility _settingIsVisible;

    #endregion

    #region Constructor

    /// <summary>
    ///   Initializes the view model, hooks main window events and restores downloads.
    /// </summary>
    public MainWindowViewModel()
    {
      // Any failure during setup is logged rather than thrown, which can leave the view model only
      // partly initialized.
      try
      {
        RequestedFileDownloadUrl = App.FileDownloadUrl;
        LaunchDownloadOnComplete = Settings.Default.AutoLaunchDownloads;
        SkipConsent = Settings.Default.SkipDownloadConsent;
        // Each later show request runs InitializeUi again with its own URL, and closing the window
        // stops running items.
        App.MainWin.ShowWindowTriggered += MainWin_ShowWindowTriggered;
        App.MainWin.Closed += MainWin_ClosedTriggered;
        try
        {
          InitializeDownloads();
        }
        catch (Exception ex)
        {
          // A list that cannot be restored leaves the window and the requested URL working.
          Log.Error(ex.Message, ex);
        }
        // Runs after the inner try, so a URL passed at start-up is still handled when restoring
        // the list failed.
        InitializeUi(App.FileDownloadUrl);
      }
      catch (Exception ex)
      {
        Log.Error(ex.Message, ex);
      }
    }

    #endregion

    #region Public Properties

    /// <summary>
    ///   Gets back command.
    /// </summary>
    public RelayCommand BackCommand { get { return new RelayCommand(BackClick, CanBackClick); } }

    /// <summary>
    ///   Gets/sets cancel command.
    /// </summary>
    public RelayCommand CancelCommand { get { return new RelayCommand(CancelClick, CanCancelClick); } }

    /// <summary>
    ///   Gets/sets delete command.
    /// </summary>
    public RelayCommand DeleteItemCommand { get { return new RelayCommand(DeleteItemClick, CanDeleteItemClick); } }

    /// <summary>
    ///   Gets/sets download command.
    /// </summary>
    public RelayCommand DownloadCommand { get { return new RelayCommand(DownloadClick, CanDownloadClick); } }

    /// <summary>
    ///   Gets/sets prop of <see cref="IDownloadItem" />.
    /// </summary>
    public ObservableCollection<IDownloadItem> DownloadItemList
    {
      get { return _downloadItemList; }
      // Raises the change notification when the reference is replaced; DeleteItemClick relies on
      // this so the view picks up the filtered collection.
      set
      {
        _downloadItemList = value;
        NotifyPropertyChanged("DownloadItemList");
      }
    }

    /// <summary>
    ///   Gets/sets prop of <see cref="Visibility" />.
    /// </summary>
    public Visibility ErrorIsVisibleURL
    {
      get { return _errorIsVisibleURL; }
      set
      {
        _errorIsVisibleURL = value;
        NotifyPropertyChanged("ErrorIsVisibleURL");
      }
    }

    /// <summary>
    ///   Gets/sets prop of <see cref="Visibility" />.
    /// </summary>
    public Visibility ErrorIsVisibleLoc
    {
      get { return _errorIsVisibleLoc; }
      set
      {
        _errorIsVisibleLoc = value;
        NotifyPropertyChanged("ErrorIsVisibleLoc");
      }
    }

    /// <summary>
    ///   Gets/sets prop of <see cref="bool" />.
    /// </summary>
    public bool LaunchDownloadOnComplete
    {
      get { return _launchDownloadOnComplete; }
      // Raises no change notification; the value is only read by completion handlers and is not
      // bound.
      set
      {
        _launchDownloadOnComplete = value;
      }
    }

    /// <summary>
    ///   Gets/sets prop of <see cref="Visibility" />.
    /// </summary>
    public Visibility MainContentIsVisible
    {
      get { return _mainContentIsVisible; }
      set
      {
        _mainContentIsVisible = value;
        NotifyPropertyChanged("MainContentIsVisible");
      }
    }

    /// <summary>
    ///   Gets new download command.
    /// </summary>
    public RelayCommand NewDownloadCommand { get { return new RelayCommand(NewDownloadClick, CanNewDownloadClick); } }

    /// <summary>
    ///   Gets/sets prop of <see cref="double" />.
    /// </summary>
    public double Opacity
    {
      get { return _opacity; }
      set
      {
        _opacity = value;
        NotifyPropertyChanged("Opacity");
      }
    }

    /// <summary>
    ///   Gets/sets folder picker command.
    /// </summary>
    public RelayCommand OpenFolderPickerCommand
    {
      get { return new RelayCommand(OpenFolderPicker, CanOpenFolderPicker); }
    }

    /// <summary>
    ///   Gets/sets pause command.
    /// </summary>
    public RelayCommand PauseItemCommand { get { return new RelayCommand(PauseItemClick, CanPauseItemClick); } }

    /// <summary>
    ///   Gets/sets prop of <see cref="string" />.
    /// </summary>
    public string PopupFileLocation
    {
      get { return _popupFileLocation; }
      set
      {
        // Editing the folder hides the location error, so the error shown by DownloadClick goes
        // away as soon as a new folder is set.
        HideErrorLoc();
        _popupFileLocation = value;
        NotifyPropertyChanged("PopupFileLocation");
      }
    }

    /// <summary>
    ///   Gets/sets prop of <see cref="string" />.
    /// </summary>
    public string PopupFileName
    {
      get { return _popupFileName; }
      set
      {
        _popupFileName = value;
        NotifyPropertyChanged("PopupFileName");
      }
    }

    /// <summary>
    ///   Gets/sets prop of <see cref="Visibility" />.
    /// </summary>
    public Visibility PopupIsVisible
    {
      get { return _popupIsVisible; }
      set
      {
        _popupIsVisible = value;
        NotifyPropertyChanged("PopupIsVisible");
      }
    }

    /// <summary>
    ///   Gets/sets prop of <see cref="string" />.
    /// </summary>
    public string PopupUrl
    {
      get { return _popupUrl; }
      set
      {
        _popupUrl = value;
        // A non-empty URL refills the name and folder through UrlChanged and overwrites any name
        // the user typed. An empty value skips this, so HidePopup and CancelClick can clear the
        // URL without re-entering UrlChanged.
        if (!string.IsNullOrEmpty(value))
        {
          UrlChanged(value);
        }

        HideErrorURL();
        NotifyPropertyChanged("PopupUrl");
      }
    }

    /// <summary>
    ///   Gets/sets prop of <see cref="string" />.
    /// </summary>
    public string RequestedFileDownloadUrl
    {
      get { return _requestedFileDownloadUrl; }
      set
      {
        // Raises no change notification; the value is only passed on to InitializeUi.
        _requestedFileDownloadUrl = value;
      }
    }

    /// <summary>
    ///   Gets/sets resume command.
    /// </summary>
    public RelayCommand ResumeItemCommand
    {
      get { return new RelayCommand(ResumeItemDownloadClick, CanResumeItemDownloadClick); }
    }

    /// <summary>
    ///   Gets/sets prop of <see cref="Visibility" />.
    /// </summary>
    public Visibility SettingIsVisible
    {
      get { return _settingIsVisible; }
      set
      {
        _settingIsVisible = value;
        NotifyPropertyChanged("SettingIsVisible");
      }
    }

    /// <summary>
    ///   Gets/sets setting command.
    /// </summary>
    public RelayCommand SettingItemCommand { get { return new RelayCommand(SettingItemClick, CanSettingItemClick); } }

    /// <summary>
    /// Set once from settings in the constructor; when true, InitializeUi starts the download
    /// without showing the popup.
    /// </summary>
    public bool SkipConsent { get; private set; }

    #endregion

    #region Public Methods

    /// <summary>
    ///   Method will hide the url validation text.
    /// </summary>
    public void HideErrorURL()
    {
      ErrorIsVisibleURL = Visibility.Hidden;
    }

    /// <summary>
    ///   Method will hide the location validation text.
    /// </summary>
    public void HideErrorLoc()
    {
      ErrorIsVisibleLoc = Visibility.Hidden;
    }

    /// <summary>
    ///   Method will hide popup item.
    /// </summary>
    public void HidePopup()
    {
      // Setting the URL to an empty string goes through its setter without calling UrlChanged; the
      // location setter also hides the location error.
      PopupUrl = string.Empty;
      PopupFileLocation = string.Empty;
      PopupFileName = string.Empty;
      PopupIsVisible = Visibility.Collapsed;
      // Undoes the 0.2 dimming applied by ShowPopup.
      Opacity = 1.0;
    }

    /// <summary>
    ///   Method will show the url validation text.
    /// </summary>
    public void ShowErrorURL()
    {
      ErrorIsVisibleURL = Visibility.Visible;
    }

    /// <summary>
    ///   Method will show the location validation text.
    /// </summary>
    public void ShowErrorLoc()
    {
      ErrorIsVisibleLoc = Visibility.Visible;
    }

    /// <summary>
    ///   Method will show the popup.
    /// </summary>
    public void ShowPopup()
    {
      PopupIsVisible = Visibility.Visible;
      Opacity = 0.2;
    }

    #endregion

    #region Private Methods

    private void BackClick(object obj)
    {
      MainContentIsVisible = Visibility.Visible;
      SettingIsVisible = Visibility.Collapsed;
    }

    private bool CanBackClick(object sender)
    {
      return true;
    }

    private bool CanCancelClick(object sender)
    {
      return true;
    }

    private void CancelClick(object sender)
    {
      PopupUrl = string.Empty;
      PopupFileLocation = string.Empty;
      PopupFileName = string.Empty;
      HideErrorURL();
      HideErrorLoc();
      // HidePopup clears the same fields again and also collapses the popup and restores opacity.
      HidePopup();
    }

    private bool CanDeleteItemClick(object arg)
    {
      return CanPerformClick(DownloadStatus.Completed);
    }

    private bool CanDownloadClick(object sender)
    {
      // Enables the button only when all three popup fields are filled; DownloadClick checks
      // separately that the folder exists.
      return (!string.IsNullOrEmpty(PopupUrl) && !string.IsNullOrEmpty(PopupFileLocation) &&
              !string.IsNullOrEmpty(PopupFileName));
    }

    private bool CanNewDownloadClick(object arg)
    {
      return true;
    }

    private bool CanOpenFolderPicker(object arg)
    {
      return true;
    }

    private bool CanPauseItemClick(object arg)
    {
      return CanPerformClick(DownloadStatus.Running);
    }

    /// <summary>
    /// Used for delete, pause and resume. It returns true only when at least one item is selected
    /// and every selected item has the given status. For example, if one selected item is Running
    /// and another is Paused, both Pause and Resume are disabled; an empty selection gives false.
    /// </summary>
    private bool CanPerformClick(DownloadStatus status)
    {
      var validClick = false;
      var list = DownloadItemList.Where(a => a.IsSelected).ToList();
      if (list.Count > 0)
      {
        validClick = list.All(a => a.Status == status);
      }

      return validClick;
    }

    private bool CanResumeItemDownloadClick(object arg)
    {
      return CanPerformClick(DownloadStatus.Paused);
    }

    private bool CanSettingItemClick(object arg)
    {
      return true;
    }

    /// <summary>
    /// Starts the transfer first and builds the item only after that succeeds. URI format and
    /// download-check failures are rethrown without logging, so DownloadClick can show the URL
    /// error; any other failure is logged and rethrown.
    /// </summary>
    private void CreateDownloadItem(string url, string filePath)
    {
      IDownload download;
      try
      {
        download = DownloaderService.PerformDownload(url, filePath);
        var item = CreateDownloadItem(url, filePath, download);
        // Runs once for each finished item. Exceptions from the event, postback, launch or store
        // update are logged here and do not escape the completion event.
        item.CurrentDownloadCompleted += (sender, args) =>
        {
          try
          {
            // Passes the stored download count, the partner name, the fixed label "default" and
            // the item's URL.
            EventService.Instance.DownloadCompleteEvent(Settings.Default.DownloadCount, Settings.Default.PartnerName, "default", url);
            SendPostbackOnFirstDownload();

            if (LaunchDownloadOnComplete)
            {
              // PartnerHelper.openFolder decides whether the shell opens the containing folder or
              // the downloaded file itself.
              if (PartnerHelper.openFolder())
              {
                Process.Start(Path.GetDirectoryName(item.FilePath));
              }
              else
              {
                Process.Start(item.FilePath);
              }
            }

            // Saves the finished state to the recovery store after any launch has been attempted.
            RecoverDownloadService.Update(item);
          }
          catch (Exception ex)
          {
            Log.Error(ex.Message, ex);
          }
        };
        // The item reaches the view and the recovery store only after PerformDownload returned, so
        // a failed start adds it to neither.
        DownloadItemList.Add(item);
        RecoverDownloadService.Add(item);
      }
      catch (UriFormatException ex)
      {
        throw ex;
      }
      catch (DownloadCheckNotSuccessfulException wex)
      {
        throw wex;
      }
      catch (Exception e)
      {
        Log.Error(e.Message, e);
        throw;
      }
    }

    /// <summary>
    /// Sets PopupFileName from the content-disposition header when the header splits on '=' into
    /// exactly two parts. The value is trimmed of spaces and quotes and cut to what follows its
    /// last invalid character, e.g. attachment; filename="report.pdf" gives report.pdf. An empty
    /// name or one made only of dots and spaces is ignored. A missing header or any request error
    /// is logged in the catch, and the current name is kept.
    /// </summary>
    private void GetFileUrlInternalFileName(string url, string filename)
    {
      WebResponse childResponse = null;
      try
      {
        var uri = new Uri(url);
        var request = (HttpWebRequest)WebRequest.Create(uri);
        request.AllowAutoRedirect = true;
        request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)";

        // Follows redirects, so the header comes from the final response; the response is closed
        // in finally.
        childResponse = request.GetResponse();

        var headerContent = childResponse.Headers["content-disposition"];
        var split = headerContent.Split('=');
        if (split.Count() == 2)
        {
          var headerFileName = GetValidFileName(split[1].Trim().Trim('"'));
          if (string.IsNullOrEmpty(headerFileName) || headerFileName.Trim('.', ' ').Length == 0)
          {
            return;
          }
          else
          {
            PopupFileName = headerFileName;
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e.Message, e);
      }
      finally
      {
        childResponse?.Close();
      }
    }

    /// <summary>
    /// Sends the postback only while IsRequiredToSendPixel is true, then clears the flag and saves
    /// it, even when PixelUrl is empty. If sending throws, the flag is never cleared, the error is
    /// swallowed, and the next completion tries again.
    /// </summary>
    private void SendPostbackOnFirstDownload()
    {
      try
      {
        if (Settings.Default.IsRequiredToSendPixel)
        {
          if (!string.IsNullOrEmpty(App.PixelUrl))
          {
            PixelService.SendPixelTracking(App.PixelUrl);
          }

          //set the value False to avoid sending post back every time after doawnload done.
          Settings.Default.IsRequiredToSendPixel = false;
          Settings.Default.Save();
        }
      }
      catch (Exception)
      { }
    }

    /// <summary>
    /// Tries the resumable wrapper first. If its constructor throws, it falls back to a
    /// non-resumable item built from only the URL and path, so the already started IDownload is not
    /// attached to that item.
    /// </summary>
    private IDownloadItem CreateDownloadItem(string url, string filePath, IDownload download)
    {
      IDownloadItem item = null;

      try
      {
        item = new ResumableDownloadItem(url, filePath, download);
      }
      catch (Exception)
      {
        item = new NonResumableDownloadItem(url, filePath);
      }

      return item;
    }

    /// <summary>
    /// Takes a snapshot of the selected items, swaps in a new collection of the unselected ones
    /// (which raises the change notification), then removes each deleted item from the recovery
    /// store.
    /// </summary>
    private void DeleteItemClick(object obj)
    {
      var list = DownloadItemList.Where(a => a.IsSelected).ToList();
      DownloadItemList = new ObservableCollection<IDownloadItem>(
        DownloadItemList.Where(a => a.IsSelected == false));
      list.ForEach(RecoverDownloadService.Remove);
    }

    /// <summary>
    /// Steps run in order: folder check, SaveDownload, server file name, unique name, then start. A
    /// missing folder shows the location error and returns before any network call; any later
    /// failure shows the URL error and leaves the popup open, and only success hides it.
    /// </summary>
    private void DownloadClick(object sender)
    {
      Log.Info("Starting download for newly added item");
      if (!Directory.Exists(this.PopupFileLocation))
      {
        ShowErrorLoc();
        return;
      }

      // Called before the try block, so this runs even when the lookup or start that follows
      // fails.
      DownloaderService.SaveDownload(PopupUrl);
      try
      {
        GetFileUrlInternalFileName(PopupUrl, PopupFileName);
        // After the server's file name, so that name too is made unique.
        GiveUniqueNameToDownloadFile();

        CreateDownloadItem(PopupUrl, Path.Combine(PopupFileLocation, PopupFileName));
        HidePopup();
      }
      catch (UriFormatException)
      {
        ShowErrorURL();
      }
      catch (DownloadCheckNotSuccessfulException)
      {
        ShowErrorURL();
      }
      catch (Exception)
      {
        ShowErrorURL();
      }
    }

    /// <summary>
    /// Reads a per-user shell folder path from the registry, defaulting to an empty string. A
    /// configured folder replaces it when SaveDownloadsToFolder is set and DefaultSavingFolder is
    /// not empty.
    /// </summary>
    private string GetDownloadFolderPath()
    {
      var path = Registry
        .GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders",
                  "{374DE290-123F-4565-9164-39C4925E467B}", string.Empty)
        .ToString();

      if (Settings.Default.SaveDownloadsToFolder && !string.IsNullOrEmpty(Settings.Default.DefaultSavingFolder))
      {
        path = Settings.Default.DefaultSavingFolder;
      }

      return path;
    }

    /// <summary>
    /// Keeps only the text after the last invalid file-name character, e.g. "a:b.txt" gives
    /// "b.txt", and a name ending in an invalid character gives an empty string. A name with no
    /// invalid characters is returned unchanged, and a null name throws inside the try, so null is
    /// returned.
    /// </summary>
    private string GetValidFileName(string fileName)
    {
      try
      {
        if (fileName.LastIndexOfAny(Path.GetInvalidFileNameChars()) < 0)
        {
          return fileName;
        }
        var lastIndexOfChar = fileName.LastIndexOfAny(Path.GetInvalidFileNameChars());
        return fileName.Substring(lastIndexOfChar + 1, fileName.Length - lastIndexOfChar - 1);
      }
      catch
      {
        return fileName;
      }
    }

    private void GiveUniqueNameToDownloadFile()
    {
      // Any file already on disk gets a new name, whether or not the list holds it; the loop
      // below renames only while the name is taken on disk, so that is the one test needed.
      if (File.Exists(Path.Combine(PopupFileLocation, PopupFileName)))
      {
        // The suffix is rebuilt from the base name on each pass. With "file.zip" taken, pass 1
        // tries "file (1).zip"; if that is taken too, pass 2 strips " (1).zip" to get "file" back
        // and tries "file (2).zip".
        int copyCounter = 0;

        //Loop until same file name exist
        while (File.Exists(Path.Combine(PopupFileLocation, PopupFileName)))
        {
          copyCounter++;
          string actualFileName;
          if (copyCounter == 1)
          {
            // On the first pass there is no numeric suffix yet, so only the extension is removed.
            actualFileName = Path.GetFileNameWithoutExtension(PopupFileName);
          }
          else
          {
            var strfile = string.Format(" ({0}){1}", copyCounter - 1, Path.GetExtension(PopupFileName));
            actualFileName = PopupFileName.Replace(strfile, "");
          }
          PopupFileName = string.Format("{0} ({1}){2}", actualFileName, copyCounter, Path.GetExtension(PopupFileName));
        }
      }
    }

    /// <summary>
    /// With --demo on the command line, it deletes three fixed files and the saved item file, then
    /// starts three fixed downloads. After that, each recovered item is added unless an equal item
    /// is already listed, which prevents duplicates if the recovery data also holds items just
    /// created here.
    /// </summary>
    private void InitializeDownloads()
    {
      var args = Environment.GetCommandLineArgs();

      if (args.Contains("--demo"))
      {
        if (File.Exists(@"C:\Temp\100MB.zip")) { File.Delete(@"C:\Temp\100MB.zip"); }
        if (File.Exists(@"C:\Temp\200MB.zip")) { File.Delete(@"C:\Temp\200MB.zip"); }
        if (File.Exists(@"C:\Temp\FileZilla_3.33.0_win64-setup.exe")) { File.Delete(@"C:\Temp\FileZilla_3.33.0_win64-setup.exe"); }
        if (File.Exists(AppConstant.DownloadItemFilePath)) { File.Delete(AppConstant.DownloadItemFilePath); }

        CreateDownloadItem("http://ipv4.download.thinkbroadband.com/100MB.zip", @"C:\Temp\100MB.zip");
        CreateDownloadItem("http://ipv4.download.thinkbroadband.com/200MB.zip", @"C:\Temp\200MB.zip");
        CreateDownloadItem("https://dl3.cdn.filezilla-project.org/client/FileZilla_3.33.0_win64-setup.exe", @"C:\Temp\FileZilla_3.33.0_win64-setup.exe");
      }

      foreach (var item in RecoverDownloadService.RecoverData)
      {
        if (!DownloadItemList.Any(a => a.Equals(item)))
        {
          DownloadItemList.Add(item);
          // Completed and paused items are only shown; every other status gets a fresh download
          // handed to Resume.
          if (item.Status != DownloadStatus.Completed && item.Status != DownloadStatus.Paused)
          {
            // One download that cannot be resumed does not keep the others from being restored.
            try
            {
              var download = DownloaderService.PerformDownload(item.Url, item.FilePath);
              item.Resume(download);
            }
            catch (Exception ex)
            {
              Log.Error(ex.Message, ex);
            }
          }
        }
      }
    }

    /// <summary>
    /// Resets both validation messages and shows the main content, then sets the URL, which fills
    /// the name and folder through the setter before they are computed again below. A non-empty URL
    /// either starts the download at once or shows the popup; an empty one hides the popup.
    /// </summary>
    private void InitializeUi(string downloadUrl)
    {
      HideErrorURL();
      HideErrorLoc();
      SettingIsVisible = Visibility.Collapsed;
      MainContentIsVisible = Visibility.Visible;
      PopupUrl = downloadUrl;
      if (!string.IsNullOrEmpty(PopupUrl))
      {
        PopupFileName = GetValidFileName(Path.GetFileName(PopupUrl));
        PopupFileLocation = GetDownloadFolderPath();

        if (SkipConsent)
        {
          // DownloadClick catches its own failures and shows them as validation errors, so nothing
          // from it is thrown back here.
          DownloadClick(this);
        }
        else
        {
          ShowPopup();
        }
      }
      else
      {
        HidePopup();
      }
    }

    private void MainWin_ClosedTriggered(object sender, EventArgs e)
    {
      // Only items with Running status are stopped; paused and completed items are left as they
      // are.
      StopAllRunningItemsBeforeShutdown();
    }

    private void MainWin_ShowWindowTriggered(object sender, EventArgs e)
    {
      // A null argument passes the cast and is then skipped by the check below.
      var Args = (WindowEventArgs)e;
      if (Args != null)
      {
        RequestedFileDownloadUrl = Args.FileDownloadUrl;
        // Replaces the auto-launch setting for every later completion, including downloads already
        // running.
        LaunchDownloadOnComplete = Args.LaunchDownloads;
        InitializeUi(RequestedFileDownloadUrl);
      }
    }

    private void NewDownloadClick(object obj)
    {
      // Only the folder is reset here; the URL and name keep whatever is left in them, which
      // HidePopup normally cleared.
      PopupFileLocation = GetDownloadFolderPath();
      ShowPopup();
    }

    private void OpenFolderPicker(object obj)
    {
      using (var dialog = new FolderBrowserDialog())
      {
        // The dialog opens at the default folder rather than the current popup folder, and
        // cancelling leaves the location unchanged.
        dialog.SelectedPath = GetDownloadFolderPath();
        if (dialog.ShowDialog() == DialogResult.OK)
        {
          PopupFileLocation = dialog.SelectedPath;
        }
      }
    }

    private void PauseItemClick(object obj)
    {
      // Completed items are filtered out again even though CanPerformClick already requires every
      // selected item to be Running.
      var list = DownloadItemList.Where(a => a.IsSelected && a.Status != DownloadStatus.Completed).ToList();
      list.ForEach(item =>
      {
        item.Pause();
        item.Speed = "Paused";
        // Deselecting disables Pause for these items again, because CanPerformClick finds no
        // selection.
        item.IsSelected = false;
      });
    }

    private void ResumeItemDownloadClick(object obj)
    {
      var list = DownloadItemList.Where(a => a.IsSelected && a.Status != DownloadStatus.Completed).ToList();
      list.ForEach(item =>
      {
        // Each item gets a new IDownload from DownloaderService. If this throws, ForEach stops and
        // the items after it stay selected and are not resumed.
        var download = DownloaderService.PerformDownload(item.Url, item.FilePath);
        item.Resume(download);
        item.IsSelected = false;
      });
    }

    private void SettingItemClick(object obj)
    {
      MainContentIsVisible = Visibility.Collapsed;
      SettingIsVisible = Visibility.Visible;
    }

    private void StopAllRunningItemsBeforeShutdown()
    {
      //Validation if download item is null
      if (DownloadItemList == null)
      {
        return;
      }

      var list = DownloadItemList.Where(a => a.Status == DownloadStatus.Running);
      list.ToList().ForEach(item =>
      {
        item.Stop();
      });
    }

    private void UrlChanged(string downloadUrl)
    {
      // Checks PopupUrl instead of the parameter; when called from the setter the two are equal,
      // because the field is assigned first.
      if (!string.IsNullOrEmpty(PopupUrl))
      {
        PopupFileName = GetValidFileName(Path.GetFileName(PopupUrl));
        PopupFileLocation = GetDownloadFolderPath();
      }
      else
      {
        HidePopup();
      }
    }

    #endregion
  }
}
