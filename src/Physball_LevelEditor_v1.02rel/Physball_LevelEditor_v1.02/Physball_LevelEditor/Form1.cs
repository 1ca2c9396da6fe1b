/*
 * Runs a Windows Forms editor for a 20-by-15 grid of tile numbers and a ball position, held in
 * levelMap, ballX and ballY. The Tiles menu sets currentTile, with 99 selecting ball placement.
 * Left-button presses or drags on the panel then write that value into the cell under the cursor,
 * or move the ball, and redrawLevel repaints the whole grid. Open and Save move the grid through
 * IniFile, one key per cell. Each file dialog briefly blocks edits through levelCanBeChanged and a
 * timer.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Ini;

namespace PhysballLevelEditor
{
	public class Form1 : System.Windows.Forms.Form
	{
	    /// <summary>
	    /// 20 columns by 15 rows of 40-pixel tiles give 800 by 600 pixels, the size of
	    /// pictureBoxLevel and of the bitmap redrawLevel builds.
	    /// </summary>
	    private const int TILESX=20;
		private const int TILESY=15;
		private const int tileSize=40;

		/// <summary>
		/// Holds the tile number for each cell, indexed [x, y]. Each value also indexes imgTiles,
		/// so only values with a loaded image (0–7 and 10) can be drawn.
		/// </summary>
		int[,] levelMap;
		/// <summary>
		/// The value the mouse paints; 99 makes the mouse move the ball instead of painting a tile.
		/// </summary>
		int currentTile=0;

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuTiles;
		private System.Windows.Forms.MenuItem mnuFileOpen;
		private System.Windows.Forms.MenuItem mnuFileSave;
		private System.Windows.Forms.MenuItem mnuFileExit;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.MenuItem mnuTile0;
		private System.Windows.Forms.MenuItem mnuTile1;
		private System.Windows.Forms.MenuItem mnuTile2;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		Image[] imgTiles;
		Image ball;
		private System.Windows.Forms.MenuItem mnuTile3;
		private System.Windows.Forms.MenuItem mnuTile4;
		private System.Windows.Forms.MenuItem mnuTile5;
		private System.Windows.Forms.MenuItem mnuTile6;
		private System.Windows.Forms.MenuItem mnuTile7;
		private System.Windows.Forms.MenuItem mnuTile10;
		private System.Windows.Forms.MenuItem mnuFileNew;
		private System.Windows.Forms.Panel pictureBoxLevel;
		private System.Windows.Forms.MenuItem mnuTileBall;

		/// <summary>
		/// The ball's top-left corner in panel pixels; it is drawn at its image's own size.
		/// </summary>
		int ballX=400;
		int ballY=300;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuHelpAbout;
		private System.Windows.Forms.Timer tmrLevelChangeDelay;
		
		/// <summary>
		/// Cleared while a file dialog is open and set again by tmrLevelChangeDelay 300 ms after
		/// the dialog closes, so mouse events arriving in that window change nothing.
		/// </summary>
		bool levelCanBeChanged=true;

		public Form1()
		{
			//
			// Erforderlich für Windows Form-Designer-Unterstützung
			//
			InitializeComponent();

			// Slots are indexed by tile number, so only 0–7 and 10 are filled and the rest stay
			// null.
			imgTiles=new Image[TILESX];
			imgTiles[0]=Image.FromFile("gfx/tile0.bmp");
			imgTiles[1]=Image.FromFile("gfx/tile1.bmp");
			imgTiles[2]=Image.FromFile("gfx/tile2.bmp");
			imgTiles[3]=Image.FromFile("gfx/tile3.bmp");
			imgTiles[4]=Image.FromFile("gfx/tile4.bmp");
			imgTiles[5]=Image.FromFile("gfx/tile5.bmp");
			imgTiles[6]=Image.FromFile("gfx/tile6.bmp");
			imgTiles[7]=Image.FromFile("gfx/tile7.bmp");
			imgTiles[10]=Image.FromFile("gfx/tile10.bmp");

			ball=Image.FromFile("gfx/ball.bmp");

			levelMap=new int[TILESX,TILESY];

			openFileDialog1.InitialDirectory=".\\";
			saveFileDialog1.InitialDirectory=".\\";

			this.SetStyle(ControlStyles.DoubleBuffer,true);
			this.SetStyle(ControlStyles.UserPaint,true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint,true);

			// Must come after levelMap is allocated, since initLevel fills it.
			initLevel();
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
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

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung - Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuFile = new System.Windows.Forms.MenuItem();
            this.mnuFileNew = new System.Windows.Forms.MenuItem();
            this.mnuFileOpen = new System.Windows.Forms.MenuItem();
            this.mnuFileSave = new System.Windows.Forms.MenuItem();
            this.mnuFileExit = new System.Windows.Forms.MenuItem();
            this.mnuTiles = new System.Windows.Forms.MenuItem();
            this.mnuTile0 = new System.Windows.Forms.MenuItem();
            this.mnuTile1 = new System.Windows.Forms.MenuItem();
            this.mnuTile2 = new System.Windows.Forms.MenuItem();
            this.mnuTile3 = new System.Windows.Forms.MenuItem();
            this.mnuTile4 = new System.Windows.Forms.MenuItem();
            this.mnuTile5 = new System.Windows.Forms.MenuItem();
            this.mnuTile6 = new System.Windows.Forms.MenuItem();
            this.mnuTile7 = new System.Windows.Forms.MenuItem();
            this.mnuTile10 = new System.Windows.Forms.MenuItem();
            this.mnuTileBall = new System.Windows.Forms.MenuItem();
            this.mnuHelp = new System.Windows.Forms.MenuItem();
            this.mnuHelpAbout = new System.Windows.Forms.MenuItem();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.pictureBoxLevel = new System.Windows.Forms.Panel();
            this.tmrLevelChangeDelay = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuFile,
            this.mnuTiles,
            this.mnuHelp});
            // 
            // mnuFile
            // 
            this.mnuFile.Index = 0;
            this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuFileNew,
            this.mnuFileOpen,
            this.mnuFileSave,
            this.mnuFileExit});
            this.mnuFile.Text = "&File";
            // 
            // mnuFileNew
            // 
            this.mnuFileNew.Index = 0;
            this.mnuFileNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
            this.mnuFileNew.Text = "&New";
            this.mnuFileNew.Click += new System.EventHandler(this.mnuFileNew_Click);
            // 
            // mnuFileOpen
            // 
            this.mnuFileOpen.Index = 1;
            this.mnuFileOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.mnuFileOpen.Text = "&Open";
            this.mnuFileOpen.Click += new System.EventHandler(this.mnuFileOpen_Click);
            // 
            // mnuFileSave
            // 
            this.mnuFileSave.Index = 2;
            this.mnuFileSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.mnuFileSave.Text = "&Save";
            this.mnuFileSave.Click += new System.EventHandler(this.mnuFileSave_Click);
            // 
            // mnuFileExit
            // 
            this.mnuFileExit.Index = 3;
            this.mnuFileExit.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
            this.mnuFileExit.Text = "E&xit";
            this.mnuFileExit.Click += new System.EventHandler(this.mnuFileExit_Click);
            // 
            // mnuTiles
            // 
            this.mnuTiles.Index = 1;
            this.mnuTiles.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuTile0,
            this.mnuTile1,
            this.mnuTile2,
            this.mnuTile3,
            this.mnuTile4,
            this.mnuTile5,
            this.mnuTile6,
            this.mnuTile7,
            this.mnuTile10,
            this.mnuTileBall});
            this.mnuTiles.Text = "&Tiles";
            // 
            // mnuTile0
            // 
            this.mnuTile0.Index = 0;
            this.mnuTile0.Shortcut = System.Windows.Forms.Shortcut.Ctrl0;
            this.mnuTile0.Text = "0 floor";
            this.mnuTile0.Click += new System.EventHandler(this.mnuTile0_Click);
            // 
            // mnuTile1
            // 
            this.mnuTile1.Index = 1;
            this.mnuTile1.Shortcut = System.Windows.Forms.Shortcut.Ctrl1;
            this.mnuTile1.Text = "1 yellow box";
            this.mnuTile1.Click += new System.EventHandler(this.mnuTile1_Click);
            // 
            // mnuTile2
            // 
            this.mnuTile2.Index = 2;
            this.mnuTile2.Shortcut = System.Windows.Forms.Shortcut.Ctrl2;
            this.mnuTile2.Text = "2 orange box";
            this.mnuTile2.Click += new System.EventHandler(this.mnuTile2_Click);
            // 
            // mnuTile3
            // 
            this.mnuTile3.Index = 3;
            this.mnuTile3.Shortcut = System.Windows.Forms.Shortcut.Ctrl3;
            this.mnuTile3.Text = "3 red box";
            this.mnuTile3.Click += new System.EventHandler(this.mnuTile3_Click);
            // 
            // mnuTile4
            // 
            this.mnuTile4.Index = 4;
            this.mnuTile4.Shortcut = System.Windows.Forms.Shortcut.Ctrl4;
            this.mnuTile4.Text = "4 trap";
            this.mnuTile4.Click += new System.EventHandler(this.mnuTile4_Click);
            // 
            // mnuTile5
            // 
            this.mnuTile5.Index = 5;
            this.mnuTile5.Shortcut = System.Windows.Forms.Shortcut.Ctrl5;
            this.mnuTile5.Text = "5 closed gate";
            this.mnuTile5.Click += new System.EventHandler(this.mnuTile5_Click);
            // 
            // mnuTile6
            // 
            this.mnuTile6.Index = 6;
            this.mnuTile6.Shortcut = System.Windows.Forms.Shortcut.Ctrl6;
            this.mnuTile6.Text = "6 open gate";
            this.mnuTile6.Click += new System.EventHandler(this.mnuTile6_Click);
            // 
            // mnuTile7
            // 
            this.mnuTile7.Index = 7;
            this.mnuTile7.Shortcut = System.Windows.Forms.Shortcut.Ctrl7;
            this.mnuTile7.Text = "7 switch";
            this.mnuTile7.Click += new System.EventHandler(this.mnuTile7_Click);
            // 
            // mnuTile10
            // 
            this.mnuTile10.Index = 8;
            this.mnuTile10.Shortcut = System.Windows.Forms.Shortcut.F10;
            this.mnuTile10.Text = "10 rock";
            this.mnuTile10.Click += new System.EventHandler(this.mnuTile10_Click);
            // 
            // mnuTileBall
            // 
            this.mnuTileBall.Index = 9;
            this.mnuTileBall.Shortcut = System.Windows.Forms.Shortcut.CtrlB;
            this.mnuTileBall.Text = "Ball";
            this.mnuTileBall.Click += new System.EventHandler(this.mnuTileBall_Click);
            // 
            // mnuHelp
            // 
            this.mnuHelp.Index = 2;
            this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuHelpAbout});
            this.mnuHelp.Text = "&Help";
            // 
            // mnuHelpAbout
            // 
            this.mnuHelpAbout.Index = 0;
            this.mnuHelpAbout.Text = "&About";
            this.mnuHelpAbout.Click += new System.EventHandler(this.mnuHelpAbout_Click);
            // 
            // pictureBoxLevel
            // 
            this.pictureBoxLevel.Location = new System.Drawing.Point(8, 8);
            this.pictureBoxLevel.Name = "pictureBoxLevel";
            this.pictureBoxLevel.Size = new System.Drawing.Size(800, 600);
            this.pictureBoxLevel.TabIndex = 1;
            this.pictureBoxLevel.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBoxLevel_Paint);
            this.pictureBoxLevel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBoxLevel_MouseMove);
            this.pictureBoxLevel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBoxLevel_MouseDown);
            // 
            // tmrLevelChangeDelay
            // 
            this.tmrLevelChangeDelay.Interval = 300;
            this.tmrLevelChangeDelay.Tick += new System.EventHandler(this.tmrLevelChangeDelay_Tick);
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(824, 621);
            this.Controls.Add(this.pictureBoxLevel);
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.Name = "Form1";
            this.Text = "Physball LevelEditor";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
            this.ResumeLayout(false);
        }

		/// <summary>
		/// Der Haupteinstiegspunkt für die Anwendung.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		private void mnuFileExit_Click(object sender, System.EventArgs e)
		{
			Dispose();
		}

		private void mnuFileOpen_Click(object sender, System.EventArgs e)
		{
			// Edits stay blocked until the timer's first tick after the dialog returns, whatever
			// the dialog result.
			levelCanBeChanged=false;
			DialogResult result=openFileDialog1.ShowDialog();
			tmrLevelChangeDelay.Enabled=true;

			if(result==DialogResult.OK && openFileDialog1.FileName.Length>4)
			{
				IniFile iniF=new IniFile(openFileDialog1.FileName);

				string tmp;

				// Reads section "t<x>", key "t<y>" for every cell, the same layout
				// mnuFileSave_Click writes.
				for(int x=0;x<TILESX;x++) {
					for(int y=0;y<TILESY;y++) {
						tmp=iniF.IniReadValue("t"+x,"t"+y);
						// The leading 0 makes an absent key, which reads back as empty, parse as
						// 0; "7" becomes "07" and parses as 7. Non-numeric text makes Int32.Parse
						// throw.
						levelMap[x,y]=Int32.Parse(0+tmp);
					}
				}
				tmp=iniF.IniReadValue("Ball","x");
				ballX=Int32.Parse(0+tmp);
				tmp=iniF.IniReadValue("Ball","y");
				ballY=Int32.Parse(0+tmp);

				// A zero coordinate, whether stored or missing, falls back to 400 on that axis.
				if(ballX==0)ballX=400;
				if(ballY==0)ballY=400;
			}
		}

		private void mnuFileSave_Click(object sender, System.EventArgs e)
		{
			levelCanBeChanged=false;
			DialogResult result=saveFileDialog1.ShowDialog();
			tmrLevelChangeDelay.Enabled=true;

			if(result==DialogResult.OK && saveFileDialog1.FileName.Length>4)
			{
				IniFile iniF=new IniFile(saveFileDialog1.FileName);

				// Writes all 300 cells, then the ball position in its own section.
				for(int x=0;x<TILESX;x++) {
					for(int y=0;y<TILESY;y++) {
						iniF.IniWriteValue("t"+x,"t"+y,levelMap[x,y].ToString());
					}
				}

				iniF.IniWriteValue("Ball","x",ballX.ToString());
				iniF.IniWriteValue("Ball","y",ballY.ToString());
			}
		}

		private void mnuTile0_Click(object sender, System.EventArgs e)
		{
			currentTile=0;
			this.Text="Physball LevelEditor - Tile "+currentTile;
		}

		private void mnuTile1_Click(object sender, System.EventArgs e)
		{
			currentTile=1;
			this.Text="Physball LevelEditor - Tile "+currentTile;
		}

		private void mnuTile2_Click(object sender, System.EventArgs e)
		{
			currentTile=2;
			this.Text="Physball LevelEditor - Tile "+currentTile;
		}

		private void mnuTile3_Click(object sender, System.EventArgs e)
		{
			currentTile=3;
			this.Text="Physball LevelEditor - Tile "+currentTile;
		}

		private void mnuTile4_Click(object sender, System.EventArgs e)
		{
			currentTile=4;
			this.Text="Physball LevelEditor - Tile "+currentTile;
		}

		private void mnuTile5_Click(object sender, System.EventArgs e)
		{
			currentTile=5;
			this.Text="Physball LevelEditor - Tile "+currentTile;
		}

		private void mnuTile6_Click(object sender, System.EventArgs e)
		{
			currentTile=6;
			this.Text="Physball LevelEditor - Tile "+currentTile;
		}

		private void mnuTile7_Click(object sender, System.EventArgs e)
		{
			currentTile=7;
			this.Text="Physball LevelEditor - Tile "+currentTile;
		}

		private void mnuTile10_Click(object sender, System.EventArgs e)
		{
			currentTile=10;
			this.Text="Physball LevelEditor - Tile "+currentTile;
		}

		private void pictureBoxLevel_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Only a held left button edits, and only while levelCanBeChanged is set.
			if(e.Button==MouseButtons.Left && levelCanBeChanged) {
				if(currentTile==99) {
					ballX=e.X-1;
					ballY=e.Y-1;
					redrawLevel();
				} else {
					// Converts the cursor pixel to a cell: e.X = 81 gives 80 / 40 = column 2.
					int tileX=(e.X-1) / tileSize;
					int tileY=(e.Y-1) / tileSize;

					// Only interior cells (columns 1–18, rows 1–13) are editable, so the rock
					// border initLevel lays down stays in place.
					if(tileX > 0 && tileY > 0 && tileX < 19 && tileY < 14) {
						// Redraws only when the cell's value actually changes, so dragging within
						// one cell doesn't repaint on every move.
						if(levelMap[tileX, tileY]!=currentTile) {
							levelMap[tileX, tileY]=currentTile;
							redrawLevel();
						}
					}
				}
			}
		}

		private void pictureBoxLevel_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A single click paints the same way a drag does.
			pictureBoxLevel_MouseMove(sender, e);
		}

		void redrawLevel() {
			Bitmap bm;
			Graphics bmGraphics;

			// Draws straight onto the panel outside any Paint event, so mouse edits and both Paint
			// handlers share this one path.
			Graphics graphics=pictureBoxLevel.CreateGraphics();

			// Composes the whole frame off-screen and copies it in one call, so the tiles and the
			// ball appear together.
			bm=new Bitmap(800,600);
			bmGraphics=Graphics.FromImage(bm);

			for(int x=0;x<TILESX;x++) {
				for(int y=0;y<TILESY;y++) {
					bmGraphics.DrawImage(imgTiles[levelMap[x,y]],x*tileSize,y*tileSize,tileSize,tileSize);
				}
			}

			bmGraphics.DrawImage(ball,ballX,ballY,ball.Width,ball.Height);

			graphics.DrawImage(bm,0,0,800,600);

			bm.Dispose();
			bmGraphics.Dispose();
		}

		private void pictureBoxLevel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			redrawLevel();
		}

		private void mnuFileNew_Click(object sender, System.EventArgs e)
		{
			if(MessageBox.Show("Do you really want to start a new level? Unsaved changes will be lost!", "New Level", MessageBoxButtons.YesNo) == DialogResult.No)
				return;
			initLevel();
		}

		private void mnuBallX_Click(object sender, System.EventArgs e)
		{
		}

		private void Form1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// The title is restored to the tile number except in ball mode, which keeps the title
			// set by mnuTileBall_Click.
			redrawLevel();
			if(currentTile!=99)
				this.Text="Physball LevelEditor - Tile "+currentTile;
		}

		void initLevel() {
			ballX=400;
			ballY=300;

			for(int x=0;x<TILESX;x++) {
				for(int y=0;y<TILESY;y++) {
					// The outer ring gets tile 10 and every inner cell gets tile 0.
					if(x==0 || y==0 || x==19 || y==14)
						levelMap[x, y]=10;
					else
						levelMap[x, y]=0;
				}
			}
		}

		private void mnuTileBall_Click(object sender, System.EventArgs e)
		{
			currentTile=99;
			this.Text="Physball LevelEditor - Ball position";
		}

		private void mnuHelpAbout_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("Physball LevelEditor\n (c) by Velreto\n\nImportant:\n Don't place the ball inside a tile!\n To play the level you have to save it in Physball's level directory.\n Then you have to add the level to the levels.ini file and adjust the level count.");
		}

		/// <summary>
		/// One-shot: after re-enabling edits the timer turns itself off until the next dialog.
		/// </summary>
		private void tmrLevelChangeDelay_Tick(object sender, System.EventArgs e)
		{
			levelCanBeChanged=true;
			tmrLevelChangeDelay.Enabled=false;
		}
	}
}
