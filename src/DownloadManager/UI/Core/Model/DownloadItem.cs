namespace DownloadManager.UI.Core.Model
{
	#region General Usings

	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Threading;

	#endregion

	#region Vendor Usings

	using log4net;
	using Newtonsoft.Json;
	using Toqe.Downloader.Business.Contract;
	using Toqe.Downloader.Business.Contract.Events;
	using Toqe.Downloader.Business.Observer;

	#endregion

	#region Application Usings

	using DownloadManager.UI.Commands;
	using DownloadManager.UI.Core.Helpers;
	using DownloadManager.UI.Core.Model.DownloadItems;

	#endregion

	public class DownloadItem : System.ComponentModel.INotifyPropertyChanged, IDownloadItem
	{
		#region Fields

		// Create a logger for use in this class
		protected static readonly ILog log = LogManager.GetLogger(typeof(DownloadItem));

		/// <summary>
		/// Held by the monitoring loop for its whole run, so only one loop per item can be in the
		/// loop at a time.
		/// </summary>
		private readonly object LockObj = new object();

		private string _added;

		private bool _isMonitoring = true;

		private Helpers.DownloadStatus _status;

		private Toqe.Downloader.Business.Contract.IDownload _download;

		private string _downloadedSize;

		private double _downloadedSizeInMegaBytes;

		private string _filePath;

		private bool _isSelected;

		private DownloadProgressMonitor _progressMonitor;

		private string _remainingTime;

		private int _remainingTimeProgress;

		private string _size;

		private long _sizeInBytes;

		private double _sizeInMegaBytes;

		private DownloadSpeedMonitor _speedMonitor;

		private string _speed;

		private int _speedInBytesPerSecond;

		private double _speedInMegaBytesPerSecond;

		#endregion

		#region Constructors

		public DownloadItem()
		{
			this.Status = DownloadStatus.Awaiting;
		}

		/// <summary>
		/// Takes another item's values.
		/// </summary>
		public DownloadItem(IDownloadItem item)
		{
			this.Url = item.Url;
			this.FilePath = item.FilePath;
			this.Status = item.Status;
			this.Speed = item.Speed;
			this.IsSelected = item.IsSelected;
		}

		public DownloadItem(string url, string filePath, IDownload download)
		{
			this.Url = url;
			this.FilePath = filePath;

			// Set standard properties
			this.Status = DownloadStatus.Awaiting;
			// The constructor attaches and starts the download immediately, so creating an item
			// begins downloading.
			this._isMonitoring = true;

			// Algemeen
			this._sizeInMegaBytes = Helpers.ConversionHelper.ToMegaBytes(
				(System.IO.File.Exists(this.FilePath)) ? new FileInfo(this.FilePath).Length : 0L);
			// Size is read from an existing file at the target path. When there is no such file,
			// "???" is shown until the monitoring loop reports a total.
			this.Size = (this._sizeInMegaBytes > 0) ? string.Format("{0} MB", this._sizeInMegaBytes) : "???";

			// Speed
			this.Speed = "Requesting...";

			// Downloaded size
			this.DownloadedSize = "0.0 MB";

			// RemainingTime
			this.RemainingTime = "???";
			this.RemainingTimeProgress = 0;

			// Added at
			this.Added = DateTime.Now.ToShortDateString();

			// Not selected by default
			this.IsSelected = false;

			// Attach download and start when finished
			this.AttachDownload(download);
		}

		#endregion

		#region Public Events

		/// <summary>
		/// The current download completed.
		/// </summary>
		[JsonIgnore]
		public EventHandler CurrentDownloadCompleted { get; set; }

		/// <summary>
		/// Indien er een verandering is aan een van de eigenschappen
		/// 
		/// Informeer dit aan de clients
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Public Properties

		/// <summary>
		/// The date of adding.
		/// </summary>
		public string Added
		{
			get { return this._added; }

			set
			{
				this._added = value;

				// Need to update it in realtime
				this.OnPropertyChanged("Added");
			}
		}

		/// <summary>
		/// Informeert over de status van de bestand
		/// </summary>
		public Helpers.DownloadStatus Status
		{
			get { return this._status; }

			set
			{
				this._status = value;

				// Completed is final for display purposes. Monitoring stops, progress is pinned at
				// 100, and the speed and downloaded-size text are replaced.
				if (this._status == Helpers.DownloadStatus.Completed)
				{
					// Stop monitoring
					this._isMonitoring = false;

					// Set the default description for speed
					this.Speed = Helpers.DownloadStatusDescription.GetDescription(this._status);

					// Pinned to 100 because the monitoring loop breaks before it can set the final
					// percentage.
					this.RemainingTimeProgress = 100;

					// Set the download in the standard output format
					this.DownloadedSize = Helpers.DownloadStatusDescription.GetDescription(this._status);
				}

				// Need to update it in realtime
				this.OnPropertyChanged("Status");
			}
		}

		/// <summary>
		/// Geeft de buffer grootte van de download aan
		/// </summary>
		public string DownloadedSize
		{
			get { return this._downloadedSize; }

			set
			{
				this._downloadedSize = value;

				// Need to update it in realtime
				this.OnPropertyChanged("DownloadedSize");
			}
		}

		public double DownloadedSizeInMegaBytes
		{
			get { return this._downloadedSizeInMegaBytes; }

			set
			{
				this._downloadedSizeInMegaBytes = value;

				// Need to update it in realtime
				this.OnPropertyChanged("DownloadedSizeInMegaBytes");
			}
		}

		/// <summary>
		/// De bestandsnaam van de download
		/// </summary>
		public string FileName
		{
			get
			{
				// Bestandsnaam bepalen van het bestandspad
				if (string.IsNullOrEmpty(this.FilePath))
				{
					return string.Empty;
				}

				return Path.GetFileName(this.FilePath);
			}
		}

		/// <summary>
		/// Het pad waar de download heen gaat
		/// </summary>
		public string FilePath
		{
			get { return this._filePath; }

			set
			{
				this._filePath = value;

				// Need to update it in realtime
				this.OnPropertyChanged("FilePath");
			}
		}

		/// <summary>
		/// De URL van de icoon van het bestand
		/// </summary>
		public string IconUrl
		{
			get
			{
				// .zip bestanden
				if (Path.GetExtension(this.FileName) == ".zip")
				{
					// Extensions are compared case-sensitively, so ".ZIP" falls through to the
					// default icon.
					return "Themes/ICON ZIP.png";
				}

				// Application bestanden
				if (Path.GetExtension(this.FileName) == ".exe" || Path.GetExtension(this.FileName) == ".msi")
				{
					return "Themes/ICON APP.png";
				}

				// .mp3 bestanden
				if (Path.GetExtension(this.FileName) == ".mp3")
				{
					return "Themes/ICON MP3.png";
				}

				// Afbeeldingen bestanden
				if (Path.GetExtension(this.FileName) == ".png" || Path.GetExtension(this.FileName) == ".jpg"
				    || Path.GetExtension(this.FileName) == ".jpeg" || Path.GetExtension(this.FileName) == ".bmp"
				    || Path.GetExtension(this.FileName) == ".gif")
				{
					return "Themes/ICON IMG.png";
				}

				// Any unknown extension gets the application icon.
				return "Themes/ICON APP.png";
			}
		}

		/// <summary>
		/// Bepaalt of de item in de main view is geselecteerd
		/// </summary>
		public bool IsSelected
		{
			get { return this._isSelected; }

			set
			{
				this._isSelected = value;

				// Need to update it in realtime
				this.OnPropertyChanged("IsSelected");
			}
		}

		/// <summary>
		/// The launch downloaded file command.
		/// </summary>
		[JsonIgnore]
		public RelayCommand LaunchDownloadedFileCommand
		{
			// A new command object is created on every get.
			get { return new RelayCommand(this.LaunchDownloadedFileClick, this.CanLaunchDownloadedFileClick); }
		}

		/// <summary>
		/// The open folder command.
		/// </summary>
		[JsonIgnore]
		public RelayCommand OpenFolderCommand
		{
			get { return new RelayCommand(this.OpenFolderClick, this.CanOpenFolderClick); }
		}

		public string RemainingTime
		{
			get { return this._remainingTime; }

			set
			{
				this._remainingTime = value;

				// Need to update it in realtime
				this.OnPropertyChanged("RemainingTime");
			}
		}

		public int RemainingTimeProgress
		{
			get { return this._remainingTimeProgress; }

			set
			{
				this._remainingTimeProgress = value;

				// Need to update it in realtime
				this.OnPropertyChanged("RemainingTimeProgress");
			}
		}

		/// <summary>
		/// De grootte van het bestand
		/// </summary>
		public string Size
		{
			get { return this._size; }

			set
			{
				this._size = value;

				// Need to update it in realtime
				this.OnPropertyChanged("Size");
			}
		}

		public double SizeInMegaBytes
		{
			get { return this._sizeInMegaBytes; }

			set
			{
				this._sizeInMegaBytes = value;

				// Need to update it in realtime
				this.OnPropertyChanged("SizeInMegaBytes");
			}
		}

		/// <summary>
		/// De download snelheid van het bestand
		/// </summary>
		public string Speed
		{
			get { return this._speed; }

			set
			{
				// Omdat we per seconde een aanvraag doen, moet de snelheid op 0/s worden genomen
				if (this.Status == DownloadStatus.Completed)
				{
					this._speed = Helpers.DownloadStatusDescription.GetDescription(DownloadStatus.Completed);
				}
				else
				{
					this._speed = value;
				}

				// Need to update it in realtime
				this.OnPropertyChanged("Speed");
			}
		}

		public double SpeedInMegaBytesPerSecond
		{
			get { return this._speedInMegaBytesPerSecond; }

			set
			{
				this._speedInMegaBytesPerSecond = value;

				// Need to update it in realtime
				this.OnPropertyChanged("SpeedInMegaBytesPerSecond");
			}
		}

		/// <summary>
		/// Het eind URL van het bestand
		/// </summary>
		public string Url { get; set; }

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// The equals.
		/// </summary>
		/// <param name="item">
		/// The item.
		/// </param>
		/// <returns>
		/// The System.Boolean.
		/// </returns>
		public bool Equals(IDownloadItem item)
		{
			// Only item with the same URL and file path are the same files
			return this.Url == item.Url && this.FilePath == item.FilePath;
		}

		/// <summary>
		/// Hervat de download
		/// </summary>
		public virtual void Resume(IDownload download)
		{
			// Update user interface frequently
			this._isMonitoring = true;

			// Attach the download monitors
			this.AttachDownload(download, false);

			// Check progress at resume
			if (this.GetProgressCount() == 100)
			{
				// File is downloaded completely
				this.Status = DownloadStatus.Completed;

				if (File.Exists(this.FilePath))
				{
					this.Size = string.Format(
						"{0} MB", 
						Helpers.ConversionHelper.ToMegaBytes(new FileInfo(this.FilePath).Length));
				}
			}
			else
			{
				// Reset the internet speed to 0 KB/s
				this.Status = DownloadStatus.Awaiting;
				this.Speed = "Resuming...";
			}

			// Start the download automatically
			this._download.Start();

			// Update the service
			RecoverDownloadService.Update(this);
		}

		/// <summary>
		/// Pauzeert de download
		/// </summary>
		public virtual void Pause()
		{
			// Detach the download monitors
			this.DettachDownload();

			// Stop the download
			this._download.Stop();

			// It is not running
			this.Status = DownloadStatus.Paused;

			// Zet de DownloadStatusDescription voor Pauze
			this.Speed = Helpers.DownloadStatusDescription.GetDescription(DownloadStatus.Paused);

			// Update the service
			RecoverDownloadService.Update(this);
		}

		/// <summary>
		/// Stopt een downloads
		/// </summary>
		public virtual void Stop()
		{
			// Detach the download monitors
			this.DettachDownload();

			// Stop the download
			this._download.Stop();

			// It is not running
			this.Status = DownloadStatus.Stopped;

			// Set the standard status
			this.Speed = "0 KB/s";

			// Update the service
			RecoverDownloadService.Update(this);
		}

		#endregion

		#region Methods

		/// <summary>
		/// A method that is executed on every change
		/// </summary>
		/// <param name="propertyName">
		/// The property name.
		/// </param>
		protected void OnPropertyChanged(string propertyName)
		{
			// The handler is copied first so a subscriber removed on another thread between the
			// null check and the call cannot cause a null reference.
			System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// The attach download.
		/// </summary>
		/// <param name="download">
		/// The download.
		/// </param>
		private void AttachDownload(IDownload download, bool autoStartDownload = true)
		{
			// Monitor for speed
			this._speedMonitor = new DownloadSpeedMonitor(128);
			// Monitors must be attached before Start, so they observe the download from its first
			// bytes.
			this._speedMonitor.Attach(download);

			// Monitor for progress
			this._progressMonitor = new DownloadProgressMonitor();
			this._progressMonitor.Attach(download);

			// Keep a reference to the download
			this._download = download;

			// Make sure the download notifies we have completed our download
			this._download.DownloadCompleted += this.DownloadCompleted;

			// Make sure the download notifies we have started our download
			this._download.DownloadStarted += this.DownloadStarted;

			if (autoStartDownload)
			{
				// Start the download automatically
				this._download.Start();
			}

			// Monitor the download in background
			Thread monitor = new Thread(this.StartMonitoring);

			// Begin the monitoring - which is fired when the thread starts
			monitor.Start();
		}

		/// <summary>
		/// The dettach download.
		/// </summary>
		private void DettachDownload()
		{
			// Stop monitoring
			this._isMonitoring = false;

			// Monitor for speed: the attached one is detached before a fresh one replaces it
			this._speedMonitor.DetachAll();
			this._speedMonitor = new DownloadSpeedMonitor(128);

			// Monitor for progress
			this._progressMonitor.DetachAll();
			this._progressMonitor = new DownloadProgressMonitor();

			// Don't notify that we  have completed our download, since the download is looped again
			this._download.DownloadCompleted -= this.DownloadCompleted;

			// Don't notify that we  have started our download, since the download is looped again
			this._download.DownloadStarted -= this.DownloadStarted;
		}

		private bool CanLaunchDownloadedFileClick(object arg)
		{
			// Het moet een afgesloten bestand en bestaan
			return this.Status == Helpers.DownloadStatus.Completed && System.IO.File.Exists(this.FilePath);
		}

		private bool CanOpenFolderClick(object arg)
		{
			return true;
		}

		/// <summary>
		/// The download completed.
		/// </summary>
		/// <param name="args">
		/// The args.
		/// </param>
		private void DownloadCompleted(DownloadEventArgs args)
		{
			// Stop monitoring
			this._isMonitoring = false;

			// Update status to completed
			this.Status = DownloadStatus.Completed;

			// No longer need to monitor the file if it is running
			this.DettachDownload();

			// Inform that the download is completed
			if (this.CurrentDownloadCompleted != null)
			{
				this.CurrentDownloadCompleted(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The download started.
		/// </summary>
		/// <param name="args">
		/// The args.
		/// </param>
		private void DownloadStarted(DownloadStartedEventArgs args)
		{
			// Set the standard status
			this.Status = DownloadStatus.Running;
		}

		/// <summary>
		/// A method that is called at every change of progress
		/// </summary>
		/// <returns>
		/// The progress count integer
		/// </returns>
		private int GetProgressCount()
		{
			if (this._sizeInMegaBytes == 0)
			{
				return 0;
			}

			// Bepalen we op basis van de downloadgrootte en bestandsgrootte
			return Convert.ToInt32((this._downloadedSizeInMegaBytes / this._sizeInMegaBytes) * 100);
		}

		/// <summary>
		/// Get the remaining time
		/// </summary>
		/// <returns>
		/// The get remaining time.
		/// </returns>
		private double GetRemainingTime()
		{
			// Bepalen met de huidige download speed
			if (this._speedInMegaBytesPerSecond == 0 || (this._sizeInMegaBytes - this._downloadedSizeInMegaBytes) == 0)
			{
				return 0;
			}

			// Remaining megabytes, in kilobytes, divided by the current rate in KB/s, in minutes.
			// For example, 100 of 300 MB at 1024 KB/s gives 200 / 60, about 3.3.
			return (this._sizeInMegaBytes - this._downloadedSizeInMegaBytes) * 1024 / this._speedInMegaBytesPerSecond / 60;
		}

		/// <summary>
		/// Launch downloaded file command.
		/// </summary>
		/// <param name="obj">
		/// The object.
		/// </param>
		private void LaunchDownloadedFileClick(object obj)
		{
			try
			{
				// A Win32Exception, such as when no application is associated with the file, is
				// swallowed. Other exceptions propagate.
				Process.Start(this.FilePath);
			}
			catch (System.ComponentModel.Win32Exception)
			{
				// Do nothing
			}
		}

		/// <summary>
		/// The open folder.
		/// </summary>
		/// <param name="obj">
		/// The object.
		/// </param>
		private void OpenFolderClick(object obj)
		{
			// This is always enabled, so it is reached even when FilePath has no directory part.
			Process.Start(Path.GetDirectoryName(this.FilePath));
		}

		/// <summary>
		/// The start monitoring.
		/// </summary>
		private void StartMonitoring()
		{
			// Fix at synchronistation with DownloadManager.UI.Monitor
			lock (this.LockObj)
			{
				// Runs once per second on its own thread until _isMonitoring goes false, which
				// happens when Status becomes Completed, the download completes, or the download
				// is detached. The loop breaks on its own once the downloaded size reaches a known
				// nonzero total.
				while (this._isMonitoring)
				{
					this._sizeInMegaBytes =
						Helpers.ConversionHelper.ToMegaBytes(
							this._progressMonitor.GetTotalFilesizeInBytes(this._download));

					// While the target file exists its length on disk counts as the downloaded
					// size. The monitor's own byte count is used only before the file appears.
					this._downloadedSizeInMegaBytes = File.Exists(this.FilePath)
						                                  ? Helpers.ConversionHelper.ToMegaBytes(
							                                  new FileInfo(this.FilePath).Length)
						                                  : Helpers.ConversionHelper.ToMegaBytes(
							                                  this._progressMonitor.GetCurrentProgressInBytes(this._download));

					// The value comes from ToKiloBytes, so SpeedInMegaBytesPerSecond actually
					// holds kilobytes per second here. That is why it is formatted as "KB/s"
					// below, and why GetRemainingTime turns megabytes into kilobytes.
					this._speedInMegaBytesPerSecond =
						Helpers.ConversionHelper.ToKiloBytes(this._speedMonitor.GetCurrentBytesPerSecond());

					// A total of zero means the size is still unknown, so a zero-byte download is
					// never treated as completed.
					if (this._downloadedSizeInMegaBytes >= this._sizeInMegaBytes && this._sizeInMegaBytes > 0)
					{
						this.Status = DownloadStatus.Completed;

						if (File.Exists(this.FilePath))
						{
							// Once completed, Size is taken from the file on disk rather than from
							// the reported total.
							this.Size = string.Format(
								"{0} MB", 
								Helpers.ConversionHelper.ToMegaBytes(new FileInfo(this.FilePath).Length));
						}

						// We zijn klaar met het downloaden
						break;
					}

					// Update
					this.Size = string.Format("{0} MB", this._sizeInMegaBytes);
					// This reads the previous completed check: the "MB" value shows while the
					// download is below the total or the total is still unknown. Otherwise the
					// completed description is shown.
					this.DownloadedSize = string.Format(
						"{0} MB", 
						this._downloadedSizeInMegaBytes < this._sizeInMegaBytes || this._sizeInMegaBytes <= 0
							? this._downloadedSizeInMegaBytes.ToString(CultureInfo.CurrentCulture)
							: Helpers.DownloadStatusDescription.GetDescription(DownloadStatus.Completed));

					this.Speed = string.Format(
						"{0} KB/s", 
						this._speedInMegaBytesPerSecond);

					this.RemainingTime = string.Format(
						"{0} Min", 
						this.GetRemainingTime());
					// This is called on the monitoring thread, so PropertyChanged fires off the UI
					// thread. Handlers that touch UI elements must marshal back themselves.
					this.RemainingTimeProgress = this.GetProgressCount();

					// Sets the one-second refresh rate. The lock stays held for the whole loop,
					// including the sleep.
					Thread.Sleep(1000);
				}
			}

			// Stop monitoring
			try
			{
				// Aborting the current thread throws ThreadAbortException right here. The catch
				// logs it, and the runtime then rethrows it at the end of the catch, so the thread
				// ends.
				Thread.CurrentThread.Abort();
			}
			catch (Exception ex)
			{
				log.Error(ex.Message, ex);
			}
		}

		#endregion
	}
}
