// Stand-in for OCL_Trapeze.TrapezePlugin, the engine's document viewer control, and its event arguments
// (NonFileDocRetrievedEventArgs, PagesDeletedEventArgs, PagesInsertedEventArgs). A plain Windows Forms
// control: opens a TIFF, PDF (pages rendered by pdftoppm) or plain image into memory (or appends one to the
// document, as page files arrive for review), shows the current page
// with its annotations on top (redactions as filled black rectangles), moves between pages, zooms, rotates and
// deletes pages, takes redaction annotations per page, and saves the document as a TIFF with the redactions
// burnt in (and the OCR words under them dropped). Viewer features it does not have (printing, thumbnails,
// deskew, despeckle, undo, inserting pages, tools, toolbar) are accepted and logged as not supported.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OCL_Logging;

namespace OCL_Trapeze
{
    public class TrapezePlugin : UserControl
    {
        public enum ImageTool
        {
            Drag
        }

        public enum ZoomFitTo
        {
            Factor,
            Window,
            Width,
            Height,
            ReduceToWindow
        }

        public enum PrintRange
        {
            AllPages
        }

        private sealed class Page
        {
            public Bitmap Image;
            public double XDpi;
            public double YDpi;
            public int BitCount;
            public OcrText Ocr;                       // the text stored with the page; null if none
            public PageAnnotations Annotations = new PageAnnotations();
        }

        private readonly List<Page> pages = new List<Page>();
        private readonly PageCanvas canvas;
        private readonly TrapezePreferences preferences = new TrapezePreferences();
        private readonly HashSet<int> disabledCommands = new HashSet<int>();
        private readonly HashSet<int> removedCommands = new HashSet<int>();
        private string documentPath;
        private bool documentIsTiff;
        private int currentPageNum;
        private ZoomFitTo zoomFit = ZoomFitTo.Window;
        private double zoomFactor = 1;
        private TrapezeColour pageBackgroundColour = TrapezeColour.NoColour;

        public TrapezePlugin()
        {
            AutoScroll = true;
            canvas = new PageCanvas(this) { Location = new Point(0, 0), Size = new Size(0, 0) };
            Controls.Add(canvas);
        }

        internal Trapeze Engine { get; set; }

        #region Settings the suite makes (kept; the stand-in has none of these features)

        public bool Synchronous { get; set; }
        public bool MouseWheelZooms { get; set; }
        public bool PromptToSaveThumbChanges { get; set; }
        public bool GenerateThumbnails { get; set; }
        public bool SaveThumbnailChanges { get; set; }
        public bool OverrideUpdateThumbnails { get; set; }
        public bool RemoveTiffThumbnails { get; set; }
        public bool NotificationsEnabled { get; set; }
        public bool AutoProcessAccelerators { get; set; }
        public bool UserAnnotationsAreRedactions { get; set; }
        public bool AnnotationTimesEnabled { get; set; }
        public PrintRange DefaultPrintRange { get; set; }
        public bool CanOpenWorkingFile { get; set; }
        public bool ToolbarVisible { get; set; }
        public bool KeepRedactedPages { get; set; }
        public bool TrimIsConfigured => false;
        public WinPoint ThumbnailSize => new WinPoint(128, 128);

        public bool ThumbnailPaneVisible
        {
            get => thumbnailPaneVisible;
            set
            {
                if (value && !thumbnailPaneVisible)
                    NotSupported("The thumbnail pane");
                thumbnailPaneVisible = value;
            }
        }

        private bool thumbnailPaneVisible;

        public ImageTool CurrentTool
        {
            get => currentTool;
            set
            {
                currentTool = value;
                NotSupported($"The {value} tool");
            }
        }

        private ImageTool currentTool = ImageTool.Drag;

        public TrapezeColour PageBackgroundColour
        {
            get => pageBackgroundColour;
            set
            {
                pageBackgroundColour = value;
                if (!value.IsNoColour)
                    BackColor = value.ToColor();
            }
        }

