using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Text2Video.Tests
{
  // One test a job of shared/JOBS.md, through the main window, then the rules the jobs rest on.
  public class JobTests : IDisposable
  {
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own window and Dispose
    /// closes it afterwards.
    /// </summary>
    readonly Driver app = new Driver();

    public void Dispose()
    {
      app.Dispose();
    }

    TextBox Lines { get { return app.Get<TextBox>("lines"); } }

    /// <summary>
    /// This types the range into the insert box and then runs the Add handler, as a user would.
    /// </summary>
    void Add(string range)
    {
      app.Get<TextBox>("insertLine").Text = range;
      app.Call("addButton_Click");
    }

    // A font the user picks in the Font dialog, large enough to find in a frame.
    void LargeFont()
    {
      // The dialog gets its font before the button is pressed, since the handler reads the chosen
      // font back from it.
      app.Get<FontDialog>("fontDialog").Font = new Font("Arial", 60);
      app.Press("fontButton_Click");
    }

    void Drag(int fromX, int fromY, int toX, int toY)
    {
      app.Mouse("timings_MouseDown", MouseButtons.Left, fromX, fromY);
      app.Mouse("timings_MouseMove", MouseButtons.Left, toX, toY);
      app.Mouse("timings_MouseUp", MouseButtons.Left, toX, toY);
    }

    PointF[] Points { get { return app.Get<PointCollection>("points").ToArray(); } }

    [Fact]
    public void Job1_StartOpensTheWindowWithItsIconAndMenus()
    {
      Assert.True(app.Form.Visible);
      Assert.NotNull(app.Form.Icon);
      Assert.Equal(new[] { "&File", "&Help" }, app.Form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
    }

    [Fact]
    public void Job2_AddAppendsTheRangeOneValueALine()
    {
      Add("1,2,3-5,6,7");
      // A range with an end still missing, as the pattern lets it through while typed, adds nothing.
      Add("1-");
      Add("a-");
      Assert.Equal("1\r\n2\r\n3\r\n4\r\n5\r\n6\r\n7\r\n", Lines.Text);
    }

    [Theory]
    [InlineData("", "3-1", "3\r\n2\r\n1\r\n")]
    [InlineData("", "X-b", "X\r\nY\r\nZ\r\na\r\nb\r\n")]
    [InlineData("", "c-a", "c\r\nb\r\na\r\n")]
    [InlineData("x", "8-9", "x\r\n8\r\n9")]
    public void RangesCountEitherWaySkipTheCodesBetweenZAndAAndNeverRunTogether(string before, string range, string after)
    {
      Lines.Text = before;
      Add(range);
      Assert.Equal(after, Lines.Text);
    }

    [Fact]
    public void TextThatBreaksTheRangePatternIsRefusedAndTheLastGoodTextKept()
    {
      TextBox insertLine = app.Get<TextBox>("insertLine");
      // "1--" breaks the pattern, so the box goes back to "1-". Likewise "ab" goes back to "a-z".
      insertLine.Text = "1-";
      insertLine.Text = "1--";
      Assert.Equal("1-", insertLine.Text);
      insertLine.Text = "a-z";
      insertLine.Text = "ab";
      Assert.Equal("a-z", insertLine.Text);
    }

    [Fact]
    public void Job3_HelpListsTheRangeForms()
    {
      app.Press("helpButton_Click");
      string help = Assert.Single(app.Dialogs);
      Assert.StartsWith("Help: ", help);
      Assert.Contains("1-10", help);
      Assert.Contains("1,2,3-5,6,7", help);
      Assert.Contains("a-z", help);
    }

    [Fact]
    public void Job4_ClearEmptiesTheLinesAndBlanksThePreview()
    {
      Add("1-3");
      // A line is selected first so the preview has text, which Clear must then remove.
      Lines.Select(0, 1);
      app.Get<MenuItem>("clearMenuItem").PerformClick();
      Assert.Equal("", Lines.Text);
      Assert.Empty(app.Preview().Ink(Color.White));
    }

    [Fact]
    public void Job5_DraggingOverALineSelectsItAndThePreviewBreaksItIntoRows()
    {
      LargeFont();
      Lines.Text = "a\r\nb|c\r\nd";
      // One font height plus 2 pixels lands on the second line, "b|c".
      int y = Lines.Font.Height + 2;
      app.Mouse("lines_MouseDown", MouseButtons.Left, 5, y);
      app.Mouse("lines_MouseMove", MouseButtons.Left, 5, y);
      app.Mouse("lines_MouseUp", MouseButtons.Left, 5, y);
      Assert.Equal("b|c", Lines.SelectedText);
      int[] rows = app.Preview().Ink(Color.White).Select(p => p.Y).Distinct().OrderBy(r => r).ToArray();
      Assert.NotEmpty(rows);
      // The "|" splits the line into two rows, so the inked rows have exactly one gap between
      // them.
      Assert.Equal(1, rows.Zip(rows.Skip(1), (a, b) => b - a).Count(gap => gap > 1));
    }

    [Fact]
    public void Job6_ThePreviewFollowsTheFontColoursAndAlignment()
    {
      Lines.Text = "W";
      Lines.SelectAll();
      var small = app.Preview().Ink(Color.White);
      int smallHeight = small.Max(p => p.Y) - small.Min(p => p.Y);
      LargeFont();
      app.Get<ColorDialog>("fontColor").Color = Color.Red;
      app.Press("fontColorButton_Click");
      app.Get<ColorDialog>("colorDialog").Color = Color.Blue;
      app.Press("selectedColor_Click");
      Assert.Equal(Color.Red.ToArgb(), app.Get<PictureBox>("fontColorButton").BackColor.ToArgb());
      Assert.Equal(Color.Blue.ToArgb(), app.Get<PictureBox>("selectedColor").BackColor.ToArgb());

      Bitmap centred = app.Preview();
      var ink = centred.Ink(Color.Blue);
      // Ink is measured against the blue background. Some of it must be red, the font colour.
      Assert.Contains(ink, p => centred.GetPixel(p.X, p.Y).ToArgb() == Color.Red.ToArgb());
      Assert.True(ink.Max(p => p.Y) - ink.Min(p => p.Y) > 2 * smallHeight);
      // With no alignment chosen, the text's average x lies in the middle third, so it is centred.
      Assert.InRange(ink.Average(p => p.X), centred.Width / 3, 2 * centred.Width / 3);

      app.Get<ComboBox>("hAlign").SelectedItem = "Right";
      app.Get<ComboBox>("vAlign").SelectedItem = "Top";
      app.Call("alignment_SelectionChangeCommitted");
      Bitmap moved = app.Preview();
      ink = moved.Ink(Color.Blue);
      Assert.True(ink.Min(p => p.X) > moved.Width / 2);
      Assert.True(ink.Max(p => p.Y) < moved.Height / 2);
    }

    [Fact]
    public void Job7_TheBackgroundImageIsShownAndStretchedWhenFit()
    {
      // A fresh name keeps parallel or repeated runs from sharing the image file.
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bmp");
      using (Bitmap image = new Bitmap(72, 58))
      {
        using (Graphics g = Graphics.FromImage(image))
          g.Clear(Color.Green);
        image.Save(file, ImageFormat.Bmp);
      }
      app.Get<OpenFileDialog>("openFileDialog").FileName = file;
      app.Press("selectBackgroundButton_Click");
      Bitmap plain = app.Preview();
      Assert.Equal(Color.Green.ToArgb(), plain.GetPixel(5, 5).ToArgb());
      // Unfitted, the 72x58 image covers only the top-left corner, and the far corner stays white.
      Assert.Equal(Color.White.ToArgb(), plain.GetPixel(plain.Width - 5, plain.Height - 5).ToArgb());

      app.Get<CheckBox>("fitBackground").Checked = true;
      Bitmap fit = app.Preview();
      Assert.Equal(Color.Green.ToArgb(), fit.GetPixel(fit.Width - 5, fit.Height - 5).ToArgb());
    }

    [Fact]
    public void Job8_TheVideoFormatSetsTheFrameAndThePreviewKeepsItsAspect()
    {
      app.Get<RadioButton>("ntsc").Checked = true;
      app.Preview();
      // The preview is 256 wide and keeps the frame's aspect: 256*480/720 = 170, and for PAL
      // 256*576/720 = 204.
      Assert.Equal(256 * 480 / 720, app.Get<PictureBox>("preview").Height);
      Add("1");
      Avi ntsc = app.MakeMovie();
      Assert.Equal(new[] { 720, 480, 30, 1 }, new[] { ntsc.Width, ntsc.Height, ntsc.Rate, ntsc.Scale });

      app.Get<RadioButton>("pal").Checked = true;
      app.Preview();
      Assert.Equal(256 * 576 / 720, app.Get<PictureBox>("preview").Height);
    }

    [Fact]
    public void Job9_PressingTheSpeedBoxAddsAPointInXOrderAndDrawsItsHandleBlue()
    {
      app.Mouse("timings_MouseDown", MouseButtons.Left, 100, 30);
      // The new point is sorted by x between the three default points at y 68.
      Assert.Equal(new[] { new PointF(0, 68), new PointF(100, 30), new PointF(264, 68), new PointF(526, 68) }, Points);
      PictureBox timings = app.Get<PictureBox>("timings");
      using (Bitmap painted = new Bitmap(timings.Width, timings.Height))
      {
        using (Graphics g = Graphics.FromImage(painted))
          app.Call("timings_Paint", new PaintEventArgs(g, new Rectangle(Point.Empty, painted.Size)));
        // A new Bitmap starts fully transparent, so painted pixels are found against ARGB 0.
        Assert.Contains(painted.Ink(Color.FromArgb(0, 0, 0, 0)), p => p.X < 110 && p.Y < 40 && painted.GetPixel(p.X, p.Y).ToArgb() == Color.Blue.ToArgb());
      }
      app.Mouse("timings_MouseUp", MouseButtons.Left, 100, 30);

      // A right press adds no point.
      app.Mouse("timings_MouseDown", MouseButtons.Right, 400, 30);
      Assert.Equal(4, Points.Length);
    }

    [Fact]
    public void PickedPointsMoveEndsMoveOnlyUpAndDownAndAPointDraggedOutIsRemoved()
    {
      // The press at (266,66) picks the nearby point (264,68). The end at x 0 keeps its x and
      // takes only the new y, 20.
      Drag(266, 66, 300, 10);
      Drag(1, 70, 50, 20);
      Assert.Equal(new[] { new PointF(0, 20), new PointF(300, 10), new PointF(526, 68) }, Points);

      // Dragging past the right end (600 > 526) removes a middle point. The end point stays at x
      // 526.
      Drag(300, 10, 600, 10);
      Drag(526, 68, 600, 68);
      Assert.Equal(new[] { new PointF(0, 20), new PointF(526, 68) }, Points);

      app.Get<MenuItem>("resetMenuItem").PerformClick();
      Assert.Equal(new[] { new PointF(0, 68), new PointF(264, 68), new PointF(526, 68) }, Points);
    }

    [Fact]
    public void Job10_EachLinesDelayIsReadOffTheCurveBetweenTheTwoSpeeds()
    {
      NumericUpDown top = app.Get<NumericUpDown>("speedMax"), bottom = app.Get<NumericUpDown>("speedMin");
      top.Value = 1;
      bottom.Value = 3;
      Add("1");
      // With the default curve halfway between 1 s and 3 s, the delay is 2 s at 25 frames a
      // second: 50 frames.
      Assert.Equal(50, app.MakeMovie().Frames);

      // With all three points on the top row, the delay is speedMax, 1 s: 25 frames.
      Drag(264, 68, 264, 0);
      Drag(0, 68, 0, 0);
      Drag(526, 68, 526, 0);
      Assert.Equal(25, app.MakeMovie().Frames);
    }

    [Fact]
    public void TheTwoSpeedsPushEachOtherApart()
    {
      NumericUpDown top = app.Get<NumericUpDown>("speedMax"), bottom = app.Get<NumericUpDown>("speedMin");
      // Raising the top speed to 5 pushes the bottom to 6. Lowering the bottom to 2 pushes the top
      // to 1.
      top.Value = 5;
      Assert.Equal(6, bottom.Value);
      bottom.Value = 2;
      Assert.Equal(1, top.Value);
    }

    [Fact]
    public void TheLinesTypeDrawsStraightSegmentsTheMovieReads()
    {
      Add("1-2");
      // The middle point goes to the bottom row and both ends go to the top.
      Drag(264, 68, 264, 135);
      Drag(0, 68, 0, 0);
      Drag(526, 68, 526, 0);
      int curved = app.MakeMovie().Frames;
      app.Get<MenuItem>("typeLinesMenuItem").PerformClick();
      Assert.False(app.Get<MenuItem>("typeCurvesMenuItem").Checked);
      // At x = 132 the segment from (0,0) to (264,135) is at row 67 or 68: 12.5 frames, so 13 a line.
      Assert.Equal(26, app.MakeMovie().Frames);
      Assert.True(curved > 26);
    }

    [Fact]
    public void WithOverlapThePreviousLineStaysOnTheFirstFrames()
    {
      LargeFont();
      Add("1-2");
      app.Get<NumericUpDown>("overlap").Value = 0.2m;
      Avi avi = app.MakeMovie();
      Assert.Equal(26, avi.Frames);
      // Line 2 starts at frame 13; 0.2 s is 5 frames.
      int both = avi.Ink(13, Color.White).Count, alone = avi.Ink(18, Color.White).Count;
      Assert.True(both > alone);
      Assert.Equal(both, avi.Ink(17, Color.White).Count);
      Assert.Equal(alone, avi.Ink(25, Color.White).Count);
    }

    [Fact]
    public void Job11_MakeMovieWritesEachLineForItsDelay()
    {
      Add("1-2");
      Avi avi = app.MakeMovie();
      Assert.Equal(new[] { 720, 576, 25, 1 }, new[] { avi.Width, avi.Height, avi.Rate, avi.Scale });
      // The default curve lies halfway between 0 s and 1 s: 12.5 frames, so 13 a line.
      Assert.Equal(26, avi.Frames);
      Assert.Equal(26, avi.FramesInMovi);
      Assert.Equal("Done!: Finished writing movie.", app.Dialogs.Last());
      ProgressBar progress = app.Get<ProgressBar>("progressBar");
      // The bar counts lines, so two lines end at 2, its maximum.
      Assert.Equal(2, progress.Value);
      Assert.Equal(progress.Maximum, progress.Value);
    }

    [Fact]
    public void NoLinesMakeNoMovie()
    {
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avi");
      Assert.Null(app.MakeMovie(file));
      Assert.Equal("No text: No lines entered. There has to be at least one line of text.", Assert.Single(app.Dialogs));
    }

    [Fact]
    public void AFileThatCantBeWrittenIsReportedAndTheFormEnabledAgain()
    {
      Add("1");
      // The GUID folder is never created, so the file can't be opened for writing.
      Assert.Null(app.MakeMovie(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "movie.avi")));
      Assert.Equal("Error!: Error writing movie.", app.Dialogs.Last());
      Assert.True(app.Get<Button>("makeMovieButton").Enabled);
    }

    [Fact]
    public void Job12_TheMoviePlaysUprightUnlessFlipOutputIsChecked()
    {
      LargeFont();
      app.Get<ComboBox>("vAlign").SelectedItem = "Top";
      Add("T");
      // A bottom-up frame: stored rows above half the height are shown in its top half.
      Avi upright = app.MakeMovie();
      Assert.True(upright.Ink(0, Color.White).Min(p => p.Y) > upright.Height / 2);

      app.Get<CheckBox>("outputFlip").Checked = true;
      Avi flipped = app.MakeMovie();
      Assert.True(flipped.Ink(0, Color.White).Max(p => p.Y) < flipped.Height / 2);
    }

    [Fact]
    public void Job13_ExitClosesTheWindow()
    {
      app.Get<MenuItem>("exitMenuItem").PerformClick();
      Assert.True(app.Form.IsDisposed);
    }

    [Fact]
    public void Job14_AboutOpensTheDialogAndOkClosesIt()
    {
      app.Press(() => app.Get<MenuItem>("aboutMenuItem").PerformClick());
      // The dialog is recorded as "About Text2Video" with empty text. Once OK is pressed, no About
      // form remains open.
      Assert.Equal("About Text2Video: ", Assert.Single(app.Dialogs));
      Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is About);
    }
  }
}
