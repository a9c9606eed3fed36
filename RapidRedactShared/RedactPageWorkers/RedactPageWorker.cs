/*
 * Searches document pages for redaction targets and template regions, and inserts rectangle
 * redaction annotations through event delegates invoked via the Trapeze plug-in. RedactAllPages
 * starts a master worker, registered under key 0, that walks the pages, asks the UI whether each
 * may be searched, and starts a separate page worker per page while throttling how many are
 * registered. Each page worker registers itself in the static WorkersByPageNum table, clears its
 * page, reads page size and resolution, applies search targets and then template redactions, marks
 * the page done, and unregisters in a finally block. Every event sent to the UI goes through
 * SendEvent, which retries busy replies and turns failures into CancelWorkException.
 */
namespace RapidRedact.RedactPageWorkers
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Threading;
	using System.Windows.Forms;
	using OCL_Licensing;
	using OCL_Logging;
	using OCL_Trapeze;

    /// <remarks>
    /// A worker that searches a single page and inserts redactions into the Trapeze plug-in.
    /// </remarks>
    public class RedactPageWorker
	{
		private const string ThreadTimingId = @"Redact-page thread";
		/// <summary>
		/// Registry of running workers keyed by page number, with key 0 holding the master; it is
		/// also the lock object for every locked access below. One worker per key: AddWorker
		/// replaces an existing entry, and RemoveWorker removes only the instance it is given.
		/// </summary>
		private static readonly Dictionary<int, RedactPageWorker> WorkersByPageNum = new Dictionary<int, RedactPageWorker>();
		private readonly ClearPageDelegate _clearPageDelegate;
		private readonly GetOcrRectsDelegate _getOcrRectsDelegate;
		private readonly GetOcrTextDelegate _getOcrTextDelegate;
		private readonly GetOkToSearchPageDelegate _getOkToSearchPageDelegate;
		private readonly GetPagePropertiesDelegate _getPagePropertiesDelegate;
		private readonly InsertRedactionAnnotationDelegate _insertRedactionAnnotationDelegate;
		private readonly PageRedactedDelegate _pageRedactedDelegate;
		private readonly RedactPageDelegate _redactPageDelegate;
		private readonly TrapezePlugin _trapezePlugin;
		private readonly UpdateProgressDelegate _updateProgressDelegate;
		/// <summary>
		/// Copied into every event args object this worker sends, together with the page number.
		/// </summary>
		private int _generation;

		private int _pageNum;
		private List<SearchTarget> _searchTargets;
		private bool _synchronous;
		private Template _template;
		private Thread _workerThread;
		/// <summary>
		/// Filled by GetPageProperties before any search or template work, because padding and
		/// clipping use them. A width or height of 0 turns off the right and bottom clamp in
		/// GetOcrRects.
		/// </summary>
		private int _pageWidth;
		private int _pageHeight;
		private TiffDocument.ResolutionScale _pageXResolution;
		private TiffDocument.ResolutionScale _pageYResolution;

	   /// <summary>
	   /// Not a constructor argument: the master copies its own value onto each page worker it
	   /// creates. When it is null, ShowWarning only logs.
	   /// </summary>
	   public ShowWarningDelegate ShowWarningDelegate { get; set; }

		/// <remarks>
		/// Worker to apply redactions to a single page.
		/// </remarks>
		public RedactPageWorker(TrapezePlugin trapezePlugin,
								ClearPageDelegate clearPageHandler,
								RedactPageDelegate redactPageHandler,
								GetPagePropertiesDelegate getPagePropertiesHandler,
								GetOcrTextDelegate getOcrTextHandler,
								GetOcrRectsDelegate getOcrRectsDelegate,
								InsertRedactionAnnotationDelegate insertRedactionAnnotationDelegate,
								PageRedactedDelegate pageRedactedHandler,
								GetOkToSearchPageDelegate okToSearchPageHandler,
								UpdateProgressDelegate updateProgressHandler)
			: this(trapezePlugin,
				   clearPageHandler,
				   redactPageHandler,
				   getPagePropertiesHandler,
				   getOcrTextHandler,
				   getOcrRectsDelegate,
				   insertRedactionAnnotationDelegate,
				   pageRedactedHandler)
		{
			// Only the master needs these two delegates. Page workers are built with the
			// eight-argument constructor, so for them GetOkToSearchPage throws and UpdateProgress
			// does nothing.
			_getOkToSearchPageDelegate = okToSearchPageHandler;
			_updateProgressDelegate = updateProgressHandler;
		}

		public void RedactAllPages(int generation, List<SearchTarget> searchTargets, Template template)
		{
			_generation = generation;

			_pageNum = 0;
			_searchTargets = searchTargets;
			_template = template;

			Log.Verbose(@"Will redact pages on a worker thread");
			_workerThread = new Thread(StartAllPages)
			{
				Name = string.Format(@"Redact page master worker")
			};
			// The master runs at lowest priority, below the BelowNormal page workers and the
			// Normal-priority worker for the current page.
			_workerThread.Priority = ThreadPriority.Lowest;
			_workerThread.Start();
		}

		/// <summary>
		/// Set under the registry lock by CancelMasterWorker. The master loop polls it before each
		/// page, while waiting for a worker slot, and before starting a worker.
		/// </summary>
		private bool cancelMaster = false;

		private void StartAllPages()
		{
			Log.Verbose(string.Format(@"Starting auto-redact all pages.")); 
			// With nothing to search for, the master returns before the try block, so it never
			// registers itself and the finally block never runs.
			if (_searchTargets.Count == 0 && _template == null)
				return;

			try
			{
				Stopwatch stopwatch = new Stopwatch();
				stopwatch.Start();

				int totalPages = _trapezePlugin.PageCount; 
				UpdateProgress(@"Indexing Pages", totalPages);

				// Registering under key 0 lets MasterWorkerRunning, CancelMasterWorker and
				// WaitForWorkerEnd(0) find this instance.
				AddWorker(_pageNum, this);

				// PageCount is read again on each pass. Pages that already have a registered
				// worker are skipped.
				for (int pageNum = 1; pageNum <= _trapezePlugin.PageCount; ++pageNum)
				{
					if (cancelMaster)
					{
						return;
					}

					Log.Verbose(string.Format(@"Master worker is starting page {0}.", pageNum));

					if (PageHasWorker(pageNum))
					{
						Log.Verbose(string.Format(@"A worker for page {0} is already running.", pageNum));
						continue;
					}

					// The count includes the master, so this waits until at most one page worker
					// is registered; after the next start, up to two page workers run beside the
					// master. Workers started by other callers of RedactPage count too.
					while (WorkersByPageNum.Count > 2)
					{
						if (cancelMaster)
						{
							return;
						}

						Thread.Sleep(100);
					}

					// The UI decides whether the page is searched; a false answer leaves the page
					// without a worker and moves on.
					if (GetOkToSearchPage(pageNum))
					{
						if (cancelMaster)
						{
							return;
						}

						// The child is not awaited: RedactPage(false, ...) starts its own thread,
						// and the child registers itself in WorkersByPageNum from that thread.
						new RedactPageWorker(_trapezePlugin, _clearPageDelegate, _redactPageDelegate, _getPagePropertiesDelegate,
											 _getOcrTextDelegate, _getOcrRectsDelegate, _insertRedactionAnnotationDelegate,
											 _pageRedactedDelegate) { ShowWarningDelegate = ShowWarningDelegate }
							.RedactPage(false, _generation, pageNum, _searchTargets, _template);
						Log.Verbose(string.Format(@"Master worker has started a worker for page {0}.", pageNum));
						UpdateProgress(@"Indexing Pages", _trapezePlugin.PageCount);
						Thread.Sleep(1);
					}
				}
				stopwatch.Stop();
				Log.Info(@"Master worker has finished processing all pages.");
				Log.Info(string.Format("total time {0} .", stopwatch.ElapsedMilliseconds));
				UpdateProgress(@"", _trapezePlugin.PageCount);
			}
			catch (CancelWorkException ex)
			{
				Log.Verbose(string.Format("Cancel Master Work Thread. Ex:{0}", ex.Message));
				return;
			}
			finally
			{
				// The empty progress message is sent again here so that cancellation also clears
				// it. A failure here is only logged, so RemoveWorker still runs.
				try
				{
					UpdateProgress(@"", _trapezePlugin.PageCount);
				}
				catch (CancelWorkException ex)
				{
					Log.Verbose(string.Format("Cancel Master Work Thread. Ex:{0}", ex.Message));
				}
				// _pageNum is still 0 for the master, so this frees the master slot.
				RemoveWorker(_pageNum, this);
			}
		}

		/// <remarks>
		/// Worker to apply redactions to a single page.
		/// </remarks>
		public RedactPageWorker(TrapezePlugin trapezePlugin,
								ClearPageDelegate clearPageHandler,
								RedactPageDelegate redactPageHandler,
								GetPagePropertiesDelegate getPagePropertiesHandler,
								GetOcrTextDelegate getOcrTextHandler,
								GetOcrRectsDelegate getOcrRectsDelegate,
								InsertRedactionAnnotationDelegate insertRedactionAnnotationDelegate,
								PageRedactedDelegate pageRedactedHandler)
		{
			_trapezePlugin = trapezePlugin;
			_clearPageDelegate = clearPageHandler;
			_redactPageDelegate = redactPageHandler;
			_getPagePropertiesDelegate = getPagePropertiesHandler;
			_getOcrTextDelegate = getOcrTextHandler;
			_getOcrRectsDelegate = getOcrRectsDelegate;
			_insertRedactionAnnotationDelegate = insertRedactionAnnotationDelegate;
			_pageRedactedDelegate = pageRedactedHandler;
		}

		public void RedactPage(bool synchronous, int generation, int pageNum, List<SearchTarget> searchTargets, Template template)
		{
			// Start and the event helpers read these fields, so they must be set before Start runs
			// on either thread.
			_generation = generation;
			_pageNum = pageNum;
			_searchTargets = searchTargets;
			_template = template;
			_synchronous = synchronous;

			// Synchronous mode runs the whole search on the calling thread and leaves
			// _workerThread null, so Kill cannot abort it. In this mode SendEventWithResend fails
			// on the first busy reply instead of waiting.
			if (synchronous)
			{
				Log.Verbose(@"Will redact page synchronously");
				Start();
			}
			else
			{
				Log.Verbose(@"Will redact page on a worker thread");
				_workerThread = new Thread(Start)
				{
					Name = string.Format(@"Redact page {0} worker", pageNum)
				};
				// Only workers for pages other than the current one are lowered to BelowNormal;
				// the current page keeps the default Normal priority.
				if (pageNum != _trapezePlugin.CurrentPageNum)
				{
					_workerThread.Priority = ThreadPriority.BelowNormal;
				}
				_workerThread.Start();
			}
		}

		private void Start()
		{
			String msg = string.Format(@"Searching page {0}.", _pageNum);
			Log.Verbose(msg);
			Log.TimingStart(ThreadTimingId);
			try
			{
				// Registering first makes any earlier worker for this page be aborted and
				// replaced. ClearPage runs before new annotations are inserted, and
				// GetPageProperties must fill page size and resolution before targets and the
				// template are applied. MarkPageRedacted is reached only when every earlier step
				// returned normally.
				AddWorker(_pageNum, this);
				ClearPage();
				GetPageProperties();
				ApplySearchTargets();
				ApplyTemplate();
				MarkPageRedacted();

				Log.Info(@"Searched page successfully.");
			}
			catch(CancelWorkException ex)
			{
				Log.Info(ex.Message);
			}
			catch (ThreadAbortException)
			{
				msg = string.Format(@"Aborting redaction of page {0}", _pageNum);
				Log.Info(msg);
			}
			catch (InvalidAsynchronousStateException)
			{
				msg = string.Format(@"Stopped redacting page {0}, review window may have been closed", _pageNum);
				Log.Info(msg);
			}
			catch (Exception x)
			{
				// Any other failure is logged as an error and also shown to the user, since the
				// page may hold only some of its redactions.
				msg = string.Format(@"Failed to redact page {0}.", _pageNum);
				Log.Error(x, msg);
				msg = string.Format("A problem occurred redacting page {0}. Please review this page carefully.\n\n{1}", _pageNum, x.Message);
				ShowWarning(@"Redactions Targets Not Applied", msg);
			}
			finally
			{
				// Runs on every exit, including abort, so the page slot is freed for PageHasWorker
				// and for the master's throttle.
				RemoveWorker(_pageNum, this);
				Log.TimingStop(ThreadTimingId);
			}
		}

		public static bool PageHasWorker(int pageNum)
		{
			lock (WorkersByPageNum)
			{
				return WorkersByPageNum.ContainsKey(pageNum);
			}
		}

		public static void AbortWorkers()
		{
			Log.Verbose(@"AbortWorkers");
			// The master is flagged first so it stops starting new workers while the others are
			// being aborted.
			CancelMasterWorker();
			lock (WorkersByPageNum)
			{
				int count = WorkersByPageNum.Count;
				if (count > 0)
				{
					Log.Verbose(string.Format(@"Aborting {0} existing workers.", count));
				}
				else
				{
					Log.Verbose(@"Abort Workers: No existing workers to abort.");
				}

				// Page workers are aborted first and the master (key 0) last. No entry is removed
				// during enumeration; the table is cleared afterwards in one step, so later
				// RemoveWorker calls from aborted threads find nothing to remove.
				foreach (int pageNum in WorkersByPageNum.Keys)
				{
					if (pageNum != 0)
					{
						WorkersByPageNum[pageNum].Kill();
					}
				}
				if (WorkersByPageNum.ContainsKey(0))
				{
					WorkersByPageNum[0].Kill();
				}

				Log.Verbose(@"AbortWorkers before clear");
				WorkersByPageNum.Clear();
			}
		}

		public static void CancelMasterWorker()
		{
			lock (WorkersByPageNum)
			{
				if (WorkersByPageNum.ContainsKey(0))
				{
					Log.Verbose(@"Cancelling master worker");
					WorkersByPageNum[0].cancelMaster = true;
				}
			}
		}

		public static void CancelWaitMasterWorker()
		{
			CancelMasterWorker();
            // With no timeout this blocks, pumping UI messages, until the master has unregistered.
            WaitForWorkerEnd(0);
		}

		public static bool MasterWorkerRunning()
		{
			lock (WorkersByPageNum)
			{
				return WorkersByPageNum.ContainsKey(0);
			}
		}


		public static void LetWorkersEnd()
		{
			List<Thread> threads = new List<Thread>();
			Log.Verbose($"LetWorkersEnd called - WorkersByPageNum = {WorkersByPageNum}");

            CancelWaitMasterWorker();

            // Threads are copied under the lock and joined outside it, because each worker's
            // finally block needs this same lock in RemoveWorker before its thread can end.
            lock (WorkersByPageNum)
			{
				foreach (RedactPageWorker  worker in WorkersByPageNum.Values)
				{
					Log.Verbose($"Adding thread {worker._workerThread}");
					threads.Add(worker._workerThread);
				}
			}

			foreach (Thread thread in threads)
			{
				Log.Verbose($"Joining thread: {thread.Name} - {thread.ManagedThreadId}");
				// Workers invoke the UI thread, which may be this one: keep its messages flowing
				while (!thread.Join(100))
				{
					Application.DoEvents();
				}
			}
			Log.Verbose("LetWorkersEnd returning");
		}

		/// <summary>
		/// Polls every 100 ms, pumping UI messages around each sleep, until no worker is registered
		/// for pageNum. A timeOut of 0 or less waits indefinitely. Returns true when the page is
		/// free and false on timeout; for example, timeOut 250 checks at about 0, 100, 200 and 300
		/// ms, then breaks with false if the worker is still there.
		/// </summary>
		public static bool WaitForWorkerEnd(int pageNum, int timeOut = 0)
		{
			int sleepTimeout = 100;
			bool noWorkerForPage;
			Stopwatch stopWatch = new Stopwatch();
			stopWatch.Start();
			while (!(noWorkerForPage = !PageHasWorker(pageNum)))
			{
				if (timeOut > 0 && stopWatch.ElapsedMilliseconds > timeOut)
				{
					break;
				}
				Log.Verbose($"Page {pageNum} has worker, waiting {sleepTimeout} ms before re-checking");
				Application.DoEvents();
				Thread.Sleep(sleepTimeout);
				Application.DoEvents();
			}

			stopWatch.Stop();
			return noWorkerForPage;
		}

		private static void AddWorker(int pageNum, RedactPageWorker worker)
		{
			lock (WorkersByPageNum)
			{
				// A second worker for the same page replaces the first: the old one's thread is
				// aborted (a synchronous worker has none) and its entry dropped before the new one
				// is added.
				if (WorkersByPageNum.ContainsKey(pageNum))
				{
					Log.Verbose($"AddWorker called for page {pageNum} - killing existing p{pageNum} worker");
					WorkersByPageNum[pageNum].Kill();
					WorkersByPageNum.Remove(pageNum);
				}
				WorkersByPageNum.Add(pageNum, worker);
			}
		}

		private static void RemoveWorker(int pageNum, RedactPageWorker worker)
		{
			lock (WorkersByPageNum)
			{
				// A worker that replaced this one stays registered
				RedactPageWorker registered;
				if (WorkersByPageNum.TryGetValue(pageNum, out registered) && registered == worker)
				{
					WorkersByPageNum.Remove(pageNum);
				}
			}
		}

		/// <summary>
		/// Aborts only this instance's own thread; for the master that is the loop thread, not the
		/// page workers it started.
		/// </summary>
		private void Kill()
		{
			if (_workerThread != null)
			{
				_workerThread.Abort();
			}
		}

		private void UpdateProgress(string message, int totalpages)
		{
			if (_updateProgressDelegate == null)
			{
				return;
			}

			// For the master, _pageNum is 0, so progress events carry page 0 and the total page
			// count.
			UpdateProgressEventArgs e = new UpdateProgressEventArgs(_generation, _pageNum, totalpages, message);
			SendEvent(_updateProgressDelegate, e);
		}

		private void ShowWarning(string title, string message)
		{
			if (ShowWarningDelegate == null)
			{
				Log.Warning(string.Format("Worker warning: {0}: {1}", title, message));
				return;
			}

			ShowWarningEventArgs e = new ShowWarningEventArgs(_generation, _pageNum, title, message);
			SendEvent(ShowWarningDelegate, e);
		}

		private void ClearPage()
		{
			Log.Verbose(@"ClearPage");
			ClearPageEventArgs e = new ClearPageEventArgs(_generation, _pageNum, _searchTargets);
			SendEvent(_clearPageDelegate, e);
		}

		private void RedactFullPage(TemplateRedaction redaction)
		{
			RedactPageEventArgs e = new RedactPageEventArgs(_generation, _pageNum, redaction);
			SendEvent(_redactPageDelegate, e);
		}

		private void GetPageProperties()
		{
			// The handler writes size and resolution into the args object, which is read back
			// after SendEvent returns.
			GetPagePropertiesEventArgs e = new GetPagePropertiesEventArgs(_generation, _pageNum);
			SendEvent(_getPagePropertiesDelegate, e);
			_pageWidth = e.Width;
			_pageHeight = e.Height;
			_pageXResolution = e.XResolution;
			_pageYResolution = e.YResolution;
		}

		private bool GetOkToSearchPage(int pageNum)
		{
			if (_getOkToSearchPageDelegate == null)
			{
				throw new InvalidOperationException(@"GetOkToSearchPage should only be used on a master worker thread");
			}

			GetOkToSearchPageEventArgs e = new GetOkToSearchPageEventArgs(_generation, pageNum);
			SendEvent(_getOkToSearchPageDelegate, e);
			return e.Proceed;
		}

		private string GetOcrText(int pageNum)
		{
			// The args carry both this worker's page and the requested page, since GetPageText
			// also asks for the neighbouring pages. When the handler sets IsError, this throws an
			// OcrException, which ApplySearchTargets catches.
			GetOcrTextEventArgs e = new GetOcrTextEventArgs(_generation, _pageNum, pageNum);
			SendEvent(_getOcrTextDelegate, e);
			if (e.IsError)
			{
				throw new OcrException(_pageNum, @"An error occurred getting OCR text from the UI.");
			}

			return e.OcrText;
		}

		/// <summary>
		/// Asks the UI for the OCR rectangles of character range start to end, then normalises each
		/// one, grows it by Settings.OcrPadding on every side and clamps it to the page. Example
		/// with padding 2 on a page 100 wide and 200 high: (1, 10, 99, 20) becomes (0, 8, 100, 22).
		/// </summary>
		private IEnumerable<WinRect> GetOcrRects(int start, int end)
		{
			GetOcrRectsEventArgs e = new GetOcrRectsEventArgs(_generation, _pageNum, start, end);
			SendEvent(_getOcrRectsDelegate, e);
			List<WinRect> ocrRects = new List<WinRect>();
			foreach (WinRect rect in e.Rectangles)
			{
				WinRect topLeftBottomRightRectangle = MakeTopLeftBottomRightRectangle(rect);
				int pad = Settings.OcrPadding;

				// extend it
				topLeftBottomRightRectangle.Bottom += pad;
				if (topLeftBottomRightRectangle.Bottom > _pageHeight && _pageHeight > 0)
				{
					topLeftBottomRightRectangle.Bottom = _pageHeight;
				}

				topLeftBottomRightRectangle.Right += pad;
				if (topLeftBottomRightRectangle.Right > _pageWidth && _pageWidth > 0)
				{
					topLeftBottomRightRectangle.Right = _pageWidth;
				}

				topLeftBottomRightRectangle.Left -= pad;
				if (topLeftBottomRightRectangle.Left < 0)
				{
					topLeftBottomRightRectangle.Left = 0;
				}

				topLeftBottomRightRectangle.Top -= pad;
				if (topLeftBottomRightRectangle.Top < 0)
				{
					topLeftBottomRightRectangle.Top = 0;
				}

				AddOcrRectangle(topLeftBottomRightRectangle, ocrRects);
			}
			return ocrRects;
		}

		/// <summary>
		/// Orders the coordinates so Left ≤ Right and Top ≤ Bottom; (50, 30, 10, 20) becomes (10,
		/// 20, 50, 30).
		/// </summary>
		private static WinRect MakeTopLeftBottomRightRectangle(WinRect rect)
		{
			int left = Math.Min(rect.Left, rect.Right);
			int top = Math.Min(rect.Top, rect.Bottom);
			int right = Math.Max(rect.Left, rect.Right);
			int bottom = Math.Max(rect.Top, rect.Bottom);
			return new WinRect(left, top, right, bottom);
		}

		/// <summary>
		/// Only the last added rectangle is compared. When the two overlap vertically and the new
		/// one starts right of the last one's midpoint, both are replaced by their union. Example:
		/// last (0, 0, 100, 20) has midpoint 50; new (60, 5, 120, 25) merges into (0, 0, 120, 25),
		/// while one starting at 40 is added separately.
		/// </summary>
		private static void AddOcrRectangle(WinRect newRect, IList<WinRect> ocrRects)
		{
			if (ocrRects.Count > 0)
			{
				WinRect lastRect = ocrRects[ocrRects.Count - 1];
				// test to see if the new rectangle vertically overlaps the last rectangle
				bool vertical = newRect.Bottom > lastRect.Top && newRect.Top < lastRect.Bottom;
				// test to see if the new rectangle occurs after the previous rectangle horizontally
				bool after = newRect.Left > (lastRect.Left + lastRect.Right) / 2;
				if (vertical && after)
				{
					// merge rectangles
					newRect.Top = Math.Min(lastRect.Top, newRect.Top);
					newRect.Left = Math.Min(lastRect.Left, newRect.Left);
					newRect.Right = Math.Max(lastRect.Right, newRect.Right);
					newRect.Bottom = Math.Max(lastRect.Bottom, newRect.Bottom);
					ocrRects.Remove(lastRect);
				}
			}

			ocrRects.Add(newRect);
		}

		private void InsertRedactionAnnotation(RR_RectangleRedactionAnnotation annotation)
		{
			InsertRedactionAnnotationEventArgs e = new InsertRedactionAnnotationEventArgs(_generation, _pageNum, annotation);
			SendEvent(_insertRedactionAnnotationDelegate, e);
		}

		private void MarkPageRedacted()
		{
			PageRedactedEventArgs e = new PageRedactedEventArgs(_generation, _pageNum);
			SendEvent(_pageRedactedDelegate, e);
		}

		/// <summary>
		/// A missing delegate only logs and returns, leaving any result fields at their defaults.
		/// Every failure leaves as CancelWorkException, which Start catches, so one failed event
		/// ends the page's remaining steps.
		/// </summary>
		private void SendEvent(Delegate theDelegate, WorkerEventArgs e)
		{
			if (theDelegate == null)
			{
				Log.Warning(string.Format(@"Worker warning: Failed to send event to UI, no handler set. {0}", e));
				return;
			}

			LogTimer logTimer = new LogTimer(string.Format("Sending \"{0}\" to the plug-in", e));
			try
			{
				SendEventWithResend(theDelegate, e);
			}
			catch(CancelWorkException)
			{
				// Already the cancellation type, so it is rethrown as is rather than wrapped
				// below.
				throw;
			}
			catch (ThreadAbortException)
			{
				throw new CancelWorkException(e.PageNum, string.Format(
					@"Worker warning: Failed to invoke event handler on Trapeze plug-in; thread was being aborted. Event:{0}", e.ToString()));
			}
			catch (Exception x)
			{
				Log.Warning(x.Message);
				throw new CancelWorkException(e.PageNum, "Worker warning: Failed to invoke event handler on Trapeze plug-in.", x);
			}
			finally
			{
				logTimer.Dispose();
			}
		}

		/// <summary>
		/// Retries while the handler reports Busy, doubling the wait from 100 ms. Waits of 100,
		/// 200, ..., 6400 ms give eight sends and about 12.7 s of sleeping before the interval
		/// reaches 12800 and the loop stops. The send comes before the interval check, so one last
		/// attempt follows the final wait.
		/// </summary>
		private void SendEventWithResend(Delegate theDelegate, WorkerEventArgs e)
		{
			int waitInterval = 100;
			int maxWaitInterval = 10000;
			while (!SendEventOk(theDelegate, e) &&  waitInterval < maxWaitInterval)
			{
				// event wasn't handled - contention issue
				if (_synchronous)
				{
					throw new CancelWorkException(_pageNum, "Trapeze is busy but worker is synchronous.");
				}
				Log.Info(string.Format(@"Trapeze is busy, waiting {0} ms before re-sending event", waitInterval));
				Thread.Sleep(waitInterval);
				waitInterval *= 2;
			}

			// Failure is judged only by CancelReason, which the handler sets; any non-null value,
			// empty included, throws. An empty reason is replaced by the timeout text only when
			// the wait interval reached its cap.
			if (!e.Succeeded)
			{
				if (string.IsNullOrEmpty(e.CancelReason) && waitInterval >= maxWaitInterval)
				{
					e.CancelReason = @"Trapeze is busy - wait timed out";
				}

				throw new CancelWorkException(_pageNum, e.CancelReason);
			}
		}

		/// <remarks>
		/// Send event and determine whether it was handled correctly.
		/// </remarks>
		private bool SendEventOk(Delegate theDelegate, WorkerEventArgs e)
		{
			// A disposed plug-in cannot run handlers, so the page work is cancelled before
			// invoking.
			if (_trapezePlugin.IsDisposed)
			{
				throw new CancelWorkException(_pageNum, "Trapeze plug-in has been disposed.");
			}

			try
			{
				// The handler receives this worker as sender and sets e.Busy when it could not
				// act; a false result makes SendEventWithResend retry.
				_trapezePlugin.Invoke(theDelegate, this, e);
				return !e.Busy;
			}
			catch (InvalidOperationException x)
			{
				// Only an InvalidOperationException whose message mentions BeginInvoke is treated
				// as the window having gone. Any other is rethrown, and SendEvent wraps it.
				if (!x.Message.Contains("BeginInvoke"))
				{
					throw;
				}

				string message = string.Format(
					"Worker warning: Failed to invoke event handler, window may have closed. \n{0}",
					x.Message
				);
				throw new CancelWorkException(e.PageNum, message);
			}
		}

		private PageTextWithContext GetPageText()
		{
			// The previous and next pages' text is fetched as context around this page's text; for
			// page 1 this asks for page 0.
			string previousText = GetOcrText(_pageNum - 1);
			string text = GetOcrText(_pageNum);
			string nextText = GetOcrText(_pageNum + 1);
			return new PageTextWithContext(previousText, text, nextText);
		}

		private void ApplySearchTargets()
		{
			try
			{
				if (_searchTargets.Count == 0)
				{
					return;
				}

				// If fetching OCR text fails, the OcrException caught below stops only the
				// search-target step; Start still applies the template afterwards.
				PageTextWithContext pageText = GetPageText();
				ApplySearchTargets(_searchTargets, pageText);
			}
			catch (OcrException x)
			{
				Log.Info(x.Message);
				string msg = string.Format("A problem occurred finding text on page {0}. Please review this page carefully.", _pageNum);
				ShowWarning(@"Redaction Targets Not Redacted", msg);
			}
		}

		private void ApplySearchTargets(IEnumerable<SearchTarget> unfoundSearchTargets, PageTextWithContext pageText)
		{
			foreach (SearchTarget searchTarget in unfoundSearchTargets)
			{
				ApplySearchTarget(searchTarget, pageText);
			}
		}

		private void ApplySearchTarget(SearchTarget searchTarget, PageTextWithContext pageText)
		{
			foreach (SearchResult searchResult in searchTarget.Search(pageText.TextWithContext))
			{
				// Matches are found in the combined text, and GetMatchedText maps each character
				// range; a null result is skipped without annotations.
				MatchedText matchedText = pageText.GetMatchedText(searchResult.StartChar, searchResult.EndChar);
				if (matchedText == null)
				{
					continue;
				}

				IEnumerable<WinRect> rects = GetOcrRects(matchedText.Start, matchedText.End);
				InsertAnnotations(_pageWidth, _pageHeight, rects, searchTarget);
			}
		}

		private void ApplyTemplate()
		{
			try
			{
				if (_template == null)
				{
					return;
				}

				// Each template redaction decides whether it applies to this page number. A
				// TemplateException stops the remaining template redactions for this page and
				// shows a warning.
				foreach (TemplateRedaction redaction in _template.Redactions)
				{
					if (redaction.AppliesToPage(_pageNum))
					{
						Apply(redaction);
					}
				}
			}
			catch (TemplateException x)
			{
				ShowWarning(@"Template Redaction Not Applied",
							string.Format("Cannot apply the template to page {0}. {1}", _pageNum, x.Message));
			}
		}

		private void Apply(TemplateRedaction redaction)
		{
			if (redaction.IsFullPage)
			{
				RedactFullPage(redaction);
				return;
			}

			// template's rectangle
			WinRect templateRectangle = redaction.GetRectangle(_pageXResolution, _pageYResolution);

			// clip it to the page
			WinRect rect = GetRectangleClippedToPage(templateRectangle, _pageWidth, _pageHeight);

			if (rect.Width <= 0 || rect.Height <= 0)
			{
				// rectangle is off this page
				return;
			}

			using (TrapezeExemptionCodes trapezeExCodes = redaction.TrapezeExCodes)
			{
				InsertAnnotation(rect, trapezeExCodes, redaction);
			}
		}

		private static WinRect GetRectangleClippedToPage(WinRect templateRectangle, int pageWidth, int pageHeight)
		{
			int left = templateRectangle.Left;
			int top = templateRectangle.Top;
			int right = Math.Min(templateRectangle.Right, pageWidth);
			int bottom = Math.Min(templateRectangle.Bottom, pageHeight);
			return new WinRect(left, top, right, bottom);
		}

		private void InsertAnnotations(int pageWidth, int pageHeight, IEnumerable<WinRect> rectangles,
			SearchTarget target)
		{
			// One redaction id is shared by all rectangles of a single search match, so its pieces
			// are grouped; template annotations get a new id each.
			Guid redactionId = Guid.NewGuid();

			int exCodeCount = target.ExemptionCodes.Count;

			using (TrapezeExemptionCodes trapezeExCodes = ExemptionCodeHelper.MakeTrapezeExCodes(target))
			{
				foreach (WinRect rect in rectangles)
				{
					InsertAnnotation(rect, target, redactionId, trapezeExCodes, exCodeCount);
				}
			}
		}

		private void InsertAnnotation(WinRect rect, TrapezeExemptionCodes exCodes, TemplateRedaction redaction)
		{
			string redactionType = Template.RedactionSource;

			int exCodeCount = redaction.ExemptionCodes.Count;
			RR_RectangleRedactionAnnotation annotation = new RR_RectangleRedactionAnnotation(rect, redactionType, exCodes, exCodeCount);
			annotation.SetProperty(RR_Annotation.Properties.Name, redaction.Name);
			annotation.SetProperty(RR_Annotation.Properties.RedactionId, Guid.NewGuid().ToString("D"));
			InsertRedactionAnnotation(annotation);
		}

		private void InsertAnnotation(WinRect rect, SearchTarget target, Guid redactionId, TrapezeExemptionCodes exCodes, int exCodeCount)
		{
			// clip it to the page.
			WinRect clippedRect = GetRectangleClippedToPage(rect, _pageWidth, _pageHeight);

			if (clippedRect.Width <= 0 || clippedRect.Height <= 0)
			{
				// rectangle is off this page
				return;
			}

			string redactionType = target.RedactionSource;

			RR_RectangleRedactionAnnotation annotation = new RR_RectangleRedactionAnnotation(clippedRect, redactionType, exCodes, exCodeCount);
			annotation.SetProperty(RR_Annotation.Properties.TargetId, target.TargetCode);
			annotation.SetProperty(RR_Annotation.Properties.RedactionId, redactionId.ToString("D"));
			annotation.SetProperty(RR_Annotation.Properties.RedactionTargetId, target.Id.ToString("D"));
			InsertRedactionAnnotation(annotation);
		}
	}
}