        public TrapezePreferences GetPreferences() => preferences;

        public void DisableLogging()
        {
            Log.Verbose("TrapezePlugin: logging disabled");
        }

        #endregion

        #region Events

        public event EventHandler AboutBoxEvent;
        public event EventHandler HelpTopicsEvent;
        public event EventHandler CustomCommand6Event;

        /// <summary>Raised when a document from a document system arrives; the stand-in has no document systems.</summary>
        public event EventHandler<NonFileDocRetrievedEventArgs> NonFileDocRetrievedEvent;

        #endregion

        #region Document

        public IntPtr HWnd => Handle;

        public int PageCount
        {
            get
            {
                lock (pages)
                    return pages.Count;
            }
        }

        public int CurrentPageNum => currentPageNum;

        public bool DocumentChanged { get; private set; }

        /// <summary>Opens a TIFF, PDF or image file into the viewer and shows its first page.</summary>
        public void Open(string path, bool autoOpen, int databaseIndex)
        {
            List<Page> loaded = LoadPages(path, out DocumentTypes type);
            CloseDocument(false);
            lock (pages)
                pages.AddRange(loaded);
            documentPath = path;
            documentIsTiff = type == DocumentTypes.Tiff;
            currentPageNum = pages.Count > 0 ? 1 : 0;
            DocumentChanged = false;
            Log.Info($"TrapezePlugin: opened \"{path}\" ({pages.Count} pages)");
            ShowPage();
        }

        /// <summary>Appends the pages of a TIFF, PDF or image file (a page file sent for review) to the document.</summary>
        public void AppendPages(string path)
        {
            List<Page> loaded = LoadPages(path, out _);
            lock (pages)
                pages.AddRange(loaded);
            if (currentPageNum == 0 && pages.Count > 0)
                currentPageNum = 1;
            DocumentChanged = true;
            Log.Info($"TrapezePlugin: appended {loaded.Count} pages from \"{path}\" ({pages.Count} pages)");
            ShowPage();
        }

        private static List<Page> LoadPages(string path, out DocumentTypes type)
        {
            var loaded = new List<Page>();
            type = TrapezeFile.GetDocumentType(path);
            try
            {
                switch (type)
                {
                    case DocumentTypes.Tiff:
                        using (TiffDocument tiff = TiffDocument.OpenExisting(path, false))
                        {
                            for (int pageNum = 1; pageNum <= tiff.PageCount; pageNum++)
                            {
                                tiff.GetResolution(pageNum, out var x, out var y);
                                OcrText ocr = tiff.GetOcrText(pageNum);
                                loaded.Add(new Page
                                {
                                    Image = tiff.GetPageBitmap(pageNum),
                                    XDpi = TiffDocument.ToDpi(x),
                                    YDpi = TiffDocument.ToDpi(y),
                                    BitCount = tiff.GetBitCount(pageNum),
                                    Ocr = ocr.IsEmpty ? null : ocr,
                                    Annotations = tiff.GetAnnotations(pageNum)
                                });
                            }
                        }
                        break;
                    case DocumentTypes.Pdf:
                        using (PDFDocument pdf = PDFDocument.OpenExisting(path, false, null))
                        {
                            for (int pageNum = 1; pageNum <= pdf.PageCount; pageNum++)
                            {
                                TiffDocument.ResolutionScale resolution = default;
                                using (WinHandle dib = pdf.GetDib(pageNum, ColourType.Colour24, PDFDocument.DitherMode.NoDither, true, true, ref resolution))
                                    loaded.Add(MakePage(dib));
                                OcrText ocr = pdf.GetOcrText(pageNum);
                                loaded[loaded.Count - 1].Ocr = ocr.IsEmpty ? null : ocr;
                            }
                        }
                        break;
                    case DocumentTypes.Image:
                        using (var image = new Bitmap(path))
                        {
                            loaded.Add(new Page
                            {
                                Image = new Bitmap(image),
                                XDpi = image.HorizontalResolution,
                                YDpi = image.VerticalResolution,
                                BitCount = 24
                            });
                        }
                        break;
                    default:
                        throw new TrapezeException($"The viewer stand-in cannot open documents of type {type}: {path}");
                }
            }
            catch
            {
                foreach (Page page in loaded)
                    page.Image.Dispose();
                throw;
            }
            return loaded;
        }

