using System;
using System.Collections.Generic;
using OCL_Logging;
using RapidRedactShared;
using OCL_Trapeze;

namespace ScanningTool
{
    partial class MainScanningForm : OCL_UI.OdlMainForm
    {
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.ContextMenuStrip pluginToolbarContextMenuStrip;
        private System.Windows.Forms.SaveFileDialog saveScannedFileDialog;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuSeparator1;
        private System.Windows.Forms.ToolStripMenuItem previousPageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nextPageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomInToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomOutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomFitToWindowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomFitToWidthToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomFitToHeightToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomReduceToWindowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoom25ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoom50ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoom75ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoom100ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoom200ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoom400ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rotateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rotateLeftToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rotateInvertToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rotateRightToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewThumbnailsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuSeparator2;
        private System.Windows.Forms.ToolStripMenuItem undoToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuSeparator3;
        private System.Windows.Forms.ToolStripMenuItem dragToolToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuSeparator4;
        private System.Windows.Forms.ToolStripMenuItem appendScanPagesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deletePageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deskewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem despeckleToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuSeparator5;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuSeparator6;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ImageList buttonImageList;

        private static Dictionary<double, System.Windows.Forms.ToolStripMenuItem> zoomFactorMenuItems;
        private static Dictionary<TrapezePlugin.ZoomFitTo, System.Windows.Forms.ToolStripMenuItem> zoomFitToMenuItems;


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainScanningForm));
            this.pluginToolbarContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.previousPageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nextPageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomInToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomOutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomFitToWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomFitToWidthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomFitToHeightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomReduceToWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoom25ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoom50ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoom75ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoom100ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoom200ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoom400ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rotateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rotateLeftToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rotateInvertToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rotateRightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewThumbnailsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.undoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.dragToolToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.appendScanPagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deletePageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deskewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.despeckleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveScannedFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.buttonImageList = new System.Windows.Forms.ImageList(this.components);
            this.pluginToolbarContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // pluginToolbarContextMenuStrip
            // 
            this.pluginToolbarContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.printToolStripMenuItem,
            this.toolStripMenuSeparator1,
            this.previousPageToolStripMenuItem,
            this.nextPageToolStripMenuItem,
            this.zoomInToolStripMenuItem,
            this.zoomOutToolStripMenuItem,
            this.zoomToolStripMenuItem,
            this.rotateToolStripMenuItem,
            this.viewThumbnailsToolStripMenuItem,
            this.toolStripMenuSeparator2,
            this.undoToolStripMenuItem,
            this.toolStripMenuSeparator3,
            this.dragToolToolStripMenuItem,
            this.toolStripMenuSeparator4,
            this.appendScanPagesToolStripMenuItem,
            this.deletePageToolStripMenuItem,
            this.deskewToolStripMenuItem,
            this.despeckleToolStripMenuItem,
            this.toolStripMenuSeparator5,
            this.helpToolStripMenuItem,
            this.aboutToolStripMenuItem,
            this.toolStripMenuSeparator6,
            this.exitToolStripMenuItem});
            this.pluginToolbarContextMenuStrip.Name = "pluginToolbarContextMenuStrip";
            this.pluginToolbarContextMenuStrip.ShowCheckMargin = true;
            this.pluginToolbarContextMenuStrip.ShowImageMargin = false;
            resources.ApplyResources(this.pluginToolbarContextMenuStrip, "pluginToolbarContextMenuStrip");
            this.pluginToolbarContextMenuStrip.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.pluginToolbarContextMenuStrip_Closed);
            this.pluginToolbarContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.pluginToolbarContextMenuStrip_Opening);
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            resources.ApplyResources(this.printToolStripMenuItem, "printToolStripMenuItem");
            this.printToolStripMenuItem.Click += new System.EventHandler(this.printToolStripMenuItem_Click);
            // 
            // toolStripMenuSeparator1
            // 
            this.toolStripMenuSeparator1.Name = "toolStripMenuSeparator1";
            resources.ApplyResources(this.toolStripMenuSeparator1, "toolStripMenuSeparator1");
            // 
            // previousPageToolStripMenuItem
            // 
            this.previousPageToolStripMenuItem.Name = "previousPageToolStripMenuItem";
            resources.ApplyResources(this.previousPageToolStripMenuItem, "previousPageToolStripMenuItem");
            this.previousPageToolStripMenuItem.Click += new System.EventHandler(this.previousPageToolStripMenuItem_Click);
            // 
            // nextPageToolStripMenuItem
            // 
            this.nextPageToolStripMenuItem.Name = "nextPageToolStripMenuItem";
            resources.ApplyResources(this.nextPageToolStripMenuItem, "nextPageToolStripMenuItem");
            this.nextPageToolStripMenuItem.Click += new System.EventHandler(this.nextPageToolStripMenuItem_Click);
            // 
            // zoomInToolStripMenuItem
            // 
            this.zoomInToolStripMenuItem.Name = "zoomInToolStripMenuItem";
            resources.ApplyResources(this.zoomInToolStripMenuItem, "zoomInToolStripMenuItem");
            this.zoomInToolStripMenuItem.Click += new System.EventHandler(this.zoomInToolStripMenuItem_Click);
            // 
            // zoomOutToolStripMenuItem
            // 
            this.zoomOutToolStripMenuItem.Name = "zoomOutToolStripMenuItem";
            resources.ApplyResources(this.zoomOutToolStripMenuItem, "zoomOutToolStripMenuItem");
            this.zoomOutToolStripMenuItem.Click += new System.EventHandler(this.zoomOutToolStripMenuItem_Click);
            // 
            // zoomToolStripMenuItem
            // 
            this.zoomToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.zoomFitToWindowToolStripMenuItem,
            this.zoomFitToWidthToolStripMenuItem,
            this.zoomFitToHeightToolStripMenuItem,
            this.zoomReduceToWindowToolStripMenuItem,
            this.zoom25ToolStripMenuItem,
            this.zoom50ToolStripMenuItem,
            this.zoom75ToolStripMenuItem,
            this.zoom100ToolStripMenuItem,
            this.zoom200ToolStripMenuItem,
            this.zoom400ToolStripMenuItem});
            this.zoomToolStripMenuItem.Name = "zoomToolStripMenuItem";
            resources.ApplyResources(this.zoomToolStripMenuItem, "zoomToolStripMenuItem");
            // 
            // zoomFitToWindowToolStripMenuItem
            // 
            this.zoomFitToWindowToolStripMenuItem.Name = "zoomFitToWindowToolStripMenuItem";
            resources.ApplyResources(this.zoomFitToWindowToolStripMenuItem, "zoomFitToWindowToolStripMenuItem");
            this.zoomFitToWindowToolStripMenuItem.Click += new System.EventHandler(this.zoomFitToWindowToolStripMenuItem_Click);
            // 
            // zoomFitToWidthToolStripMenuItem
            // 
            this.zoomFitToWidthToolStripMenuItem.Name = "zoomFitToWidthToolStripMenuItem";
            resources.ApplyResources(this.zoomFitToWidthToolStripMenuItem, "zoomFitToWidthToolStripMenuItem");
            this.zoomFitToWidthToolStripMenuItem.Click += new System.EventHandler(this.zoomFitToWidthToolStripMenuItem_Click);
            // 
            // zoomFitToHeightToolStripMenuItem
            // 
            this.zoomFitToHeightToolStripMenuItem.Name = "zoomFitToHeightToolStripMenuItem";
            resources.ApplyResources(this.zoomFitToHeightToolStripMenuItem, "zoomFitToHeightToolStripMenuItem");
            this.zoomFitToHeightToolStripMenuItem.Click += new System.EventHandler(this.zoomFitToHeightToolStripMenuItem_Click);
            // 
            // zoomReduceToWindowToolStripMenuItem
            // 
            this.zoomReduceToWindowToolStripMenuItem.Name = "zoomReduceToWindowToolStripMenuItem";
            resources.ApplyResources(this.zoomReduceToWindowToolStripMenuItem, "zoomReduceToWindowToolStripMenuItem");
            this.zoomReduceToWindowToolStripMenuItem.Click += new System.EventHandler(this.zoomReduceToWindowToolStripMenuItem_Click);
            // 
            // zoom25ToolStripMenuItem
            // 
            this.zoom25ToolStripMenuItem.Name = "zoom25ToolStripMenuItem";
            resources.ApplyResources(this.zoom25ToolStripMenuItem, "zoom25ToolStripMenuItem");
            this.zoom25ToolStripMenuItem.Click += new System.EventHandler(this.zoom25ToolStripMenuItem_Click);
            // 
            // zoom50ToolStripMenuItem
            // 
            this.zoom50ToolStripMenuItem.Name = "zoom50ToolStripMenuItem";
            resources.ApplyResources(this.zoom50ToolStripMenuItem, "zoom50ToolStripMenuItem");
            this.zoom50ToolStripMenuItem.Click += new System.EventHandler(this.zoom50ToolStripMenuItem_Click);
            // 
            // zoom75ToolStripMenuItem
            // 
            this.zoom75ToolStripMenuItem.Name = "zoom75ToolStripMenuItem";
            resources.ApplyResources(this.zoom75ToolStripMenuItem, "zoom75ToolStripMenuItem");
            this.zoom75ToolStripMenuItem.Click += new System.EventHandler(this.zoom75ToolStripMenuItem_Click);
            // 
            // zoom100ToolStripMenuItem
            // 
            this.zoom100ToolStripMenuItem.Name = "zoom100ToolStripMenuItem";
            resources.ApplyResources(this.zoom100ToolStripMenuItem, "zoom100ToolStripMenuItem");
            this.zoom100ToolStripMenuItem.Click += new System.EventHandler(this.zoom100ToolStripMenuItem_Click);
            // 
            // zoom200ToolStripMenuItem
            // 
            this.zoom200ToolStripMenuItem.Name = "zoom200ToolStripMenuItem";
            resources.ApplyResources(this.zoom200ToolStripMenuItem, "zoom200ToolStripMenuItem");
            this.zoom200ToolStripMenuItem.Click += new System.EventHandler(this.zoom200ToolStripMenuItem_Click);
            // 
            // zoom400ToolStripMenuItem
            // 
            this.zoom400ToolStripMenuItem.Name = "zoom400ToolStripMenuItem";
            resources.ApplyResources(this.zoom400ToolStripMenuItem, "zoom400ToolStripMenuItem");
            this.zoom400ToolStripMenuItem.Click += new System.EventHandler(this.zoom400ToolStripMenuItem_Click);
            // 
            // rotateToolStripMenuItem
            // 
            this.rotateToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.rotateLeftToolStripMenuItem,
            this.rotateInvertToolStripMenuItem,
            this.rotateRightToolStripMenuItem});
            this.rotateToolStripMenuItem.Name = "rotateToolStripMenuItem";
            resources.ApplyResources(this.rotateToolStripMenuItem, "rotateToolStripMenuItem");
            // 
            // rotateLeftToolStripMenuItem
            // 
            this.rotateLeftToolStripMenuItem.Name = "rotateLeftToolStripMenuItem";
            resources.ApplyResources(this.rotateLeftToolStripMenuItem, "rotateLeftToolStripMenuItem");
            this.rotateLeftToolStripMenuItem.Click += new System.EventHandler(this.rotateLeftToolStripMenuItem_Click);
            // 
            // rotateInvertToolStripMenuItem
            // 
            this.rotateInvertToolStripMenuItem.Name = "rotateInvertToolStripMenuItem";
            resources.ApplyResources(this.rotateInvertToolStripMenuItem, "rotateInvertToolStripMenuItem");
            this.rotateInvertToolStripMenuItem.Click += new System.EventHandler(this.rotateInvertToolStripMenuItem_Click);
            // 
            // rotateRightToolStripMenuItem
            // 
            this.rotateRightToolStripMenuItem.Name = "rotateRightToolStripMenuItem";
            resources.ApplyResources(this.rotateRightToolStripMenuItem, "rotateRightToolStripMenuItem");
            this.rotateRightToolStripMenuItem.Click += new System.EventHandler(this.rotateRightToolStripMenuItem_Click);
            // 
            // viewThumbnailsToolStripMenuItem
            // 
            this.viewThumbnailsToolStripMenuItem.Name = "viewThumbnailsToolStripMenuItem";
            resources.ApplyResources(this.viewThumbnailsToolStripMenuItem, "viewThumbnailsToolStripMenuItem");
            this.viewThumbnailsToolStripMenuItem.Click += new System.EventHandler(this.viewThumbnailsToolStripMenuItem_Click);
            // 
            // toolStripMenuSeparator2
            // 
            this.toolStripMenuSeparator2.Name = "toolStripMenuSeparator2";
            resources.ApplyResources(this.toolStripMenuSeparator2, "toolStripMenuSeparator2");
            // 
            // undoToolStripMenuItem
            // 
            this.undoToolStripMenuItem.Name = "undoToolStripMenuItem";
            resources.ApplyResources(this.undoToolStripMenuItem, "undoToolStripMenuItem");
            this.undoToolStripMenuItem.Click += new System.EventHandler(this.undoToolStripMenuItem_Click);
            // 
            // toolStripMenuSeparator3
            // 
            this.toolStripMenuSeparator3.Name = "toolStripMenuSeparator3";
            resources.ApplyResources(this.toolStripMenuSeparator3, "toolStripMenuSeparator3");
            // 
            // dragToolToolStripMenuItem
            // 
            this.dragToolToolStripMenuItem.Name = "dragToolToolStripMenuItem";
            resources.ApplyResources(this.dragToolToolStripMenuItem, "dragToolToolStripMenuItem");
            this.dragToolToolStripMenuItem.Click += new System.EventHandler(this.dragToolToolStripMenuItem_Click);
            // 
            // toolStripMenuSeparator4
            // 
            this.toolStripMenuSeparator4.Name = "toolStripMenuSeparator4";
            resources.ApplyResources(this.toolStripMenuSeparator4, "toolStripMenuSeparator4");
            // 
            // appendScanPagesToolStripMenuItem
            // 
            this.appendScanPagesToolStripMenuItem.Name = "appendScanPagesToolStripMenuItem";
            resources.ApplyResources(this.appendScanPagesToolStripMenuItem, "appendScanPagesToolStripMenuItem");
            this.appendScanPagesToolStripMenuItem.Click += new System.EventHandler(this.appendScanPagesToolStripMenuItem_Click);
            // 
            // deletePageToolStripMenuItem
            // 
            this.deletePageToolStripMenuItem.Name = "deletePageToolStripMenuItem";
            resources.ApplyResources(this.deletePageToolStripMenuItem, "deletePageToolStripMenuItem");
            this.deletePageToolStripMenuItem.Click += new System.EventHandler(this.deletePageToolStripMenuItem_Click);
            // 
            // deskewToolStripMenuItem
            // 
            this.deskewToolStripMenuItem.Name = "deskewToolStripMenuItem";
            resources.ApplyResources(this.deskewToolStripMenuItem, "deskewToolStripMenuItem");
            this.deskewToolStripMenuItem.Click += new System.EventHandler(this.deskewToolStripMenuItem_Click);
            // 
            // despeckleToolStripMenuItem
            // 
            this.despeckleToolStripMenuItem.Name = "despeckleToolStripMenuItem";
            resources.ApplyResources(this.despeckleToolStripMenuItem, "despeckleToolStripMenuItem");
            this.despeckleToolStripMenuItem.Click += new System.EventHandler(this.despeckleToolStripMenuItem_Click);
            // 
            // toolStripMenuSeparator5
            // 
            this.toolStripMenuSeparator5.Name = "toolStripMenuSeparator5";
            resources.ApplyResources(this.toolStripMenuSeparator5, "toolStripMenuSeparator5");
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            this.helpToolStripMenuItem.Click += new System.EventHandler(this.helpToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // toolStripMenuSeparator6
            // 
            this.toolStripMenuSeparator6.Name = "toolStripMenuSeparator6";
            resources.ApplyResources(this.toolStripMenuSeparator6, "toolStripMenuSeparator6");
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // saveScannedFileDialog
            // 
            this.saveScannedFileDialog.DefaultExt = "tif";
            resources.ApplyResources(this.saveScannedFileDialog, "saveScannedFileDialog");
            this.saveScannedFileDialog.RestoreDirectory = true;
            // 
            // buttonImageList
            // 
            this.buttonImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("buttonImageList.ImageStream")));
            this.buttonImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.buttonImageList.Images.SetKeyName(0, "menu-hamburger-24.png");
            this.buttonImageList.Images.SetKeyName(1, "menu-hamburger-24.png");
            this.buttonImageList.Images.SetKeyName(2, "target-24.png");
            this.buttonImageList.Images.SetKeyName(3, "target-24.png");
            // 
            // MainScanningForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "MainScanningForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Activated += new System.EventHandler(this.MainScanningForm_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainScanningForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainScanningForm_FormClosed);
            this.Load += new System.EventHandler(this.MainScanningForm_Load);
            this.LocationChanged += new System.EventHandler(this.MainScanningForm_LocationChanged);
            this.Resize += new System.EventHandler(this.MainScanningForm_Resize);
            this.pluginToolbarContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }


        private System.Windows.Forms.ToolStripMenuItem GetCurrentZoomMenuItem()
        {
            var zoomFit = _trapezePlugin.ZoomFit;
            if (zoomFit == TrapezePlugin.ZoomFitTo.Factor)
            {
                return GetCurrentZoomFactorMenuItem();
            }

            return GetCurrentZoomFitMenuItem(zoomFit);
        }


        private System.Windows.Forms.ToolStripMenuItem GetCurrentZoomFactorMenuItem()
        {
            if (zoomFactorMenuItems == null)
            {
                zoomFactorMenuItems = new Dictionary<double, System.Windows.Forms.ToolStripMenuItem>();
                zoomFactorMenuItems.Add(0.25, zoom25ToolStripMenuItem);
                zoomFactorMenuItems.Add(0.50, zoom50ToolStripMenuItem);
                zoomFactorMenuItems.Add(0.75, zoom75ToolStripMenuItem);
                zoomFactorMenuItems.Add(1.00, zoom100ToolStripMenuItem);
                zoomFactorMenuItems.Add(2.00, zoom200ToolStripMenuItem);
                zoomFactorMenuItems.Add(4.00, zoom400ToolStripMenuItem);
            }

            var zoomFactor = _trapezePlugin.ZoomFactor;
            if (!zoomFactorMenuItems.ContainsKey(zoomFactor))
            {
                return null;
            }

            return zoomFactorMenuItems[zoomFactor];
        }


        private System.Windows.Forms.ToolStripMenuItem GetCurrentZoomFitMenuItem(
            TrapezePlugin.ZoomFitTo zoomFitTo)
        {
            if (zoomFitToMenuItems == null)
            {
                zoomFitToMenuItems = new Dictionary<TrapezePlugin.ZoomFitTo, System.Windows.Forms.ToolStripMenuItem>();
                zoomFitToMenuItems.Add(TrapezePlugin.ZoomFitTo.Height, zoomFitToHeightToolStripMenuItem);
                zoomFitToMenuItems.Add(TrapezePlugin.ZoomFitTo.Width, zoomFitToWidthToolStripMenuItem);
                zoomFitToMenuItems.Add(TrapezePlugin.ZoomFitTo.Window, zoomFitToWindowToolStripMenuItem);
                zoomFitToMenuItems.Add(TrapezePlugin.ZoomFitTo.ReduceToWindow,
                    zoomReduceToWindowToolStripMenuItem);
            }

            if (!zoomFitToMenuItems.ContainsKey(zoomFitTo))
            {
                Log.Warning(string.Format("Failed to get current zoom item: unexpected zoom \"fit to\" value {0}",
                    zoomFitTo));
                return null;
            }

            return zoomFitToMenuItems[zoomFitTo];
        }


        private void UpdateToolbarMenu()
        {
            // Basic page operations depend on whether we have any pages at all
            int pageCount = _trapezePlugin.PageCount;
            int currentPageNum = _trapezePlugin.CurrentPageNum;

            nextPageToolStripMenuItem.Enabled = currentPageNum < pageCount;
            previousPageToolStripMenuItem.Enabled = currentPageNum > 1;

            // View settings
            var currentZoomMenuItem = GetCurrentZoomMenuItem();
            if (currentZoomMenuItem != null)
            {
                // Check the current zoom
                foreach (System.Windows.Forms.ToolStripMenuItem item in zoomToolStripMenuItem.DropDownItems)
                {
                    item.Checked = item == currentZoomMenuItem;
                }
            }

            // Thumbnails visible?
            viewThumbnailsToolStripMenuItem.Checked = _trapezePlugin.ThumbnailPaneVisible;

            // View tool
            dragToolToolStripMenuItem.Checked = true;
        }
    }
}
