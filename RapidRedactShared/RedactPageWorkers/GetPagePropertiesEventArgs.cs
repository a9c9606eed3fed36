/*
 * Event data the handler fills with a page's width and height and its horizontal and vertical
 * resolution. Each resolution is held as a TiffDocument.ResolutionScale. All four are plain
 * settable properties with no checks on the values assigned.
 */
using OCL_Trapeze;

namespace RapidRedact.RedactPageWorkers
{
    /// <summary>
    /// Lets the event handler set the page's size and resolution in pixels per inch.
    /// </summary>
    public class GetPagePropertiesEventArgs : WorkerEventArgs
    {
        /// <summary>
        /// Width and height start at 0. A handler that never sets them leaves the page with zero
        /// size.
        /// </summary>
        private int width;
        private int height;
        /// <summary>
        /// Horizontal and vertical resolution are kept apart, so a page can carry a different value
        /// on each axis. Both hold their type's default value until set.
        /// </summary>
        private TiffDocument.ResolutionScale xResolution;
        private TiffDocument.ResolutionScale yResolution;

        internal GetPagePropertiesEventArgs(int generation, int pageNum) : base(generation, pageNum, "Get page properties")
        {
        }

        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        public TiffDocument.ResolutionScale XResolution
        {
            get
            {
                return xResolution;
            }
            set
            {
                xResolution = value;
            }
        }

        public TiffDocument.ResolutionScale YResolution
        {
            get
            {
                return yResolution;
            }
            set
            {
                yResolution = value;
            }
        }
    }
}