        /// <summary>Opens a document; false (and logged) if it cannot be opened.</summary>
        public bool OpenOk(string docOrigin, bool autoOpen, int databaseIndex)
        {
            try
            {
                Open(docOrigin, autoOpen, databaseIndex);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning($"TrapezePlugin: cannot open \"{docOrigin}\": {ex.Message}");
                return false;
            }
        }

        public void CloseDocument(bool prompt)
        {
            lock (pages)
            {
                foreach (Page page in pages)
                    page.Image.Dispose();
                pages.Clear();
            }
            documentPath = null;
            currentPageNum = 0;
            DocumentChanged = false;
            ShowPage();
        }

        /// <summary>Saves over the open TIFF, redactions burnt in.</summary>
        public void Save()
        {
            if (documentPath == null || !documentIsTiff)
                throw new TrapezeException("The viewer stand-in saves only TIFF documents over themselves; use SaveAs");
            WriteTiff(documentPath);
        }

        /// <summary>Saves the document as a TIFF, redactions burnt in.</summary>
        public void SaveAs(string path, out bool failed)
        {
            try
            {
                WriteTiff(path);
                documentPath = path;
                documentIsTiff = true;
                failed = false;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"TrapezePlugin: failed to save \"{path}\"");
                failed = true;
            }
        }

        public void ShutDown()
        {
            CloseDocument(false);
        }

        #endregion

        #region Pages, annotations and text (for the suite's redaction workers)

        /// <summary>Adds an annotation to a page and returns its number on the page (from 1).</summary>
        public int InsertAnnotation(int pageNum, RR_Annotation annotation)
        {
            Page page = GetPage(pageNum);
            page.Annotations.Add(annotation);
            DocumentChanged = true;
            if (pageNum == currentPageNum)
                canvas.Invalidate();
            return page.Annotations.Count;
        }

        /// <summary>A copy of a page's annotations.</summary>
        public PageAnnotations GetAnnotations(int pageNum)
        {
            var copy = new PageAnnotations();
            copy.AddRange(GetPage(pageNum).Annotations);
            return copy;
        }

        public void ClearAnnotations(int pageNum)
        {
            GetPage(pageNum).Annotations.Clear();
            DocumentChanged = true;
            if (pageNum == currentPageNum)
                canvas.Invalidate();
        }

        /// <summary>The text stored with a page (empty if none): the viewer does no OCR of its own.</summary>
        public OcrText GetOcrText(int pageNum)
        {
            return GetPage(pageNum).Ocr ?? OcrText.FromWords(new OcrText.Word[0]);
        }

        public void GetPageProperties(int pageNum, out int width, out int height,
            out TiffDocument.ResolutionScale xResolution, out TiffDocument.ResolutionScale yResolution)
        {
            Page page = GetPage(pageNum);
            width = page.Image.Width;
            height = page.Image.Height;
            xResolution = TiffDocument.MakeResolution(page.XDpi, Units.Inch);
            yResolution = TiffDocument.MakeResolution(page.YDpi, Units.Inch);
        }

        #endregion

        #region Commands

        public void SetNotifyOnly(Command command)
        {
            Log.Verbose($"TrapezePlugin: {command} only notifies the host");
        }

        public void Enable(Command command, bool enable)
        {
            if (enable)
                disabledCommands.Remove(command.Code);
            else
                disabledCommands.Add(command.Code);
        }

        public void Remove(Command command)
        {
            removedCommands.Add(command.Code);
        }

