/*
 * Runs a Windows Forms window where the user drops image files, watches upload progress, sees
 * thumbnails of uploads and copies generated links. A drop sends each image path out through
 * FileDropped. Outside code then calls OnFilesPreparedToDownload, OnFileUploadProgress,
 * OnFileUploadFinished and OnLinksChanged to drive the display. Any change to link options raises
 * LinkFormatChanged, after which the listener reads LinkFormat, LinkType, Library and the shared
 * Thumbnails dictionary to rebuild the links text. Fonts come from embedded font data, so
 * LoadFonts must run before any control font is built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BelveVo.Controller;
using static BelveVo.Controller.Services;
using SkyPath.Properties;
using Properties = SkyPath.Properties;
using BelveVo.View.Uploader;
using Path = System.IO.Path;

namespace BelveVo.View.Uploader
{
  public class UploaderForm : Form
  {
    /// <summary>
    /// The order matters: SetCustomStyles builds fonts from FontFamilyRegular, which LoadFonts
    /// sets, and it also needs the controls created by InitializeComponent.
    /// </summary>
    public UploaderForm()
    {
      LoadFonts();
      InitializeComponent();
      SetCustomStyles();

      SetCustomProperties();
    }

    /// <summary>
    /// Creates the window handle without showing the form; a second call does nothing.
    /// </summary>
    public void Init()
    {
      if (!this.IsHandleCreated)
      {
        this.CreateHandle();
      }
    }

    /// <summary>
    /// Setting SelectedIndex on linksTypeComboBox raises OnLinksTypeChanged, but no
    /// LinkFormatChanged listener exists yet during construction, so no event goes out.
    /// </summary>
    private void SetCustomProperties()
    {
      linksTypeComboBox.Items.AddRange(linkTypes);
      linksTypeComboBox.SelectedIndex = 0;
      // The library list is filled here directly, because selecting index 0 on an empty combo box
      // would throw.
      OnLibraryComboBoxOpening(this, EventArgs.Empty);
      libraryComboBox.SelectedIndex = 0;
      imageSizeTrackBar.ValueChanged += OnImageSizeChanged;
    }

    protected override void OnActivated(EventArgs e)
    {
      base.OnActivated(e);
      // Each time the window is activated, focus returns to the links box.
      filesTextBox.Focus();      
    }

    private void SetCustomStyles()
    {
      SetCustomFonts();

      uploadToLabel.ForeColor = DarkGray;
      typeLabel.ForeColor = DarkGray;
      percentLabel.ForeColor = DarkGray;
    }

    private void SetCustomFonts()
    {
      // These replace the designer's fonts with the embedded family at fixed sizes, so this must
      // follow InitializeComponent.
      dropLabel2.Font = new Font(FontFamilyRegular, 9.0F, FontStyle.Italic, GraphicsUnit.Point, ((byte)(0)), true);
      dropLabel1.Font = new Font(FontFamilyRegular, 30F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)), true);
      numberOfUploadedFiles.Font = new Font(FontFamilyRegular, 12.0F, FontStyle.Italic, GraphicsUnit.Point, ((byte)(0)), true);
      percentLabel.Font = new Font(FontFamilyRegular, 14.0F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)), true);
      uploadingLabel.Font = new Font(FontFamilyRegular, 12.0F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)), true);
      imageSizeLabel.Font = new Font(FontFamilyRegular, 8.0F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)), true);
      thumbnailsLabel.Font = new Font(FontFamilyRegular, 8.0F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)), true);

      uploadToLabel.Font = new Font(FontFamilyRegular, 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
      typeLabel.Font = new Font(FontFamilyRegular, 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));

      selectAllBtn.Font = new Font(FontFamilyRegular, 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      unselectAllBtn.Font = new Font(FontFamilyRegular, 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      clearBtn.Font = new Font(FontFamilyRegular, 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));

      shareButton.Font = new Font(FontFamilyRegular, 7F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
      myAccountButton.Font = new Font(FontFamilyRegular, 7F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)), true);
      createAlbumBtn.Font = new Font(FontFamilyRegular, 7F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)), true);
    }

    private static void LoadFonts()
    {
      // Receives the count of fonts installed by AddFontMemResourceEx; the starting value is
      // overwritten.
      uint i = 1;
      var pfc = new PrivateFontCollection();
      foreach (byte[] font in
        new byte[][]
          {
            Properties.Resources.OpenSans_Regular, Properties.Resources.OpenSans_Italic,
            Properties.Resources.OpenSans_Bold, Properties.Resources.OpenSans_BoldItalic
          })
      {
        // GDI+ reads the font data whenever text is drawn with these fonts, so the array stays
        // pinned for the life of the process.
        GCHandle.Alloc(font, GCHandleType.Pinned);
        unsafe
        {
          fixed (byte* ptrFont = font)
          {
            pfc.AddMemoryFont((IntPtr)ptrFont, font.Length);
            // Registers the same bytes with GDI for this process as well, so text drawn through
            // GDI can find the family by name, not only through GDI+.
            AddFontMemResourceEx((IntPtr)ptrFont, (uint)font.Length, IntPtr.Zero, ref i);
          }
        }
      }

      // Takes the first family in the collection, by its name (registered above); every font in
      // SetCustomFonts and OnFormResized is built from it. Mono's libgdiplus cannot measure a font
      // of a private collection's own family.
      FontFamilyRegular = new FontFamily(pfc.Families[0].Name);
    }

    [DllImport("gdi32.dll")]
    private static extern IntPtr AddFontMemResourceEx(IntPtr pbFont, uint cbFont, IntPtr pdv, [In] ref uint pcFonts);

    /// <summary>
    /// Null until LoadFonts runs; it is set again on every construction of the form.
    /// </summary>
    public static FontFamily FontFamilyRegular { get; private set; }

    /// <summary>
    /// Raised once per dropped image path, in drop order.
    /// </summary>
    public event Action<String> FileDropped;
    /// <summary>
    /// Raised on every change that affects the links text: size, type, thumbnail checks and
    /// finished uploads.
    /// </summary>
    public event Action LinkFormatChanged;
    /// <summary>
    /// Raised before the form clears its own thumbnails and text.
    /// </summary>
    public event Action OnClear;

    /// <summary>
    /// Keyed by the path given to OnFilesPreparedToDownload; adding the same path twice throws, and
    /// OnFileUploadFinished throws for a path never added.
    /// </summary>
    public readonly Dictionary<string, Thumbnail> Thumbnails = new Dictionary<string, Thumbnail>();
    /// <summary>
    /// LinkFormat indexes this by the track bar's Value, so the bar must stay within 0 to 4 for
    /// these five entries.
    /// </summary>
    private readonly string[] linkFormats = new[]
                                              {
                                                Properties.Resources.SkyPathDownloadThumbImageRequest,
                                                Properties.Resources.SkyPathDownloadSmallImageRequest,
                                                Properties.Resources.SkyPathDownloadMediumImageRequest,
                                                Properties.Resources.SkyPathDownloadLargeImageRequest,
                                                Properties.Resources.SkyPathDownloadImageRequestSSLFormat
                                              };

    /// <summary>
    /// Shown in the link type combo box in this order; LinkType returns the chosen string itself.
    /// </summary>
    private readonly string[] linkTypes = new[]
                                            {
                                              Properties.Resources.LinkFormatDirect, Properties.Resources.LinkFormatForum,
                                              Properties.Resources.LinkFormatAltForum, Properties.Resources.LinkFormatSite
                                            };
    /// <summary>
    /// Public and static, so other views can share the palette.
    /// </summary>
    public static readonly Color Green = Color.FromArgb(120, 194, 8);
    public static readonly Color Orange = Color.FromArgb(243, 187, 52);
    public static readonly Color LightGray = Color.FromArgb(131, 131, 131);
    public static readonly Color DarkGray = Color.FromArgb(71, 71, 71);

    /// <summary>
    /// Worked example: value 512 of total 2048 gives 25, shown as "25%"; 999 of 1000 truncates to
    /// 99. A total of 0 or a negative value shows 0, and overshoot is capped at 100. numOfUploaded
    /// is a zero-based count, so 2 of 5 displays "3 / 5".
    /// </summary>
    public void OnFileUploadProgress(long value, long total, int numOfUploaded, int numOfTotal)
    {
      int progressPercentage = 0;

      if (value >= 0 && total > 0)
        progressPercentage = (int)((double)value / total * 100);

      if (progressPercentage > 100)
        progressPercentage = 100;

      progressBar.Value = progressPercentage;
      percentLabel.Text = progressPercentage + "%";

      numberOfUploadedFiles.Text = string.Format("{0} / {1}", (numOfUploaded + 1), numOfTotal);
    }

    public void OnFileUploadFinished(string path)
    {
      // The listener is told first, so links are rebuilt before the thumbnail is marked uploaded.
      FireRefreshLinksEvent();

      progressBar.Value = 100;
      uploadingLabel.Text = "Ready";
      percentLabel.Text = "100%";
      Thumbnails[path].IsUploaded = true;
      Thumbnails[path].Invalidate();
    }

    public void OnLinksChanged(string links)
    {
      // Replaces the whole text; nothing is appended.
      filesTextBox.Text = links;
    }

    public void OnFilesPreparedToDownload(string path)
    {
      // The thumbnails area starts hidden and is shown on the first thumbnail; Invalidate(true)
      // repaints the children for the new layout.
      if (Thumbnails.Count == 0)
      {
        imageThumbnailsPanel.Visible = true;
        Invalidate(true);
      }

      var thumbnail = new Thumbnail(FileManager.GetFullName(path));
      // Checking or unchecking a thumbnail changes which links are wanted, so it raises a refresh.
      thumbnail.ThumbnailClicked += FireRefreshLinksEvent;
      Thumbnails.Add(path, thumbnail);
      thumbnailsPanel.Controls.Add(thumbnail);
    }

    #region Drag/Drop Events Handlers

    private void OnDragEnter(object sender, DragEventArgs e)
    {
      // Only file drops are accepted; the border shows that a drop is possible.
      if (!e.Data.GetDataPresent(DataFormats.FileDrop))
        return;
      e.Effect = DragDropEffects.All;
      dropBorderPanel.BorderStyle = BorderStyle.FixedSingle;
    }

    private void OnDragDrop(object sender, DragEventArgs e)
    {
      // With no FileDropped listener, the drop is ignored but the border is still reset below.
      if (e.Data.GetDataPresent(DataFormats.FileDrop) && FileDropped != null)
      {
        var files = ((string[])e.Data.GetData(DataFormats.FileDrop)).Where(IsImage).ToList();
        if (files.Count > 0)
        {
          uploadingLabel.Text = "Preparing...";
          progressBar.Value = 0;
          percentLabel.Text = "0%";
          Invalidate(true);
          // Update paints at once, so "Preparing..." shows before the handlers run on this thread.
          Update();

          files.ForEach(FileDropped);
        }
      }

      dropBorderPanel.BorderStyle = BorderStyle.None;
    }

    private void OnDragLeave(object sender, EventArgs e)
    {
      dropBorderPanel.BorderStyle = BorderStyle.None;
    }

    /// <summary>
    /// Checks the extension case-insensitively: "photo.JPG" passes, "scan.tiff" does not. File
    /// content is not examined.
    /// </summary>
    private static bool IsImage(string file)
    {
      return new[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp" }.Any(file.ToLower().EndsWith);
    }
    #endregion

    #region Form Actions

    public string Library
    {
      // Index 0 is the fixed "BelveVo" entry and yields an empty string; folder entries are
      // stored with three leading spaces, which are trimmed here.
      get { return libraryComboBox.SelectedIndex > 0 ? libraryComboBox.SelectedItem.ToString().TrimStart(' ') : ""; }
    }

    public string LinkFormat
    {
      get { return linkFormats[imageSizeTrackBar.Value]; }
    }

    public string LinkType
    {
      // Returns null when nothing is selected.
      get { return (string)linksTypeComboBox.SelectedItem; }
    }

    /// <summary>
    /// Rebuilt every time the list opens. Clearing drops the selection to -1, which Library reads
    /// as "". When the service is not configured, only the fixed entry remains.
    /// </summary>
    private void OnLibraryComboBoxOpening(object sender, EventArgs e)
    {
      libraryComboBox.Items.Clear();
      libraryComboBox.Items.Add("BelveVo");
      if (ImageService.State == Controller.SynoRiaService.ImageServiceState.NotConfigured)
        return;
      var folders = FileManager.GetFolders();
      foreach (var folder in folders)
      {
        // GetFileName keeps only the last path segment; the three-space indent is removed again by
        // Library.
        libraryComboBox.Items.Add("   " + Path.GetFileName(folder));
      }
    }

    private void OnFilesLinkClicked(object sender, LinkClickedEventArgs e)
    {
      // The clicked link text is passed on as it is.
      SkyPathApplicationContext.Open(e.LinkText);
    }

    /// <summary>
    /// Below 485 pixels wide the title and buttons shrink. At the minimum width of 425, the compact
    /// layout applies.
    /// </summary>
    private void OnFormResized(object sender, EventArgs e)
    {
      // The current fonts are saved so they can be disposed only after the controls hold their
      // replacements.
      var oldFonts = new[] { dropLabel1.Font, createAlbumBtn.Font, shareButton.Font, myAccountButton.Font };
      if (Width < 485)
      {
        dropLabel1.Font = new Font(FontFamilyRegular, 25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)), true);
        createAlbumBtn.Font = new Font(FontFamilyRegular, 7F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)), true);
        shareButton.Font = new Font(FontFamilyRegular, 7F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)), true);
        myAccountButton.Font = new Font(FontFamilyRegular, 7F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)), true);

        createAlbumBtn.Width = 100;
        shareButton.Width = 55;
        myAccountButton.Width = 100;
        buttonsPanel.Width = 105;
      }
      else
      {
        dropLabel1.Font = new Font(FontFamilyRegular, 30F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)), true);
        createAlbumBtn.Font = new Font(FontFamilyRegular, 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)), true);
        shareButton.Font = new Font(FontFamilyRegular, 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)), true);
        myAccountButton.Font = new Font(FontFamilyRegular, 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)), true);

        createAlbumBtn.Width = 110;
        shareButton.Width = 70;
        myAccountButton.Width = 110;
        buttonsPanel.Width = 115;
      }
      foreach (var font in oldFonts) font.Dispose();

      // These panels are redrawn in full so their contents follow the new size.
      thumbnailsPanel.Invalidate(true);
      imageSizeTrackBar.Invalidate(true);
      filesTextBoxPanel.Invalidate(true);
    }

    private void OnImageSizeChanged(object sender, EventArgs eventArgs)
    {
      FireRefreshLinksEvent();
    }

    /// <summary>
    /// The null check avoids calling an event with no listeners.
    /// </summary>
    private void FireRefreshLinksEvent()
    {
      if (this.LinkFormatChanged != null)
      {
        LinkFormatChanged();
      }
    }

    private void OnThumbnailsPanelScrolled(object sender, ScrollEventArgs e)
    {
      // Repaints all thumbnails while scrolling, so none are left partly drawn.
      thumbnailsPanel.Invalidate(true);
    }

    private void OnMyAccountButtonClicked(object sender, EventArgs e)
    {
      // Nothing happens while offline or when the service returns an empty address.
      if (!ImageService.IsConnected)
        return;
      var userWebSiteUrl = ImageService.GetUserWebSiteUrl();
      if (!string.IsNullOrEmpty(userWebSiteUrl))
        SkyPathApplicationContext.Open(userWebSiteUrl);
    }

    private void OnSelectAllClick(object sender, EventArgs e)
    {
      // Focus comes first, because a RichTextBox hides its selection while unfocused by default.
      filesTextBox.Focus();
      filesTextBox.SelectAll();
    }

    private void OnUnselectAllClick(object sender, EventArgs e)
    {
      // Collapses the selection to the start without changing the text.
      filesTextBox.Select(0, 0);
    }

    /// <summary>
    /// Returns the form to its starting state: the listener is told, thumbnails are disposed and
    /// removed, and progress shows "Ready" at 100% with "0 / 0".
    /// </summary>
    private void OnClearClick(object sender, EventArgs e)
    {
      if (OnClear != null)
        OnClear();

      foreach (var thumbnail in Thumbnails.Values) thumbnail.Dispose();
      Thumbnails.Clear();
      thumbnailsPanel.Controls.Clear();
      imageThumbnailsPanel.Visible = false;
      filesTextBox.Clear();
      progressBar.Value = 100;
      uploadingLabel.Text = "Ready";
      percentLabel.Text = "100%";
      numberOfUploadedFiles.Text = "0 / 0";
      Invalidate(true);
      Update();
    }

    private void OnLinksTypeChanged(object sender, EventArgs e)
    {
      FireRefreshLinksEvent();
    }

    private void OnSelectAllThumbsClick(object sender, EventArgs e)
    {
      CheckUncheckAllThumbs(true);
    }

    private void OnUnselectAllThumbsClick(object sender, EventArgs e)
    {
      CheckUncheckAllThumbs(false);
    }

    /// <summary>
    /// Sets every thumbnail and then repaints and raises the event once, not once per thumbnail.
    /// </summary>
    private void CheckUncheckAllThumbs(bool toCheck)
    {
      foreach (var thumb in Thumbnails)
      {
        thumb.Value.IsChecked = toCheck;
      }
      thumbnailsPanel.Invalidate(true);
      FireRefreshLinksEvent();
    }
    #endregion

    #region DesignerCode

    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // components is only disposed when it exists and disposal comes from Dispose(), not a
      // finalizer.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the control tree and wires the drag, drop, click, scroll and resize handlers. The
    /// order of Controls.Add calls on the form sets the order in which docked panels claim space.
    /// </summary>
    private void InitializeComponent()
    {
      this.imageSizeTrackBar = new BelveVo.View.Uploader.CustomTrackBar();
      this.progressBar = new BelveVo.View.Uploader.CustomProgressBar();
      this.filesTextBoxPanel = new BelveVo.View.Uploader.CustomPanel();
      this.filesTextBox = new System.Windows.Forms.RichTextBox();
      this.libraryComboBox = new System.Windows.Forms.ComboBox();
      this.dropPanel = new System.Windows.Forms.Panel();
      this.dropBorderPanel = new System.Windows.Forms.Panel();
      this.dropLabel2 = new System.Windows.Forms.Label();
      this.dropLabel1 = new System.Windows.Forms.Label();
      this.progressPanel = new System.Windows.Forms.Panel();
      this.numberOfUploadedFiles = new System.Windows.Forms.Label();
      this.percentLabel = new System.Windows.Forms.Label();
      this.uploadingLabel = new System.Windows.Forms.Label();
      this.filesPanel = new System.Windows.Forms.Panel();
      this.imageSizePanel = new System.Windows.Forms.Panel();
      this.imageSizeLabel = new System.Windows.Forms.Label();
      this.imageThumbnailsPanel = new System.Windows.Forms.Panel();
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.thumbnailsLabel = new System.Windows.Forms.Label();
      this.panel8 = new System.Windows.Forms.Panel();
      this.unselectAllThumbsBtn = new System.Windows.Forms.Button();
      this.selectAllThumbsBtn = new System.Windows.Forms.Button();
      this.thumbnailsPanel = new System.Windows.Forms.FlowLayoutPanel();
      this.panel1 = new System.Windows.Forms.Panel();
      this.createAlbumBtn = new System.Windows.Forms.Button();
      this.infoActionsPanel = new System.Windows.Forms.TableLayoutPanel();
      this.buttonsPanel = new System.Windows.Forms.FlowLayoutPanel();
      this.shareButton = new System.Windows.Forms.Button();
      this.myAccountButton = new System.Windows.Forms.Button();
      this.linksTypeComboBox = new System.Windows.Forms.ComboBox();
      this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
      this.smallButtonsPanel = new System.Windows.Forms.Panel();
      this.selectAllBtn = new System.Windows.Forms.Button();
      this.unselectAllBtn = new System.Windows.Forms.Button();
      this.clearBtn = new System.Windows.Forms.Button();
      this.panel5 = new System.Windows.Forms.Panel();
      this.panel7 = new System.Windows.Forms.Panel();
      this.panel6 = new System.Windows.Forms.Panel();
      this.typeLabel = new System.Windows.Forms.Label();
      this.panel2 = new System.Windows.Forms.Panel();
      this.panel3 = new System.Windows.Forms.Panel();
      this.panel4 = new System.Windows.Forms.Panel();
      this.uploadToLabel = new System.Windows.Forms.Label();
      this.separationPanel = new System.Windows.Forms.Panel();
      ((System.ComponentModel.ISupportInitialize)(this.imageSizeTrackBar)).BeginInit();
      this.filesTextBoxPanel.SuspendLayout();
      this.dropPanel.SuspendLayout();
      this.dropBorderPanel.SuspendLayout();
      this.progressPanel.SuspendLayout();
      this.filesPanel.SuspendLayout();
      this.imageSizePanel.SuspendLayout();
      this.imageThumbnailsPanel.SuspendLayout();
      this.tableLayoutPanel1.SuspendLayout();
      this.panel8.SuspendLayout();
      this.panel1.SuspendLayout();
      this.infoActionsPanel.SuspendLayout();
      this.buttonsPanel.SuspendLayout();
      this.tableLayoutPanel.SuspendLayout();
      this.smallButtonsPanel.SuspendLayout();
      this.panel5.SuspendLayout();
      this.panel7.SuspendLayout();
      this.panel6.SuspendLayout();
      this.panel2.SuspendLayout();
      this.panel3.SuspendLayout();
      this.panel4.SuspendLayout();
      this.SuspendLayout();
      // 
      // imageSizeTrackBar
      // 
      this.imageSizeTrackBar.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.imageSizeTrackBar.Location = new System.Drawing.Point(0, 31);
      this.imageSizeTrackBar.Name = "imageSizeTrackBar";
      this.imageSizeTrackBar.Size = new System.Drawing.Size(380, 45);
      this.imageSizeTrackBar.TabIndex = 4;
      // 
      // progressBar
      // 
      this.progressBar.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.progressBar.Location = new System.Drawing.Point(20, 43);
      this.progressBar.Name = "progressBar";
      this.progressBar.Size = new System.Drawing.Size(360, 17);
      this.progressBar.TabIndex = 2;
      this.progressBar.Value = 100;
      // 
      // filesTextBoxPanel
      // 
      this.filesTextBoxPanel.BackColor = System.Drawing.Color.FromArgb(243, 243, 243);
      this.filesTextBoxPanel.Controls.Add(this.filesTextBox);
      this.filesTextBoxPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.filesTextBoxPanel.Location = new System.Drawing.Point(10, 10);
      this.filesTextBoxPanel.Name = "filesTextBoxPanel";
      this.filesTextBoxPanel.Padding = new System.Windows.Forms.Padding(5);
      this.filesTextBoxPanel.Size = new System.Drawing.Size(380, 110);
      this.filesTextBoxPanel.TabIndex = 1;
      // 
      // filesTextBox
      // 
      this.filesTextBox.BackColor = System.Drawing.Color.FromArgb(243, 243, 243);
      this.filesTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.filesTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.filesTextBox.Location = new System.Drawing.Point(5, 5);
      this.filesTextBox.Name = "filesTextBox";
      this.filesTextBox.Size = new System.Drawing.Size(370, 100);
      this.filesTextBox.TabIndex = 0;
      this.filesTextBox.Text = "";
      this.filesTextBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.OnFilesLinkClicked);
      // 
      // libraryComboBox
      // 
      this.libraryComboBox.Dock = System.Windows.Forms.DockStyle.Left;
      this.libraryComboBox.FormattingEnabled = true;
      this.libraryComboBox.Location = new System.Drawing.Point(2, 0);
      this.libraryComboBox.Name = "libraryComboBox";
      this.libraryComboBox.Size = new System.Drawing.Size(121, 21);
      this.libraryComboBox.TabIndex = 1;
      this.libraryComboBox.DropDown += new System.EventHandler(this.OnLibraryComboBoxOpening);
      // 
      // dropPanel
      // 
      this.dropPanel.AllowDrop = true;
      this.dropPanel.BackColor = System.Drawing.SystemColors.Control;
      this.dropPanel.Controls.Add(this.dropBorderPanel);
      this.dropPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.dropPanel.Location = new System.Drawing.Point(10, 33);
      this.dropPanel.Name = "dropPanel";
      this.dropPanel.Padding = new System.Windows.Forms.Padding(0, 10, 0, 10);
      this.dropPanel.Size = new System.Drawing.Size(400, 164);
      this.dropPanel.TabIndex = 2;
      this.dropPanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
      this.dropPanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
      this.dropPanel.DragLeave += new System.EventHandler(this.OnDragLeave);
      // 
      // dropBorderPanel
      // 
      this.dropBorderPanel.Controls.Add(this.dropLabel2);
      this.dropBorderPanel.Controls.Add(this.dropLabel1);
      this.dropBorderPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.dropBorderPanel.Location = new System.Drawing.Point(0, 10);
      this.dropBorderPanel.Name = "dropBorderPanel";
      this.dropBorderPanel.Size = new System.Drawing.Size(400, 144);
      this.dropBorderPanel.TabIndex = 2;
      // 
      // dropLabel2
      // 
      this.dropLabel2.BackColor = System.Drawing.Color.White;
      this.dropLabel2.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.dropLabel2.Location = new System.Drawing.Point(0, 97);
      this.dropLabel2.Name = "dropLabel2";
      this.dropLabel2.Size = new System.Drawing.Size(400, 47);
      this.dropLabel2.TabIndex = 1;
      this.dropLabel2.Text = "Drag n\' Drop Files to upload";
      this.dropLabel2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      // 
      // dropLabel1
      // 
      this.dropLabel1.BackColor = System.Drawing.Color.White;
      this.dropLabel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.dropLabel1.ForeColor = System.Drawing.SystemColors.ControlLight;
      this.dropLabel1.Location = new System.Drawing.Point(0, 0);
      this.dropLabel1.Name = "dropLabel1";
      this.dropLabel1.Size = new System.Drawing.Size(400, 144);
      this.dropLabel1.TabIndex = 0;
      this.dropLabel1.Text = "DRAG N\' DROP";
      this.dropLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // progressPanel
      // 
      this.progressPanel.BackColor = System.Drawing.Color.White;
      this.progressPanel.Controls.Add(this.numberOfUploadedFiles);
      this.progressPanel.Controls.Add(this.percentLabel);
      this.progressPanel.Controls.Add(this.uploadingLabel);
      this.progressPanel.Controls.Add(this.progressBar);
      this.progressPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.progressPanel.Location = new System.Drawing.Point(10, 197);
      this.progressPanel.Name = "progressPanel";
      this.progressPanel.Padding = new System.Windows.Forms.Padding(20, 10, 20, 10);
      this.progressPanel.Size = new System.Drawing.Size(400, 70);
      this.progressPanel.TabIndex = 3;
      // 
      // numberOfUploadedFiles
      // 
      this.numberOfUploadedFiles.Dock = System.Windows.Forms.DockStyle.Right;
      this.numberOfUploadedFiles.ForeColor = System.Drawing.SystemColors.ControlDark;
      this.numberOfUploadedFiles.Location = new System.Drawing.Point(195, 10);
      this.numberOfUploadedFiles.Name = "numberOfUploadedFiles";
      this.numberOfUploadedFiles.Size = new System.Drawing.Size(185, 33);
      this.numberOfUploadedFiles.TabIndex = 3;
      this.numberOfUploadedFiles.Text = "0 / 0";
      this.numberOfUploadedFiles.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // percentLabel
      // 
      this.percentLabel.AutoSize = true;
      this.percentLabel.Dock = System.Windows.Forms.DockStyle.Left;
      this.percentLabel.Location = new System.Drawing.Point(58, 10);
      this.percentLabel.Name = "percentLabel";
      this.percentLabel.Size = new System.Drawing.Size(33, 13);
      this.percentLabel.TabIndex = 1;
      this.percentLabel.Text = "100%";
      // 
      // uploadingLabel
      // 
      this.uploadingLabel.AutoSize = true;
      this.uploadingLabel.Dock = System.Windows.Forms.DockStyle.Left;
      this.uploadingLabel.Location = new System.Drawing.Point(20, 10);
      this.uploadingLabel.Name = "uploadingLabel";
      this.uploadingLabel.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
      this.uploadingLabel.Size = new System.Drawing.Size(38, 15);
      this.uploadingLabel.TabIndex = 0;
      this.uploadingLabel.Text = "Ready";
      // 
      // filesPanel
      // 
      this.filesPanel.BackColor = System.Drawing.Color.White;
      this.filesPanel.Controls.Add(this.filesTextBoxPanel);
      this.filesPanel.Controls.Add(this.imageSizePanel);
      this.filesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.filesPanel.Location = new System.Drawing.Point(10, 337);
      this.filesPanel.Name = "filesPanel";
      this.filesPanel.Padding = new System.Windows.Forms.Padding(10);
      this.filesPanel.Size = new System.Drawing.Size(400, 206);
      this.filesPanel.TabIndex = 6;
      // 
      // imageSizePanel
      // 
      this.imageSizePanel.Controls.Add(this.imageSizeLabel);
      this.imageSizePanel.Controls.Add(this.imageSizeTrackBar);
      this.imageSizePanel.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.imageSizePanel.Location = new System.Drawing.Point(10, 120);
      this.imageSizePanel.Name = "imageSizePanel";
      this.imageSizePanel.Size = new System.Drawing.Size(380, 76);
      this.imageSizePanel.TabIndex = 2;
      //
      // imageSizeLabel
      // 
      this.imageSizeLabel.AutoSize = true;
      this.imageSizeLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.imageSizeLabel.Location = new System.Drawing.Point(0, 13);
      this.imageSizeLabel.Name = "imageSizeLabel";
      this.imageSizeLabel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
      this.imageSizeLabel.Size = new System.Drawing.Size(112, 18);
      this.imageSizeLabel.TabIndex = 3;
      this.imageSizeLabel.Text = "SELECT IMAGE SIZE";
      // 
      // imageThumbnailsPanel
      // 
      this.imageThumbnailsPanel.BackColor = System.Drawing.Color.White;
      this.imageThumbnailsPanel.Controls.Add(this.tableLayoutPanel1);
      this.imageThumbnailsPanel.Controls.Add(this.thumbnailsPanel);
      this.imageThumbnailsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.imageThumbnailsPanel.Location = new System.Drawing.Point(10, 544);
      this.imageThumbnailsPanel.Name = "imageThumbnailsPanel";
      this.imageThumbnailsPanel.Padding = new System.Windows.Forms.Padding(11);
      this.imageThumbnailsPanel.Size = new System.Drawing.Size(400, 137);
      this.imageThumbnailsPanel.TabIndex = 2;
      this.imageThumbnailsPanel.Visible = false;
      // 
      // tableLayoutPanel1
      // 
      this.tableLayoutPanel1.ColumnCount = 2;
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 64.55026F));
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35.44973F));
      this.tableLayoutPanel1.Controls.Add(this.thumbnailsLabel, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.panel8, 1, 0);
      this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.tableLayoutPanel1.Location = new System.Drawing.Point(11, 1);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      this.tableLayoutPanel1.RowCount = 1;
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.tableLayoutPanel1.Size = new System.Drawing.Size(378, 30);
      this.tableLayoutPanel1.TabIndex = 2;
      // 
      // thumbnailsLabel
      // 
      this.thumbnailsLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
      this.thumbnailsLabel.AutoSize = true;
      this.thumbnailsLabel.Location = new System.Drawing.Point(3, 7);
      this.thumbnailsLabel.Name = "thumbnailsLabel";
      this.thumbnailsLabel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
      this.thumbnailsLabel.Size = new System.Drawing.Size(182, 16);
      this.thumbnailsLabel.TabIndex = 1;
      this.thumbnailsLabel.Text = "THUMBNAILS OF YOUR UPLOADS";
      // 
      // panel8
      // 
      this.panel8.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.panel8.Controls.Add(this.unselectAllThumbsBtn);
      this.panel8.Controls.Add(this.selectAllThumbsBtn);
      this.panel8.Location = new System.Drawing.Point(289, 3);
      this.panel8.Name = "panel8";
      this.panel8.Size = new System.Drawing.Size(86, 24);
      this.panel8.TabIndex = 2;
      // 
      // unselectAllThumbsBtn
      // 
      this.unselectAllThumbsBtn.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.unselectAllThumbsBtn.BackColor = System.Drawing.Color.White;
      this.unselectAllThumbsBtn.FlatAppearance.BorderColor = System.Drawing.SystemColors.ControlLight;
      this.unselectAllThumbsBtn.FlatAppearance.BorderSize = 0;
      this.unselectAllThumbsBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.unselectAllThumbsBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.unselectAllThumbsBtn.ForeColor = System.Drawing.SystemColors.ControlDark;
      this.unselectAllThumbsBtn.Location = new System.Drawing.Point(28, 0);
      this.unselectAllThumbsBtn.Name = "unselectAllThumbsBtn";
      this.unselectAllThumbsBtn.Size = new System.Drawing.Size(30, 24);
      this.unselectAllThumbsBtn.TabIndex = 15;
      this.unselectAllThumbsBtn.Text = "-";
      this.unselectAllThumbsBtn.UseVisualStyleBackColor = false;
      this.unselectAllThumbsBtn.Click += new System.EventHandler(this.OnUnselectAllThumbsClick);
      // 
      // selectAllThumbsBtn
      // 
      this.selectAllThumbsBtn.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.selectAllThumbsBtn.BackColor = System.Drawing.Color.White;
      this.selectAllThumbsBtn.FlatAppearance.BorderColor = System.Drawing.SystemColors.ControlLight;
      this.selectAllThumbsBtn.FlatAppearance.BorderSize = 0;
      this.selectAllThumbsBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.selectAllThumbsBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.selectAllThumbsBtn.ForeColor = System.Drawing.SystemColors.ControlDark;
      this.selectAllThumbsBtn.Location = new System.Drawing.Point(57, 0);
      this.selectAllThumbsBtn.Name = "selectAllThumbsBtn";
      this.selectAllThumbsBtn.Size = new System.Drawing.Size(30, 24);
      this.selectAllThumbsBtn.TabIndex = 14;
      this.selectAllThumbsBtn.Text = "+";
      this.selectAllThumbsBtn.UseVisualStyleBackColor = false;
      this.selectAllThumbsBtn.Click += new System.EventHandler(this.OnSelectAllThumbsClick);
      // 
      // thumbnailsPanel
      // 
      this.thumbnailsPanel.AutoScroll = true;
      this.thumbnailsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.thumbnailsPanel.Location = new System.Drawing.Point(11, 31);
      this.thumbnailsPanel.Name = "thumbnailsPanel";
      this.thumbnailsPanel.Size = new System.Drawing.Size(378, 95);
      this.thumbnailsPanel.TabIndex = 0;
      this.thumbnailsPanel.WrapContents = false;
      this.thumbnailsPanel.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnThumbnailsPanelScrolled);
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.createAlbumBtn);
      this.panel1.Location = new System.Drawing.Point(3, 13);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(220, 44);
      this.panel1.TabIndex = 0;
      // 
      // createAlbumBtn
      // 
      this.createAlbumBtn.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.createAlbumBtn.BackColor = System.Drawing.Color.White;
      this.createAlbumBtn.FlatAppearance.BorderColor = System.Drawing.SystemColors.ControlLight;
      this.createAlbumBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.createAlbumBtn.ForeColor = System.Drawing.SystemColors.ControlDark;
      this.createAlbumBtn.Location = new System.Drawing.Point(0, 2);
      this.createAlbumBtn.Name = "createAlbumBtn";
      this.createAlbumBtn.Size = new System.Drawing.Size(100, 40);
      this.createAlbumBtn.TabIndex = 11;
      this.createAlbumBtn.Text = "CREATE ALBUM";
      this.createAlbumBtn.UseVisualStyleBackColor = false;
      this.createAlbumBtn.Enabled = false;
      this.createAlbumBtn.Visible = false;
      // 
      // infoActionsPanel
      // 
      this.infoActionsPanel.ColumnCount = 2;
      this.infoActionsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.infoActionsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.infoActionsPanel.Controls.Add(this.panel1, 0, 0);
      this.infoActionsPanel.Controls.Add(this.buttonsPanel, 1, 0);
      this.infoActionsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.infoActionsPanel.Location = new System.Drawing.Point(10, 681);
      this.infoActionsPanel.Name = "infoActionsPanel";
      this.infoActionsPanel.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
      this.infoActionsPanel.RowCount = 1;
      this.infoActionsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.infoActionsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.infoActionsPanel.Size = new System.Drawing.Size(400, 60);
      this.infoActionsPanel.TabIndex = 11;
      // 
      // buttonsPanel
      // 
      this.buttonsPanel.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.buttonsPanel.Controls.Add(this.shareButton);
      this.buttonsPanel.Controls.Add(this.myAccountButton);
      this.buttonsPanel.Location = new System.Drawing.Point(234, 13);
      this.buttonsPanel.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
      this.buttonsPanel.Name = "buttonsPanel";
      this.buttonsPanel.Size = new System.Drawing.Size(105, 44);
      this.buttonsPanel.TabIndex = 3;
      // 
      // shareButton
      // 
      this.shareButton.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.shareButton.BackColor = System.Drawing.Color.White;
      this.shareButton.FlatAppearance.BorderColor = System.Drawing.SystemColors.ControlLight;
      this.shareButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.shareButton.ForeColor = System.Drawing.SystemColors.ControlDark;
      this.shareButton.Location = new System.Drawing.Point(3, 3);
      this.shareButton.Name = "shareButton";
      this.shareButton.Size = new System.Drawing.Size(55, 40);
      this.shareButton.TabIndex = 10;
      this.shareButton.Text = "SHARE";
      this.shareButton.UseVisualStyleBackColor = false;
      this.shareButton.Enabled = false;
      this.shareButton.Visible = false;
      // 
      // myAccountButton
      // 
      this.myAccountButton.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.myAccountButton.BackColor = System.Drawing.SystemColors.ControlDarkDark;
      this.myAccountButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.myAccountButton.ForeColor = System.Drawing.Color.White;
      this.myAccountButton.Location = new System.Drawing.Point(3, 3);
      this.myAccountButton.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
      this.myAccountButton.Name = "myAccountButton";
      this.myAccountButton.Size = new System.Drawing.Size(100, 40);
      this.myAccountButton.TabIndex = 9;
      this.myAccountButton.Text = "MY ACCOUNT";
      this.myAccountButton.UseVisualStyleBackColor = false;
      this.myAccountButton.Click += new System.EventHandler(this.OnMyAccountButtonClicked);
      // 
      // linksTypeComboBox
      // 
      this.linksTypeComboBox.Dock = System.Windows.Forms.DockStyle.Left;
      this.linksTypeComboBox.FormattingEnabled = true;
      this.linksTypeComboBox.Location = new System.Drawing.Point(2, 0);
      this.linksTypeComboBox.Name = "linksTypeComboBox";
      this.linksTypeComboBox.Size = new System.Drawing.Size(108, 21);
      this.linksTypeComboBox.TabIndex = 4;
      this.linksTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.OnLinksTypeChanged);
      // 
      // tableLayoutPanel
      // 
      this.tableLayoutPanel.ColumnCount = 2;
      this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.tableLayoutPanel.Controls.Add(this.smallButtonsPanel, 1, 0);
      this.tableLayoutPanel.Controls.Add(this.panel5, 0, 0);
      this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.tableLayoutPanel.Location = new System.Drawing.Point(10, 267);
      this.tableLayoutPanel.Name = "tableLayoutPanel";
      this.tableLayoutPanel.Padding = new System.Windows.Forms.Padding(0, 20, 0, 20);
      this.tableLayoutPanel.RowCount = 1;
      this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel.Size = new System.Drawing.Size(400, 70);
      this.tableLayoutPanel.TabIndex = 0;
      // 
      // smallButtonsPanel
      // 
      this.smallButtonsPanel.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.smallButtonsPanel.Controls.Add(this.selectAllBtn);
      this.smallButtonsPanel.Controls.Add(this.unselectAllBtn);
      this.smallButtonsPanel.Controls.Add(this.clearBtn);
      this.smallButtonsPanel.Location = new System.Drawing.Point(182, 23);
      this.smallButtonsPanel.Name = "smallButtonsPanel";
      this.smallButtonsPanel.Size = new System.Drawing.Size(215, 24);
      this.smallButtonsPanel.TabIndex = 14;
      // 
      // selectAllBtn
      // 
      this.selectAllBtn.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.selectAllBtn.BackColor = System.Drawing.Color.White;
      this.selectAllBtn.FlatAppearance.BorderColor = System.Drawing.SystemColors.ControlLight;
      this.selectAllBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.selectAllBtn.ForeColor = System.Drawing.SystemColors.ControlDark;
      this.selectAllBtn.Location = new System.Drawing.Point(4, 0);
      this.selectAllBtn.Name = "selectAllBtn";
      this.selectAllBtn.Size = new System.Drawing.Size(80, 24);
      this.selectAllBtn.TabIndex = 11;
      this.selectAllBtn.Text = "Select All";
      this.selectAllBtn.UseVisualStyleBackColor = false;
      this.selectAllBtn.Click += new System.EventHandler(this.OnSelectAllClick);
      // 
      // unselectAllBtn
      // 
      this.unselectAllBtn.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.unselectAllBtn.BackColor = System.Drawing.Color.White;
      this.unselectAllBtn.FlatAppearance.BorderColor = System.Drawing.SystemColors.ControlLight;
      this.unselectAllBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.unselectAllBtn.ForeColor = System.Drawing.SystemColors.ControlDark;
      this.unselectAllBtn.Location = new System.Drawing.Point(82, 0);
      this.unselectAllBtn.Name = "unselectAllBtn";
      this.unselectAllBtn.Size = new System.Drawing.Size(85, 24);
      this.unselectAllBtn.TabIndex = 12;
      this.unselectAllBtn.Text = "Unselect All";
      this.unselectAllBtn.UseVisualStyleBackColor = false;
      this.unselectAllBtn.Click += new System.EventHandler(this.OnUnselectAllClick);
      // 
      // clearBtn
      // 
      this.clearBtn.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.clearBtn.BackColor = System.Drawing.Color.White;
      this.clearBtn.FlatAppearance.BorderColor = System.Drawing.SystemColors.ControlLight;
      this.clearBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.clearBtn.ForeColor = System.Drawing.SystemColors.ControlDark;
      this.clearBtn.Location = new System.Drawing.Point(166, 0);
      this.clearBtn.Name = "clearBtn";
      this.clearBtn.Size = new System.Drawing.Size(50, 24);
      this.clearBtn.TabIndex = 13;
      this.clearBtn.Text = "Clear";
      this.clearBtn.UseVisualStyleBackColor = false;
      this.clearBtn.Click += new System.EventHandler(this.OnClearClick);
      // 
      // panel5
      // 
      this.panel5.Controls.Add(this.panel7);
      this.panel5.Controls.Add(this.panel6);
      this.panel5.Location = new System.Drawing.Point(3, 23);
      this.panel5.Name = "panel5";
      this.panel5.Size = new System.Drawing.Size(163, 24);
      this.panel5.TabIndex = 6;
      // 
      // panel7
      // 
      this.panel7.Controls.Add(this.linksTypeComboBox);
      this.panel7.Dock = System.Windows.Forms.DockStyle.Left;
      this.panel7.Location = new System.Drawing.Point(43, 0);
      this.panel7.Name = "panel7";
      this.panel7.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
      this.panel7.Size = new System.Drawing.Size(125, 24);
      this.panel7.TabIndex = 6;
      // 
      // panel6
      // 
      this.panel6.Controls.Add(this.typeLabel);
      this.panel6.Dock = System.Windows.Forms.DockStyle.Left;
      this.panel6.Location = new System.Drawing.Point(0, 0);
      this.panel6.Name = "panel6";
      this.panel6.Padding = new System.Windows.Forms.Padding(0, 0, 2, 3);
      this.panel6.Size = new System.Drawing.Size(43, 24);
      this.panel6.TabIndex = 5;
      // 
      // typeLabel
      // 
      this.typeLabel.BackColor = System.Drawing.Color.White;
      this.typeLabel.Dock = System.Windows.Forms.DockStyle.Left;
      this.typeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.typeLabel.Location = new System.Drawing.Point(0, 0);
      this.typeLabel.Name = "typeLabel";
      this.typeLabel.Size = new System.Drawing.Size(43, 21);
      this.typeLabel.TabIndex = 2;
      this.typeLabel.Text = "LINK";
      this.typeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // panel2
      // 
      this.panel2.Controls.Add(this.panel3);
      this.panel2.Controls.Add(this.panel4);
      this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel2.Location = new System.Drawing.Point(10, 10);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(400, 23);
      this.panel2.TabIndex = 12;
      // 
      // panel3
      // 
      this.panel3.Controls.Add(this.libraryComboBox);
      this.panel3.Dock = System.Windows.Forms.DockStyle.Left;
      this.panel3.Location = new System.Drawing.Point(85, 0);
      this.panel3.Name = "panel3";
      this.panel3.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
      this.panel3.Size = new System.Drawing.Size(153, 23);
      this.panel3.TabIndex = 3;
      // 
      // panel4
      // 
      this.panel4.Controls.Add(this.uploadToLabel);
      this.panel4.Dock = System.Windows.Forms.DockStyle.Left;
      this.panel4.Location = new System.Drawing.Point(0, 0);
      this.panel4.Name = "panel4";
      this.panel4.Padding = new System.Windows.Forms.Padding(0, 0, 0, 2);
      this.panel4.Size = new System.Drawing.Size(85, 23);
      this.panel4.TabIndex = 4;
      // 
      // uploadToLabel
      // 
      this.uploadToLabel.BackColor = System.Drawing.Color.White;
      this.uploadToLabel.Dock = System.Windows.Forms.DockStyle.Left;
      this.uploadToLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.uploadToLabel.Location = new System.Drawing.Point(0, 0);
      this.uploadToLabel.Name = "uploadToLabel";
      this.uploadToLabel.Size = new System.Drawing.Size(85, 21);
      this.uploadToLabel.TabIndex = 2;
      this.uploadToLabel.Text = "UPLOAD TO";
      this.uploadToLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // separationPanel
      // 
      this.separationPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.separationPanel.Location = new System.Drawing.Point(10, 543);
      this.separationPanel.Name = "separationPanel";
      this.separationPanel.Size = new System.Drawing.Size(400, 1);
      this.separationPanel.TabIndex = 13;
      // 
      // UploaderForm
      // 
      this.ClientSize = new System.Drawing.Size(420, 751);
      this.Controls.Add(this.filesPanel);
      this.Controls.Add(this.separationPanel);
      this.Controls.Add(this.imageThumbnailsPanel);
      this.Controls.Add(this.tableLayoutPanel);
      this.Controls.Add(this.progressPanel);
      this.Controls.Add(this.dropPanel);
      this.Controls.Add(this.panel2);
      this.Controls.Add(this.infoActionsPanel);
      this.MinimumSize = new System.Drawing.Size(425, 790);
      this.Name = "UploaderForm";
      this.Padding = new System.Windows.Forms.Padding(10);
      this.Text = "Uploader";
      this.Resize += new System.EventHandler(this.OnFormResized);
      ((System.ComponentModel.ISupportInitialize)(this.imageSizeTrackBar)).EndInit();
      this.filesTextBoxPanel.ResumeLayout(false);
      this.dropPanel.ResumeLayout(false);
      this.dropBorderPanel.ResumeLayout(false);
      this.progressPanel.ResumeLayout(false);
      this.progressPanel.PerformLayout();
      this.filesPanel.ResumeLayout(false);
      this.imageSizePanel.ResumeLayout(false);
      this.imageSizePanel.PerformLayout();
      this.imageThumbnailsPanel.ResumeLayout(false);
      this.tableLayoutPanel1.ResumeLayout(false);
      this.tableLayoutPanel1.PerformLayout();
      this.panel8.ResumeLayout(false);
      this.panel1.ResumeLayout(false);
      this.infoActionsPanel.ResumeLayout(false);
      this.buttonsPanel.ResumeLayout(false);
      this.tableLayoutPanel.ResumeLayout(false);
      this.smallButtonsPanel.ResumeLayout(false);
      this.panel5.ResumeLayout(false);
      this.panel7.ResumeLayout(false);
      this.panel6.ResumeLayout(false);
      this.panel2.ResumeLayout(false);
      this.panel3.ResumeLayout(false);
      this.panel4.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.ComboBox libraryComboBox;
    private System.Windows.Forms.Panel dropPanel;
    private System.Windows.Forms.Label dropLabel2;
    private System.Windows.Forms.Label dropLabel1;
    private System.Windows.Forms.Panel progressPanel;
    private System.Windows.Forms.Label percentLabel;
    private System.Windows.Forms.Label uploadingLabel;
    /// <summary>
    /// Created as CustomProgressBar, and reset to 100 by finish and clear.
    /// </summary>
    private System.Windows.Forms.ProgressBar progressBar;
    private System.Windows.Forms.Label numberOfUploadedFiles;
    private System.Windows.Forms.Panel filesPanel;
    private System.Windows.Forms.Panel filesTextBoxPanel;
    /// <summary>
    /// Holds the generated links, set only through OnLinksChanged and cleared by Clear.
    /// </summary>
    private System.Windows.Forms.RichTextBox filesTextBox;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.TableLayoutPanel infoActionsPanel;
    private System.Windows.Forms.ComboBox linksTypeComboBox;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.Panel dropBorderPanel;
    private System.Windows.Forms.FlowLayoutPanel buttonsPanel;
    private System.Windows.Forms.Button shareButton;
    private System.Windows.Forms.Button myAccountButton;
    private System.Windows.Forms.Panel imageSizePanel;
    private System.Windows.Forms.Label imageSizeLabel;
    /// <summary>
    /// Its Value selects the entry of linkFormats, and any change raises LinkFormatChanged.
    /// </summary>
    private CustomTrackBar imageSizeTrackBar;
    private System.Windows.Forms.Label thumbnailsLabel;
    /// <summary>
    /// Holds one Thumbnail control per entry of Thumbnails; both are cleared together.
    /// </summary>
    private System.Windows.Forms.FlowLayoutPanel thumbnailsPanel;
    private System.Windows.Forms.Panel imageThumbnailsPanel;
    private System.Windows.Forms.Panel separationPanel;
    private System.Windows.Forms.Panel panel3;
    private System.Windows.Forms.Label uploadToLabel;
    private System.Windows.Forms.Panel panel4;
    private System.Windows.Forms.Panel panel5;
    private System.Windows.Forms.Panel panel6;
    private System.Windows.Forms.Label typeLabel;
    private System.Windows.Forms.Panel panel7;
    private System.Windows.Forms.Button selectAllBtn;
    private System.Windows.Forms.Button unselectAllBtn;
    private System.Windows.Forms.Button clearBtn;
    private System.Windows.Forms.Panel smallButtonsPanel;
    private System.Windows.Forms.Button createAlbumBtn;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.Panel panel8;
    private System.Windows.Forms.Button unselectAllThumbsBtn;
    private System.Windows.Forms.Button selectAllThumbsBtn;
    #endregion
  }
}
