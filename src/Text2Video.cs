/*
 * Turns lines of text into an AVI video that shows one text card per line, and gives a live
 * preview of it. The user types or generates lines and drags over the text box to select one for
 * the preview. In the timings box the user shapes a curve: its height at each line's slot sets how
 * many frames that line stays on screen. makeMovieButton_Click renders this curve to a bitmap and
 * reads each line's delay from it. It then draws the background and text into the writer's bitmap
 * frame by frame. Settings live in the dialogs, the points list and selectedFormat, which keys
 * formats.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Text.RegularExpressions;

namespace Text2Video
{
	public partial class Text2Video : System.Windows.Forms.Form
	{
	  private System.Windows.Forms.TextBox lines;
	  /// <summary>
	  /// Control points of the delay curve, in the coordinates of the timings box; they are drawn
	  /// and sampled in list order.
	  /// </summary>
	  private PointCollection points = new PointCollection();
	  private System.Windows.Forms.PictureBox timings;
	  private System.Windows.Forms.Button makeMovieButton;
	  private System.Windows.Forms.PictureBox preview;
	  private System.Windows.Forms.FontDialog fontDialog;
	  private System.Windows.Forms.Button fontButton;
	  public const int EM_GETFIRSTVISIBLELINE = 206;
	  /// <summary>
	  /// Side of each square point handle in pixels; hit testing uses half of it, 6/2 = 3 pixels,
	  /// by integer division.
	  /// </summary>
	  private const int CPSIZE = 6;
	  private System.Windows.Forms.Label label2;
	  private System.Windows.Forms.ColorDialog colorDialog;
	  private System.Windows.Forms.PictureBox selectedColor;
	  private System.Windows.Forms.PictureBox fontColorButton;
	  private System.Windows.Forms.ColorDialog fontColor;
	  private System.Windows.Forms.Label label1;
	  private System.Windows.Forms.Label label3;
	  private System.Windows.Forms.Label label4;
	  private System.Windows.Forms.Label label5;
	  private System.Windows.Forms.ComboBox hAlign;
	  private System.Windows.Forms.ComboBox vAlign;
	  private System.Windows.Forms.ProgressBar progressBar;
	  private System.Windows.Forms.CheckBox outputFlip;
	  private System.Windows.Forms.Button addButton;
	  private System.Windows.Forms.TextBox insertLine;
	  private System.Windows.Forms.RadioButton pal;
	  private System.Windows.Forms.RadioButton ntsc;
	  private System.Windows.Forms.Label label6;
	  private System.Windows.Forms.Label label7;
	  /// <summary>
	  /// The point being dragged, held by value; PointF.Empty, which is (0,0), stands for no
	  /// selection.
	  /// </summary>
	  private PointF selectedPoint = PointF.Empty;
	  private System.Windows.Forms.Button selectBackgroundButton;
	  private System.Windows.Forms.OpenFileDialog openFileDialog;
	  private System.Windows.Forms.CheckBox fitBackground;
	  private System.Windows.Forms.NumericUpDown speedMin;
	  private System.Windows.Forms.Label label9;
	  private System.Windows.Forms.Label label8;
	  private System.Windows.Forms.NumericUpDown speedMax;
	  private FormatCollection formats = new FormatCollection();
	  /// <summary>
	  /// Key into formats; the PAL and NTSC radio handlers switch it, and the preview and the movie
	  /// read their frame size through it.
	  /// </summary>
	  private string selectedFormat = "PAL";
	  private System.Windows.Forms.Label label10;
	  private System.Windows.Forms.Label label11;
	  private System.Windows.Forms.NumericUpDown overlap;
	  /// <summary>
	  /// Last text of insertLine that passed the input pattern; insertLine_TextChanged falls back
	  /// to it.
	  /// </summary>
	  private string oldInsertLine = "";
	  private System.Windows.Forms.Button helpButton;
	  private System.Windows.Forms.SaveFileDialog saveFileDialog;
	  private System.Windows.Forms.MainMenu mainMenu;
	  private System.Windows.Forms.MenuItem fileMenuItem;
	  private System.Windows.Forms.MenuItem exitMenuItem;
	  private System.Windows.Forms.MenuItem helpMenuItem;
	  private System.Windows.Forms.MenuItem aboutMenuItem;
	  /// <summary>
	  /// Chooses between a smooth curve and straight segments, both for painting the graph and for
	  /// sampling delays.
	  /// </summary>
	  private bool speedAsCurves = true;
	  private System.Windows.Forms.ContextMenu speedMenu;
	  private System.Windows.Forms.MenuItem resetMenuItem;
	  private System.Windows.Forms.ContextMenu linesMenu;
	  private System.Windows.Forms.MenuItem clearMenuItem;
	  private System.Windows.Forms.MenuItem typeMenuItem;
	  private System.Windows.Forms.MenuItem typeLinesMenuItem;
	  private System.Windows.Forms.MenuItem typeCurvesMenuItem;
	  private bool timingsDrag = false;
	  private bool linesDrag = false;

	  
	  /// <summary>
	  /// Used only with EM_GETFIRSTVISIBLELINE to learn which text row is at the top of the
	  /// scrolled text box.
	  /// </summary>
	  [DllImport("user32.dll", EntryPoint="SendMessage")]
	  public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
	  
	  private System.ComponentModel.Container components = null;

		/// <summary>
		/// The initial points need the timings size, so they are added after InitializeComponent.
		/// </summary>
		public Text2Video()
		{
		  //
		  // Required for Windows Form Designer support
		  //
		  InitializeComponent();

		  //
		  // Initialize some settings
		  //
		  points.Add(new PointF(0, timings.Height / 2));
		  // Three points on the vertical middle give an even default delay; the last sits at
		  // Width-2 so its handle stays inside the border.
		  points.Add(new PointF(timings.Width / 2, timings.Height / 2));
		  points.Add(new PointF(timings.Width - 2, timings.Height / 2));
		  
		  // The font is drawn onto full-size video frames in both preview and movie, so its size
		  // is relative to a 720-pixel-wide frame, not to the small preview box.
		  fontDialog.Font = new Font("Arial", 240);
		  colorDialog.Color = Color.White;
		  // Empty selection, so the preview starts with no text.
		  lines.Select(0,0);

		  // Initialize the format collection.
		  formats.Add("PAL", 720, 576);
		  // preview_Paint reads formats[selectedFormat] on its first paint, so both formats must
		  // be registered here.
		  formats.Add("NTSC", 720, 480);
      
      // Both dialogs start in the program's own folder.
      openFileDialog.InitialDirectory = Application.StartupPath;
      saveFileDialog.InitialDirectory = Application.StartupPath;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Text2Video));
      this.lines = new System.Windows.Forms.TextBox();
      this.linesMenu = new System.Windows.Forms.ContextMenu();
      this.clearMenuItem = new System.Windows.Forms.MenuItem();
      this.timings = new System.Windows.Forms.PictureBox();
      this.speedMenu = new System.Windows.Forms.ContextMenu();
      this.resetMenuItem = new System.Windows.Forms.MenuItem();
      this.typeMenuItem = new System.Windows.Forms.MenuItem();
      this.typeCurvesMenuItem = new System.Windows.Forms.MenuItem();
      this.typeLinesMenuItem = new System.Windows.Forms.MenuItem();
      this.makeMovieButton = new System.Windows.Forms.Button();
      this.preview = new System.Windows.Forms.PictureBox();
      this.fontButton = new System.Windows.Forms.Button();
      this.fontDialog = new System.Windows.Forms.FontDialog();
      this.label2 = new System.Windows.Forms.Label();
      this.selectedColor = new System.Windows.Forms.PictureBox();
      this.colorDialog = new System.Windows.Forms.ColorDialog();
      this.fontColorButton = new System.Windows.Forms.PictureBox();
      this.fontColor = new System.Windows.Forms.ColorDialog();
      this.label1 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.hAlign = new System.Windows.Forms.ComboBox();
      this.vAlign = new System.Windows.Forms.ComboBox();
      this.progressBar = new System.Windows.Forms.ProgressBar();
      this.outputFlip = new System.Windows.Forms.CheckBox();
      this.addButton = new System.Windows.Forms.Button();
      this.insertLine = new System.Windows.Forms.TextBox();
      this.pal = new System.Windows.Forms.RadioButton();
      this.ntsc = new System.Windows.Forms.RadioButton();
      this.label6 = new System.Windows.Forms.Label();
      this.label7 = new System.Windows.Forms.Label();
      this.selectBackgroundButton = new System.Windows.Forms.Button();
      this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
      this.fitBackground = new System.Windows.Forms.CheckBox();
      this.speedMin = new System.Windows.Forms.NumericUpDown();
      this.label9 = new System.Windows.Forms.Label();
      this.label8 = new System.Windows.Forms.Label();
      this.speedMax = new System.Windows.Forms.NumericUpDown();
      this.overlap = new System.Windows.Forms.NumericUpDown();
      this.label10 = new System.Windows.Forms.Label();
      this.label11 = new System.Windows.Forms.Label();
      this.helpButton = new System.Windows.Forms.Button();
      this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
      this.mainMenu = new System.Windows.Forms.MainMenu();
      this.fileMenuItem = new System.Windows.Forms.MenuItem();
      this.exitMenuItem = new System.Windows.Forms.MenuItem();
      this.helpMenuItem = new System.Windows.Forms.MenuItem();
      this.aboutMenuItem = new System.Windows.Forms.MenuItem();
      ((System.ComponentModel.ISupportInitialize)(this.speedMin)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.speedMax)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.overlap)).BeginInit();
      this.SuspendLayout();
      // 
      // lines
      // 
      this.lines.ContextMenu = this.linesMenu;
      this.lines.Cursor = System.Windows.Forms.Cursors.Arrow;
      this.lines.Location = new System.Drawing.Point(8, 32);
      this.lines.Multiline = true;
      this.lines.Name = "lines";
      this.lines.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      this.lines.Size = new System.Drawing.Size(256, 352);
      this.lines.TabIndex = 0;
      this.lines.Text = "";
      this.lines.WordWrap = false;
      this.lines.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lines_MouseDown);
      this.lines.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lines_MouseUp);
      this.lines.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lines_MouseMove);
      // 
      // linesMenu
      // 
      this.linesMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                              this.clearMenuItem});
      // 
      // clearMenuItem
      // 
      this.clearMenuItem.Index = 0;
      this.clearMenuItem.Text = "Clear";
      this.clearMenuItem.Click += new System.EventHandler(this.clearMenuItem_Click);
      // 
      // timings
      // 
      this.timings.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.timings.ContextMenu = this.speedMenu;
      this.timings.Location = new System.Drawing.Point(8, 416);
      this.timings.Name = "timings";
      this.timings.Size = new System.Drawing.Size(528, 136);
      this.timings.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
      this.timings.TabIndex = 1;
      this.timings.TabStop = false;
      this.timings.Paint += new System.Windows.Forms.PaintEventHandler(this.timings_Paint);
      this.timings.MouseUp += new System.Windows.Forms.MouseEventHandler(this.timings_MouseUp);
      this.timings.MouseMove += new System.Windows.Forms.MouseEventHandler(this.timings_MouseMove);
      this.timings.MouseDown += new System.Windows.Forms.MouseEventHandler(this.timings_MouseDown);
      // 
      // speedMenu
      // 
      this.speedMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                              this.resetMenuItem,
                                                                              this.typeMenuItem});
      // 
      // resetMenuItem
      // 
      this.resetMenuItem.Index = 0;
      this.resetMenuItem.Text = "Reset";
      this.resetMenuItem.Click += new System.EventHandler(this.resetMenuItem_Click);
      // 
      // typeMenuItem
      // 
      this.typeMenuItem.Index = 1;
      this.typeMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                               this.typeCurvesMenuItem,
                                                                               this.typeLinesMenuItem});
      this.typeMenuItem.Text = "Type";
      // 
      // typeCurvesMenuItem
      // 
      this.typeCurvesMenuItem.Checked = true;
      this.typeCurvesMenuItem.Index = 0;
      this.typeCurvesMenuItem.Text = "Curves";
      this.typeCurvesMenuItem.Click += new System.EventHandler(this.typeCurvesMenuItem_Click);
      // 
      // typeLinesMenuItem
      // 
      this.typeLinesMenuItem.Index = 1;
      this.typeLinesMenuItem.Text = "Lines";
      this.typeLinesMenuItem.Click += new System.EventHandler(this.typeLinesMenuItem_Click);
      // 
      // makeMovieButton
      // 
      this.makeMovieButton.Location = new System.Drawing.Point(728, 504);
      this.makeMovieButton.Name = "makeMovieButton";
      this.makeMovieButton.Size = new System.Drawing.Size(64, 48);
      this.makeMovieButton.TabIndex = 2;
      this.makeMovieButton.Text = "Make movie";
      this.makeMovieButton.Click += new System.EventHandler(this.makeMovieButton_Click);
      // 
      // preview
      // 
      this.preview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.preview.Location = new System.Drawing.Point(280, 184);
      this.preview.Name = "preview";
      this.preview.Size = new System.Drawing.Size(256, 196);
      this.preview.TabIndex = 3;
      this.preview.TabStop = false;
      this.preview.Paint += new System.Windows.Forms.PaintEventHandler(this.preview_Paint);
      // 
      // fontButton
      // 
      this.fontButton.Location = new System.Drawing.Point(344, 40);
      this.fontButton.Name = "fontButton";
      this.fontButton.Size = new System.Drawing.Size(72, 23);
      this.fontButton.TabIndex = 4;
      this.fontButton.Text = "Font";
      this.fontButton.Click += new System.EventHandler(this.fontButton_Click);
      // 
      // label2
      // 
      this.label2.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.label2.Location = new System.Drawing.Point(288, 8);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(136, 24);
      this.label2.TabIndex = 8;
      this.label2.Text = "Background-color:";
      this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // selectedColor
      // 
      this.selectedColor.BackColor = System.Drawing.Color.White;
      this.selectedColor.Location = new System.Drawing.Point(424, 8);
      this.selectedColor.Name = "selectedColor";
      this.selectedColor.Size = new System.Drawing.Size(24, 24);
      this.selectedColor.TabIndex = 9;
      this.selectedColor.TabStop = false;
      this.selectedColor.Click += new System.EventHandler(this.selectedColor_Click);
      // 
      // fontColorButton
      // 
      this.fontColorButton.BackColor = System.Drawing.Color.Black;
      this.fontColorButton.Location = new System.Drawing.Point(424, 40);
      this.fontColorButton.Name = "fontColorButton";
      this.fontColorButton.Size = new System.Drawing.Size(24, 24);
      this.fontColorButton.TabIndex = 11;
      this.fontColorButton.TabStop = false;
      this.fontColorButton.Click += new System.EventHandler(this.fontColorButton_Click);
      // 
      // label1
      // 
      this.label1.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.label1.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
      this.label1.Location = new System.Drawing.Point(280, 168);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(96, 16);
      this.label1.TabIndex = 12;
      this.label1.Text = "Preview:";
      // 
      // label3
      // 
      this.label3.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.label3.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
      this.label3.Location = new System.Drawing.Point(8, 400);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(112, 16);
      this.label3.TabIndex = 13;
      this.label3.Text = "Speed (delay):";
      // 
      // label4
      // 
      this.label4.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.label4.Location = new System.Drawing.Point(288, 128);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(136, 24);
      this.label4.TabIndex = 14;
      this.label4.Text = "Vertical alignment:";
      this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // label5
      // 
      this.label5.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.label5.Location = new System.Drawing.Point(272, 104);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(152, 24);
      this.label5.TabIndex = 15;
      this.label5.Text = "Horizontal alignment:";
      this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // hAlign
      // 
      this.hAlign.Items.AddRange(new object[] {
                                                "Left",
                                                "Center",
                                                "Right"});
      this.hAlign.Location = new System.Drawing.Point(424, 104);
      this.hAlign.Name = "hAlign";
      this.hAlign.Size = new System.Drawing.Size(121, 24);
      this.hAlign.TabIndex = 16;
      this.hAlign.Text = "Center";
      this.hAlign.SelectionChangeCommitted += new System.EventHandler(this.alignment_SelectionChangeCommitted);
      // 
      // vAlign
      // 
      this.vAlign.Items.AddRange(new object[] {
                                                "Top",
                                                "Center",
                                                "Bottom"});
      this.vAlign.Location = new System.Drawing.Point(424, 128);
      this.vAlign.Name = "vAlign";
      this.vAlign.Size = new System.Drawing.Size(121, 24);
      this.vAlign.TabIndex = 17;
      this.vAlign.Text = "Center";
      this.vAlign.SelectionChangeCommitted += new System.EventHandler(this.alignment_SelectionChangeCommitted);
      // 
      // progressBar
      // 
      this.progressBar.Location = new System.Drawing.Point(8, 560);
      this.progressBar.Name = "progressBar";
      this.progressBar.Size = new System.Drawing.Size(784, 23);
      this.progressBar.TabIndex = 18;
      // 
      // outputFlip
      // 
      this.outputFlip.Location = new System.Drawing.Point(728, 480);
      this.outputFlip.Name = "outputFlip";
      this.outputFlip.Size = new System.Drawing.Size(16, 24);
      this.outputFlip.TabIndex = 19;
      // 
      // addButton
      // 
      this.addButton.Location = new System.Drawing.Point(192, 8);
      this.addButton.Name = "addButton";
      this.addButton.Size = new System.Drawing.Size(40, 23);
      this.addButton.TabIndex = 20;
      this.addButton.Text = "Add";
      this.addButton.Click += new System.EventHandler(this.addButton_Click);
      // 
      // insertLine
      // 
      this.insertLine.Location = new System.Drawing.Point(8, 8);
      this.insertLine.Name = "insertLine";
      this.insertLine.Size = new System.Drawing.Size(176, 23);
      this.insertLine.TabIndex = 21;
      this.insertLine.Text = "1-10";
      this.insertLine.KeyDown += new System.Windows.Forms.KeyEventHandler(this.insertLine_KeyDown);
      this.insertLine.TextChanged += new System.EventHandler(this.insertLine_TextChanged);
      // 
      // pal
      // 
      this.pal.Checked = true;
      this.pal.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.pal.Location = new System.Drawing.Point(728, 432);
      this.pal.Name = "pal";
      this.pal.Size = new System.Drawing.Size(48, 24);
      this.pal.TabIndex = 22;
      this.pal.TabStop = true;
      this.pal.Text = "PAL";
      this.pal.CheckedChanged += new System.EventHandler(this.pal_CheckedChanged);
      // 
      // ntsc
      // 
      this.ntsc.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.ntsc.Location = new System.Drawing.Point(728, 456);
      this.ntsc.Name = "ntsc";
      this.ntsc.Size = new System.Drawing.Size(72, 24);
      this.ntsc.TabIndex = 23;
      this.ntsc.Text = "NTSC";
      this.ntsc.CheckedChanged += new System.EventHandler(this.ntsc_CheckedChanged);
      // 
      // label6
      // 
      this.label6.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.label6.Location = new System.Drawing.Point(624, 440);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(104, 24);
      this.label6.TabIndex = 24;
      this.label6.Text = "Video-format:";
      this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // label7
      // 
      this.label7.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.label7.Location = new System.Drawing.Point(640, 480);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(88, 24);
      this.label7.TabIndex = 25;
      this.label7.Text = "Flip output:";
      this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // selectBackgroundButton
      // 
      this.selectBackgroundButton.Location = new System.Drawing.Point(320, 72);
      this.selectBackgroundButton.Name = "selectBackgroundButton";
      this.selectBackgroundButton.Size = new System.Drawing.Size(96, 23);
      this.selectBackgroundButton.TabIndex = 26;
      this.selectBackgroundButton.Text = "Background";
      this.selectBackgroundButton.Click += new System.EventHandler(this.selectBackgroundButton_Click);
      // 
      // openFileDialog
      // 
      this.openFileDialog.Filter = "Image files (*.bmp, *.jpg, *.gif)|*.bmp;*.jpg;*.gif";
      // 
      // fitBackground
      // 
      this.fitBackground.Location = new System.Drawing.Point(424, 72);
      this.fitBackground.Name = "fitBackground";
      this.fitBackground.Size = new System.Drawing.Size(40, 24);
      this.fitBackground.TabIndex = 27;
      this.fitBackground.Text = "fit";
      this.fitBackground.CheckedChanged += new System.EventHandler(this.fitBackground_CheckedChanged);
      // 
      // speedMin
      // 
      this.speedMin.BackColor = System.Drawing.SystemColors.Window;
      this.speedMin.Location = new System.Drawing.Point(544, 528);
      this.speedMin.Minimum = new System.Decimal(new int[] {
                                                             1,
                                                             0,
                                                             0,
                                                             0});
      this.speedMin.Name = "speedMin";
      this.speedMin.ReadOnly = true;
      this.speedMin.Size = new System.Drawing.Size(40, 23);
      this.speedMin.TabIndex = 29;
      this.speedMin.Value = new System.Decimal(new int[] {
                                                           1,
                                                           0,
                                                           0,
                                                           0});
      this.speedMin.ValueChanged += new System.EventHandler(this.speedMin_ValueChanged);
      // 
      // label9
      // 
      this.label9.Location = new System.Drawing.Point(584, 528);
      this.label9.Name = "label9";
      this.label9.Size = new System.Drawing.Size(32, 23);
      this.label9.TabIndex = 31;
      this.label9.Text = "sec";
      this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // label8
      // 
      this.label8.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.label8.Location = new System.Drawing.Point(584, 416);
      this.label8.Name = "label8";
      this.label8.Size = new System.Drawing.Size(32, 23);
      this.label8.TabIndex = 30;
      this.label8.Text = "sec";
      this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // speedMax
      // 
      this.speedMax.BackColor = System.Drawing.SystemColors.Window;
      this.speedMax.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.speedMax.Location = new System.Drawing.Point(544, 416);
      this.speedMax.Maximum = new System.Decimal(new int[] {
                                                             99,
                                                             0,
                                                             0,
                                                             0});
      this.speedMax.Name = "speedMax";
      this.speedMax.ReadOnly = true;
      this.speedMax.Size = new System.Drawing.Size(40, 23);
      this.speedMax.TabIndex = 28;
      this.speedMax.ValueChanged += new System.EventHandler(this.speedMax_ValueChanged);
      // 
      // overlap
      // 
      this.overlap.BackColor = System.Drawing.SystemColors.Window;
      this.overlap.DecimalPlaces = 2;
      this.overlap.Location = new System.Drawing.Point(456, 392);
      this.overlap.Name = "overlap";
      this.overlap.Size = new System.Drawing.Size(56, 23);
      this.overlap.TabIndex = 32;
      // 
      // label10
      // 
      this.label10.Location = new System.Drawing.Point(392, 392);
      this.label10.Name = "label10";
      this.label10.Size = new System.Drawing.Size(64, 23);
      this.label10.TabIndex = 33;
      this.label10.Text = "Overlap:";
      this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // label11
      // 
      this.label11.Location = new System.Drawing.Point(512, 392);
      this.label11.Name = "label11";
      this.label11.Size = new System.Drawing.Size(32, 23);
      this.label11.TabIndex = 34;
      this.label11.Text = "sec";
      this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // helpButton
      // 
      this.helpButton.Location = new System.Drawing.Point(240, 8);
      this.helpButton.Name = "helpButton";
      this.helpButton.Size = new System.Drawing.Size(24, 23);
      this.helpButton.TabIndex = 35;
      this.helpButton.Text = "?";
      this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
      // 
      // saveFileDialog
      // 
      this.saveFileDialog.DefaultExt = "avi";
      this.saveFileDialog.Filter = "Video-files (*.avi)|*.avi";
      // 
      // mainMenu
      // 
      this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                             this.fileMenuItem,
                                                                             this.helpMenuItem});
      // 
      // fileMenuItem
      // 
      this.fileMenuItem.Index = 0;
      this.fileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                              this.exitMenuItem});
      this.fileMenuItem.Text = "&File";
      // 
      // exitMenuItem
      // 
      this.exitMenuItem.Index = 0;
      this.exitMenuItem.Shortcut = System.Windows.Forms.Shortcut.AltF4;
      this.exitMenuItem.Text = "E&xit";
      this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
      // 
      // helpMenuItem
      // 
      this.helpMenuItem.Index = 1;
      this.helpMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                              this.aboutMenuItem});
      this.helpMenuItem.Text = "&Help";
      // 
      // aboutMenuItem
      // 
      this.aboutMenuItem.Index = 0;
      this.aboutMenuItem.Text = "&About";
      this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
      // 
      // Text2Video
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
      this.ClientSize = new System.Drawing.Size(800, 585);
      this.Controls.Add(this.helpButton);
      this.Controls.Add(this.label11);
      this.Controls.Add(this.label10);
      this.Controls.Add(this.overlap);
      this.Controls.Add(this.label9);
      this.Controls.Add(this.label8);
      this.Controls.Add(this.speedMin);
      this.Controls.Add(this.speedMax);
      this.Controls.Add(this.fitBackground);
      this.Controls.Add(this.selectBackgroundButton);
      this.Controls.Add(this.label7);
      this.Controls.Add(this.label6);
      this.Controls.Add(this.ntsc);
      this.Controls.Add(this.pal);
      this.Controls.Add(this.insertLine);
      this.Controls.Add(this.addButton);
      this.Controls.Add(this.outputFlip);
      this.Controls.Add(this.progressBar);
      this.Controls.Add(this.vAlign);
      this.Controls.Add(this.hAlign);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.fontColorButton);
      this.Controls.Add(this.selectedColor);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.fontButton);
      this.Controls.Add(this.preview);
      this.Controls.Add(this.makeMovieButton);
      this.Controls.Add(this.timings);
      this.Controls.Add(this.lines);
      this.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Menu = this.mainMenu;
      this.Name = "Text2Video";
      this.Text = "Text2Video";
      ((System.ComponentModel.ISupportInitialize)(this.speedMin)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.speedMax)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.overlap)).EndInit();
      this.ResumeLayout(false);

    }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
		  Application.Run(new Text2Video());
		}

		private void timings_Paint(object sender, System.Windows.Forms.PaintEventArgs args)
		{
		  Pen blackPen = new Pen(Color.Black, 1);
		  Graphics g = args.Graphics;
		
		  if(speedAsCurves){
		    // DrawCurve draws a cardinal spline through the points in list order; the movie
		    // samples the same drawing, so what is shown here is what gets measured.
		    g.DrawCurve(blackPen, points.ToArray());
	      }
		  else {
		    g.DrawLines(blackPen, points.ToArray());  
            }
		  // Handles are centred on each point, e.g. a point at (100,68) gets a 6×6 box from
		  // (97,65); the dragged one is blue.
		  foreach(PointF p in points){
		    if(p == selectedPoint)
		      blackPen.Color = Color.Blue;
		    else
		      blackPen.Color = Color.Black;
		    g.DrawRectangle(blackPen, p.X-CPSIZE/2, p.Y-CPSIZE/2, CPSIZE, CPSIZE);
		  }
		  blackPen.Dispose();
		}

		private void timings_MouseUp(object sender, System.Windows.Forms.MouseEventArgs args)
		{

		  // selectedPoint still holds the last dragged coordinates here, which the range check
		  // below uses before the selection is cleared.
		  timingsDrag = false;
		  
		  // If out of range remove point.
		  if(selectedPoint.X < 0 || selectedPoint.X > timings.Width)
		    points.Remove(selectedPoint);
		  
		  // Set no point selected
		  selectedPoint = PointF.Empty;
		  
		  timings.Refresh();
		  
		}

		private void timings_MouseMove(object sender, System.Windows.Forms.MouseEventArgs args)
		{
		  
		  // Only a left-button press in timings_MouseDown sets this flag, so right clicks for the
		  // context menu never move points.
		  if(timingsDrag){
		    
		    // X is not clamped, so a point dragged past either side can be deleted on release; Y
		    // is clamped to 0..Height, e.g. -15 becomes 0.
		    float x = args.X;
		    float y = args.Y;
		    
		    // If point is first or last, restrict the movement to up/down.
		    if(points.IsLineEnd(selectedPoint))
		      x = selectedPoint.X;

            // Move the point as close to the within bounds as possible...
		    if(y < 0) y = 0;
		    else if (y > timings.Height) y = timings.Height;

            // Move the point
              points[selectedPoint] = new PointF(x, y);

            // Set selected point to a new value with the current coords.
		    selectedPoint = new PointF(x,y);
		    
		    // After the move selectedPoint carries the new coordinates, so the next move event can
		    // find the point again by value.
		    timings.Refresh();
		    
		  }
		}

		private void timings_MouseDown(object sender, System.Windows.Forms.MouseEventArgs args)
		{
		  // Other buttons return early; the right button opens speedMenu instead.
		  if(args.Button != System.Windows.Forms.MouseButtons.Left)
		    return;

		  // Pick the point whose handle is under the mouse...
		  bool picked = false;
		  foreach(PointF p in points){
		    // The first point whose handle lies within 3 pixels on both axes wins.
		    if(Math.Abs(args.X - p.X) <= CPSIZE/2 && Math.Abs(args.Y - p.Y) <= CPSIZE/2){
		      selectedPoint = p;
		      picked = true;
		      break;
		    }
		  }

		  // ...or add a new point where the mouse is.
		  if(!picked){
		    // A click on empty space creates a point there and starts dragging it at once.
		    selectedPoint = new PointF(args.X, args.Y);
		    points.Add(selectedPoint);
		  }

		  timingsDrag = true;
		  timings.Refresh();
		}
		
		private void lines_MouseUp(object sender, System.Windows.Forms.MouseEventArgs args)
		{
		  
		  // Does the same row pick and selection as lines_MouseMove once more, so the line under
		  // the mouse at release stays selected.
		  if(linesDrag){

            // The line that the mouse is pointing at...		    
		    int index=-1;
 
		    // ...get the y coordinate relative from the top of the textbox.
		    for(int i=0;i<lines.Lines.Length+1;i++){
		      // The index ends as the last row whose top is above the mouse, e.g. with a font
		      // height of 16 and Y=40, rows 0, 1 and 2 qualify and the index is 2; with Y ≤ 0 it
		      // stays -1.
		      if(i * lines.Font.Height < args.Y )
		        index = i;
		    }

            // Add the first visible line to the index.
		    index = index + (int) SendMessage(lines.Handle, EM_GETFIRSTVISIBLELINE, 0, 0);

		    // In case there is not text on the above line - then index will be to large.
		    if(index < lines.Lines.Length && index > -1){

              // Position the cursor on the line in the textbox.
              int currentLine = 0;
              int startPos;
              // The loop stops just past the index-th '\n', e.g. in "ab\r\ncd\r\nef" with index 2
              // the '\n' at 7 makes currentLine 2 and startPos ends at 8, the start of "ef".
              for(startPos = 0; startPos < lines.Text.Length && currentLine < index; startPos++){
                if(lines.Text[startPos] == '\n')
                  currentLine++;
              }

              // Find the end of the line.
              int endPos = lines.Text.IndexOf("\r\n", startPos);
                
              // If on last line, no \r\n will be found.
              if(endPos == -1)
                endPos = lines.Text.Length;
                
              // Select the line so it can be edited.
              lines.Select(startPos,endPos-startPos);
		    }
		  }
		  // preview_Paint shows lines.SelectedText, so the preview is redrawn after the selection
		  // changes.
		  linesDrag = false;
		  preview.Refresh();
		}

		private void fonts_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		  preview.Refresh();
		}

		/// <summary>
		/// Draws a frame at full video resolution with the same colours, background and alignment
		/// the movie uses, then scales it into the preview box.
		/// </summary>
		private void preview_Paint(object sender, System.Windows.Forms.PaintEventArgs args)
		{
      // Calculate the height of the preview.
		  preview.Height = (int)((preview.Width/((float)formats[selectedFormat].Width))*formats[selectedFormat].Height);
		  
		  // Init bitmap to draw on.
		  Bitmap bitmap = new Bitmap(formats[selectedFormat].Width, formats[selectedFormat].Height);
		  
		  // Init graphics object.
		  Graphics g = Graphics.FromImage(bitmap);
		  // colorDialog holds the background colour, painted under any background image.
		  g.Clear(colorDialog.Color);

		  // -- Start drawing area --

		  SizeF size = g.MeasureString(lines.SelectedText.Replace("|", "\r\n"), fontDialog.Font);
		  
		  int x;
		  // Any item other than Left or Right, including none, centres the text, e.g. text 300
		  // wide in a 720 frame gives x = 360 - 150 = 210; Right gives 420.
		  switch((string) hAlign.SelectedItem){
		    case "Left": x = 0;
		      break;
            case "Right": x = formats[selectedFormat].Width - (int)size.Width;
		      break;
		    default: x = formats[selectedFormat].Width/2 - (int)size.Width/2;
		      break;
		  }

		  int y;
		  // Same rule vertically, e.g. text 100 high with Bottom in a 576 frame gives y = 476.
		  switch((string) vAlign.SelectedItem){
		    case "Top": y = 0;
		      break;
		    case "Bottom": y = formats[selectedFormat].Height - (int)size.Height;
		      break;
		    default: y = formats[selectedFormat].Height/2 - (int)size.Height/2;
		      break;
		  }
		  
		  // Background
		  if(openFileDialog.FileName != ""){
		    // The image is read from disk on every paint and disposed right after drawing.
		    Image background = Image.FromFile(openFileDialog.FileName);
		    // Fit stretches the image to the whole frame; otherwise it is drawn at its own size
		    // from the top-left corner.
		    if(fitBackground.Checked)
		      g.DrawImage(background, 0, 0, formats[selectedFormat].Width, formats[selectedFormat].Height);
            else
		      g.DrawImage(background, 0, 0);
		    background.Dispose();
		  }
		  
		  // Text
		  SolidBrush brush = new SolidBrush(fontColor.Color);
		  // A '|' in a line becomes a line break, so one line of the text box can show several
		  // rows.
		  g.DrawString(lines.SelectedText.Replace("|", "\r\n"), fontDialog.Font, brush, x, y);
		  brush.Dispose();
		  g.Dispose();
		  
		  // -- End drawing area --
		  
		  
		  
		  args.Graphics.DrawImage(bitmap, 0, 0, preview.Width, preview.Height);
		  // The scaled copy is already on screen, so the full-size bitmap can go.
		  bitmap.Dispose();

		  args.Graphics.ScaleTransform(preview.Width/((float)formats[selectedFormat].Width), preview.Height/((float)formats[selectedFormat].Height));

        
    }

		/// <summary>
		/// Only an accepted choice forces a repaint; fontDialog.Font itself is the font setting.
		/// </summary>
		private void fontButton_Click(object sender, System.EventArgs e)
		{
		  if(fontDialog.ShowDialog() == DialogResult.OK)
		    preview.Refresh();
		}

		private void selectedColor_Click(object sender, System.EventArgs e)
		{
		  // The swatch mirrors colorDialog.Color, which the preview and the movie read as the
		  // background colour.
		  if(colorDialog.ShowDialog() == DialogResult.OK){
		    selectedColor.BackColor = colorDialog.Color;
		    preview.BackColor = colorDialog.Color;
		    preview.Refresh();
		  }
		}

		private void lines_MouseDown(object sender, System.Windows.Forms.MouseEventArgs args)
		{
		  // Only the left button starts line picking, so a right click can open linesMenu.
		  if(args.Button == System.Windows.Forms.MouseButtons.Left)
		    linesDrag = true;
		}

		private void lines_MouseMove(object sender, System.Windows.Forms.MouseEventArgs args)
		{
		  // While dragging, the text row under the mouse is selected, and that row is what the
		  // preview shows.
		  if(linesDrag){
		    // The line that the mouse is pointing at...		    
		    int index=-1;
 
		    // ...get the y coordinate relative from the top of the textbox.
		    for(int i=0;i<lines.Lines.Length+1;i++){
		      // Rows are found by font height from the box's top, so the count is of visible rows,
		      // before adding the scroll offset.
		      if(i * lines.Font.Height < args.Y )
		        index = i;
		    }

            // Add the first visible line to the index.
		    index = index + (int) SendMessage(lines.Handle, EM_GETFIRSTVISIBLELINE, 0, 0);

		    // In case there is not text on the above line - then index will be to large.
		    if(index < lines.Lines.Length && index > -1){
		      
              // Position the cursor on the line in the textbox.
              int currentLine = 0;
              int startPos;
              // Counts '\n' characters from the start of the text to reach the picked line; index
              // 0 leaves startPos at 0.
              for(startPos = 0; startPos < lines.Text.Length && currentLine < index; startPos++){
                if(lines.Text[startPos] == '\n')
                  currentLine++;
              }

              // Find the end of the line.
              int endPos = lines.Text.IndexOf("\r\n", startPos);
                
              // If on last line, no \r\n will be found.
              if(endPos == -1)
                endPos = lines.Text.Length;
                
              // Select the line so it can be edited.
	          lines.Select(startPos,endPos-startPos);
		      
  		    }
		    // Repaints on every move during a drag, so the preview follows the selection live.
		    preview.Refresh();
          }
		}

		private void fontColorButton_Click(object sender, System.EventArgs e)
		{
		  // fontColor holds the text colour for the preview and movie; the swatch mirrors it.
		  if(fontColor.ShowDialog() == DialogResult.OK){
		    fontColorButton.BackColor = fontColor.Color;
		    preview.Refresh();
		  }
		}

		/// <summary>
		/// Shared by hAlign and vAlign; the alignment is read from the combos at paint time.
		/// </summary>
		private void alignment_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
		  preview.Refresh();
		}
		
		/// <summary>
		/// Turns off the inputs that feed the movie settings while it is written; the frame loop
		/// calls Application.DoEvents, so clicks on them would otherwise be processed.
		/// </summary>
		private void EnableForm(bool enabled){
		  timings.Enabled = enabled;
		  lines.Enabled = enabled;
		  fontColorButton.Enabled = enabled;
		  hAlign.Enabled = enabled;
		  vAlign.Enabled = enabled;
		  makeMovieButton.Enabled = enabled;
		  addButton.Enabled = enabled;
		  insertLine.Enabled = enabled;
          fontButton.Enabled = enabled;
          pal.Enabled = enabled;
          ntsc.Enabled = enabled;
          outputFlip.Enabled = enabled;
          selectedColor.Enabled = enabled;
          speedMax.Enabled = enabled;
          speedMin.Enabled = enabled;
          overlap.Enabled = enabled;
          helpButton.Enabled = enabled;
          selectBackgroundButton.Enabled = enabled;
          fitBackground.Enabled = enabled;
		}
		
		/// <summary>
		/// Same alignment rules as preview_Paint but sized from the given bitmap; g serves only to
		/// measure the text with '|' turned into line breaks.
		/// </summary>
		private Point PositionText(Graphics g, Bitmap bitmap, string line){
              
		  SizeF size = g.MeasureString(line.Replace("|", "\r\n"), fontDialog.Font);
		  
		  int x;
		  switch((string) hAlign.SelectedItem){
		    case "Left": x = 0;
		      break;
            case "Right": x = bitmap.Width - (int)size.Width;
		      break;
		    default: x = bitmap.Width/2 - (int)size.Width/2;
		      break;
		  }

		  int y;
		  switch((string) vAlign.SelectedItem){
		    case "Top": y = 0;
		      break;
		    case "Bottom": y = bitmap.Height - (int)size.Height;
		      break;
		    default: y = bitmap.Height/2 - (int)size.Height/2;
		      break;
		  }
		  return new Point(x, y);
		}

		/// <summary>
		/// A trailing "\r\n" would make lines.Lines end with an empty entry that becomes an extra
		/// card, so one trailing pair is stripped first.
		/// </summary>
		private void makeMovieButton_Click(object sender, System.EventArgs e)
		{
		  // Remove line terminator from last line
		  if(lines.Text.EndsWith("\r\n"))
		    lines.Text = lines.Text.Remove(lines.Text.Length-2, 2);

		  // Check if we got any lines.		  
		  if(lines.Lines.Length == 0){
		    MessageBox.Show("No lines entered. There has to be at least one line of text.", "No text", MessageBoxButtons.OK, MessageBoxIcon.Error);
		    return;
		  }


		  // Nothing is written unless the user picks a target file.
		  if(saveFileDialog.ShowDialog() == DialogResult.OK){
		    
		    EnableForm(false);
		    try{
		    
			  // One progress step per line.
			  progressBar.Maximum = lines.Lines.Length;
			  progressBar.Value = 0;
          
		      Tools.AviWriter writer = new Tools.AviWriter();

              // Set FPS.
		      float fps = 25;
			  // NTSC uses 29.97 fps for the timing maths; the writer gets the rounded rate, 30.
			  if(ntsc.Checked)
			    fps = 29.97f;

              // Open the file for writing.
              Bitmap outputBitmap = writer.Open(saveFileDialog.FileName, (uint) Math.Round(fps), formats[selectedFormat].Width, formats[selectedFormat].Height);

              // Create a bitmap to draw the path on...
		      Bitmap timingsBitmap = new Bitmap(timings.Width, timings.Height);
		      // The curve is redrawn off-screen so its pixels can be read back per line.
		      Graphics timingsGraphics = Graphics.FromImage(timingsBitmap);
		      
		      // The white clear leaves the curve as the only black pixels the sampling below looks
		      // for.
		      timingsGraphics.Clear(Color.White);

              // The pen used to draw with.
		      Pen bezierPen = new Pen(Color.Black, 1);

              // Draw the path to the image.
		      if(speedAsCurves){
		        // The same curve or polyline as on screen, so the sampled delays match the graph
		        // the user sees.
		        timingsGraphics.DrawCurve(bezierPen, points.ToArray());
	          }
		      else {
		        timingsGraphics.DrawLines(bezierPen, points.ToArray());  
              }

              // Prepare for overlapping.		      
              string oldLine = "";

              // Get background.
              Image background = null;
              // Loaded once for the whole movie, not once per frame.
              if(openFileDialog.FileName != "")
                background = Image.FromFile(openFileDialog.FileName);

              // Setup the output.
		      Graphics outputGraphics = Graphics.FromImage(outputBitmap);
		
		      // Flip the output.
		      if(!outputFlip.Checked){
		        // Unless Flip output is checked, frames are drawn mirrored vertically: scaling y
		        // by -1 and then translating by -Height maps y to Height - y, e.g. 0 to 576 in
		        // PAL.
		        outputGraphics.ScaleTransform(1, -1);
		        outputGraphics.TranslateTransform(0, 0-formats[selectedFormat].Height);
		      }
		      
		      // Minimum and maximum delay times in frames.
		      float max = (float)speedMax.Value * fps;
		      // Delays in frames, e.g. speedMax 2 and speedMin 4 at 25 fps give max 50 and min
		      // 100; speedMax is the top of the graph, so a higher curve means a shorter display.
		      float min = (float)speedMin.Value * fps;
              
              // Width of each line in pixels.		      
		      float lineDelta = (float)timings.Width / lines.Lines.Length;
		      
		      // Each line owns an equal vertical slot of the timings width.
		      for(int line=0;line<lines.Lines.Length;line++){
		        
		        // Get current line.
		        string currentLine = lines.Lines[line];

                // Position the text.
                Point p = PositionText(outputGraphics, outputBitmap, currentLine);
                
		        int x = (int)Math.Round(lineDelta*(line + 0.5f));
		        
		        // Find the time in frames if has line.
		        float time = fps;
		        // The first black pixel from the top sets the delay linearly from max at row 0 to
		        // min at the bottom row; e.g. with max 0, min 25 and Height 136, row 68 gives 12.5
		        // frames. A column with no black pixel keeps one second.
		        for(int i=0; i<timings.Height; i++){
		          if(timingsBitmap.GetPixel(x, i).Name == "ff000000"){ // Black
                    time = ((min-max)/timings.Height) * i + max;
  		            break;
		          }
		        }

		        // The previous line stays visible for the first Math.Round(overlapFrames) frames,
		        // e.g. 0.5 s at 25 fps is 12.5, which rounds to even, 12. At 0 both redraw
		        // triggers fall on frame 0, so the card is drawn once.
		        float overlapFrames = (float)overlap.Value*fps;
		        
		        // Write the frames.
		        for(float i=0;i < time; i++){

		          // Print new line.
		          if(i == 0 || i == Math.Round(overlapFrames)){
                    // Erase background.
    		        outputGraphics.Clear(colorDialog.Color);

    		        // Add Background.
			        if(background != null){
                      // The extra pixel of height covers the bottom row when the image is
                      // stretched.
                      if(fitBackground.Checked)
		                outputGraphics.DrawImage(background, 0, 0, formats[selectedFormat].Width, formats[selectedFormat].Height+1);
                    else
		                outputGraphics.DrawImage(background, 0, 0);
		            }

                    // Draw text.
		            outputGraphics.DrawString(currentLine.Replace("|", "\r\n"), fontDialog.Font, new SolidBrush(fontColor.Color), p.X, p.Y);
		          }

                  // If overlapping is enabled and this is the first frame, print a previous line.
                  if(overlap.Value > 0 && i == 0){
		            // The old line is drawn at the new line's position on top of the fresh card;
		            // for the first line oldLine is empty.
		            outputGraphics.DrawString(oldLine.Replace("|", "\r\n"), fontDialog.Font, new SolidBrush(fontColor.Color), p.X, p.Y);
                  }
  		          // Frames are counted in float, so 12.5 frames writes frames 0 to 12, which is 13
  		          // frames, and a delay of 0 writes none.
  		          writer.AddFrame();
  		          // Lets the progress bar repaint between frames.
  		          Application.DoEvents();
			    }


                // Save old line and update progress bar.
			    oldLine = currentLine;
			    // The bar moves once per finished line.
			    progressBar.Value = line+1;
			  }

        // Finish and tell the user.
  	    writer.Close();
  	    // The background image stays open until every frame is written.
  	    if(background != null)
  	      background.Dispose();
		    // Any exception while writing lands in the catch below, and finally re-enables the
		    // form either way.
		    MessageBox.Show("Finished writing movie.", "Done!", MessageBoxButtons.OK, MessageBoxIcon.Information);
		    
		    }
		    catch{
		      MessageBox.Show("Error writing movie.", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);		    
		    }
		    finally{
		      EnableForm(true);
		    }
		  }
          
		}

		/// <summary>
		/// Appends generated lines to the text box from insertLine, using the same pattern as
		/// insertLine_TextChanged; input that does not match adds nothing.
		/// </summary>
		private void addButton_Click(object sender, System.EventArgs e)
		{
		  Regex r = new Regex(@"((^([0-9]+(-?[0-9]*)?)*([0-9]((,$)|(,[0-9]+))*$|(,([0-9]+(-?[0-9]*)?))+)*$)+)|(^[a-zA-Z]?$)|(^[a-zA-Z]?-[a-zA-Z]?$)");
		  if(r.IsMatch(insertLine.Text)){
		    // Comma-separated parts are handled one by one, e.g. "1,3-4" adds 1, 3 and 4.
		    string[] parts = insertLine.Text.Split(",".ToCharArray());
			foreach(string part in parts){
			 // Only the text on either side of the first '-' is used as the range ends.
			 string[] aPart = part.Split("-".ToCharArray());
			 // One-element parts fall through to the single-value branch at the end.
			 if(aPart.Length > 1){
			   // A range with an end still missing ("1-", "a-", "-") adds nothing.
			   if(aPart[0] == "" || aPart[1] == "")
			     continue;
			   // A digit in the first end makes it a numeric range; otherwise the ends are
			   // compared as character codes.
			   if(Regex.IsMatch(aPart[0], "[0-9]")){
			     // Ranges are inclusive in either direction, e.g. "3-1" adds 3, 2, 1, and equal
			     // ends like "5-5" take the descending branch and add 5 once.
			     if(Int32.Parse(aPart[0]) < Int32.Parse(aPart[1]))
			       for(int i=Int32.Parse(aPart[0]);i <= Int32.Parse(aPart[1]);i++){
  			         // Each value goes on its own line, e.g. "1-2" on empty text gives
  			         // "1\r\n2\r\n", while on "x" it gives "x\r\n1\r\n2".
  			         if(!lines.Text.EndsWith("\r\n") && lines.Text.Length > 0)
			           lines.Text += "\r\n" + i; 
			         else
			           lines.Text += i + "\r\n";
                   }
			     else
			       for(int i=Int32.Parse(aPart[0]);i >= Int32.Parse(aPart[1]);i--){
  			         if(!lines.Text.EndsWith("\r\n") && lines.Text.Length > 0)
			           lines.Text += "\r\n" + i; 
			         else
			           lines.Text += i + "\r\n";
                   }
			   }
			   else{
			     
			     // Letter ranges walk character codes one byte at a time.
			     if(Convert.ToByte(aPart[0][0]) < Convert.ToByte(aPart[1][0]))
			       for(byte i=Convert.ToByte(aPart[0][0]);i <= Convert.ToByte(aPart[1][0]);i++){
			         string temp = Convert.ToChar(i).ToString();			     
			         // Codes that are not letters are skipped, e.g. in "Z-a" the six symbols
			         // between 'Z' and 'a' add nothing.
			         if(Regex.IsMatch(temp, "[A-Za-z]")){
  			       	 if(!lines.Text.EndsWith("\r\n") && lines.Text.Length > 0)
			           lines.Text += "\r\n" + temp; 
			      	 else
			           lines.Text += temp + "\r\n";
                     }
    			   }
				 else
			       for(byte i=Convert.ToByte(aPart[0][0]);i >= Convert.ToByte(aPart[1][0]);i--){
			         string temp = Convert.ToChar(i).ToString();			     
			         if(Regex.IsMatch(temp, "[A-Za-z]")){
  			       	 if(!lines.Text.EndsWith("\r\n") && lines.Text.Length > 0)
			           lines.Text += "\r\n" + temp; 
			      	 else
			           lines.Text += temp + "\r\n";
                     }
    			   }
			   }
			 }else{
			   // A lone value is appended as typed.
			   if(!lines.Text.EndsWith("\r\n") && lines.Text.Length > 0)
			     lines.Text += "\r\n" + aPart[0];
			   else
			     lines.Text += aPart[0] + "\r\n";
             }
			}
		  }
		}

		private void selectBackgroundButton_Click(object sender, System.EventArgs e)
		{
		  // The dialog's FileName is itself the background setting, read by preview_Paint and by
		  // makeMovieButton_Click.
		  openFileDialog.ShowDialog();
		  preview.Refresh();
		}

		private void fitBackground_CheckedChanged(object sender, System.EventArgs e)
		{
		  preview.Refresh();
		}

		private void pal_CheckedChanged(object sender, System.EventArgs e)
		{
		  // CheckedChanged also fires on the radio being unchecked, so only the newly checked
		  // button acts.
		  if(pal.Checked){
		    selectedFormat = "PAL";
		    preview.Refresh();
		  }
		}

		private void ntsc_CheckedChanged(object sender, System.EventArgs e)
		{
		  // Same guard as the PAL handler.
		  if(ntsc.Checked){
		    selectedFormat = "NTSC";
		    preview.Refresh();
		  }
		}

		private void insertLine_TextChanged(object sender, System.EventArgs e)
		{
		    Regex r = new Regex(@"((^([0-9]+(-?[0-9]*)?)*([0-9]((,$)|(,[0-9]+))*$|(,([0-9]+(-?[0-9]*)?))+)*$)+)|(^[a-zA-Z]?$)|(^[a-zA-Z]?-[a-zA-Z]?$)");
		    // Failing text goes back to the last accepted value; this assignment raises
		    // TextChanged again, and that pass matches and stores it.
		    if(!r.IsMatch(insertLine.Text)){
		      insertLine.Text = oldInsertLine;
		    }
		    oldInsertLine = insertLine.Text;	
		    // Puts the caret back at the end, since setting Text moves it.
		    insertLine.Select(insertLine.Text.Length, 0);	    

		}
		
		private void insertLine_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		  // Records the text before the key is applied, so a rejected edit rolls back to this
		  // state.
		  oldInsertLine = insertLine.Text;
		}

		private void speedMax_ValueChanged(object sender, System.EventArgs e)
		{
		  // Keeps speedMin above speedMax, e.g. raising speedMax to 3 while speedMin is 2 pushes
		  // speedMin to 4; the ranges 0–99 and 1–100 keep the pushed value valid.
		  if(speedMin.Value <= speedMax.Value){
 		    speedMin.Value = speedMax.Value + 1;
		  }
		  
		}

		private void speedMin_ValueChanged(object sender, System.EventArgs e)
		{
		  // The mirror rule, e.g. lowering speedMin to 2 while speedMax is 2 pulls speedMax to 1.
		  if(speedMax.Value >= speedMin.Value){
 		    speedMax.Value = speedMin.Value - 1;
		  }
		  
		}

		private void helpButton_Click(object sender, System.EventArgs e)
		{
		  MessageBox.Show("You can add ranges like:\r\n- 1-10\r\n- 1,2,3-5,6,7\r\n- a-z", "Help", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void exitMenuItem_Click(object sender, System.EventArgs e)
		{
		  Close();
		}

		private void resetMenuItem_Click(object sender, System.EventArgs e)
		{
		  // Restores the constructor's three-point flat line.
		  points.Clear();
		  points.Add(new PointF(0, timings.Height / 2));
		  points.Add(new PointF(timings.Width / 2, timings.Height / 2));
		  points.Add(new PointF(timings.Width - 2, timings.Height / 2));
		  timings.Refresh();
		}

		private void clearMenuItem_Click(object sender, System.EventArgs e)
		{
		  lines.Text = "";
		  preview.Refresh();
		}

		private void typeCurvesMenuItem_Click(object sender, System.EventArgs e)
		{
		  // Keeps the two Type items mutually exclusive and updates the mode that both painting
		  // and sampling use.
		  typeCurvesMenuItem.Checked = true;
		  speedAsCurves = typeCurvesMenuItem.Checked;
		  typeLinesMenuItem.Checked = !typeCurvesMenuItem.Checked;
		  timings.Refresh();
		}

		private void typeLinesMenuItem_Click(object sender, System.EventArgs e)
		{
		  // Mirror of typeCurvesMenuItem_Click for straight segments.
		  typeLinesMenuItem.Checked = true;
		  typeCurvesMenuItem.Checked = !typeLinesMenuItem.Checked;
		  speedAsCurves = !typeLinesMenuItem.Checked;
		  timings.Refresh();
		}

		private void aboutMenuItem_Click(object sender, System.EventArgs e)
		{
		  About aboutDialog = new About();
		  aboutDialog.ShowDialog();
		}
	}
}
