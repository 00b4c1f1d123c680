/*
 * Runs podcast media downloads one at a time through a single web client. Each request creates a
 * job, registers it with the progress manager and queues it; a job starts at once only when
 * nothing else is downloading. When a transfer ends, DownloadFileCompleted sorts the outcome and
 * may retry a 401 with credentials from the user. It then dequeues the next job that is not
 * cancelled and starts it on the WPF dispatcher, or clears IsUsing and raises EndAllCallback. A
 * timer that restarts on every progress event cancels a transfer that stalls.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;
using System.Data;
using System.Collections.Generic;
using Evvinor.Interface.Util;
using Evvinor.Plugin.Podcaster.ViewModel;
using Evvinor.Interface.MainUI;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Timers;

namespace Evvinor.Plugin.Podcaster.Util
{
	public class PobcastDownloadManager : IDisposable
	{
		public delegate void OnStartDownloadCallBack();

		public delegate void OnEndAllDownloadCallBack();

		/// <summary>
		/// Milliseconds without progress after which the stall timer cancels the transfer.
		/// </summary>
		private const int _timeout = 30000;

		public event PobcastDownloadManager.OnStartDownloadCallBack StartCallback;

		public event PobcastDownloadManager.OnEndAllDownloadCallBack EndAllCallback;

		private ILogger _logger;

		private IProgressManager _progressManager;

		private Queue<DownloadMediaJob> _mediaJobQueue;

		/// <summary>
		/// The job the web client is working on, or null when idle. It is cleared and refilled only
		/// in DownloadFileCompleted and RequestDownloadMedia.
		/// </summary>
		private DownloadMediaJob _currentJob;

		private PodcastWebClient _webClient;

		/// <summary>
		/// Set when a download starts. Cleared when the queue runs dry or when everything is
		/// cancelled.
		/// </summary>
		public bool IsUsing;

		/// <summary>
		/// Restarted on each start and on each progress event. When it elapses, it cancels the
		/// client, which then reports a cancelled completion. System.Timers.Timer raises Elapsed on
		/// a thread-pool thread.
		/// </summary>
		private Timer _endTimer;

		/// <summary>
		/// Filled by ref from the credential prompt. If it is true and the next attempt succeeds,
		/// the ID and password are stored for that URL. It is reset after every completion.
		/// </summary>
		private bool isSaveCred;

		public PobcastDownloadManager(ILogger logger, IProgressManager progressManager)
		{
			_webClient = new PodcastWebClient();
			_webClient.DownloadProgressChanged += DownloadProgressChanged;
			_webClient.DownloadFileCompleted += DownloadFileCompleted;
			_webClient.Disposed += _webClient_Disposed;
			_logger = logger;
			_progressManager = progressManager;
			_mediaJobQueue = new Queue<DownloadMediaJob>();
			_endTimer = new Timer(_timeout);
			_endTimer.Elapsed += ElapsedEventHandler;
		}

		/// <summary>
		/// Returns None both when the job starts and when it waits in the queue, and WrongUrl when
		/// starting it threw before the client became busy. Any other exception is logged, and the
		/// result reflects that failure instead.
		/// </summary>
		public MediaDownloadResult RequestDownloadMedia(DataRow mediaRow, string downloadRootPath, CompleteMediaDownload onComplete, JobFrom from)
		{
			MediaDownloadResult result;
			try
			{
				lock (_mediaJobQueue)
				{
					DownloadMediaJob downloadMediaJob = new DownloadMediaJob(mediaRow, downloadRootPath, onComplete, from);
					_mediaJobQueue.Enqueue(downloadMediaJob);
					downloadMediaJob.Aborted += Job_Aborted;
					downloadMediaJob.Completed += Job_Completed;
					_progressManager.RegisterTask(downloadMediaJob);
					// A queued job waits here and is started later by DownloadFileCompleted.
					if (!_webClient.IsBusy && _currentJob == null)
					{
						_currentJob = _mediaJobQueue.Dequeue();
						_currentJob.Start();
						if (StartCallback != null)
						{
							StartCallback();
						}
						IsUsing = true;
						try
						{
							// new Uri throws on a malformed URL, before any request is made.
							_webClient.DownloadFileAsync(new Uri(_currentJob.DownloadURL), _currentJob.DownloadPath);
							_endTimer.Stop();
							_endTimer.Start();
						}
						catch (Exception innerException)
						{
							// A busy client will raise its own completion. Otherwise the
							// completion path runs by hand, so the job is aborted and the next
							// queued job still starts. The lock can be re-entered on the same
							// thread.
							if (_webClient.IsBusy)
							{
								_webClient.CancelAsync();
							}
							else
							{
								DownloadFileCompleted(null, new AsyncCompletedEventArgs(innerException, cancelled: true, null));
								return MediaDownloadResult.WrongUrl;
							}
						}
					}
				}
				result = MediaDownloadResult.None;
			}
			catch (WebException ex)
			{
				Log("RequestDownloadMedia FAIL - " + ex.Status);
				result = MediaDownloadResult.NetworkError;
			}
			catch (Exception ex)
			{
				Log("RequestDownloadMedia FAIL - " + ex.Message);
				result = MediaDownloadResult.Unknown;
			}
			return result;
		}

		/// <summary>
		/// Unsubscribes first, so it runs at most once per job.
		/// </summary>
		private void Job_Completed(ITaskProvider obj)
		{
			obj.Completed -= Job_Completed;
			if (obj is DownloadMediaJob downloadMediaJob)
			{
				downloadMediaJob.Success();
			}
		}

		/// <summary>
		/// For the current job, the client is cancelled as well so that its completion path moves
		/// the queue on. A queued job is only cancelled and stays in the queue until the dequeue
		/// loop skips it.
		/// </summary>
		private void Job_Aborted(ITaskProvider obj)
		{
			obj.Aborted -= Job_Aborted;
			if (obj is DownloadMediaJob downloadMediaJob)
			{
				lock (_mediaJobQueue)
				{
					if (_currentJob == downloadMediaJob)
					{
						_currentJob.Cancel();
						_webClient.CancelAsync();
					}
					else
					{
						downloadMediaJob.Cancel();
					}
				}
			}
		}

		/// <summary>
		/// Marks the current job and every queued job as cancelled, removes them from the progress
		/// manager and aborts them. The queue itself is not emptied; DownloadFileCompleted drops
		/// cancelled entries when it dequeues.
		/// </summary>
		public void RequestCancelAllMedia()
		{
			List<DownloadMediaJob> list = new List<DownloadMediaJob>();
			lock (_mediaJobQueue)
			{
				if (_currentJob != null)
				{
					_endTimer.Stop();
					_currentJob.Status = DownloadMediaJob.CurrentJobStatus.isCanceled;
					_progressManager.DeRegisterTask(_currentJob);
					list.Add(_currentJob);
				}
				if (_mediaJobQueue.Count > 0)
				{
					foreach (DownloadMediaJob item in _mediaJobQueue)
					{
						item.Status = DownloadMediaJob.CurrentJobStatus.isCanceled;
						_progressManager.DeRegisterTask(item);
						list.Add(item);
					}
				}
				// Abort runs only after the queue has been fully enumerated.
				list.ForEach(delegate(DownloadMediaJob item)
				{
					((ITaskProvider)item).Abort();
				});
				if (EndAllCallback != null)
				{
					EndAllCallback();
				}
				// Cleared at once, even though the client's cancelled completion may still arrive.
				IsUsing = false;
			}
			list.Clear();
		}

		/// <summary>
		/// Null input does nothing. Each row is compared with the current job and with every queued
		/// job.
		/// </summary>
		public void RequestCancelMedia(DataRow[] mediaRows)
		{
			if (mediaRows != null)
			{
				lock (_mediaJobQueue)
				{
					List<DownloadMediaJob> list = new List<DownloadMediaJob>();
					foreach (DataRow mediaRow in mediaRows)
					{
						if (_currentJob != null && _currentJob.IsSame(mediaRow))
						{
							lock (_currentJob)
							{
								_endTimer.Stop();
								_currentJob.Status = DownloadMediaJob.CurrentJobStatus.isCanceled;
								_progressManager.DeRegisterTask(_currentJob);
								list.Add(_currentJob);
							}
						}
						foreach (DownloadMediaJob item in _mediaJobQueue)
						{
							if (item.IsSame(mediaRow))
							{
								item.Status = DownloadMediaJob.CurrentJobStatus.isCanceled;
								_progressManager.DeRegisterTask(item);
								list.Add(item);
							}
						}
					}
					list.ForEach(delegate(DownloadMediaJob item)
					{
						((ITaskProvider)item).Abort();
					});
				}
			}
		}

		/// <summary>
		/// The current job is checked first. Otherwise the last queued job that matches is the only
		/// one cancelled.
		/// </summary>
		public void RequestCancelMedia(DataRow mediaRow)
		{
			lock (_mediaJobQueue)
			{
				if (_currentJob != null && _currentJob.IsSame(mediaRow))
				{
					lock (_currentJob)
					{
						_endTimer.Stop();
						_currentJob.Status = DownloadMediaJob.CurrentJobStatus.isCanceled;
						_progressManager.DeRegisterTask(_currentJob);
						((ITaskProvider)_currentJob).Abort();
					}
				}
				else
				{
					DownloadMediaJob downloadMediaJob = null;
					foreach (DownloadMediaJob item in _mediaJobQueue)
					{
						if (item.IsSame(mediaRow))
						{
							downloadMediaJob = item;
						}
					}
					if (downloadMediaJob != null)
					{
						downloadMediaJob.Status = DownloadMediaJob.CurrentJobStatus.isCanceled;
						_progressManager.DeRegisterTask(downloadMediaJob);
						((ITaskProvider)downloadMediaJob).Abort();
					}
				}
			}
		}

		/// <summary>
		/// Fires after 30000 ms with no progress event; CancelAsync makes the completion report
		/// Cancelled.
		/// </summary>
		private void ElapsedEventHandler(object sender, ElapsedEventArgs e)
		{
			if (_webClient.IsBusy)
			{
				_webClient.CancelAsync();
			}
		}

		/// <summary>
		/// Deletes the partial file and closes the timer only if the current job was cancelled at
		/// the time the client was disposed.
		/// </summary>
		private void _webClient_Disposed(object sender, EventArgs e)
		{
			_webClient.Disposed -= _webClient_Disposed;
			if (_currentJob != null && _currentJob.Status == DownloadMediaJob.CurrentJobStatus.isCanceled)
			{
				try
				{
					if (File.Exists(_currentJob.DownloadPath))
					{
						File.Delete(_currentJob.DownloadPath);
					}
					_endTimer.Elapsed -= ElapsedEventHandler;
					_endTimer.Close();
					_endTimer.Dispose();
				}
				catch
				{
					Log("Canceled file remove FAIL!! - " + _currentJob.DownloadPath);
				}
			}
		}

		/// <summary>
		/// Each event restarts the stall timer, so a transfer only times out after 30 s with no
		/// data.
		/// </summary>
		private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			_currentJob.SetProgressValue(e.ProgressPercentage);
			_currentJob.DownloadLength = e.BytesReceived;
			_endTimer.Stop();
			_endTimer.Start();
		}

		/// <summary>
		/// Success completes the job. A failure deletes the partial file and, unless the job was
		/// cancelled, sets a status for it. A 401 can restart the same job and return early; every
		/// other path clears _currentJob and advances the queue.
		/// </summary>
		private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			_endTimer.Stop();
			DownloadMediaJob downloadMediaJob = null;
			if (!e.Cancelled && e.Error == null)
			{
				((ITaskProvider)_currentJob).Complete();
				_progressManager.DeRegisterTask(_currentJob);
				// Saved only when the user ticked save in the prompt and the client holds a
				// non-empty ID and password.
				if (isSaveCred && !string.IsNullOrEmpty(_webClient.CurrentFileCredID) && !string.IsNullOrEmpty(_webClient.CurrentFileCredPW))
				{
					CredManager.Instance.SetCredInfo(_currentJob.DownloadURL, _webClient.CurrentFileCredID, _webClient.CurrentFileCredPW);
				}
				_webClient.CurrentFileCredID = string.Empty;
				_webClient.CurrentFileCredPW = string.Empty;
				isSaveCred = false;
			}
			else
			{
				// The partial file is removed on every failure, including a cancellation.
				isSaveCred = false;
				try
				{
					if (File.Exists(_currentJob.DownloadPath))
					{
						File.Delete(_currentJob.DownloadPath);
					}
				}
				catch
				{
					Log("Canceled file remove FAIL!! - " + _currentJob.DownloadPath);
				}
				// A job already marked cancelled was aborted by whoever cancelled it, so it gets
				// no status and is not aborted again.
				if (_currentJob.Status != DownloadMediaJob.CurrentJobStatus.isCanceled)
				{
					if (e.Error != null)
					{
						Log(e.Error.ToString());
					}
					if (e.Error is WebException)
					{
						Log((e.Error as WebException).Status.ToString());
					}
					// Checked in order: timeout, 404, 401, then a socket timeout inside the
					// WebException. Anything else becomes cancelled.
					if (e.Error is WebException && (e.Error as WebException).Status == WebExceptionStatus.Timeout)
					{
						_currentJob.Status = DownloadMediaJob.CurrentJobStatus.isTimeOut;
					}
					else if (e.Error is WebException && (e.Error as WebException).Response is HttpWebResponse && ((e.Error as WebException).Response as HttpWebResponse).StatusCode == HttpStatusCode.NotFound)
					{
						_currentJob.Status = DownloadMediaJob.CurrentJobStatus.isNotFound;
					}
					else if (e.Error is WebException && (e.Error as WebException).Response is HttpWebResponse && ((e.Error as WebException).Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
					{
						string userID = "";
						string passwrd = "";
						PodcastFeedManager.CredUIReturnCodes credUIReturnCodes;
						// With no stored credential, the user is asked. If one is stored and the
						// client still holds an ID and password, those were rejected, so they are
						// removed and the user is asked again. If one is stored but the client
						// holds none, it is reused without a prompt.
						CredManager.CredInfo credInfo = CredManager.Instance.GetCredInfo(_currentJob.DownloadURL);
						if (credInfo == null)
						{
							credUIReturnCodes = PodcastFeedManager.AskCredential(new Uri(_currentJob.DownloadURL), ref userID, ref passwrd, ref isSaveCred);
						}
						else if (!string.IsNullOrEmpty(_webClient.CurrentFileCredID) && !string.IsNullOrEmpty(_webClient.CurrentFileCredPW))
						{
							_webClient.CurrentFileCredID = string.Empty;
							_webClient.CurrentFileCredPW = string.Empty;
							CredManager.Instance.RemoveCred(_currentJob.DownloadURL);
							credUIReturnCodes = PodcastFeedManager.AskCredential(new Uri(_currentJob.DownloadURL), ref userID, ref passwrd, ref isSaveCred);
						}
						else
						{
							userID = credInfo.UserID;
							passwrd = credInfo.UserPW;
							credUIReturnCodes = PodcastFeedManager.CredUIReturnCodes.NO_ERROR;
						}
						// The same job is restarted on the dispatcher. Returning here keeps
						// _currentJob set and skips the queue advance below.
						if (credUIReturnCodes == PodcastFeedManager.CredUIReturnCodes.NO_ERROR)
						{
							_webClient.CurrentFileCredID = userID;
							_webClient.CurrentFileCredPW = passwrd;
							if (Application.Current != null)
							{
								Action retryDownload = delegate
								{
									_currentJob.Start();
									_webClient.DownloadFileAsync(new Uri(_currentJob.DownloadURL), _currentJob.DownloadPath);
									_endTimer.Stop();
									_endTimer.Start();
								};
								Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, retryDownload);
							}
							return;
						}
						// Reached when the prompt returned anything other than NO_ERROR.
						_currentJob.Status = DownloadMediaJob.CurrentJobStatus.isAuthFail;
					}
					else if (e.Error is WebException && e.Error.InnerException != null)
					{
						if (e.Error.InnerException is SocketException && (e.Error.InnerException as SocketException).SocketErrorCode == SocketError.TimedOut)
						{
							_currentJob.Status = DownloadMediaJob.CurrentJobStatus.isTimeOut;
						}
						else
						{
							Log(e.Error.InnerException.ToString());
							_currentJob.Status = DownloadMediaJob.CurrentJobStatus.isCanceled;
						}
					}
					else
					{
						_currentJob.Status = DownloadMediaJob.CurrentJobStatus.isCanceled;
					}
					// Only failures the manager itself found are aborted below.
					downloadMediaJob = _currentJob;
				}
			}
			// Cleared so that the next job does not send this job's credentials.
			_webClient.CurrentFileCredID = string.Empty;
			_webClient.CurrentFileCredPW = string.Empty;
			_currentJob = null;
			if (downloadMediaJob != null)
			{
				((ITaskProvider)downloadMediaJob).Abort();
			}
			lock (_mediaJobQueue)
			{
				if (_mediaJobQueue.Count > 0)
				{
					// At most count entries are dequeued, and cancelled ones are dropped. For
					// example, a queue of cancelled, cancelled, waiting leaves the third job
					// current and the queue empty. If every entry was cancelled, _currentJob stays
					// null.
					int count = _mediaJobQueue.Count;
					for (int i = 0; i < count; i++)
					{
						_currentJob = _mediaJobQueue.Dequeue();
						if (_currentJob.Status != DownloadMediaJob.CurrentJobStatus.isCanceled)
						{
							break;
						}
						_currentJob = null;
					}
					if (_currentJob != null && Application.Current != null)
					{
						// Starts on the dispatcher, not inside the client's completion event, so
						// the client is no longer busy when DownloadFileAsync is called. A URL
						// that throws runs the completion path by hand, as the first job's does.
						Action startNextDownload = delegate
						{
							_currentJob.Start();
							try
							{
								_webClient.DownloadFileAsync(new Uri(_currentJob.DownloadURL), _currentJob.DownloadPath);
								_endTimer.Stop();
								_endTimer.Start();
							}
							catch (Exception innerException)
							{
								DownloadFileCompleted(null, new AsyncCompletedEventArgs(innerException, cancelled: true, null));
							}
						};
						Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, startNextDownload);
					}
				}
				// Also reached when the queue was already empty.
				if (_currentJob == null)
				{
					IsUsing = false;
					if (EndAllCallback != null)
					{
						EndAllCallback();
					}
				}
			}
		}

		/// <summary>
		/// Cancels everything only while a transfer is running, then detaches the handlers.
		/// Disposing the client raises its Disposed event, which runs _webClient_Disposed.
		/// </summary>
		public void Dispose()
		{
			if (_webClient.IsBusy)
			{
				RequestCancelAllMedia();
			}
			_webClient.DownloadProgressChanged -= DownloadProgressChanged;
			_webClient.DownloadFileCompleted -= DownloadFileCompleted;
			_webClient.Dispose();
		}

		private void Log(string message)
		{
			if (_logger != null)
			{
				// Adds a fixed prefix and logs at level 3. Nothing is written when no logger was
				// given.
				_logger.Log($"[NEW Podcaster] : {message}", 3);
			}
		}
	}
}
