/*
 * Writes log messages and exceptions to the console and a log file through Trace, and posts them
 * to an error endpoint picked by message type, either on the calling thread or on a
 * BackgroundWorker. One shared instance is created when the type initializes. Each async post
 * restarts a one-shot 10-second timer. Whichever comes first, the latest post's completion or the
 * timer's tick, runs that post's callback, and a guard lets each callback run at most once. The
 * worker, callback wrapper, completion flag and post URL are fields that each call overwrites.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Timers;

namespace DownloadManagerLibrary
{
	public class Logger
	{
		private TextWriterTraceListener m_consoleTextWriterTraceListener;
		private TextWriterTraceListener m_outputFileTextWriterTraceListener;
		private Uri m_postUrl;

		private Timer m_timer;
		private BackgroundWorker m_backgroundWorker;
		private bool m_postCompleted;
		private PostFinishedCallback m_callback;

		public Logger()
		{
			// A failure here is swallowed so the shared instance is still created, but the steps
			// after the failing one are skipped.
			try
			{
				InitializeTimer();
				InitializeTraceListeners("ApplicationDebug.log");			
				AddTraceListenersToDebug();
				
				m_postCompleted = false;
			}
			catch(Exception)
			{
				// This wont be a high priority error, as the post error is not the main
				// functionality of the log.
			}
		}
			
		public static Uri PostErrorEndpoint{ get; set; }

		public static string OSInfo { get; set; }
		
		/// <summary>
		/// Built during type initialization, so the log file is already open and the listeners
		/// attached by the time Instance returns.
		/// </summary>
		private static readonly Logger s_instance = new Logger();
		public static Logger Instance { get { return s_instance; } }

		public void Log(string message, Exception exception, PostMessageType postMessageType)
		{
			WriteLogToTrace(message, exception, null);
            // GetUrl writes m_postUrl, which the next line reads; PostError sends nothing when the
            // message is empty and the exception is null.
            this.GetUrl(postMessageType);
			Utils.PostError(m_postUrl, message, exception, null);
		}
        
        public void LogAsync(string message, Exception exception, PostMessageType postMessageType)
        {
            this.LogAsync(message, exception, null, postMessageType, null);
        }

		public void LogAsync
            (string message, Exception exception, 
             ICollection<KeyValuePair<string, string>> attributes, PostMessageType postMessageType , PostFinishedCallback callback)
		{
			// Each post's callback runs once: on its completion, or at the timer's tick if it is
			// then the latest post and still running.
			PostFinishedCallback pending = callback;
			PostFinishedCallback finish = () =>
			{
				// Exchange reads and clears pending in one atomic step, so if the completion
				// handler and the timer tick call finish at the same time, only one of them gets
				// the callback.
				PostFinishedCallback once = System.Threading.Interlocked.Exchange(ref pending, null);
				if(once != null)
				{
					once();
				}
			};
			// Overwriting m_callback makes this post the latest one; an earlier post that is still
			// running loses its timer path and gets its callback only when it completes.
			m_callback = finish;

			// The timer is restarted for each post and ticks once, 10 seconds later.
			m_timer.Stop();
			m_timer.Enabled = true;
			m_backgroundWorker = new BackgroundWorker();
            m_backgroundWorker.WorkerSupportsCancellation = true;
			// An exception thrown here, for example by a failed upload, goes to args.Error instead
			// of the caller, so the completed handler below still runs.
			m_backgroundWorker.DoWork += (object sender, DoWorkEventArgs args) =>
			{
				WriteLogToTrace(message, exception, attributes);
                this.GetUrl(postMessageType);
				Utils.PostError(m_postUrl, message, exception, attributes);
			};
			m_backgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs args) =>
			{
				// Only the latest post marks the posts as completed and stops the timer.
				if(m_callback == finish)
				{
					m_timer.Stop();
					m_postCompleted = true;
				}

				finish();
			};

			// Cleared before the worker starts, so a tick treats this post as running until its
			// completion sets the flag.
			m_postCompleted = false;
			m_backgroundWorker.RunWorkerAsync();
		}

		private void InitializeTraceListeners(string outputFileName)
		{
			m_consoleTextWriterTraceListener = new TextWriterTraceListener(Console.Out);
			// File.CreateText empties an existing file, so each process start begins a fresh log;
			// the path is relative to the current working directory.
			m_outputFileTextWriterTraceListener = new TextWriterTraceListener(File.CreateText(outputFileName));			
		}

		private void AddTraceListenersToDebug()
		{
			Trace.Listeners.Add(m_consoleTextWriterTraceListener);		
			Trace.Listeners.Add(m_outputFileTextWriterTraceListener);
		}

		private static void WriteLogToTrace(string message, Exception exception, ICollection<KeyValuePair<string, string>> attributes)
		{
			if(!String.IsNullOrEmpty(message))
			{
				Trace.WriteLine("Message -->> " + message + System.Environment.NewLine);
			}

			if(exception != null && !String.IsNullOrEmpty(exception.ToString()))
			{
				Trace.WriteLine("Exception -->> " + exception + System.Environment.NewLine);
			}

			if(attributes != null && attributes.Count > 0)
			{
				Trace.WriteLine("Attributes -->> ");
				foreach (var attr in attributes)
				{
					Trace.WriteLine(attr.Key + " : " + attr.Value);
				}
			}

			// Flush writes buffered text through to the log file, so entries are not left in
			// memory if the process ends soon after.
			Trace.Flush();			
		}

		private void InitializeTimer()
		{
			m_timer = new Timer();
			// The interval is 10000 ms, and with AutoReset off the timer ticks once per start, on
			// a thread-pool thread.
			m_timer.Interval = 10000;
			m_timer.AutoReset = false;
            m_timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
		}
		
		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if(!m_postCompleted)
			{
				m_backgroundWorker.CancelAsync();

				if(m_callback != null)
				{
					m_callback();
				}
			}
		}

        private void GetUrl(PostMessageType postMessageType)
        {
            switch (postMessageType)
            {
                case PostMessageType.EXCEPTION:
                    {
                        m_postUrl = new Uri(PostErrorEndpoint, "exception.php?v=" + Utils.GetApplicationVersion());
                    }
                    break;
                case PostMessageType.OFFER_FAILED:
                    {
                        m_postUrl = new Uri(PostErrorEndpoint, "failed.php?v="+ Utils.GetApplicationVersion());
                    }
                    break;
                case PostMessageType.LAYOUT_FAILED:
                    {
                        m_postUrl = new Uri(PostErrorEndpoint, "layout_exception.php?v=" + Utils.GetApplicationVersion());
                    }break;
                // Message types without their own case post to the same page as EXCEPTION.
                default:
                    {
                        m_postUrl = new Uri(PostErrorEndpoint, "exception.php?v="+ Utils.GetApplicationVersion());
                    }break;

            }
        }
	}
}