        public void Execute(Command command, bool synchronous)
        {
            if (disabledCommands.Contains(command.Code) || removedCommands.Contains(command.Code))
            {
                Log.Info($"TrapezePlugin: {command} is disabled");
                return;
            }
            if (command == Command.ShowAboutBox)
                AboutBoxEvent?.Invoke(this, EventArgs.Empty);
            else if (command == Command.ShowHelpTopics)
                HelpTopicsEvent?.Invoke(this, EventArgs.Empty);
            else if (command == Command.CustomCommand6)
                CustomCommand6Event?.Invoke(this, EventArgs.Empty);
            else if (command == Command.NextPage)
                GoToPage(currentPageNum + 1);
            else if (command == Command.PreviousPage)
                GoToPage(currentPageNum - 1);
            else if (command == Command.ZoomIn)
                ZoomFactor = CurrentZoom() * 1.25;
            else if (command == Command.ZoomOut)
                ZoomFactor = CurrentZoom() / 1.25;
            else if (command == Command.RotatePageRight)
                RotateCurrentPage(RotateFlipType.Rotate90FlipNone);
            else if (command == Command.RotatePageLeft)
                RotateCurrentPage(RotateFlipType.Rotate270FlipNone);
            else if (command == Command.RotatePageInvert)
                RotateCurrentPage(RotateFlipType.Rotate180FlipNone);
            else if (command == Command.DeletePage)
                DeleteCurrentPage();
            else if (command == Command.ScanAppend)
                ScanAppend();
            else if (command == Command.ShowThumbnailPane)
                ThumbnailPaneVisible = !ThumbnailPaneVisible;
            else
                NotSupported(command.Name);
        }

        #endregion

        #region Zoom

        public ZoomFitTo ZoomFit
        {
            get => zoomFit;
            set
            {
                zoomFit = value;
                LayoutCanvas();
            }
        }

