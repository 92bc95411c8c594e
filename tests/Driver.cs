using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Text2Video.Tests
{
  // Drives the real main window: its private controls and handlers by reflection, and its modal
  // dialogs (under Mono each is a Form) answered from a WinForms timer while a handler runs.
  public class Driver : IDisposable
  {
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
    public readonly Text2Video Form = new Text2Video();
    // "caption: text" of each dialog answered.
    public readonly List<string> Dialogs = new List<string>();

    public Driver()
    {
      Form.Show();
      Application.DoEvents();
    }

    public T Get<T>(string field)
    {
      return (T)typeof(Text2Video).GetField(field, Private).GetValue(Form);
    }

    public void Call(string handler, EventArgs args = null)
    {
      try
      {
        typeof(Text2Video).GetMethod(handler, Private).Invoke(Form, new object[] { null, args ?? EventArgs.Empty });
      }
      catch (TargetInvocationException e)
      {
        throw e.InnerException;
      }
    }

    // Runs a handler, or a menu item's click, answering each dialog it opens by its Save, Open or
    // OK button.
    public void Press(string handler)
    {
      Press(() => Call(handler));
    }

    public void Press(Action action)
    {
      Timer timer = new Timer { Interval = 100 };
      timer.Tick += (s, e) =>
      {
        foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != Form && f.Visible).ToArray())
        {
          FieldInfo text = dialog.GetType().GetField("msgbox_text", Private);
          Dialogs.Add(dialog.Text + ": " + (text == null ? "" : text.GetValue(dialog)));
          Button button = Buttons(dialog).First(b => new[] { "Save", "Open", "OK" }.Contains(b.Text.Replace("&", "")));
          button.PerformClick();
        }
      };
      timer.Start();
      try
      {
        action();
      }
      finally
      {
        timer.Dispose();
      }
    }

    static IEnumerable<Button> Buttons(Control parent)
    {
      foreach (Control c in parent.Controls)
      {
        if (c is Button)
          yield return (Button)c;
        foreach (Button b in Buttons(c))
          yield return b;
      }
    }

    public void Mouse(string handler, MouseButtons button, int x, int y)
    {
      Call(handler, new MouseEventArgs(button, 1, x, y, 0));
    }

    // What the preview box paints.
    public Bitmap Preview()
    {
      PictureBox preview = Get<PictureBox>("preview");
      preview.Refresh();
      Bitmap bitmap = new Bitmap(preview.Width, preview.Height);
      using (Graphics g = Graphics.FromImage(bitmap))
        Call("preview_Paint", new PaintEventArgs(g, new Rectangle(Point.Empty, bitmap.Size)));
      return bitmap;
    }

    // Makes the movie into a new file and reads it back.
    public Avi MakeMovie(string fileName = null)
    {
      fileName = fileName ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avi");
      Get<SaveFileDialog>("saveFileDialog").FileName = fileName;
      Press("makeMovieButton_Click");
      if (!File.Exists(fileName))
        return null;
      Avi avi = new Avi(File.ReadAllBytes(fileName));
      File.Delete(fileName);
      return avi;
    }

    public void Dispose()
    {
      Form.Dispose();
    }
  }

  // The parts of an uncompressed AVI that the tests read, found through its own headers.
  public class Avi
  {
    readonly byte[] data;
    public readonly int Frames, Width, Height, Rate, Scale, FramesInMovi;
    readonly int movi, frameSize;

    public Avi(byte[] data)
    {
      this.data = data;
      Assert.Equal("RIFF", Code(0));
      Assert.Equal("AVI ", Code(8));
      int avih = Find("avih"), strh = Find("strh"), strf = Find("strf");
      Frames = Int(avih + 24);
      Scale = Int(strh + 28);
      Rate = Int(strh + 32);
      Assert.Equal(Frames, Int(strh + 40));
      Width = Int(strf + 12);
      Height = Int(strf + 16);
      Assert.Equal(40, Int(strf + 4));
      movi = Find("movi");
      frameSize = Int(movi + 8);
      int p = movi + 4;
      for (; Code(p) == "00db"; p += 8 + Int(p + 4))
        FramesInMovi++;
      Assert.Equal("idx1", Code(p));
      Assert.Equal(16 * Frames, Int(p + 4));
    }

    string Code(int at) { return Encoding.ASCII.GetString(data, at, 4); }
    int Int(int at) { return BitConverter.ToInt32(data, at); }
    int Find(string code)
    {
      for (int i = 0; ; i++)
        if (Code(i) == code)
          return i;
    }

    // The BGR pixel of a stored row (a bottom-up DIB: row 0 is shown at the bottom).
    public Color Pixel(int frame, int x, int storedRow)
    {
      int at = movi + 4 + frame * (8 + frameSize) + 8 + storedRow * (frameSize / Height) + 3 * x;
      return Color.FromArgb(data[at + 2], data[at + 1], data[at]);
    }

    // The pixels of a frame, in stored rows, that differ from the background.
    public List<Point> Ink(int frame, Color background)
    {
      return Pictures.Ink(Width, Height, (x, y) => Pixel(frame, x, y), background);
    }
  }

  public static class Pictures
  {
    // The pixels of a picture that differ from the background.
    public static List<Point> Ink(this Bitmap bitmap, Color background)
    {
      return Ink(bitmap.Width, bitmap.Height, bitmap.GetPixel, background);
    }

    public static List<Point> Ink(int width, int height, Func<int, int, Color> pixel, Color background)
    {
      List<Point> ink = new List<Point>();
      for (int y = 0; y < height; y++)
        for (int x = 0; x < width; x++)
          if (pixel(x, y).ToArgb() != background.ToArgb())
            ink.Add(new Point(x, y));
      return ink;
    }
  }
}
