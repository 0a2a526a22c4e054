/*
 * Builds the main window of a duplicate-file finder and runs its scan. The constructor lays out a
 * folder box, seven category columns that each pair a master checkbox with an extension dropdown,
 * six option checkboxes, a log, a progress bar and a promo strip; the extension lists come from a
 * text file beside the executable or from built-in lists. Changing language only rewrites texts,
 * tooltips and the welcome log, so checked states survive. Scan copies every UI choice into locals
 * on the UI thread, then a background task lists files, filters them by extension, buckets them by
 * size, then by SHA-256, and logs or moves every file after the oldest of each group. Log and
 * progress updates come back through Invoke, and one shared CancellationTokenSource lets Stop end
 * the run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DupliCasa
{
    /// <summary>
    /// Each category is spread over five parallel members (master checkbox, dropdown, dropdown
    /// button, summary label, extension list), all wired together in CreateCategoryColumn; renaming
    /// or adding a category means touching every set plus ApplyLanguage, RefreshCategorySummaries
    /// and GetSelectedExtensions.
    /// </summary>
    public class MainForm : Form
    {
        private TextBox txtFolder;
        private Button btnBrowse;
        private Button btnScan;
        private Button btnStop;
        private ComboBox cmbLanguage;
        /// <summary>
        /// Holds the token source of the running scan only: BtnScan_Click creates it, BtnStop_Click
        /// cancels it, and the scan's finally block disposes it and sets it back to null, so a Stop
        /// click between scans does nothing.
        /// </summary>
        private CancellationTokenSource _scanCts;
        /// <summary>
        /// Swatch colours drawn as a small square beside each category's master checkbox; they are
        /// passed to CreateCategoryColumn in the same order as the seven columns.
        /// </summary>
        private readonly Color colOffice = ColorTranslator.FromHtml("#1780CE");
        private readonly Color colMedia  = ColorTranslator.FromHtml("#DB8700");
        private readonly Color colArchive = ColorTranslator.FromHtml("#6FA33E");
        private readonly Color colAdobe = ColorTranslator.FromHtml("#0109D9");
        private readonly Color colDev = ColorTranslator.FromHtml("#B718A1");
        private readonly Color colData = ColorTranslator.FromHtml("#CEC417");
        private readonly Color colSystem = ColorTranslator.FromHtml("#CF152B");
        /// <summary>
        /// Flag images for the language combobox; the position of each image must match the
        /// ImageIndex of its LangItem, which is why TryAddLangIcon adds a blank bitmap in place of
        /// a missing icon.
        /// </summary>
        private ImageList langImages;
        private GroupBox grpTypes;
        private CheckBox catOffice, catMedia, catArchive, catAdobe, catDev, catData, catSystem;
        // Options
        private CheckBox chkEnableMove;
        private CheckBox chkKeepTree, chkSameFolderOnly, chkNamePattern, chkListAllFiles, chkOpenRootFolder;
        private TableLayoutPanel optionsTable;
        private Label infoEnableMove, infoKeepTree, infoSameFolderOnly, infoNamePattern, infoListAllFiles, infoOpenRootFolder;
        private ToolTip optionToolTip;
        private TextBox txtLog;
        private ProgressBar progressBar;
        private Label lblStatus;
        private Panel pnlPromo;
        private PictureBox picSolnenor;
        private LinkLabel linkSolnenor;
        /// <summary>
        /// Shown in the window title and in the first line of both welcome texts.
        /// </summary>
        private const string AppVersion = "1.3.7";

        // Categorized dropdown checklists
        private FolderBrowserDialog folderBrowserDialog;
        private ExtensionsDropDown ddOffice;
        private ExtensionsDropDown ddMedia;
        private ExtensionsDropDown ddArchive;
        private ExtensionsDropDown ddAdobe;
        private ExtensionsDropDown ddDev;
        private ExtensionsDropDown ddData;
        private ExtensionsDropDown ddSystem;
        private Button btnDropOffice;
        private Button btnDropMedia;
        private Button btnDropArchive;
        private Button btnDropAdobe;
        private Button btnDropDev;
        private Button btnDropData;
        private Button btnDropSystem;
        private Label lblSelOffice;
        private Label lblSelMedia;
        private Label lblSelArchive;
        private Label lblSelAdobe;
        private Label lblSelDev;
        private Label lblSelData;
        private Label lblSelSystem;
        private const string SolnenorUrl = "https://www.solnenor.example/?source=duplicasa";
        /// <summary>
        /// Height of the promo strip pinned to the bottom edge; MainForm_Resize stacks the status
        /// label and the progress bar above it, so changing this value moves both.
        /// </summary>
        private const int PromoHeight = 104;
        private static readonly Color SolnenorOrange = ColorTranslator.FromHtml("#F39200");

        /// <summary>
        /// Item 0 is English and item 1 French; while cmbLanguage is still null the lifted
        /// comparison of null with 0 yields false, so any text built before the combobox exists
        /// comes out French.
        /// </summary>
        private bool IsEnglish => cmbLanguage?.SelectedIndex == 0;

        // =========================
        // Extensions liees au type-fichier01.txt
        // =========================
        private List<string> extOffice = new List<string>();
        /// <summary>
        /// These lists must be filled by LoadExtensionLists before InitializeComponents passes them
        /// to CreateCategoryColumn, which copies them; DeduplicateAndSortAll later swaps in new
        /// list instances, so nothing should keep a reference to an old one.
        /// </summary>
        private List<string> extMedia = new List<string>();
        private List<string> extArchive = new List<string>();
        private List<string> extAdobe = new List<string>();
        private List<string> extDev = new List<string>();
        private List<string> extData = new List<string>();
        private List<string> extSystem = new List<string>();
        /// <summary>
        /// Controls must exist before the Theme calls, so InitializeComponents runs first; the
        /// buttons are then restyled individually and tagged so that a later re-theme leaves their
        /// colours alone.
        /// </summary>
        public MainForm()
        {
            Font = new Font("Segoe UI", 9.0f);
            BackColor = Theme.Background;
            ForeColor = Theme.Text;
            InitializeComponents();
            // TryLoadAppIcon falls back to the default application icon, so Icon is never left
            // unset when the file is missing or unreadable.
            Icon = TryLoadAppIcon("DupliCasa-Logo1.ico");
            Text = "DupliCasa " + AppVersion;
            StartPosition = FormStartPosition.CenterScreen;
            // The minimum height is larger than the 740-pixel client height chosen in
            // InitializeComponents, so the window opens at least this tall.
            MinimumSize = new Size(980, 1010);
            // Restyle the programmatically-created controls (labels, group boxes, tooltips).
            Theme.Apply(this);
            // Highlight the primary action buttons in the brand colour.
            Theme.StylePrimaryButton(btnScan);
            btnScan.Tag = "styled"; // keep Scan primary after a later language re-theme
            Theme.StyleDangerButton(btnStop);
            btnStop.Tag = "styled"; // keep Stop danger after a later language re-theme
            Theme.StyleNeutralButton(btnBrowse);
            btnBrowse.Tag = "styled"; // keep Browse soft-grey after a later language re-theme
            // Resize is hooked only here, after InitializeComponents has already called
            // MainForm_Resize once by hand to place the top bar.
            Load += MainForm_Load;
            Resize += MainForm_Resize;
        }

        /// <summary>
        /// The welcome text is written again on Load and the language and summaries reapplied, so
        /// the log shows the welcome in the language selected at startup.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            WriteWelcomeText();
            ApplyLanguage();
            RefreshCategorySummaries();
        }

        /// <summary>
        /// Build order matters: extension lists are loaded before the category columns copy them,
        /// the dropdowns exist before CreateCategoryColumn fills them, and grpTypes and
        /// optionsTable are created before the controls whose Top is read from their Bottom.
        /// Buttons get no Left here; the closing MainForm_Resize call places them.
        /// </summary>
        private void InitializeComponents()
        {
            ClientSize = new Size(1100, 740);

            folderBrowserDialog = new FolderBrowserDialog();

            // A single tooltip serves all option checkboxes and info icons; its AutoPopDelay of
            // 12000 ms is also the duration used when an info icon is clicked.
            optionToolTip = new ToolTip();
            optionToolTip.AutomaticDelay = 250;
            optionToolTip.AutoPopDelay = 12000; // reste affiche ~12 sec tant qu'on garde la souris
            optionToolTip.InitialDelay = 250;
            optionToolTip.ReshowDelay = 100;
            optionToolTip.ShowAlways = true;

            // Charger listes
            LoadExtensionLists();

            // Only the starting position; MainForm_Resize recomputes the width so the text box
            // takes whatever the buttons and language box leave free.
            txtFolder = new TextBox
            {
                Left = 10,
                Top = 10,
                Width = 520,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };

            // Top is 8 rather than 10 so the taller buttons line up with the text box; Left is set
            // by MainForm_Resize.
            btnBrowse = new Button
            {
                Text = "Browse...",
                Width = 95,
                Top = 8,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            btnBrowse.Click += BtnBrowse_Click;

            btnScan = new Button
            {
                Text = "Scan",
                Width = 90,
                Top = 8,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            btnScan.Click += BtnScan_Click;
            // Disabled until a scan starts; BtnScan_Click enables it and the scan's finally block
            // disables it again.
            btnStop = new Button
            {
                Text = "Stop",
                Width = 80,
                Top = 8,
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                Enabled = false
            };
            btnStop.Click += BtnStop_Click;
            // Owner drawing lets CmbLanguage_DrawItem paint a flag before each name; ItemHeight 22
            // leaves 2 pixels above and below the 18-pixel flag.
            cmbLanguage = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 140,
                Top = 8,
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                DrawMode = DrawMode.OwnerDrawFixed,
                ItemHeight = 22
            };

            langImages = new ImageList
            {
                ImageSize = new Size(18, 18),
                ColorDepth = ColorDepth.Depth32Bit
            };

            // Added in the same order as the LangItem indexes below: the first image is index 0
            // for English, the second index 1 for French.
            TryAddLangIcon(langImages, "UK-Flag1.ico");
            TryAddLangIcon(langImages, "French-Flag1.ico");

            cmbLanguage.Items.Add(new LangItem("English", 0));
            cmbLanguage.Items.Add(new LangItem("Français", 1));
            // Selecting English before the SelectedIndexChanged handler is attached means no
            // language refresh fires during construction.
            cmbLanguage.SelectedIndex = 0;

            cmbLanguage.DrawItem += CmbLanguage_DrawItem;
            // Switching language rewrites the welcome text, which clears the log, so any scan
            // output on screen is lost; the combobox is disabled during a scan for that reason.
            cmbLanguage.SelectedIndexChanged += (s, e) =>
            {
                WriteWelcomeText();
                ApplyLanguage();
                RefreshCategorySummaries();
            };

            // Fixed 140-pixel height holds the two rows of each column plus the System warning;
            // only the width follows the window.
            grpTypes = new GroupBox
            {
                Left = 10,
                Top = 50,
                Width = ClientSize.Width - 20,
                Height = 140,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };

            // Seven equal percentage columns, so each category keeps one seventh of the group
            // width at any window size.
            TableLayoutPanel typesGrid = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 7,
                RowCount = 1,
                Padding = new Padding(8),
                AutoScroll = false
            };

            // 7 equal columns, 1 row
            typesGrid.ColumnStyles.Clear();
            for (int i = 0; i < 7; i++)
            {
                // 100 divided by 7 gives about 14.29 percent per column.
                typesGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / 7f));
            }
            typesGrid.RowStyles.Clear();
            typesGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));

            // Created here and handed to CreateCategoryColumn, which fills them with the
            // category's extensions and keeps them as the source of the checked set read by
            // GetSelectedExtensions.
            ddOffice  = new ExtensionsDropDown();
            ddMedia   = new ExtensionsDropDown();
            ddArchive = new ExtensionsDropDown();
            ddAdobe   = new ExtensionsDropDown();
            ddDev     = new ExtensionsDropDown();
            ddData    = new ExtensionsDropDown();
            ddSystem  = new ExtensionsDropDown();

            // The two booleans are defaultChecked and isSystem: Office, Media and Archive start
            // checked with all extensions ticked; the others start off, and only System gets the
            // red danger label.
            typesGrid.Controls.Add(CreateCategoryColumn(out catOffice, ddOffice, out btnDropOffice, out lblSelOffice,
                "Office documents", colOffice, true, false, extOffice), 0, 0);

            typesGrid.Controls.Add(CreateCategoryColumn(out catMedia, ddMedia, out btnDropMedia, out lblSelMedia,
                "Media files", colMedia, true, false, extMedia), 1, 0);

            typesGrid.Controls.Add(CreateCategoryColumn(out catArchive, ddArchive, out btnDropArchive, out lblSelArchive,
                "Archive files", colArchive, true, false, extArchive), 2, 0);

            typesGrid.Controls.Add(CreateCategoryColumn(out catAdobe, ddAdobe, out btnDropAdobe, out lblSelAdobe,
                "Adobe files", colAdobe, false, false, extAdobe), 3, 0);

            typesGrid.Controls.Add(CreateCategoryColumn(out catDev, ddDev, out btnDropDev, out lblSelDev,
                "Development files", colDev, false, false, extDev), 4, 0);

            typesGrid.Controls.Add(CreateCategoryColumn(out catData, ddData, out btnDropData, out lblSelData,
                "Data / backup files", colData, false, false, extData), 5, 0);

            typesGrid.Controls.Add(CreateCategoryColumn(out catSystem, ddSystem, out btnDropSystem, out lblSelSystem,
                "System files (danger)", colSystem, false, true, extSystem), 6, 0);

            grpTypes.Controls.Add(typesGrid);

            // AutoSize lets the table grow with its six rows, so its Bottom is only final once the
            // rows are added; txtLog and MainForm_Resize read that Bottom.
            optionsTable = new TableLayoutPanel
            {
                Left = 10,
                Top = grpTypes.Bottom + 6,
                Width = ClientSize.Width - 20,
                AutoSize = true,
                ColumnCount = 2,
                RowCount = 6,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            optionsTable.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            optionsTable.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            // ===== Scan options =====
            chkEnableMove = new CheckBox { AutoSize = true, Checked = false, Text = "Enable moving files" };
            // Clic sur le cercle 'i' -> affiche la bulle (plus grand et plus visible)

            infoEnableMove = CreateInfoIcon();
            // Column 0 holds the checkbox and column 1 its info icon; each option takes its own
            // row, rows 0 to 5.
            optionsTable.Controls.Add(chkEnableMove, 0, 0);
            optionsTable.Controls.Add(infoEnableMove, 1, 0);

            // Keeping the tree is the only option checked by default; it only matters when moving
            // is enabled.
            chkKeepTree = new CheckBox { AutoSize = true, Checked = true, Text = "Keep directory structure for moved files" };
            // Clic sur le cercle 'i' -> affiche la bulle (plus grand et plus visible)

            infoKeepTree = CreateInfoIcon();
            optionsTable.Controls.Add(chkKeepTree, 0, 1);
            optionsTable.Controls.Add(infoKeepTree, 1, 1);

            chkSameFolderOnly = new CheckBox { AutoSize = true, Checked = false, Text = "Duplicates: same folder only" };
            // Clic sur le cercle 'i' -> affiche la bulle (plus grand et plus visible)

            infoSameFolderOnly = CreateInfoIcon();
            optionsTable.Controls.Add(chkSameFolderOnly, 0, 2);
            optionsTable.Controls.Add(infoSameFolderOnly, 1, 2);

            chkNamePattern = new CheckBox { AutoSize = true, Checked = false, Text = "Also use file name (duplicate must contain original name)" };
            // Clic sur le cercle 'i' -> affiche la bulle (plus grand et plus visible)

            infoNamePattern = CreateInfoIcon();
            optionsTable.Controls.Add(chkNamePattern, 0, 3);
            optionsTable.Controls.Add(infoNamePattern, 1, 3);

            chkListAllFiles = new CheckBox { AutoSize = true, Checked = false, Text = "Show all scanned files" };
            // Clic sur le cercle 'i' -> affiche la bulle (plus grand et plus visible)

            infoListAllFiles = CreateInfoIcon();
            optionsTable.Controls.Add(chkListAllFiles, 0, 4);
            optionsTable.Controls.Add(infoListAllFiles, 1, 4);

            chkOpenRootFolder = new CheckBox { AutoSize = true, Checked = false, Text = "Open folder when scan is finished" };
            // Clic sur le cercle 'i' -> affiche la bulle (plus grand et plus visible)

            infoOpenRootFolder = CreateInfoIcon();
            optionsTable.Controls.Add(chkOpenRootFolder, 0, 5);
            optionsTable.Controls.Add(infoOpenRootFolder, 1, 5);

            // Read-only monospace log; all scan output reaches it through AppendLog, and its
            // height is recomputed by MainForm_Resize to fill the space down to the progress bar.
            txtLog = new TextBox
            {
                Left = 10,
                Top = optionsTable.Bottom + 10,
                Width = ClientSize.Width - 20,
                Height = 290,
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                ReadOnly = true,
                Font = new Font("Consolas", 9f),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };

            // Starting position only; MainForm_Resize places it 22 pixels above the status label.
            progressBar = new ProgressBar
            {
                Left = 10,
                Width = ClientSize.Width - 20,
                Height = 18,
                Top = ClientSize.Height - 160,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };

            lblStatus = new Label
            {
                Left = 10,
                Top = progressBar.Bottom + 3,
                Width = ClientSize.Width - 20,
                Text = "Ready.",
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };

            // Pinned to the bottom edge at full client width; children are positioned in absolute
            // pixels inside it.
            pnlPromo = new Panel
            {
                Left = 0,
                Top = ClientSize.Height - PromoHeight,
                Width = ClientSize.Width,
                Height = PromoHeight,
                BackColor = Theme.Panel,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };

            // One-pixel line docked at the top of the promo panel to separate it from the status
            // area.
            var promoSeparator = new Panel
            {
                Dock = DockStyle.Top,
                Height = 1,
                BackColor = Theme.BorderColor
            };

            // The logo image may be null when the file is missing, in which case the hand cursor
            // and click still work on an empty box.
            picSolnenor = new PictureBox
            {
                Left = 16,
                Top = 10 + 26,
                Width = 176,
                Height = 32,
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = Color.Transparent,
                Cursor = Cursors.Hand,
                Image = TryLoadImage("logo-solnenor.png")
            };
            picSolnenor.Click += (s, e) => OpenSolnenor();

            // Text and the clickable range are set by UpdatePromoText; only the LinkArea part
            // responds as a link.
            linkSolnenor = new LinkLabel
            {
                Left = 208,
                Top = 10 + 2,
                Width = ClientSize.Width - 224,
                Height = 80,
                AutoSize = false,
                BackColor = Color.Transparent,
                ForeColor = Theme.MutedText,
                LinkColor = SolnenorOrange,
                ActiveLinkColor = Color.FromArgb(255, 179, 71),
                VisitedLinkColor = SolnenorOrange,
                LinkBehavior = LinkBehavior.HoverUnderline,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            linkSolnenor.LinkClicked += (s, e) => OpenSolnenor();

            // The separator is docked while the other two children use absolute positions.
            pnlPromo.Controls.Add(linkSolnenor);
            pnlPromo.Controls.Add(picSolnenor);
            pnlPromo.Controls.Add(promoSeparator);

            Controls.Add(txtFolder);
            Controls.Add(btnBrowse);
            Controls.Add(btnScan);
            Controls.Add(btnStop);
            Controls.Add(cmbLanguage);
            Controls.Add(grpTypes);
            Controls.Add(optionsTable);
            Controls.Add(txtLog);
            Controls.Add(progressBar);
            Controls.Add(lblStatus);
            Controls.Add(pnlPromo);

            // Applies texts, tooltips and summaries once all controls exist; the Load handler
            // repeats this after the welcome text is written.
            ApplyLanguage();
            RefreshCategorySummaries();
            // Called directly because the Resize handler is not yet attached; this is what gives
            // the top-bar buttons their Left positions.
            MainForm_Resize(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns null when the file is absent or cannot be decoded, so callers must accept a
        /// missing image.
        /// </summary>
        private static Image TryLoadImage(string fileName)
        {
            try
            {
                string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
                if (File.Exists(imagePath))
                {
                    // Reading the bytes first leaves the file on disk unlocked; the MemoryStream
                    // is left open because an image created from a stream reads from it for its
                    // whole lifetime.
                    return Image.FromStream(new MemoryStream(File.ReadAllBytes(imagePath)));
                }
            }
            catch
            {
                // Image absente : la promo reste affichee sans logo.
            }
            return null;
        }

        /// <summary>
        /// UseShellExecute is needed so a web address is opened by the default handler instead of
        /// being started as a program; any failure is ignored.
        /// </summary>
        private void OpenSolnenor()
        {
            try
            {
                Process.Start(new ProcessStartInfo { FileName = SolnenorUrl, UseShellExecute = true });
            }
            catch
            {
                // Le lien reste informatif si le navigateur par defaut est indisponible.
            }
        }

        /// <summary>
        /// The external file wins only when parsing succeeds and yields at least one extension in
        /// total; a parse exception or a file with only headers falls back to the built-in lists.
        /// </summary>
        private void LoadExtensionLists()
        {
            // Clearing first keeps a second call from appending onto the previous lists.
            extOffice.Clear(); extMedia.Clear(); extArchive.Clear(); extAdobe.Clear(); extDev.Clear(); extData.Clear(); extSystem.Clear();

            // Prefere le fichier externe s'il est present.
            string typePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "type-fichier01.txt");
            bool isLoaded = false;
            if (File.Exists(typePath))
            {
                try
                {
                    ParseTypeFile(typePath);
                    DeduplicateAndSortAll();
                    // Example: a file holding only comment lines parses to 0 extensions, so
                    // isLoaded stays false and the built-in lists are used.
                    isLoaded = (extOffice.Count + extMedia.Count + extArchive.Count + extAdobe.Count + extDev.Count + extData.Count + extSystem.Count) > 0;
                }
                catch { isLoaded = false; }
            }

            // Some extensions appear in several categories, such as .accdb in both Office and
            // Data; GetSelectedExtensions merges everything into one set, so the overlap causes no
            // double scanning.
            if (!isLoaded)
            {
                // Fallback embarque.
                extOffice.AddRange(new[] {
".abw",".accdb",".accde",".accdt",".csv",".dbf",".dif",".doc",".docm",".docx",".dot",".dotm",".dotx",".indd",".key",".mdb",".msg",".numbers",".odb",".odp",".ods",".odt",".oft",".ofx",".one",".otp",".ots",".ott",".oxps",".pages",".pot",".potm",".potx",".pps",".ppsx",".ppt",".pptm",".pptx",".pub",".rtf",".sxc",".sxd",".sxi",".sxw",".txt",".wpd",".wps",".xls",".xlsb",".xlsm",".xlsx",".xlt",".xltx",".xps"
});
                extMedia.AddRange(new[] {
".3gp",".aac",".amr",".arw",".avi",".bmp",".cr2",".flac",".flv",".gif",".heic",".jpeg",".jpg",".m1v",".m2ts",".m4a",".m4v",".mid",".midi",".mkv",".mov",".mp2v",".mp3",".mp4",".mp4v",".mpeg",".mpg",".mpv2",".mts",".nef",".oga",".ogg",".ogm",".ogv",".ogx",".opus",".png",".raw",".spx",".svg",".swf",".tif",".tiff",".vob",".wav",".webm",".webp",".wma",".wmv"
});
                extArchive.AddRange(new[] {
".7z",".ace",".arc",".arj",".balz",".bz2",".cab",".cpio",".dgc",".dmg",".ear",".gz",".ha",".jar",".kgb",".lha",".lz",".lzh",".lzma",".lzo",".paq",".quad",".rar",".sit",".sitx",".tar",".taz",".tbz2",".tgz",".txz",".tz",".uu",".uue",".war",".xxe",".xz",".yz1",".z",".zip",".zoo",".zpaq",".zst"
});
                extAdobe.AddRange(new[] {
".abr",".acrobatsecuritysettings",".aep",".aet",".ai",".aif",".aifc",".aiff",".ape",".as",".ase",".asf",".asl",".asx",".au",".avchd",".awb",".bcf",".bdm",".bdmv",".bup",".caf",".cclibrary",".ccpaths",".ccsettings",".ccx",".clpi",".cpi",".csl",".dcr",".dct",".dir",".dn",".dnp",".ds_store_adobe",".dss",".dts",".dtshd",".dv",".dxr",".eac3",".eps",".epsf",".epsi",".f4v",".fdf",".fla",".grd",".gsm",".guide",".hta",".idml",".ifo",".incx",".indb",".indl",".indt",".inx",".jse",".library",".lrcat",".lrdata",".lrfolder",".lrprev",".lrtemplate",".m1v",".m2p",".m2t",".m3u",".m3u8",".mmf",".mod",".mogrt",".mpa",".mpe",".mpls",".mxf",".mxp",".ofr",".pat",".pcm",".pcslibrary",".pct",".pdd",".pict",".pls",".prproj",".ps",".psb",".psd",".ra",".ram",".rm",".rmvb",".rpm",".sbsar",".sd2",".sdp",".shn",".sln",".smi",".smil",".snb",".snd",".style",".tak",".tod",".tpl",".trp",".truehd",".ts",".tta",".vbe",".voc",".vox",".vpr",".vro",".wax",".wmx",".workflow",".wsc",".wsf",".wsh",".wv",".wvx",".xap",".xfdf"
});
                extDev.AddRange(new[] {
".action",".ada",".asm",".asp",".aspx",".bat",".bib",".c",".cbl",".class",".clj",".cljc",".cljs",".cls",".cob",".coffee",".conf",".config",".cpp",".cs",".cshtml",".css",".d",".do",".dpr",".dtx",".edn",".el",".elm",".erb",".ex",".exs",".f",".f03",".f08",".f90",".f95",".for",".fs",".fsi",".fsx",".gd",".go",".godot",".h",".hs",".htm",".html",".inc",".ini",".ins",".java",".js",".json",".jsp",".jspf",".jspx",".jsx",".kt",".less",".lhs",".lisp",".litcoffee",".lpr",".m",".ml",".mli",".pas",".php",".pl",".pm",".pp",".ps1",".purs",".py",".r",".rb",".rs",".s",".sass",".scala",".scss",".sh",".sqlite",".sty",".svelte",".swift",".tex",".tpl",".ts",".tsx",".tt",".u",".uasset",".ubulk",".uc",".uexp",".umap",".unity",".upk",".vbhtml",".vbs",".vhd",".vhdl",".vue",".xml",".yaml",".yml"
});
                extData.AddRange(new[] {
".accdb",".accde",".accdt",".db",".dbc",".dbf",".dbm",".dbs",".dbt",".dbx",".dcx",".ddf",".dta",".dtsx",".frm",".ibd",".iso",".ldf",".mdb",".mdf",".myd",".myi",".ndf",".odb",".pdb",".pdm",".pdq",".psd1",".psm1",".pv",".qvd",".qvw",".rbf",".rct",".rdb",".rpd",".rsd",".sav",".sbf",".sdf",".sqb",".sql",".stp",".tps",".trc",".tsv",".udl",".vdf",".vpd",".wb",".wdb",".xar",".xla",".xlam",".xld",".xlf",".xliff",".xlk",".xll",".xlm",".xlr",".xlsb",".xlsm",".xltm",".xltx",".xlw",".xmind",".xmp",".xpd",".xpl",".xq",".xql",".xqm",".xquery",".xqy",".xsd",".xsf",".xsl",".xslt",".xsm",".xsn",".xspf",".xwp",".xyp",".xyw",".y",".yaml",".yap",".yml",".ypr",".yuv",".zabw",".zdb",".zdc",".zim",".zoo",".zsh",".zw"
});
                extSystem.AddRange(new[] { ".386", ".acm", ".ani", ".apk", ".app", ".appimage", ".appx", ".appxbundle", ".ax", ".bak", ".bat", ".bcd", ".bin", ".boot", ".bundle", ".cab", ".cat", ".cdxml", ".cfg", ".cmd", ".com", ".cpl", ".cub", ".cur", ".dat", ".deb", ".dll", ".dmg", ".dmp", ".drv", ".efi", ".esd", ".exe", ".flatpak", ".grub", ".hal", ".hiberfil", ".icl", ".icns", ".ico", ".idt", ".ime", ".inf", ".ini", ".ipa", ".job", ".kext", ".lnk", ".log", ".manifest", ".mbr", ".msi", ".msix", ".msixbundle", ".msp", ".mst", ".msu", ".ocx", ".ova", ".ovf", ".pagefile", ".pat", ".pcp", ".pf", ".ph", ".pif", ".pkg", ".pl", ".pm", ".po", ".ppkg", ".prefpane", ".ps1xml", ".ps2", ".ps2xml", ".psc1", ".psc2", ".psd1", ".psdm1", ".psm1", ".pssc", ".reg", ".rpm", ".run", ".scr", ".sdi", ".sh", ".snap", ".swap", ".swm", ".sys", ".temp", ".tmp", ".toast", ".url", ".vbs", ".vdf", ".vhd", ".vhdx", ".vmdk", ".vmx", ".vxd", ".wim", ".wsc", ".wsf", ".wsh", ".xap" });
                // The built-in lists go through the same dedup and sort as file-loaded ones so the
                // dropdowns show them alphabetically.
                DeduplicateAndSortAll();
            }
        }

        /// <summary>
        /// Lines starting with "//" choose the category by the first keyword matched, tested in the
        /// order office, media, archive, adobe, dev, data, system; lines starting with "." are
        /// added to the current category. Extensions that appear before any header or after a
        /// header matching no keyword are dropped, as are all other lines.
        /// </summary>
        private void ParseTypeFile(string path)
        {
            // Categories detectees via lignes de commentaire "// ...".
            string current = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                // Trimming lets indented headers and extensions be recognised by their first
                // character.
                string line = (raw ?? "").Trim();
                if (line.Length == 0) continue;

                if (line.StartsWith("//"))
{
    // Example: "// Fichiers système" matches "système" and selects system, while "// System
    // database" matches "base" first and selects data, since data is tested before system.
    string low = line.ToLowerInvariant();
    if (low.Contains("office") || low.Contains("bureaut")) current = "office";
    else if (low.Contains("media") || low.Contains("média")) current = "media";
    else if (low.Contains("archive") || low.Contains("compression")) current = "archive";
    else if (low.Contains("adobe")) current = "adobe";
    else if (low.Contains("codage") || low.Contains("développement") || low.Contains("developp")) current = "dev";
    else if (low.Contains("données") || low.Contains("donnees") || low.Contains("base")) current = "data";
    else if (low.Contains("system") || low.Contains("système")) current = "system";
    else current = "";
}
                else if (line.StartsWith("."))
                {
                    // Multi-part extensions are kept whole, so ".TAR.GZ" becomes ".tar.gz", the
                    // form the scan's special case looks for.
                    string ext = NormalizeExt(line);
                    switch (current)
                    {
                        case "office":  extOffice.Add(ext); break;
                        case "media":   extMedia.Add(ext); break;
                        case "archive": extArchive.Add(ext); break;
                        case "adobe":   extAdobe.Add(ext); break;
                        case "dev":     extDev.Add(ext); break;
                        case "data":    extData.Add(ext); break;
                        case "system":  extSystem.Add(ext); break;
                    }
                }
            }
        }

        /// <summary>
        /// Trims, lowercases and prefixes a dot when missing: " JPG " becomes ".jpg"; null or empty
        /// input becomes a bare ".", which callers drop with their length check.
        /// </summary>
        private static string NormalizeExt(string s)
        {
            s = (s ?? "").Trim().ToLowerInvariant();
            if (!s.StartsWith(".")) s = "." + s;
            return s;
        }

        /// <summary>
        /// Each list field is replaced by a new instance rather than edited in place.
        /// </summary>
        private void DeduplicateAndSortAll()
        {
            extOffice  = DedupSort(extOffice);
            extMedia   = DedupSort(extMedia);
            extArchive = DedupSort(extArchive);
            extAdobe   = DedupSort(extAdobe);
            extDev     = DedupSort(extDev);
            extData    = DedupSort(extData);
            extSystem  = DedupSort(extSystem);
        }

        /// <summary>
        /// Example: [".JPG", "jpg", ".png", ""] normalises to ".jpg", ".jpg", ".png", "." and
        /// returns [".jpg", ".png"]; the length test of at least 2 drops the bare dot.
        /// </summary>
        private static List<string> DedupSort(List<string> input)
        {
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < input.Count; i++)
            {
                string e = NormalizeExt(input[i]);
                if (e.Length >= 2) set.Add(e);
            }
            var list = new List<string>(set);
            list.Sort(StringComparer.OrdinalIgnoreCase);
            return list;
        }

        /// <summary>
        /// Any failure, including a corrupt icon file, falls back to the system application icon.
        /// </summary>
        private Icon TryLoadAppIcon(string icoFileName)
        {
            try
            {
                string icoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, icoFileName);
                if (File.Exists(icoPath))
                {
                    return new Icon(icoPath);
                }
            }
            catch
            {
            }
            return SystemIcons.Application;
        }

        /// <summary>
        /// Adds one image per call: the icon as a bitmap, or a blank bitmap of the list's size when
        /// the file is missing or cannot be read, so later language indexes stay aligned with their
        /// flags.
        /// </summary>
        private void TryAddLangIcon(ImageList list, string icoFileName)
        {
            try
            {
                string icoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, icoFileName);
                if (File.Exists(icoPath))
                {
                    // ToBitmap makes a separate bitmap, so the Icon can be disposed right after.
                    using (Icon ic = new Icon(icoPath))
                    {
                        list.Images.Add(ic.ToBitmap());
                        return;
                    }
                }
                list.Images.Add(new Bitmap(list.ImageSize.Width, list.ImageSize.Height));
            }
            catch
            {
                list.Images.Add(new Bitmap(list.ImageSize.Width, list.ImageSize.Height));
            }
        }

        /// <summary>
        /// Paints each language entry as a flag plus its name on themed colours; an index of -1 is
        /// skipped because there is no item to draw.
        /// </summary>
        private void CmbLanguage_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0) return;
            var combo = (ComboBox)sender;

            var item = combo.Items[e.Index] as LangItem;
            // Selected or hovered entries get the theme selection colour, all others the control
            // background.
            Color back = (e.State & DrawItemState.Selected) == DrawItemState.Selected ? Theme.Selection : Theme.ControlBg;
            Color fore = Theme.Text;

            using (var brush = new SolidBrush(back))
                e.Graphics.FillRectangle(brush, e.Bounds);

            // Items that are not LangItem are drawn by their ToString text with no flag.
            string text = item != null ? item.Text : combo.Items[e.Index].ToString();
            int imgIndex = item != null ? item.ImageIndex : -1;

            // With the 22-pixel item height the flag top is (22 - 18) / 2 = 2 pixels down, and the
            // text then starts 22 pixels to the right of the flag's left edge.
            int x = e.Bounds.Left + 6;
            int y = e.Bounds.Top + (e.Bounds.Height - 18) / 2;

            // Skips the flag when the index has no matching image, leaving the text at the left
            // margin.
            if (langImages != null && imgIndex >= 0 && imgIndex < langImages.Images.Count)
            {
                e.Graphics.DrawImage(langImages.Images[imgIndex], new Rectangle(x, y, 18, 18));
                x += 22;
            }

            TextRenderer.DrawText(
                e.Graphics,
                text,
                combo.Font,
                new Rectangle(x, e.Bounds.Top, e.Bounds.Width - x, e.Bounds.Height),
                fore,
                TextFormatFlags.VerticalCenter
            );
        }

        /// <summary>
        /// Builds one category column: a row with swatch and master checkbox, a row with the
        /// dropdown button and the selection summary, and for System a warning label. The master
        /// checkbox, button and summary label are returned through out parameters into the form's
        /// fields, and the dropdown is filled from a copy of the category's list.
        /// </summary>
        private Control CreateCategoryColumn(out CheckBox masterField, ExtensionsDropDown drop, out Button dropButton, out Label summaryLabel,
            string title, Color color, bool defaultChecked, bool isSystem, List<string> allExts)
        {
            Panel panel = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(2)
            };

            
            // Fixed-height rows docked at the top keep every column aligned across the seven grid
            // cells.
            FlowLayoutPanel row1 = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 42,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };

            // A bordered 12-pixel label used only as a colour square; its top margin centres it
            // beside the bold checkbox text.
            Label colorBox = new Label
            {
                Width = 12,
                Height = 12,
                BackColor = color,
                BorderStyle = BorderStyle.FixedSingle,
                Margin = new Padding(0, 12, 6, 0)
            };

            CheckBox masterCheck = new CheckBox
            {
                Text = title,
                AutoSize = true,
                Font = new Font("Segoe UI", 9.0f, FontStyle.Bold),
                Checked = defaultChecked,
                Margin = new Padding(0, 8, 0, 0)
            };

            row1.Controls.Add(colorBox);
            row1.Controls.Add(masterCheck);
// Second row: the dropdown button followed by the selection summary.
FlowLayoutPanel row2 = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 30,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };

            // Starts enabled only when the category starts checked; the master checkbox handler
            // keeps it in step afterwards.
            Button btn = new Button
            {
                Text = "▼",
                Width = 36,
                Height = 24,
                Margin = new Padding(0, 2, 6, 0),
                Enabled = defaultChecked
            };

            Label summary = new Label
            {
                AutoSize = true,
                ForeColor = Color.Gray,
                Margin = new Padding(0, 7, 0, 0)
            };

            row2.Controls.Add(btn);
            row2.Controls.Add(summary);

            // Only the System column gets a warning, greyed out while that category is off.
            Label warn = null;
            if (isSystem)
            {
                warn = new Label
                {
                    Text = "⚠ Danger",
                    ForeColor = Color.Red,
                    AutoSize = true,
                    Margin = new Padding(0, 2, 0, 0),
                    Enabled = defaultChecked
                };
            }

            masterField = masterCheck;
            dropButton = btn;
            summaryLabel = summary;

            // Ensure dropdown.Items are always initialized (categories with empty list shouldn't crash on open)
            List<string> items = new List<string>(allExts ?? new List<string>());
            // A checked category starts with every extension ticked, an unchecked one with none.
            drop.SetItems(items, defaultChecked ? items : new List<string>());

            btn.Click += (s, e) =>
            {
                // Guards against a click reaching the handler while the category is off.
                if (!btn.Enabled) return;
                drop.Toggle(btn);
            };

            // Turning a category on ticks its full list again and turning it off calls Clear on
            // the dropdown, so a partial selection made earlier is not kept across an off and on.
            masterCheck.CheckedChanged += (s, e) =>
            {
                bool on = masterCheck.Checked;
                btn.Enabled = on;
                if (warn != null) warn.Enabled = on;

                if (!on)
                {
                    drop.Clear();
                }
                else
                {
                    drop.SetChecked(items);
                }

                RefreshCategorySummaries();
            };

            // Keeps the "n selected" label in step with ticks made inside the dropdown.
            drop.SelectionChanged += () => RefreshCategorySummaries();

            // Docked controls added later are docked first, so adding row2 before row1 puts row1
            // on top and row2 under it.
            panel.Controls.Add(row2);
            panel.Controls.Add(row1);
            
            if (warn != null)
            {
                panel.Controls.Add(warn);
            }

            return panel;
        }

        /// <summary>
        /// The null checks on each checkbox let this run at any point during construction; each
        /// summary shows disabled for an off category, otherwise the count of ticked extensions.
        /// </summary>
        private void RefreshCategorySummaries()
        {
            bool en = IsEnglish;

            UpdateSummary(lblSelOffice,  ddOffice,  catOffice != null && catOffice.Checked, en);
            UpdateSummary(lblSelMedia,   ddMedia,   catMedia != null && catMedia.Checked, en);
            UpdateSummary(lblSelArchive, ddArchive, catArchive != null && catArchive.Checked, en);
            UpdateSummary(lblSelAdobe,   ddAdobe,   catAdobe != null && catAdobe.Checked, en);
            UpdateSummary(lblSelDev,     ddDev,     catDev != null && catDev.Checked, en);
            UpdateSummary(lblSelData,    ddData,    catData != null && catData.Checked, en);
            UpdateSummary(lblSelSystem,  ddSystem,  catSystem != null && catSystem.Checked, en);
        }

        /// <summary>
        /// Example: an enabled category with 12 ticked extensions shows "12 selected" in normal
        /// text; with 0 ticked it shows "0 selected" in muted text, and a disabled category shows
        /// "(disabled)".
        /// </summary>
        private void UpdateSummary(Label lbl, ExtensionsDropDown drop, bool categoryOn, bool en)
        {
            if (lbl == null || drop == null) return;

            if (!categoryOn)
            {
                lbl.Text = en ? "(disabled)" : "(désactivé)";
                lbl.ForeColor = Theme.MutedText;
                return;
            }

            int count = drop.GetChecked().Count;
            lbl.Text = en ? (count + " selected") : (count + " sélectionné(s)");
            lbl.ForeColor = (count > 0) ? Theme.Text : Theme.MutedText;
        }

        /// <summary>
        /// Lays out the top bar from left to right and the bottom stack from the bottom up, then
        /// gives the log what is left. Example at client width 1100: totalButtons = 95 + 90 + 80 +
        /// 140 + 18 + 10 = 433, the text box is 1100 - 10 - 433 = 657 wide, and the language box
        /// ends at pixel 1096.
        /// </summary>
        private void MainForm_Resize(object sender, EventArgs e)
        {
            // ================= TOP BAR =================
            int spacing = 6;
            int topMargin = 10;

            int totalButtons =
                btnBrowse.Width + btnScan.Width + btnStop.Width + cmbLanguage.Width +
                spacing * 3 + topMargin;

            // The text box never shrinks below 260 pixels; below that width the buttons are placed
            // further right than the client area.
            txtFolder.Width = Math.Max(260, ClientSize.Width - 10 - totalButtons);

            // Each control starts 6 pixels after the previous one's right edge, in the order
            // Browse, Scan, Stop, language.
            btnBrowse.Left = txtFolder.Right + spacing;
            btnScan.Left = btnBrowse.Right + spacing;
            btnStop.Left = btnScan.Right + spacing;
            cmbLanguage.Left = btnStop.Right + spacing;

            // ================= EXTENSIONS =================
            grpTypes.Width = ClientSize.Width - 20;

            // ================= OPTIONS =================
            optionsTable.Top = grpTypes.Bottom + 6;
            optionsTable.Width = ClientSize.Width - 20;

            // Bottom stack: promo panel against the bottom edge, status label 22 pixels above it,
            // progress bar 22 pixels above the status label.
            pnlPromo.Top = ClientSize.Height - PromoHeight;
            pnlPromo.Width = ClientSize.Width;
            linkSolnenor.Width = pnlPromo.Width - linkSolnenor.Left - 16;

            lblStatus.Top = pnlPromo.Top - 22;
            lblStatus.Width = ClientSize.Width - 20;

            // ================= PROGRESS =================
            progressBar.Width = ClientSize.Width - 20;
            progressBar.Top = lblStatus.Top - 22;

            // ================= LOG =================
            txtLog.Top = optionsTable.Bottom + 10;
            txtLog.Width = ClientSize.Width - 20;
            // The log fills from under the options table to 10 pixels above the progress bar, but
            // never goes below 120 pixels, even if it then overlaps the bar.
            txtLog.Height =
                Math.Max(120, progressBar.Top - txtLog.Top - 10);
        }
        /// <summary>
        /// Clears the log before writing, so every call erases earlier scan output; BtnScan_Click
        /// and the language handler both rely on that.
        /// </summary>
        private void WriteWelcomeText()
        {
            txtLog.Clear();

            if (IsEnglish)
            {
                AppendLog("Welcome to DupliCasa " + AppVersion + " - Free software (Freeware)");
                AppendLog("Written by Paul Durand - Studio Durand - duplicasa.example");
                AppendLog("");
                AppendLog("The software that finds and moves your duplicate files.");
                AppendLog("");
                AppendLog("Recursive scan (folder + subfolders).");
                AppendLog("Size check + SHA-256 binary content to confirm duplicates.");
                AppendLog("");
                AppendLog("Don't panic, DupliCasa never deletes anything!");
                AppendLog("When duplicate file moving is enabled, all detected duplicates are automatically organized into a dedicated folder called:");
                AppendLog("\"!DupliCasa_Duplicates\", this folder is automatically created at the root of the scanned directory.");
                AppendLog("Moved files keep the same directory tree (depending on the option).");
                AppendLog("");
                AppendLog("Use this cleaning tool carefully:");
                AppendLog("a wrong action can damage your operating system and jeopardize");
                AppendLog("the proper functioning of your computer.");
                AppendLog("");
                AppendLog("Free software: unlimited use, no license and no subscription.");
                AppendLog("");
            }
            else
            {
                AppendLog("Bienvenue sur DupliCasa " + AppVersion + " - Logiciel gratuit (Freeware)");
                AppendLog("Écrit par Paul Durand - Studio Durand - duplicasa.example");
                AppendLog("");
                AppendLog("Le logiciel qui débusque et peut déplacer vos fichiers doublons.");
                AppendLog("");
                AppendLog("Scan récursif (dossier + sous-dossiers).");
                AppendLog("Vérification taille + contenu binaire SHA-256 pour confirmer les doublons.");
                AppendLog("");
                AppendLog("Pas de panique, DupliCasa n'efface rien !!");
                AppendLog("Si vous avez activé le déplacement des fichiers doublons, ils seront envoyés dans un nouveau dossier appelé :");
                AppendLog("\"!DupliCasa_Duplicates\", ce dossier sera créé à la racine du scan.");
                AppendLog("Les fichiers déplacés conservent la même arborescence (selon l'option).");
                AppendLog("");
                AppendLog("Utilisez ce logiciel de nettoyage en pleine connaissance de cause :");
                AppendLog("une fausse manœuvre peut endommager votre système d'exploitation et mettre en péril");
                AppendLog("le bon fonctionnement de votre ordinateur.");
                AppendLog("");
                AppendLog("Logiciel gratuit : utilisation illimitée, sans licence et sans abonnement.");
                AppendLog("");
            }
        }

        /// <summary>
        /// Only Text properties change, so checked states, dropdown selections and the log content
        /// outside the welcome text are kept; the Stop label is the same in both languages.
        /// </summary>
        private void ApplyLanguage()
        {
            bool en = IsEnglish;

            grpTypes.Text = en
                ? "File types to scan"
                : "Types de fichiers à analyser";

            btnBrowse.Text = en ? "Browse..." : "Parcourir...";
            btnScan.Text = en ? "Scan" : "Scanner";
            btnStop.Text = "Stop";

            if (catOffice != null) catOffice.Text = en ? "Office documents" : "Documents bureautiques";
            if (catMedia != null)  catMedia.Text = en ? "Media files" : "Fichiers multimédia";
            if (catArchive != null) catArchive.Text = en ? "Archive files" : "Archives";
            if (catAdobe != null)  catAdobe.Text = en ? "Adobe files" : "Fichiers Adobe";
            if (catDev != null)    catDev.Text = en ? "Development files" : "Fichiers développement";
            if (catData != null)   catData.Text = en ? "Data / backup files" : "Données / sauvegardes";
            if (catSystem != null) catSystem.Text = en ? "System files (danger)" : "Fichiers système (danger)";
            // The null-conditional skips any dropdown not yet created.
            foreach (var dd in new[] { ddOffice, ddMedia, ddArchive, ddAdobe, ddDev, ddData, ddSystem })
                dd?.SetButtonLabels(en ? "All" : "Tout", en ? "None" : "Aucun");

            chkEnableMove.Text = en ? "Enable moving files" : "Activer le déplacement des fichiers";
            chkKeepTree.Text = en
                ? "Keep directory structure for moved files"
                : "Garder l'arborescence des fichiers déplacés";
            chkSameFolderOnly.Text = en
                ? "Duplicates: same folder only"
                : "Doublons : même dossier seulement";
            chkNamePattern.Text = en
                ? "Also use file name (duplicate must contain original name)"
                : "Considérer aussi le nom du fichier (le doublon doit contenir le nom d'origine)";
            chkListAllFiles.Text = en ? "Show all scanned files" : "Afficher tous les fichiers scannés";

            // Ne pas recréer les checkboxes : conserver l'état coché de l'utilisateur
            chkOpenRootFolder.Text =
                (en ? "Open folder when scan is finished" : "Ouvrir le dossier à la fin du scan");

            // The status text goes back to Ready on every language change, which is one reason the
            // language box is disabled during a scan.
            lblStatus.Text = en ? "Ready." : "Prêt.";

            UpdatePromoText();
            UpdateOptionTooltips();
            RefreshCategorySummaries();
        }

        /// <summary>
        /// The link range is found by searching backwards for the web address, which sits at the
        /// end of the text; if it were missing the LinkArea would keep its previous value.
        /// </summary>
        private void UpdatePromoText()
        {
            string promoText = "DupliCasa Logiciel gratuit développé par le Studio Durand, créateur de SOLNENOR."
                + "\r\nVous êtes indépendant, artisan, commerçant ou professionnel de service ? SOLNENOR vous permet de proposer la prise de rendez-vous en ligne, de gérer votre agenda et de partager votre page professionnelle. www.solnenor.example";
            linkSolnenor.Text = promoText;

            int start = promoText.LastIndexOf("www.solnenor.example", StringComparison.Ordinal);
            if (start >= 0)
            {
                linkSolnenor.LinkArea = new LinkArea(start, "www.solnenor.example".Length);
            }
        }

        /// <summary>
        /// Clicking the icon shows the text that SetTip stored in its Tag, placed just below the
        /// icon for AutoPopDelay milliseconds; an icon with no text set shows nothing.
        /// </summary>
        private Label CreateInfoIcon()
        {
            // 'i' visible dans un cercle (cliquable)
            Label lbl = new Label
            {
                Text = "ⓘ",
                AutoSize = true,
                MinimumSize = new Size(16, 16),
                Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                ForeColor = Theme.PrimaryHover,
                Cursor = Cursors.Hand
            };
            lbl.Click += (s, e) =>
            {
                string txt = lbl.Tag as string;
                if (string.IsNullOrWhiteSpace(txt)) return;
                optionToolTip.Show(txt, lbl, 0, lbl.Height + 2, optionToolTip.AutoPopDelay);
            };
            return lbl;
        }

        /// <summary>
        /// Sets both the hover tooltip and the Tag read by the info icon click, so any other Tag
        /// value on the control is overwritten.
        /// </summary>
        private void SetTip(Control c, string text)
        {
            if (optionToolTip == null || c == null) return;
            optionToolTip.SetToolTip(c, text);
            c.Tag = text; // store for "i" click
        }

        /// <summary>
        /// Each option's text is set on both its checkbox and its info icon, so hovering either one
        /// or clicking the icon shows the same help.
        /// </summary>
        private void UpdateOptionTooltips()
        {
            bool en = IsEnglish;
            string tipMove = en
                ? "When checked, DupliCasa moves duplicate files into !DupliCasa_Duplicates.\nWhen unchecked, no files are moved (just report file is generated)."
                : "Coché : Déplacement + liste des doublons dans !DupliCasa_Duplicates.\nDécoché : aucun déplacement, création de la liste en fichier TXT.";
            string tipTree = en
                ? "Keeps the same folder tree when DupliCasa moves duplicates."
                : "Conserve la même arborescence quand DupliCasa déplace les doublons.";
            string tipSameFolder = en
                ? "Compares only inside each folder. Different folders are NOT compared."
                : "Compare uniquement à l'intérieur de chaque dossier. Pas de comparaison entre dossiers.";
            string tipName = en
                ? "The duplicate file name must contain the original file name.\nExample: invoice_2024 - copy.pdf = invoice_2024(1).pdf\n(contains \"invoice_2024\")"
                : "Le doublon doit aussi contenir le nom de l'original.\nExemple : facture_2024 - copie.pdf = facture_2024(1).pdf \n(contient facture_2024)";
            string tipList = en
                ? "Shows the complete list of scanned files (can slow UI)."
                : "Affiche tous les fichiers scannés (peut ralentir).";
            string tipOpen = en
                ? "Opens the selected folder at the end."
                : "Ouvre le dossier sélectionné à la fin.";

            SetTip(chkEnableMove, tipMove);
            SetTip(chkKeepTree, tipTree);
            SetTip(chkSameFolderOnly, tipSameFolder);
            SetTip(chkNamePattern, tipName);
            SetTip(chkListAllFiles, tipList);
            SetTip(chkOpenRootFolder, tipOpen);

            SetTip(infoEnableMove, tipMove);
            SetTip(infoKeepTree, tipTree);
            SetTip(infoSameFolderOnly, tipSameFolder);
            SetTip(infoNamePattern, tipName);
            SetTip(infoListAllFiles, tipList);
            SetTip(infoOpenRootFolder, tipOpen);
        }

        /// <summary>
        /// Only a confirmed choice replaces the folder text; cancelling keeps what was typed.
        /// </summary>
        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                txtFolder.Text = folderBrowserDialog.SelectedPath;
        }

        /// <summary>
        /// Only requests cancellation: the worker checks the token between steps, so a hash or file
        /// move already in progress finishes first, and the status changes to Done or Cancelled
        /// once the task returns.
        /// </summary>
        private void BtnStop_Click(object sender, EventArgs e)
        {
            try
            {
                _scanCts?.Cancel();
                btnStop.Enabled = false;
                lblStatus.Text = IsEnglish ? "Stopping..." : "Arrêt en cours...";
            }
            catch
            {
                // no-op
            }
        }
        /// <summary>
        /// Treats as sensitive the Windows, System, Program Files, Program Files (x86) and
        /// ProgramData folders, their subfolders and any drive root. Example: "C:\Windows\Temp"
        /// starts with "C:\Windows\" and matches, while "C:\WindowsOld" does not because a
        /// separator must follow the root. A path that cannot be resolved counts as not sensitive.
        /// </summary>
        private bool IsSensitiveFolder(string folder)
        {
            if (string.IsNullOrWhiteSpace(folder)) return false;

            string full;
            try
            {
                full = System.IO.Path.GetFullPath(folder).TrimEnd(
                    System.IO.Path.DirectorySeparatorChar,
                    System.IO.Path.AltDirectorySeparatorChar
                );
            }
            catch { return false; }

            // GetFolderPath returns an empty string for a folder that is not defined on the
            // machine; the whitespace checks below skip those.
            string sys = Environment.GetFolderPath(Environment.SpecialFolder.Windows) ?? "";
            string pf  = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) ?? "";
            string pfx = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) ?? "";
            string sys32 = Environment.GetFolderPath(Environment.SpecialFolder.System) ?? "";
            string progdata = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) ?? "";

            var roots = new List<string>();

            // Roots are resolved and trimmed the same way as the scanned folder so both sides
            // compare without trailing separators.
            if (!string.IsNullOrWhiteSpace(sys)) roots.Add(System.IO.Path.GetFullPath(sys).TrimEnd('\\'));
            if (!string.IsNullOrWhiteSpace(sys32)) roots.Add(System.IO.Path.GetFullPath(sys32).TrimEnd('\\'));
            if (!string.IsNullOrWhiteSpace(pf)) roots.Add(System.IO.Path.GetFullPath(pf).TrimEnd('\\'));
            if (!string.IsNullOrWhiteSpace(pfx)) roots.Add(System.IO.Path.GetFullPath(pfx).TrimEnd('\\'));
            if (!string.IsNullOrWhiteSpace(progdata)) roots.Add(System.IO.Path.GetFullPath(progdata).TrimEnd('\\'));

            // Fallback paths (au cas ou)
            roots.Add(@"C:\Windows");
            roots.Add(@"C:\Program Files");
            roots.Add(@"C:\Program Files (x86)");
            roots.Add(@"C:\ProgramData");

            foreach (string rootRaw in roots)
            {
                if (string.IsNullOrWhiteSpace(rootRaw)) continue;

                // Trimming again covers the hard-coded roots, which skip the earlier GetFullPath
                // step.
                string root = rootRaw.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

                if (full.Equals(root, StringComparison.OrdinalIgnoreCase)) return true;
                // The appended separator keeps a sibling such as "C:\Program Files Extra" from
                // matching "C:\Program Files".
                if (full.StartsWith(root + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) return true;
            }

            // Racines disque (C:\, D:\, etc.)
            if (full.Length == 2 && full[1] == ':') return true; // "C:" (rare)
            // Because trailing separators were trimmed from full, a root such as "D:\" arrives
            // here as "D:" and is caught by the length-2 test above.
            if (full.Length == 3 && full[1] == ':' && (full[2] == '\\' || full[2] == '/')) return true; // "C:\"

            return false;
        }

        /// <summary>
        /// OK continues and anything else cancels; the second button is the default, so pressing
        /// Enter cancels the scan.
        /// </summary>
        private bool ConfirmSensitiveFolderScan(string folder)
        {
            var res = MessageBox.Show(
                IsEnglish
                    ? ("WARNING: You are about to scan a system folder:\n\n" + folder +
                       "\n\nIf you are not careful, it can seriously damage your operating system or an important software, and move essential files.\n\nDo you want to continue?")
                    : ("AVERTISSEMENT : tu es sur le point de scanner un dossier système :\n\n" + folder +
                       "\n\nSi vous n'êtes pas prudent, cela peut gravement endommager votre système d'exploitation ou un logiciel important, et déplacer des fichiers essentiels.\n\nVeux-tu continuer ?"),
                "DupliCasa",
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button2
            );

            return res == DialogResult.OK;
        }
/// <summary>
/// Checks the folder and selection, copies every option into locals so the worker never reads
/// controls, locks the inputs, awaits the worker on the thread pool, then reports the outcome and
/// unlocks everything in finally. Being async void, it is the only place where worker exceptions
/// are caught and shown.
/// </summary>
private async void BtnScan_Click(object sender, EventArgs e)
        {
            bool en = IsEnglish;
            // Trimmed so a pasted path with spaces at either end still resolves; the trimmed value
            // is also the root used to build relative paths when moving.
            string rootFolder = txtFolder.Text.Trim();

            // Dossiers systeme (Windows, Program Files, ProgramData, Windows\System...) : confirmation requise.
            if (!string.IsNullOrWhiteSpace(rootFolder) &&
                Directory.Exists(rootFolder) &&
                IsSensitiveFolder(rootFolder))
            {
                // Declining the warning ends the click with no message and nothing changed.
                if (!ConfirmSensitiveFolderScan(rootFolder))
                {
                    return;
                }
            }
            // The sensitive-folder warning only runs for existing folders, so an invalid path
            // skips it and gets this error instead.
            if (string.IsNullOrWhiteSpace(rootFolder) || !Directory.Exists(rootFolder))
            {
                MessageBox.Show(
                    en ? "Please choose a valid folder." : "Veuillez choisir un dossier valide.",
                    "DupliCasa",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                return;
            }

            // An empty set, when every category is off or has nothing ticked, stops the scan
            // before any folder or file is created.
            HashSet<string> selectedExtensions = GetSelectedExtensions();

            if (selectedExtensions.Count == 0)
            {
                MessageBox.Show(
                    en
                        ? "Please select at least one file type."
                        : "Veuillez sélectionner au moins un type de fichier.",
                    "DupliCasa",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
                return;
            }

            bool keepTree = chkKeepTree.Checked;
            bool sameFolderOnly = chkSameFolderOnly.Checked;
            bool useNamePattern = chkNamePattern.Checked;

            bool moveFiles = chkEnableMove.Checked;
            // Simulation means moving is off: groups are still found and listed in the report
            // files, but no file is moved.
            bool simulation = !moveFiles;
            bool listAllFiles = chkListAllFiles.Checked;
            bool openFolder = chkOpenRootFolder.Checked;

            // The language box is locked as well because changing language rewrites the welcome
            // text and clears the log mid-scan.
            btnScan.Enabled = false;
            btnBrowse.Enabled = false;
            cmbLanguage.Enabled = false;
            // The token source is created before Stop is enabled so a Stop click always finds one
            // to cancel.
            _scanCts = new CancellationTokenSource();
            btnStop.Enabled = true;
            txtLog.Clear();
            WriteWelcomeText();
            lblStatus.Text = en ? "Scan in progress..." : "Scan en cours...";
            SetProgress(0);

            try
            {
                var token = _scanCts.Token;
                // The language flag is passed as a value so the worker never reads the combobox
                // from its own thread.
                await Task.Run(() => ScanAndMoveDuplicates(
                    rootFolder,
                    selectedExtensions,
                    listAllFiles,
                    keepTree,
                    sameFolderOnly,
                    simulation,
                    useNamePattern,
                    en,
                    token
                ));

                // The status follows the token, so a Stop pressed just as the worker finished
                // still shows Cancelled.
                if (_scanCts != null && _scanCts.IsCancellationRequested)
                    lblStatus.Text = en ? "Cancelled." : "Annulé.";
                else
                    lblStatus.Text = en ? "Done." : "Terminé.";

                // The folder is opened only after a run that was not cancelled; an error skips
                // this because the exception jumps to the catch.
                if (openFolder)
                {
                    if (_scanCts == null || !_scanCts.IsCancellationRequested)
                    {
                        try
                        {
                            // Shell execution of a folder path opens it in the file manager;
                            // failures are ignored.
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = rootFolder,
                                UseShellExecute = true
                            });
                        }
                        catch
                        {
                            // no-op
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown in the worker come back through the await, for example when
                // the duplicates folder or simulation report cannot be created.
                MessageBox.Show(
                    (en ? "General error: " : "Erreur générale : ") + ex.Message,
                    "DupliCasa",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                lblStatus.Text = en ? "Error." : "Erreur.";
            }
            finally
            {
                // Disposing and nulling the token source makes a late Stop click a no-op, and
                // turning the marquee off covers a worker that threw while listing files.
                btnStop.Enabled = false;
                try { _scanCts?.Dispose(); } catch { }
                _scanCts = null;
                btnScan.Enabled = true;
                btnBrowse.Enabled = true;
                cmbLanguage.Enabled = true;
                SetProgressStyleMarquee(false);
            }
        }

        /// <summary>
        /// Returns the union of ticked extensions from every enabled category, normalised and
        /// compared without case, so an extension ticked in two categories appears once; the set is
        /// empty when nothing is enabled or ticked.
        /// </summary>
        private HashSet<string> GetSelectedExtensions()
        {
            HashSet<string> exts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Local helper that normalises each entry and skips a bare dot, matching DedupSort.
            void AddMany(List<string> list)
            {
                if (list == null) return;
                for (int i = 0; i < list.Count; i++)
                {
                    string e = NormalizeExt(list[i]);
                    if (e.Length >= 2)
                        exts.Add(e);
                }
            }

            if (catOffice != null && catOffice.Checked) AddMany(ddOffice.GetChecked());
            if (catMedia != null && catMedia.Checked)  AddMany(ddMedia.GetChecked());
            if (catArchive != null && catArchive.Checked) AddMany(ddArchive.GetChecked());
            if (catAdobe != null && catAdobe.Checked)  AddMany(ddAdobe.GetChecked());
            if (catDev != null && catDev.Checked)     AddMany(ddDev.GetChecked());
            if (catData != null && catData.Checked)   AddMany(ddData.GetChecked());
            if (catSystem != null && catSystem.Checked) AddMany(ddSystem.GetChecked());

            return exts;
        }

        /// <summary>
        /// Runs on a worker thread and touches the UI only through AppendLog, SetProgress and
        /// SetProgressStyleMarquee. The steps are: create the duplicates folder and report files,
        /// list every file, drop those already under the duplicates folder, filter by extension,
        /// then group by size and hash, either per folder or all together. Every cancellation exit
        /// closes both writers before returning.
        /// </summary>
        private void ScanAndMoveDuplicates(
            string rootFolder,
            HashSet<string> selectedExtensions,
            bool listAllFiles,
            bool keepTree,
            bool sameFolderOnly,
            bool simulation,
            bool useNamePattern,
            bool en,
            CancellationToken token)
        {
            // Created even in simulation mode because both report files are written inside it;
            // CreateDirectory does nothing when it already exists.
            string duplicatesFolder = Path.Combine(rootFolder, "!DupliCasa_Duplicates");
            Directory.CreateDirectory(duplicatesFolder);

            // 1) Liste de simulation (si mode simulation)
            StreamWriter simWriter = null;
            if (simulation)
            {
                // The name is stamped to the minute, so two simulation runs in the same minute
                // reuse the file name and the second overwrites the first, since append is false.
                string simTs = DateTime.Now.ToString("yyyyMMddHHmm");
                string simFile = Path.Combine(duplicatesFolder, simTs + "-Simulation-Duplicates.txt");
                // Unlike the duplicate list below, a failure to create this file is not caught
                // here and ends the scan through the caller's error message.
                simWriter = new StreamWriter(simFile, false, Encoding.UTF8);
                simWriter.WriteLine("=== SIMULATION MODE ===");
                simWriter.WriteLine("No file has been moved.");
                simWriter.WriteLine("");
            }

            // 2) Liste des doublons (toujours)
            StreamWriter dupWriter = null;
            // A failure to create the duplicate list is swallowed; dupWriter then stays null and
            // every later write to it is skipped.
            try
            {
                string dupTs = DateTime.Now.ToString("yyyyMMddHHmm");
                string dupFile = Path.Combine(duplicatesFolder, dupTs + "-Duplicate-List.txt");
                dupWriter = new StreamWriter(dupFile, false, Encoding.UTF8);
                dupWriter.WriteLine("=== DUPLICATE FILES LIST ===");
                dupWriter.WriteLine("Date: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                dupWriter.WriteLine("Root: " + rootFolder);
                dupWriter.WriteLine("");
            }
            catch { }

            if (token.IsCancellationRequested)
            {
                SafeClose(simWriter);
                SafeClose(dupWriter);
                return;
            }

            // The total number of files is unknown while listing, so the bar shows a marquee until
            // listing ends.
            SetProgressStyleMarquee(true);
            string[] listedFiles;
            // Walks the tree folder by folder so an unreadable subfolder is skipped; only an
            // unreadable scan folder ends the scan with a logged message after closing both writers.
            try
            {
                // Breadth-first walk with a queue, reading one folder level per step instead of
                // one recursive call that would fail on the first unreadable folder.
                var found = new List<string>();
                var folders = new Queue<string>();
                folders.Enqueue(rootFolder);
                while (folders.Count > 0)
                {
                    string folder = folders.Dequeue();
                    try
                    {
                        // Only UnauthorizedAccessException is absorbed per folder; any other
                        // listing error escapes to the outer catch and ends the scan.
                        found.AddRange(Directory.GetFiles(folder));
                        foreach (string sub in Directory.GetDirectories(folder)) folders.Enqueue(sub);
                    }
                    catch (UnauthorizedAccessException) { if (folder == rootFolder) throw; }
                }
                listedFiles = found.ToArray();
            }
            catch (Exception ex)
            {
                SetProgressStyleMarquee(false);
                AppendLog((en ? "Unable to list files: " : "Impossible de lister les fichiers : ") + ex.Message);
                SafeClose(simWriter);
                SafeClose(dupWriter);
                return;
            }

            SetProgressStyleMarquee(false);
// Cancellation is checked again because listing a large tree can take a long time.
if (token.IsCancellationRequested)
            {
                SafeClose(simWriter);
                SafeClose(dupWriter);
                return;
            }

            var scanned = new List<string>();
            for (int i = 0; i < listedFiles.Length; i++)
            {
                if (token.IsCancellationRequested)
                {
                    SafeClose(simWriter);
                    SafeClose(dupWriter);
                    return;
                }
                string path = listedFiles[i];
                // Skips everything already under the duplicates folder so files moved by an
                // earlier run are not matched again and moved into themselves. The separator keeps
                // a sibling folder whose name starts with "!DupliCasa_Duplicates" in the scan.
                if (path.StartsWith(duplicatesFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    continue;
                scanned.Add(path);
            }

            // filtre par extension (+ cas particulier .tar.gz)
            List<string> allFiles = new List<string>();
            // Path.GetExtension returns only the last extension, so "backup.tar.gz" yields ".gz";
            // the second test accepts such names when ".tar.gz" itself is selected.
            for (int i = 0; i < scanned.Count; i++)
            {
                if (token.IsCancellationRequested)
                {
                    SafeClose(simWriter);
                    SafeClose(dupWriter);
                    return;
                }

                string p = scanned[i];
                // Lowercased to match the normalised set, which also ignores case.
                string ext = (Path.GetExtension(p) ?? "").ToLowerInvariant();
                string name = Path.GetFileName(p);

                bool ok = selectedExtensions.Contains(ext);
                if (!ok && selectedExtensions.Contains(".tar.gz") && name.EndsWith(".tar.gz", StringComparison.OrdinalIgnoreCase))
                {
                    ok = true;
                }

                if (ok) allFiles.Add(p);
            }

            // Each logged line is a synchronous Invoke onto the UI thread, which is why listing
            // every file can slow the window on large trees.
            if (listAllFiles)
            {
                AppendLog(en ? "Scanned files:" : "Fichiers scannés :");
                for (int i = 0; i < allFiles.Count; i++)
                    AppendLog("  " + allFiles[i]);
                AppendLog("");
            }

            // groups, moved, done and stop are passed by reference so the per-folder calls keep
            // adding to the same totals and a stop in one folder ends the rest.
            int groups = 0, moved = 0;
            bool stop = false;
            // total counts every filtered file and is at least 1, avoiding a division by zero, but
            // done only advances for files hashed inside size groups of two or more, so the bar
            // may stay short of 100 until the final SetProgress(100).
            int total = Math.Max(1, allFiles.Count);
            int done = 0;

            // Files are bucketed by their exact parent directory and each bucket is processed
            // alone, so files in different folders are never compared, even when identical.
            if (sameFolderOnly)
            {
                var dirGroups = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < allFiles.Count; i++)
                {
                    if (token.IsCancellationRequested) { stop = true; break; }
                    string p = allFiles[i];
                    // The directory key ignores case, so paths differing only in case land in one
                    // bucket.
                    string d = Path.GetDirectoryName(p) ?? "";
                    if (!dirGroups.TryGetValue(d, out var lst)) 
                    {
                        lst = new List<string>();
                        dirGroups[d] = lst;
                    }
                    lst.Add(p);
                }

                foreach (var kv in dirGroups)
                {
                    if (stop) break;
                    if (token.IsCancellationRequested) { stop = true; break; }
                    ProcessDuplicatesInList(kv.Value, rootFolder, duplicatesFolder, simulation,
                        useNamePattern, ref groups, ref moved, simWriter, dupWriter, keepTree, en,
                        ref stop, token, ref done, total);
                }
            }
            else
            {
                // Without the folder option all filtered files form one list and duplicates are
                // found across the whole tree.
                ProcessDuplicatesInList(allFiles, rootFolder, duplicatesFolder, simulation,
                    useNamePattern, ref groups, ref moved, simWriter, dupWriter, keepTree, en,
                    ref stop, token, ref done, total);
            }

            // Closing the writers flushes the reports to disk before the final summary is logged.
            SafeClose(simWriter);
            SafeClose(dupWriter);

            // A cancelled run logs only the cancellation line; group and move counts are not shown
            // and the progress bar keeps its last value.
            if (stop && token.IsCancellationRequested)
            {
                AppendLog("");
                AppendLog(en ? "[CANCELLED] Scan stopped by user." : "[ANNULÉ] Scan arrêté par l'utilisateur.");
                return;
            }

            AppendLog("");
            AppendLog((en ? "Groups found: " : "Groupes trouvés : ") + groups);
            AppendLog((en ? "Files moved: " : "Fichiers déplacés : ") + moved);
            SetProgress(100);
        }

        /// <summary>
        /// Buckets files by byte length so only files that could match get hashed. Example: files
        /// of 10, 10 and 20 bytes give two buckets, and only the 10-byte pair is passed on; files
        /// whose length cannot be read are left out without a log line. All empty files share
        /// length 0 and hash the same, so they are grouped together.
        /// </summary>
        private void ProcessDuplicatesInList(
            List<string> files,
            string rootFolder,
            string dupFolder,
            bool simulation,
            bool useNamePattern,
            ref int groups,
            ref int moved,
            StreamWriter simWriter,
            StreamWriter dupWriter,
            bool keepTree,
            bool en,
            ref bool stop,
            CancellationToken token,
            ref int done,
            int total)
        {
            if (stop) return;
            if (token.IsCancellationRequested) { stop = true; return; }

            // pre-filtre par taille (optimisation) : on ne hash que les fichiers de meme taille
            Dictionary<long, List<string>> sizeGroups = new Dictionary<long, List<string>>();
            for (int i = 0; i < files.Count; i++)
            {
                if (token.IsCancellationRequested) { stop = true; return; }
                string file = files[i];
                try
                {
                    long len = new FileInfo(file).Length;
                    if (!sizeGroups.TryGetValue(len, out var lst))
                    {
                        lst = new List<string>();
                        sizeGroups[len] = lst;
                    }
                    lst.Add(file);
                }
                catch
                {
                    // ignore
                }
            }

            // on traite uniquement les groupes de taille avec 2+ fichiers
            foreach (var kvp in sizeGroups)
            {
                if (stop) return;
                if (token.IsCancellationRequested) { stop = true; return; }

                var sameSize = kvp.Value;
                // A size shared by only one file cannot have a duplicate, so it is never hashed.
                if (sameSize.Count < 2) continue;

                ProcessDuplicateGroup(
                    sameSize,
                    rootFolder,
                    dupFolder,
                    simulation,
                    useNamePattern,
                    ref groups,
                    ref moved,
                    simWriter,
                    dupWriter,
                    keepTree,
                    en,
                    ref stop,
                    token,
                    ref done,
                    total
                );
            }
        }

        /// <summary>
        /// Hashes every file of one size bucket, groups by hash, keeps the oldest file of each
        /// group as the original and reports or moves the rest. Each hashed file advances the
        /// shared progress count, including files that fail to read.
        /// </summary>
        private void ProcessDuplicateGroup(
            List<string> files,
            string rootFolder,
            string dupFolder,
            bool simulation,
            bool useNamePattern,
            ref int groups,
            ref int moved,
            StreamWriter simWriter,
            StreamWriter dupWriter,
            bool keepTree,
            bool en,
            ref bool stop,
            CancellationToken token,
            ref int done,
            int total)
        {
            if (stop) return;
            if (token.IsCancellationRequested) { stop = true; return; }

            Dictionary<string, List<string>> hashGroups = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < files.Count; i++)
            {
                if (stop) return;
                if (token.IsCancellationRequested) { stop = true; return; }

                string file = files[i];
                // ComputeHash returns null after logging a read error; that file still counts
                // toward progress but joins no group.
                string hash = ComputeHash(file, en);

                // progression (approximation) : 1 fichier traite = +1
                done++;
                // Example: done = 3 and total = 12 gives 300 / 12 = 25 percent; the long
                // multiplication keeps done * 100 from overflowing on very large counts.
                SetProgress((int)((done * 100L) / Math.Max(1, total)));

                if (hash == null) continue;
                // Hex hashes are lowercase already, so the case-insensitive key comparison changes
                // nothing in practice.
                if (!hashGroups.TryGetValue(hash, out var same)) { same = new List<string>(); hashGroups[hash] = same; }
                same.Add(file);
            }

            foreach (var kvp in hashGroups)
            {
                if (stop) return;
                if (token.IsCancellationRequested) { stop = true; return; }

                var duplicates = kvp.Value;
                // Only hashes shared by at least two files count as a group.
                if (duplicates.Count < 2) continue;

                // tri du plus ancien au plus recent (CreationTimeUtc)
                // => le plus ancien = fichier original (non deplace)
                duplicates.Sort(delegate(string a, string b)
                {
                    DateTime ta;
                    try { ta = File.GetCreationTimeUtc(a); } catch { ta = DateTime.MaxValue; }

                    DateTime tb;
                    try { tb = File.GetCreationTimeUtc(b); } catch { tb = DateTime.MaxValue; }

                    int cmp = ta.CompareTo(tb);
                    if (cmp != 0) return cmp;

                    // si meme date exacte, on garde un ordre stable
                    return String.Compare(a, b, StringComparison.OrdinalIgnoreCase);
                });

                // option : considerer le nom (le doublon doit contenir le nom de l'original)
                if (useNamePattern && duplicates.Count >= 2)
                {
                    // The name check is relative to the oldest file. Example: original "invoice"
                    // keeps "invoice - copy" and drops "scan01" even though their contents are
                    // equal; a dropped file is neither reported nor moved.
                    string originalName = Path.GetFileNameWithoutExtension(duplicates[0]);
                    List<string> filtered = new List<string>();
                    filtered.Add(duplicates[0]); // on garde toujours l'original
                    for (int i = 1; i < duplicates.Count; i++)
                    {
                        if (token.IsCancellationRequested) { stop = true; return; }

                        string candidateName = Path.GetFileNameWithoutExtension(duplicates[i]);
                        if (candidateName.IndexOf(originalName, StringComparison.OrdinalIgnoreCase) >= 0)
                            filtered.Add(duplicates[i]);
                    }
                    duplicates = filtered;
                    // When only the original remains the group is skipped and not counted in
                    // groups.
                    if (duplicates.Count < 2) continue;
                }

                // A group is counted once it survives both the hash and the name filters.
                groups++;
                AppendLog(en ? "Duplicates found:" : "Doublons détectés :");
                AppendLog("  [ORIGINAL] " + duplicates[0]);
                for (int i = 1; i < duplicates.Count; i++)
                    AppendLog("  [DUPLICATE] " + duplicates[i]);

                // liste de simulation (par groupe)
                if (simulation && simWriter != null)
                {
                    // The simulation list writes the original first, then the duplicates, one path
                    // per line, with a blank line after each group.
                    simWriter.WriteLine("=== GROUP ===");
                    for (int i = 0; i < duplicates.Count; i++)
                        simWriter.WriteLine(duplicates[i]);
                    simWriter.WriteLine();
                }

                // liste des doublons (par groupe)
                if (dupWriter != null)
                {
                    dupWriter.WriteLine("=== GROUP ===");
                    dupWriter.WriteLine("ORIGINAL : " + duplicates[0]);
                    for (int i = 1; i < duplicates.Count; i++)
                        dupWriter.WriteLine("DUPLICATE : " + duplicates[i]);
                    dupWriter.WriteLine();
                }

                // The original at index 0 is never moved; only index 1 onward is.
                if (!simulation)
                {
                    for (int i = 1; i < duplicates.Count; i++)
                    {
                        if (token.IsCancellationRequested) { stop = true; return; }

                        string src = duplicates[i];

                        try
                        {
                            string destFolder;

                            if (keepTree)
                            {
                                // Example with root "D:\Photos": source "D:\Photos\Trips\a.jpg"
                                // gives rel "Trips\a.jpg", relDir "Trips" and destination
                                // "D:\Photos\!DupliCasa_Duplicates\Trips". This relies on every
                                // listed path starting with the root text exactly as typed.
                                string rel = src.Substring(rootFolder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                                string relDir = Path.GetDirectoryName(rel) ?? "";
                                destFolder = Path.Combine(dupFolder, relDir);
                            }
                            else
                            {
                                destFolder = dupFolder;
                            }

                            // Creates the nested folders needed by the kept tree; an existing
                            // folder is left alone.
                            Directory.CreateDirectory(destFolder);

                            // Picks a free name so a file already in the destination is never
                            // overwritten.
                            string target = GetUniqueTargetPath(destFolder, Path.GetFileName(src));
                            // A failed move, for example on a file in use, is logged and the loop
                            // goes on with the next duplicate; moved counts successful moves only.
                            File.Move(src, target);
                            moved++;
                            AppendLog("    -> " + (en ? "Moved to: " : "Déplacé vers : ") + target);
                        }
                        catch (Exception ex)
                        {
                            AppendLog("    -> " + (en ? "Error: " : "Erreur : ") + ex.Message);
                        }
                    }
                }
                else
                {
                    AppendLog("    -> " + (en ? "(Simulation) No move performed." : "(Simulation) Aucun déplacement effectué."));
                }
            }
        }

        /// <summary>
        /// Appends _1, _2 and so on before the extension until the name is free. Example: if
        /// "a.jpg" and "a_1.jpg" both exist, the result is "a_2.jpg".
        /// </summary>
        private string GetUniqueTargetPath(string folder, string fileName)
        {
            string name = Path.GetFileNameWithoutExtension(fileName);
            string ext = Path.GetExtension(fileName);
            string target = Path.Combine(folder, fileName);
            int i = 1;
            while (File.Exists(target))
            {
                target = Path.Combine(folder, name + "_" + i + ext);
                i++;
            }
            return target;
        }

        /// <summary>
        /// Returns the file's SHA-256 as lowercase hex, or null after logging a read error such as
        /// a locked or vanished file.
        /// </summary>
        private string ComputeHash(string file, bool en)
        {
            try
            {
                using (SHA256 sha = SHA256.Create())
                using (FileStream fs = File.OpenRead(file))
                {
                    byte[] hash = sha.ComputeHash(fs);
                    StringBuilder sb = new StringBuilder();
                    // Two lowercase hex digits per byte turn the 32-byte digest into a
                    // 64-character key.
                    for (int i = 0; i < hash.Length; i++) sb.Append(hash[i].ToString("x2"));
                    return sb.ToString();
                }
            }
            catch
            {
                AppendLog((en ? "Read error: " : "Erreur de lecture : ") + file);
                return null;
            }
        }
/// <summary>
/// When called from the worker, Invoke re-enters on the UI thread and waits for it, so logging runs
/// in step with the scan and lines keep their order.
/// </summary>
private void AppendLog(string message)
        {
            if (txtLog.InvokeRequired)
            {
                txtLog.Invoke(new Action<string>(AppendLog), message);
                return;
            }
            txtLog.AppendText(message + Environment.NewLine);
        }

        /// <summary>
        /// Clamps into the bar's range before assigning, since Value rejects anything outside
        /// Minimum to Maximum; with the default 0 to 100 range a value of 150 becomes 100.
        /// </summary>
        private void SetProgress(int value)
        {
            if (progressBar.InvokeRequired)
            {
                progressBar.Invoke(new Action<int>(SetProgress), value);
                return;
            }
            progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(value, progressBar.Maximum));
        }

        /// <summary>
        /// Marshalled like the other UI helpers because the worker switches the style around file
        /// listing.
        /// </summary>
        private void SetProgressStyleMarquee(bool on)
        {
            if (progressBar.InvokeRequired)
            {
                progressBar.Invoke(new Action<bool>(SetProgressStyleMarquee), on);
                return;
            }

            progressBar.Style = on ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
        }

        /// <summary>
        /// Disposing a StreamWriter flushes it; errors are ignored so a failing report file never
        /// interrupts closing the other one.
        /// </summary>
        private void SafeClose(IDisposable d)
        {
            try { if (d != null) d.Dispose(); } catch { }
        }

        /// <summary>
        /// Combobox item pairing a display name with the index of its flag in langImages; ToString
        /// returns the name so the closed combobox shows the language text.
        /// </summary>
        private class LangItem
        {
            public string Text { get; }
            public int ImageIndex { get; }
            public LangItem(string text, int imageIndex)
            {
                Text = text;
                ImageIndex = imageIndex;
            }
            public override string ToString() => Text;
        }
    }
}
