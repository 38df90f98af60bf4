using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace Sony.Vegas
{
  /// <summary>
  /// 16-bit floating-point RGBA color, which can be passed to effects
  /// </summary>
  /// <remarks>
  /// Valid ranges for RGB values are [0,1]. There is no defined range for the alpha component, but values above 1 may be clipped by some color processing operations.
  /// </remarks>
  public struct OFXColor
  {
    /// <summary>
    /// Gets or sets the intensity of the red color channel
    /// </summary>
    public double R;

    /// <summary>
    /// Gets or sets the intensity of the green color channel
    /// </summary>
    public double G;

    /// <summary>
    /// Gets or sets the intensity of the blue color channel
    /// </summary>
    public double B;

    /// <summary>
    /// Gets or sets the alpha opacity of the color
    /// </summary>
    /// <remarks>
    /// The alpha value may be clipped by color processing operations.  An alpha of 0 means the color is completely transparent; an alpha value of 1 means the color is completely opaque.
    /// </remarks>
    public double A;

    /// <summary>
    /// Initializes a new instance of the OFXColor structure with the specified values
    /// </summary>
    /// <param name="r">The initial red value for this OFX color [0,1]</param>
    /// <param name="g">The initial green value for this OFX color [0,1]</param>
    /// <param name="b">The initial blue value for this OFX color [0,1]</param>
    public OFXColor(double r, double g, double b)
    {
      this.R = r;
      this.G = g;
      this.B = b;
      // Without an alpha argument the color is fully opaque.
      this.A = 1.0;
    }

    /// <summary>
    /// Initializes a new instance of the OFXColor structure with the specified values
    /// </summary>
    /// <param name="r">The initial red value for this OFX color [0,1]</param>
    /// <param name="g">The initial green value for this OFX color [0,1]</param>
    /// <param name="b">The initial blue value for this OFX color [0,1]</param>
    /// <param name="a">The initial alpha value for this OFX color</param>
    public OFXColor(double r, double g, double b, double a)
    {
      this.R = r;
      this.G = g;
      this.B = b;
      this.A = a;
    }

    /// <summary>
    /// Get whether the object passed in is an OFXColor which has the same value as this color
    /// </summary>
    /// <param name="that">The object to check for equality</param>
    /// <returns>True if the two objects are equal, else false</returns>
    /// <remarks>
    /// The object is considered to be equal if it is an OFXColor with identical R,G,B,A values
    /// </remarks>
    public bool Equals(OFXColor that)
    {
      // Channels are compared with ==, so a color with a NaN channel is never equal to itself, and
      // 0.0 equals -0.0.
      return this.R == that.R && this.G == that.G && this.B == that.B && this.A == that.A;
    }

    /// <summary>
    /// Initializer from 8-bit values
    /// </summary>
    /// <param name="r">Red color component, 0-255</param>
    /// <param name="g">Green color component, 0-255</param>
    /// <param name="b">Blue color component, 0-255</param>
    /// <returns>An OFXColor whose rgb components correspond to the passed in 8-bit values</returns>
    private static OFXColor From8Bit(byte r, byte g, byte b)
    {
      // 0 maps to exactly 0.0 and 255 to exactly 1.0. For example, 128 becomes about 0.502.
      return new OFXColor(r / 255.0, g / 255.0, b / 255.0, 1.0);
    }

    /// <summary>
    /// Initializer from 8-bit values
    /// </summary>
    /// <param name="r">Red color component, 0-255</param>
    /// <param name="g">Green color component, 0-255</param>
    /// <param name="b">Blue color component, 0-255</param>
    /// <param name="a">Alpha color component, 0-255</param>
    /// <returns>An OFXColor whose rgb components correspond to the passed in 8-bit values</returns>
    private static OFXColor From8Bit(byte r, byte g, byte b, byte a)
    {
      return new OFXColor(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
    }

    /// <summary>
    /// .NET initializer from Color
    /// </summary>
    /// <param name="c">Color to convert into OFXColor</param>
    /// <returns>The OFXColor this Color becomes</returns>
    private static OFXColor FromColor(Color c)
    {
      // The alpha of the Color is carried over, so Color.Transparent gives A = 0.
      return From8Bit(c.R, c.G, c.B, c.A);
    }

    /// <summary>
    /// .NET initializer from 32-bit argb
    /// </summary>
    /// <param name="argb">Color component packed into a 32-bit uint, for example uint with value 0xFFEEDDCC means: A=0xFF, R=EE, G=DD, B=CC</param>
    /// <returns>An OFXColor whose rgb components correspond to the passed in argb values</returns>
    private static OFXColor FromArgb(uint argb)
    {
      // The packed layout is 0xAARRGGBB. For example, 0x80FF4000 gives A = 128/255 ≈ 0.502, R =
      // 1.0, G = 64/255 ≈ 0.251 and B = 0.
      return From8Bit((byte) ((argb >> 16) & 0xFF), (byte) ((argb >> 8) & 0xFF), (byte) (argb & 0xFF), (byte) ((argb >> 24) & 0xFF));
    }

    /// <summary>
    /// .NET initializer from 32-bit argb
    /// </summary>
    /// <param name="argb">Color component packed into a 32-bit int</param>
    /// <returns>An OFXColor whose rgb components correspond to the passed in argb values</returns>
    private static OFXColor FromArgb(int argb)
    {
      // On a negative int the right shift copies the sign bit, but the 0xFF mask keeps only the
      // low byte. So an alpha of 0x80 or above still converts the same as the uint overload.
      return From8Bit((byte) ((argb >> 16) & 0xFF), (byte) ((argb >> 8) & 0xFF), (byte) (argb & 0xFF), (byte) ((argb >> 24) & 0xFF));
    }
    /// <summary>
    /// Override the object equality comparator
    /// </summary>
    /// <param name="that">The object to compare against this OFXColor</param>
    /// <returns>True if the passed in object is an OFXColor which has the same value as this OFXColor</returns>
    public override bool Equals(object that)
    {
      // The type test returns false for null and for any other type before the unboxing cast runs.
      return that is OFXColor && Equals((OFXColor)that);
    }

    /// <summary>
    /// Overload equality comparator
    /// </summary>
    /// <param name="a">One of the operands to compare</param>
    /// <param name="b">One of the operands to compare</param>
    /// <returns>True if the parameters have equal values, else false</returns>
    /// <remarks>
    /// Values are compared per-channel, so two OFXColors are equal if they have identical R,G,B,A values.
    /// </remarks>
    public static bool operator ==(OFXColor a, OFXColor b) { return a.Equals(b); }

    /// <summary>
    /// Overload inequality comparator
    /// </summary>
    /// <param name="a">One of the operands to compare</param>
    /// <param name="b">One of the operands to compare</param>
    /// <returns>True if the parameters have different values, else false</returns>
    /// <remarks>
    /// Values are compared per-channel, so two OFXColors are equal if they have identical R,G,B,A values.
    /// </remarks>
    public static bool operator !=(OFXColor a, OFXColor b) { return !a.Equals(b); }

    /// <summary>
    /// Override the GetHashCode method
    /// </summary>
    /// <remarks>
    /// The GetHashCode implementation is based on the unspecified hash code of R + G + B + A
    /// </remarks>
    public override int GetHashCode()
    {
      // Equal colors have equal sums, so the hash agrees with Equals. Colors with the same channel
      // sum share a hash, for example (1,0,0,1) and (0,1,0,1).
      return (R + G + B + A).GetHashCode();
    }
  }

  /// <summary>
  /// Used for creating a nicely formatted log file
  /// </summary>
  public class LogFile : IDisposable
  {
    private string path;

    private TextWriter txtWriter;

    /// <summary>
    /// Creates an instance of LogFile that will simply cache any log entries.
    /// </summary>
    public LogFile()
    {
      // In memory-only mode path stays null. Close and ShowLogAsDialog use that null to tell the
      // two modes apart.
      txtWriter = new StringWriter();
      this.AutoFlush = true;
    }

    /// <summary>
    /// Creates an instance of LogFile that appends to the given file.
    /// A relative path is resolved against the local application data folder.
    /// </summary>
    /// <param name="vegas"></param>
    /// <param name="logFilePath"></param>
    public LogFile(Vegas vegas, string logFilePath)
    {
      this.path = logFilePath;
      if (!Path.IsPathRooted(this.path))
      {
        // Only relative paths are placed under the folder that vegas reports. Rooted paths are
        // used unchanged.
        string folder = vegas.GetApplicationDataPath(Environment.SpecialFolder.LocalApplicationData);
        this.path = Path.Combine(folder, this.path);
      }
      // Opening in append mode keeps earlier contents. A missing file is created here, so path and
      // I/O errors are thrown from the constructor.
      txtWriter = new StreamWriter(this.path, true);
      this.AutoFlush = true;
    }

    /// <summary>
    /// Destructor to clean up the log file if necessary
    /// </summary>
    ~LogFile()
    {
      Dispose();
    }

    /// <summary>
    /// AutoFlush property, which flushes the log file after every write.
    /// Setting this to true can slow down performance, but guarantees
    /// that all info will be stored in the log file.
    /// </summary>
    public bool AutoFlush { get; set; }

    /// <summary>
    /// Adds a log entry to this log file.
    /// </summary>
    /// <param name="entry">The string message to be added to the log file.</param>
    public void AddLogEntry(string entry)
    {
      this.txtWriter.WriteLine(entry);
      if (this.AutoFlush)
      {
        this.txtWriter.Flush();
      }
    }

    /// <summary>
    /// Close the log file
    /// </summary>
    public void Dispose()
    {
      Close();
    }

    /// <summary>
    /// Close the log file
    /// </summary>
    public void Close()
    {
      // Only a file-backed writer is closed. The StringWriter is kept, so the in-memory log can
      // still be shown after Close. A second call finds the writer null and does nothing.
      if (this.path != null && this.txtWriter != null)
      {
        this.txtWriter.Close();
        this.txtWriter = null;
      }
    }

    /// <summary>
    /// Show all log entries written to this session of the file.
    /// </summary>
    /// <param name="title">A string title which is placed as the title of this form.</param>
    public void ShowLogAsDialog(string title)
    {
      if (this.txtWriter != null)
      {
        // Flushing first makes buffered entries visible to the read below, even when AutoFlush is
        // off.
        this.txtWriter.Flush();
      }

      string logContents;
      if (this.path == null)
      {
        // StringWriter.ToString returns everything written since construction.
        logContents = txtWriter.ToString();
      }
      else
      {
        // The whole file is read, including entries appended by earlier runs.
        using (TextReader txtReader = new StreamReader(new FileStream(this.path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
          logContents = txtReader.ReadToEnd();
        }
      }

      Form form = new Form();
      form.FormBorderStyle = FormBorderStyle.FixedDialog;
      form.StartPosition = FormStartPosition.CenterParent;
      form.MaximizeBox = false;
      form.MinimizeBox = false;
      form.HelpButton = false;
      form.ShowInTaskbar = false;
      form.Text = title;
      // GrowOnly lets the dialog expand to fit the panel without shrinking below its starting
      // size.
      form.AutoSizeMode = AutoSizeMode.GrowOnly;
      form.AutoSize = true;

      TableLayoutPanel tableLayoutPanel = new TableLayoutPanel();
      tableLayoutPanel.AutoSize = true;
      tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      tableLayoutPanel.GrowStyle = TableLayoutPanelGrowStyle.AddRows;
      tableLayoutPanel.ColumnCount = 1;

      form.Controls.Add(tableLayoutPanel);

      Label logFilename = new Label();
      // In memory-only mode path is null and the concatenation yields just the prefix.
      logFilename.Text = "Log file: " + this.path;
      logFilename.AutoSize = true;
      logFilename.Margin = new Padding(8, 8, 8, 8);
      logFilename.Anchor = AnchorStyles.Left | AnchorStyles.Right;

      tableLayoutPanel.Controls.Add(logFilename);

      TextBox textBox = new TextBox();
      textBox.Text = logContents;
      textBox.ReadOnly = true;
      textBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
      textBox.Margin = new Padding(8, 0, 8, 8);
      textBox.Multiline = true;
      textBox.ScrollBars = ScrollBars.Both;
      // This fixed size, with the margins, sets the dialog's size through auto-sizing.
      textBox.Size = new Size(800, 400);

      tableLayoutPanel.Controls.Add(textBox);

      /* Show the form */
      form.ShowDialog();
    }
  }
}