        /// <summary>The zoom (1 = one image pixel a screen pixel); setting it stops fitting the page to the window.</summary>
        public double ZoomFactor
        {
            get => zoomFit == ZoomFitTo.Factor ? zoomFactor : CurrentZoom();
            set
            {
                zoomFactor = Math.Max(0.02, Math.Min(value, 16));
                zoomFit = ZoomFitTo.Factor;
                LayoutCanvas();
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (MouseWheelZooms && currentPageNum > 0)
            {
                ZoomFactor = e.Delta > 0 ? CurrentZoom() * 1.25 : CurrentZoom() / 1.25;
                return;
            }
            base.OnMouseWheel(e);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (canvas != null)
                LayoutCanvas();
        }

        private double CurrentZoom()
        {
            Page page = CurrentPage;
            if (page == null)
                return 1;
            Size client = ClientSize;
            double width = Math.Max(1, client.Width - SystemInformation.VerticalScrollBarWidth);
            double height = Math.Max(1, client.Height - SystemInformation.HorizontalScrollBarHeight);
            double toWidth = width / page.Image.Width, toHeight = height / page.Image.Height;
            switch (zoomFit)
            {
                case ZoomFitTo.Width: return toWidth;
                case ZoomFitTo.Height: return toHeight;
                case ZoomFitTo.Window: return Math.Min(toWidth, toHeight);
                case ZoomFitTo.ReduceToWindow: return Math.Min(1, Math.Min(toWidth, toHeight));
                default: return zoomFactor;
            }
        }

        #endregion

        #region Viewer

        private Page CurrentPage
        {
            get
            {
                lock (pages)
                    return currentPageNum >= 1 && currentPageNum <= pages.Count ? pages[currentPageNum - 1] : null;
            }
        }

        private Page GetPage(int pageNum)
        {
            lock (pages)
            {
                if (pageNum < 1 || pageNum > pages.Count)
                    throw new TrapezeException($"Page {pageNum} is not in the document ({pages.Count} pages)");
                return pages[pageNum - 1];
            }
        }

        private void GoToPage(int pageNum)
        {
            if (pageNum < 1 || pageNum > PageCount)
                return;
            currentPageNum = pageNum;
            ShowPage();
        }

        private void ShowPage()
        {
            AutoScrollPosition = new Point(0, 0);
            LayoutCanvas();
            canvas.Invalidate();
        }

        private void LayoutCanvas()
        {
            Page page = CurrentPage;
            if (page == null)
            {
                canvas.Size = new Size(0, 0);
                return;
            }
            double zoom = CurrentZoom();
            var size = new Size(Math.Max(1, (int)(page.Image.Width * zoom)), Math.Max(1, (int)(page.Image.Height * zoom)));
            Point scroll = AutoScrollPosition;
            canvas.Bounds = new Rectangle(scroll.X + Math.Max(0, (ClientSize.Width - size.Width) / 2),
                scroll.Y + Math.Max(0, (ClientSize.Height - size.Height) / 2), size.Width, size.Height);
            canvas.Invalidate();
        }

        private void RotateCurrentPage(RotateFlipType rotation)
        {
            Page page = CurrentPage;
            if (page == null)
                return;
            int width = page.Image.Width, height = page.Image.Height;
            foreach (RR_Annotation annotation in page.Annotations)
            {
                WinRect r = annotation.Rect;
                annotation.Rect = rotation == RotateFlipType.Rotate90FlipNone ? new WinRect(height - r.Bottom, r.Left, height - r.Top, r.Right)
                    : rotation == RotateFlipType.Rotate270FlipNone ? new WinRect(r.Top, width - r.Right, r.Bottom, width - r.Left)
                    : new WinRect(width - r.Right, height - r.Bottom, width - r.Left, height - r.Top);
            }
            page.Image.RotateFlip(rotation);
            if (rotation != RotateFlipType.Rotate180FlipNone)
            {
                double xDpi = page.XDpi;
                page.XDpi = page.YDpi;
                page.YDpi = xDpi;
            }
            page.Ocr = null; // word boxes no longer match
            DocumentChanged = true;
            ShowPage();
        }

        private void DeleteCurrentPage()
        {
            Page page = CurrentPage;
            if (page == null)
                return;
            lock (pages)
                pages.Remove(page);
            page.Image.Dispose();
            currentPageNum = Math.Min(currentPageNum, pages.Count);
            DocumentChanged = true;
            ShowPage();
        }

        private void ScanAppend()
        {
            List<WinHandle> scanned = ScannerProfile.TakeNextPages();
            if (scanned.Count == 0)
            {
                Log.Info("TrapezePlugin: no new pages to append from the scanner");
                return;
            }
            int firstNew = PageCount + 1;
            foreach (WinHandle dib in scanned)
            {
                Page page = MakePage(dib);
                dib.Dispose();
                lock (pages)
                    pages.Add(page);
            }
            DocumentChanged = true;
            Log.Info($"TrapezePlugin: appended {scanned.Count} scanned pages");
            GoToPage(firstNew);
        }

        private static Page MakePage(WinHandle dib)
        {
            Dib image = Dib.FromHandle(dib);
            return new Page { Image = image.ToBitmap(), XDpi = image.XDpi, YDpi = image.YDpi, BitCount = image.BitCount == 1 ? 1 : image.IsGrey ? 8 : 24 };
        }

        private void WriteTiff(string path)
        {
            List<Page> snapshot;
            lock (pages)
                snapshot = pages.ToList();
            string temporary = path + ".saving";
            using (TiffDocument tiff = TiffDocument.CreateNew(temporary, true))
            {
                tiff.SetTotalPages(snapshot.Count);
                foreach (Page page in snapshot)
                {
                    List<WinRect> redactions = page.Annotations.OfType<RR_RectangleRedactionAnnotation>().Select(a => a.Rect).ToList();
                    using (var burnt = new Bitmap(page.Image))
                    {
                        using (Graphics graphics = Graphics.FromImage(burnt))
                            foreach (WinRect r in redactions)
                                graphics.FillRectangle(Brushes.Black, r.Left, r.Top, r.Width, r.Height);
                        OcrText ocr = page.Ocr?.Without(redactions);
                        var kept = page.Annotations.Where(a => !(a is RR_RectangleRedactionAnnotation)).ToList();
                        using (WinHandle dib = Dib.FromBitmap(burnt, page.BitCount, page.XDpi, page.YDpi))
                            tiff.Append(dib, ocr?.Serialize(), kept.Count > 0 ? RR_Annotation.Serialize(kept) : null,
                                default, default, null);
                    }
                }
            }
            if (File.Exists(path))
                File.Delete(path);
            File.Move(temporary, path);
            DocumentChanged = false;
            Log.Info($"TrapezePlugin: saved {snapshot.Count} pages to \"{path}\"");
        }

        private static void NotSupported(string feature)
        {
            Log.Info($"TrapezePlugin: {feature} is not supported by the viewer stand-in");
        }

        /// <summary>Draws the current page and its annotations.</summary>
        private sealed class PageCanvas : Control
        {
            private readonly TrapezePlugin viewer;

            public PageCanvas(TrapezePlugin viewer)
            {
                this.viewer = viewer;
                SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint |
                         ControlStyles.ResizeRedraw, true);
                SetStyle(ControlStyles.Selectable, false);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Page page = viewer.CurrentPage;
                if (page == null)
                    return;
                Graphics g = e.Graphics;
                float scale = (float)Width / page.Image.Width;
                g.InterpolationMode = scale < 1 ? InterpolationMode.HighQualityBilinear : InterpolationMode.NearestNeighbor;
                g.DrawImage(page.Image, new Rectangle(0, 0, Width, Height));
                g.ScaleTransform(scale, (float)Height / page.Image.Height);
                foreach (RR_Annotation annotation in page.Annotations)
                {
                    WinRect r = annotation.Rect;
                    var area = new Rectangle(r.Left, r.Top, r.Width, r.Height);
                    if (annotation is RR_RectangleRedactionAnnotation)
                    {
                        g.FillRectangle(Brushes.Black, area);
                    }
                    else
                    {
                        Color colour = annotation is RR_RectangleAnnotation rectangle && !rectangle.BackColour.IsNoColour
                            ? rectangle.BackColour.ToColor() : Color.Blue;
                        using (var fill = new SolidBrush(Color.FromArgb(96, colour)))
                            g.FillRectangle(fill, area);
                        using (var pen = new Pen(colour, 1 / scale))
                            g.DrawRectangle(pen, area);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>A document from a document system, delivered in a file.</summary>
    public class NonFileDocRetrievedEventArgs : EventArgs
    {
        internal NonFileDocRetrievedEventArgs(string docOrigin, string filePath, bool isTempFile)
        {
            DocOrigin = docOrigin;
            FilePath = filePath;
            IsTempFile = isTempFile;
        }

        public string DocOrigin { get; }
        public string FilePath { get; }
        public bool IsTempFile { get; }
        internal bool OpenCancelled { get; private set; }

        /// <summary>Stops the viewer opening the document.</summary>
        public void CancelOpen(bool showMessage)
        {
            OpenCancelled = true;
        }

        public override string ToString() => $"\"{DocOrigin}\" in \"{FilePath}\"";
    }

    /// <summary>Pages deleted from the viewer's document.</summary>
    public class PagesDeletedEventArgs : EventArgs
    {
        internal PagesDeletedEventArgs(int firstPageNum, int pageCount)
        {
            FirstPageNum = firstPageNum;
            PageCount = pageCount;
        }

        public int FirstPageNum { get; }
        public int PageCount { get; }
    }

    /// <summary>Pages inserted into the viewer's document.</summary>
    public class PagesInsertedEventArgs : EventArgs
    {
        internal PagesInsertedEventArgs(int firstPageNum, int pageCount)
        {
            FirstPageNum = firstPageNum;
            PageCount = pageCount;
        }

        public int FirstPageNum { get; }
        public int PageCount { get; }
    }
}
