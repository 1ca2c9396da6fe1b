/*
 * Tests the tile level editor end to end by building its form, showing it, and then driving it
 * through menu clicks, mouse handlers invoked by reflection, and modal dialogs answered from a
 * timer. Results are read back from the form's private fields (the map and the ball position) and
 * by sampling screen pixels against the first pixel of the bitmaps under gfx. Each test gets a new
 * form and a fresh temp folder from the constructor, and Dispose removes both. Any menu item that
 * opens a modal dialog has to go through Answering, because PerformClick does not return until
 * that dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PhysballLevelEditor;
using Xunit;

// Each test drives the editor as Main starts it: through its menu, the level panel's mouse events
// and the modal dialogs it opens, answered from a timer while the menu click runs.
public class EditorTests : IDisposable
{
    /// <summary>
    /// Caption prefix in tile mode; the chosen tile number follows it, as in "Tile 10" after the
    /// last tiles item.
    /// </summary>
    const string Title = "Physball LevelEditor - Tile ";
    /// <summary>
    /// A random folder name keeps saved levels from different runs apart; Dispose deletes it
    /// recursively.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly Form1 form;
    readonly Control level;

    public EditorTests()
    {
        // Relative paths such as "gfx/tile0.bmp" in Colour resolve against the test output folder.
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        Directory.CreateDirectory(folder);
        form = new Form1();
        // The first child control is the level panel, and all mouse and pixel coordinates are
        // relative to it.
        level = form.Controls[0];
        foreach (string dialog in new[] { "openFileDialog1", "saveFileDialog1" })
            Field<FileDialog>(dialog).InitialDirectory = folder;
        form.Show();
        // Lets the form paint before any test samples pixels.
        Pump();
    }

    public void Dispose()
    {
        form.Dispose();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// GetField returns null for an unknown name, so a renamed field fails here with a
    /// NullReferenceException.
    /// </summary>
    T Field<T>(string name) => (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    int[,] Map => Field<int[,]>("levelMap");
    Point Ball => new Point(Field<int>("ballX"), Field<int>("ballY"));
    /// <summary>
    /// Menu 0 holds New, Open, Save and Exit at 0 to 3; menu 1 holds the tiles at 0 to 8 and ball
    /// mode at 9; menu 2 holds About at 0.
    /// </summary>
    MenuItem Item(int menu, int item) => form.Menu.MenuItems[menu].MenuItems[item];

    static void Pump(int milliseconds = 200)
    {
        // The default of 200 ms gives ten rounds of message processing.
        for (int waited = 0; waited < milliseconds; waited += 20)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    /// <summary>
    /// Calls the protected OnMouseDown or OnMouseMove on the panel, so the handlers run without a
    /// real mouse.
    /// </summary>
    void Mouse(string handler, int x, int y, MouseButtons button = MouseButtons.Left) =>
        typeof(Control).GetMethod("On" + handler, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(level, new object[] { new MouseEventArgs(button, 1, x, y, 0) });

    void Paint(int tileItem, int x, int y)
    {
        Item(1, tileItem).PerformClick();
        Mouse("MouseDown", x, y);
    }

    // Cell 2,3 becomes a red box, the ball goes to 100,200.
    void PaintRedBoxAndPlaceBall()
    {
        // With 40-pixel cells, 85 / 40 = 2 and 125 / 40 = 3.
        Paint(3, 85, 125);
        Item(1, 9).PerformClick();
        Mouse("MouseDown", 101, 201);
    }

    /// <summary>
    /// Reads what is actually on screen, so a window lying over the panel changes the result.
    /// </summary>
    Color Pixel(int x, int y)
    {
        using (var bitmap = new Bitmap(1, 1))
        {
            using (var graphics = Graphics.FromImage(bitmap))
                graphics.CopyFromScreen(level.PointToScreen(new Point(x, y)), Point.Empty, new Size(1, 1));
            return bitmap.GetPixel(0, 0);
        }
    }

    static Color Colour(string bitmap)
    {
        using (var image = new Bitmap("gfx/" + bitmap + ".bmp"))
            return image.GetPixel(0, 0);
    }

    // Clicks a menu item and hands the modal dialog that it opens to answer.
    static void Answering(MenuItem item, Action<Form> answer)
    {
        // The ticks run on the UI thread. They keep firing while PerformClick blocks, because the
        // modal dialog pumps its own message loop.
        var timer = new System.Windows.Forms.Timer { Interval = 300 };
        timer.Tick += (sender, e) =>
        {
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open.Modal);
            if (dialog == null) return;
            // Stopping before answering keeps a later tick from answering the same dialog twice.
            timer.Stop();
            answer(dialog);
        };
        timer.Start();
        item.PerformClick();
        // Also stops the timer when no dialog appeared at all.
        timer.Stop();
    }

    static void Accept(Form dialog) => ((Button)dialog.AcceptButton).PerformClick();
    static void Refuse(Form dialog) => ((Button)dialog.CancelButton).PerformClick();
    /// <summary>
    /// Reads the message box form's private text field, found by name.
    /// </summary>
    static string Message(Form box) => (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);

    Action<Form> FileName(string path) => dialog =>
    {
        dialog.ActiveControl.Text = path;
        Accept(dialog);
    };

    /// <summary>
    /// Blank lines are skipped, and a key takes the text up to the first '='. A key line before any
    /// section throws, and so does a duplicate key or section.
    /// </summary>
    static Dictionary<string, Dictionary<string, string>> ReadIni(string path)
    {
        var sections = new Dictionary<string, Dictionary<string, string>>();
        Dictionary<string, string> section = null;
        foreach (string line in File.ReadAllLines(path).Where(line => line.Length > 0))
        {
            if (line.StartsWith("["))
                sections.Add(line.Trim('[', ']'), section = new Dictionary<string, string>());
            else
                section.Add(line.Split('=')[0], line.Split('=')[1]);
        }
        return sections;
    }

    [Fact]
    public void StartDrawsRockBorderFloorAndBallAndRepaintsWhenUncovered()
    {
        // 20,20 and 780,580 lie in border cells, 60,60 in the floor, and 405,305 on the ball that
        // starts at 400,300.
        Assert.Equal(Colour("tile10"), Pixel(20, 20));
        Assert.Equal(Colour("tile10"), Pixel(780, 580));
        Assert.Equal(Colour("tile0"), Pixel(60, 60));
        Assert.Equal(Colour("ball"), Pixel(405, 305));

        using (var cover = new Form { StartPosition = FormStartPosition.Manual, BackColor = Color.Blue })
        {
            // A blue window covers the top-left 300 by 300 pixels. After it is disposed, the panel
            // must repaint that area itself.
            cover.Bounds = new Rectangle(level.PointToScreen(Point.Empty), new Size(300, 300));
            cover.Show();
            Pump();
            Assert.NotEqual(Colour("tile0"), Pixel(60, 60));
        }
        Pump();
        Assert.Equal(Colour("tile0"), Pixel(60, 60));
    }

    [Fact]
    public void TilesMenuChoosesTheTileThatIsPainted()
    {
        // The ninth item selects tile 10, so no item selects 8 or 9.
        int[] tiles = { 0, 1, 2, 3, 4, 5, 6, 7, 10 };
        for (int item = 0; item < tiles.Length; item++)
        {
            // Each x of 45 + 40 * item falls in column item + 1 of row 1.
            Paint(item, 45 + 40 * item, 45);
            Assert.Equal(Title + tiles[item], form.Text);
            Assert.Equal(tiles[item], Map[item + 1, 1]);
        }
    }

    [Fact]
    public void PaintingSetsCellsUnderTheLeftButtonButNotBorderNorJustAfterADialog()
    {
        Paint(3, 85, 125);
        Assert.Equal(3, Map[2, 3]);
        Assert.Equal(Colour("tile3"), Pixel(85, 125));
        Mouse("MouseMove", 125, 125);
        Assert.Equal(3, Map[3, 3]);
        // A move with no button held leaves cell 4,3 unpainted.
        Mouse("MouseMove", 165, 125, MouseButtons.None);
        Assert.Equal(0, Map[4, 3]);

        // Clicks in cells 0,3, 3,0, 19,3 and 3,14 test the edges of the 20 by 15 grid, which must
        // stay 10.
        Mouse("MouseDown", 20, 125);
        Mouse("MouseDown", 125, 20);
        Mouse("MouseDown", 790, 125);
        Mouse("MouseDown", 125, 590);
        Assert.Equal(new[] { 10, 10, 10, 10 }, new[] { Map[0, 3], Map[3, 0], Map[19, 3], Map[3, 14] });

        // Right after the dialog closes, a press is ignored; after 400 ms of pumping the same
        // press paints.
        Answering(Item(0, 2), Refuse);
        Mouse("MouseDown", 205, 125);
        Assert.Equal(0, Map[5, 3]);
        Pump(400);
        Mouse("MouseDown", 205, 125);
        Assert.Equal(3, Map[5, 3]);
    }

    [Fact]
    public void BallModePutsTheBallAtTheMouse()
    {
        Item(1, 9).PerformClick();
        form.Invalidate();
        Pump();
        Assert.Equal("Physball LevelEditor - Ball position", form.Text);
        Mouse("MouseDown", 101, 201);
        Assert.Equal(new Point(100, 200), Ball);
        Mouse("MouseMove", 301, 151);
        Assert.Equal(new Point(300, 150), Ball);
        Assert.Equal(Colour("ball"), Pixel(305, 155));
        // 300 / 40 = 7 and 150 / 40 = 3, so moving the ball leaves its cell unpainted.
        Assert.Equal(0, Map[7, 3]);
    }

    [Fact]
    public void NewAsksAndResetsTheLevelOnlyOnYes()
    {
        PaintRedBoxAndPlaceBall();

        string question = null;
        Answering(Item(0, 0), box => { question = Message(box); Refuse(box); });
        Assert.StartsWith("Do you really want to start a new level?", question);
        Assert.Equal(3, Map[2, 3]);
        Assert.Equal(new Point(100, 200), Ball);

        // Yes restores the floor, the rock border and the ball at 400,300.
        Answering(Item(0, 0), Accept);
        Assert.Equal(0, Map[2, 3]);
        Assert.Equal(10, Map[0, 0]);
        Assert.Equal(new Point(400, 300), Ball);
    }

    [Fact]
    public void SaveWritesTilesAndBallAsIniAndCancelWritesNothing()
    {
        PaintRedBoxAndPlaceBall();

        Answering(Item(0, 2), Refuse);
        Assert.Empty(Directory.GetFiles(folder));

        string path = Path.Combine(folder, "level.ini");
        Answering(Item(0, 2), FileName(path));
        var ini = ReadIni(path);
        // Twenty column sections t0 to t19 plus Ball. The section names the column and the key
        // names the row, so t0/t3 is border rock.
        Assert.Equal(21, ini.Count);
        Assert.All(Enumerable.Range(0, 20), x => Assert.Equal(15, ini["t" + x].Count));
        Assert.Equal("3", ini["t2"]["t3"]);
        Assert.Equal("10", ini["t0"]["t3"]);
        Assert.Equal("0", ini["t3"]["t2"]);
        Assert.Equal("100", ini["Ball"]["x"]);
        Assert.Equal("200", ini["Ball"]["y"]);
    }

    [Fact]
    public void OpenReadsASavedLevelBackAndCancelKeepsTheLevel()
    {
        string path = Path.Combine(folder, "level.ini");
        PaintRedBoxAndPlaceBall();
        Answering(Item(0, 2), FileName(path));
        // Clearing the level first means the values checked after Open can only come from the
        // file.
        Answering(Item(0, 0), Accept);

        Answering(Item(0, 1), FileName(path));
        Assert.Equal(3, Map[2, 3]);
        Assert.Equal(10, Map[0, 3]);
        Assert.Equal(new Point(100, 200), Ball);

        // This wait lets the next paint through after the dialogs; refusing Open must then keep
        // cell 4,3.
        Pump(400);
        Paint(5, 165, 125);
        Answering(Item(0, 1), Refuse);
        Assert.Equal(5, Map[4, 3]);
    }

    [Fact]
    public void OpenReadsMissingValuesAsZeroAndPutsAMissingBallAt400()
    {
        string path = Path.Combine(folder, "noball.ini");
        // The file holds only one cell. Every other cell reads as 0, the border included, and the
        // ball goes to 400,400 rather than New's 400,300.
        File.WriteAllText(path, "[t2]\nt3=5\n");
        Answering(Item(0, 1), FileName(path));
        Assert.Equal(5, Map[2, 3]);
        Assert.Equal(0, Map[0, 0]);
        Assert.Equal(new Point(400, 400), Ball);
    }

    [Fact]
    public void AboutShowsTheNotice()
    {
        string notice = null;
        Answering(Item(2, 0), box => { notice = Message(box); Accept(box); });
        Assert.StartsWith("Physball LevelEditor\n (c) by Velreto", notice);
        Assert.Contains("Don't place the ball inside a tile!", notice);
    }

    [Fact]
    public void ExitClosesTheEditor()
    {
        var timer = new System.Windows.Forms.Timer { Interval = 200 };
        // Exit is clicked from inside Application.Run, which returns once the form closes.
        timer.Tick += (sender, e) => { timer.Stop(); Item(0, 3).PerformClick(); };
        timer.Start();
        Application.Run(form);
        Assert.True(form.IsDisposed);
    }
}
