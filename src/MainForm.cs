/*
 * A picture browser window that lists the pictures of one folder as large icons. Main does not
 * show this form itself: it hands a new MainForm to a FormLicence, which the application runs
 * first. Closing this window calls Application.Exit, which ends the whole program.
 */
using System.Windows.Forms;
using System;
using System.Drawing;
using System.IO;


namespace ISE
{
	#region MainForm
	public class MainForm : Form
	{
		private System.Windows.Forms.ListView listViewPictures;
		private System.Windows.Forms.ImageList imageListPictures;

		public MainForm()
		{
			InitializeComponent();
		}

		[STAThread]
		static void Main()
		{
			Application.Run(new FormLicence(new MainForm()));
		}

		#region code généré par le Concepteur Windows Form
		private void InitializeComponent()
		{
			this.listViewPictures = new System.Windows.Forms.ListView();
			this.imageListPictures = new System.Windows.Forms.ImageList();
			this.SuspendLayout();
			// 
			// imageListPictures
			// 
			this.imageListPictures.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageListPictures.ImageSize = new System.Drawing.Size(32, 32);
			// 
			// listViewPictures
			// 
			this.listViewPictures.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewPictures.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.listViewPictures.LargeImageList = this.imageListPictures;
			this.listViewPictures.Location = new System.Drawing.Point(0, 0);
			this.listViewPictures.Name = "listViewPictures";
			this.listViewPictures.Size = new System.Drawing.Size(240, 320);
			this.listViewPictures.TabIndex = 0;
			// 
			// MainForm
			// 
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.Controls.Add(this.listViewPictures);
			this.Name = "MainForm";
			this.Text = "Icon Syntax Editor";
			this.Closed += new System.EventHandler(this.MainForm_Closed);
			this.ResumeLayout(false);

		}
		#endregion

		public void Init_ISE(string PicturesPath)
		{
			listViewPictures.Items.Clear();
			imageListPictures.Images.Clear();
			foreach (FileInfo f in new DirectoryInfo(PicturesPath).GetFiles())
			{
				// The extension is lower-cased before the lookup, so "ONE.PNG" is accepted, while
				// "notes.txt" or a file with no extension is skipped.
				if(Array.IndexOf(new string[] {".bmp", ".gif", ".jpg", ".png"}, f.Extension.ToLower()) < 0) continue;
				imageListPictures.Images.Add(Image.FromFile(f.FullName));
				// Images.Count - 1 is the index of the picture just added, which keeps each item
				// tied to its own icon. Both lists were cleared first, so a second call replaces
				// the pictures rather than adding to them.
				listViewPictures.Items.Add(f.Name, imageListPictures.Images.Count - 1);
			}
		}

		private void MainForm_Closed(object sender, System.EventArgs e)
		{
			Application.Exit();
		}
	}
	#endregion
}
