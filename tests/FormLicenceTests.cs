/*
 * xUnit tests that drive the FormLicence start screen and MainForm through their controls, found
 * by name. Each test works in a new temporary folder made the current directory. The tests check
 * the folder tree, the path box, the folder saved under HKCU\ISE, and which window is visible. Two
 * tests run a real message loop and pass only if the program ends by itself. One test calls libc
 * chmod and setfsuid, so it needs a Unix host and root.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;


namespace ISE
{
	public class FormLicenceTests
	{
		/// <summary>
		/// Windows Forms needs an STA thread. An exception raised there is rethrown on the test
		/// thread, and a test that hangs fails after 30 seconds. The thread is a background thread,
		/// so it cannot keep the test process alive.
		/// </summary>
		private static void OnFormsThread(Action Test)
		{
			Exception Failure = null;
			Thread FormsThread = new Thread(() =>
			{
				try { Test(); }
				catch (Exception e) { Failure = e; }
			});
			FormsThread.IsBackground = true;
			FormsThread.SetApartmentState(ApartmentState.STA);
			FormsThread.Start();
			Assert.True(FormsThread.Join(30000), "the forms did not return: an error box or a loop that never ends");
			if (Failure != null) throw new Exception("on the forms thread", Failure);
		}

		[System.Runtime.InteropServices.DllImport("libc")]
		private static extern int chmod(string path, uint mode);

		[System.Runtime.InteropServices.DllImport("libc")]
		private static extern int setfsuid(uint fsuid);

		/// <summary>
		/// The current directory is process-wide, so forms built on any thread start their tree
		/// from this folder.
		/// </summary>
		private static string NewFolder()
		{
			string Folder = Path.Combine(Path.GetTempPath(), "ise-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			Environment.CurrentDirectory = Folder;
			return Folder;
		}

		private static FormLicence ShowStartScreen()
		{
			FormLicence Start = new FormLicence(new MainForm());
			Start.Show();
			return Start;
		}

		private static T Find<T>(Form F, string Name) where T : Control
		{
			return (T) F.Controls.Find(Name, true).Single();
		}

		/// <summary>
		/// With no names, Node returns the top node; each name goes down one level. Single throws
		/// if a name is missing or appears twice.
		/// </summary>
		private static TreeNode Node(FormLicence Start, params string[] Names)
		{
			TreeNode N = Find<TreeView>(Start, "treeViewFolders").Nodes[0];
			foreach (string Name in Names) N = N.Nodes.Cast<TreeNode>().Single(C => C.Text == Name);
			return N;
		}

		private static void ChooseAndPressOK(FormLicence Start, params string[] Names)
		{
			Find<TreeView>(Start, "treeViewFolders").SelectedNode = Node(Start, Names);
			Find<Button>(Start, "buttonOK").PerformClick();
		}

		[Fact]
		public void OkOpensTheMainWindowWithTheChosenFolderPictures()
		{
			OnFormsThread(() =>
			{
				string Icons = Path.Combine(NewFolder(), "icons");
				Directory.CreateDirectory(Icons);
				new Bitmap(8, 8).Save(Path.Combine(Icons, "one.png"), System.Drawing.Imaging.ImageFormat.Png);
				new Bitmap(8, 8).Save(Path.Combine(Icons, "two.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
				File.WriteAllText(Path.Combine(Icons, "notes.txt"), "not a picture");
				FormLicence Start = ShowStartScreen();
				ChooseAndPressOK(Start, "icons");
				ListView Pictures = Find<ListView>(Start.formIconForm, "listViewPictures");
				Assert.True(Start.formIconForm.Visible);
				Assert.False(Start.Visible);
				// The items are sorted because GetFiles gives no order; notes.txt is absent
				// because of its extension.
				Assert.Equal(new[] { "one.png", "two.bmp" }, Pictures.Items.Cast<ListViewItem>().Select(I => I.Text).OrderBy(T => T));
				Assert.Equal(2, Pictures.LargeImageList.Images.Count);
				// The parent folder holds only the "icons" folder and no files, so the list ends
				// up empty.
				Start.formIconForm.Init_ISE(Path.GetDirectoryName(Icons));
				Assert.Empty(Pictures.Items);
			});
		}

		[Fact]
		public void TheNextStartPreselectsTheSavedFolder()
		{
			OnFormsThread(() =>
			{
				string Folder = NewFolder();
				Directory.CreateDirectory(Path.Combine(Folder, "a", "b"));
				// The first start saves the chosen path, and the second one must read it back and
				// select the same node.
				ChooseAndPressOK(ShowStartScreen(), "a", "b");
				FormLicence Next = ShowStartScreen();
				Assert.Same(Node(Next, "a", "b"), Find<TreeView>(Next, "treeViewFolders").SelectedNode);
				Assert.Equal(Path.Combine(Folder, "a", "b"), Find<TextBox>(Next, "textBoxPath").Text);
			});
		}

		[Fact]
		public void TheFirstStartOpensWithoutAPathAndOkWithNothingChosenDoesNothing()
		{
			OnFormsThread(() =>
			{
				Directory.CreateDirectory(Path.Combine(NewFolder(), "a"));
				// Passing false means a missing key is not an error, so this start is a first
				// start even if other tests saved a path.
				Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree("ISE", false);
				FormLicence Start = ShowStartScreen();
				Assert.True(string.IsNullOrEmpty(Start.RegistryPath));
				// The tree selects its top node when it gets the focus: undo that to press OK with nothing chosen.
				Find<TreeView>(Start, "treeViewFolders").SelectedNode = null;
				Find<Button>(Start, "buttonOK").PerformClick();
				Assert.False(Start.formIconForm.Visible);
				// Pressing OK with nothing chosen must neither open the main window nor create the
				// key.
				Assert.Null(Microsoft.Win32.Registry.CurrentUser.OpenSubKey("ISE"));
			});
		}

		[Fact]
		public void TheTreeOffersTheFoldersOfTheStartFolderWithTheirFullPaths()
		{
			OnFormsThread(() =>
			{
				string Folder = NewFolder();
				Directory.CreateDirectory(Path.Combine(Folder, "a", "b"));
				Directory.CreateDirectory(Path.Combine(Folder, "c"));
				Directory.CreateDirectory(Path.Combine(Folder, "locked"));
				chmod(Path.Combine(Folder, "locked"), 0);
				// Root reads any folder: the tree is built as another user, whose "locked" cannot be read.
				setfsuid(65534);
				FormLicence Start = ShowStartScreen();
				// Root is restored at once, so the asserts and later tests run as before.
				setfsuid(0);
				Assert.Equal(Folder, Node(Start).Text);
				// "locked" is left out because it cannot be read, and "b" is left out because it
				// sits under "a".
				Assert.Equal(new[] { "a", "c" }, Node(Start).Nodes.Cast<TreeNode>().Select(N => N.Text).OrderBy(T => T));
				Find<TreeView>(Start, "treeViewFolders").SelectedNode = Node(Start, "a", "b");
				Assert.Equal(Path.Combine(Folder, "a", "b"), Find<TextBox>(Start, "textBoxPath").Text);
			});
		}

		/// <summary>
		/// Application.Run returns only when the message loop ends. Load posts the action with
		/// BeginInvoke so that it runs inside that loop after the form is shown.
		/// </summary>
		private static void RunUntilTheEnd(Action<FormLicence> Act)
		{
			OnFormsThread(() =>
			{
				FormLicence Start = new FormLicence(new MainForm());
				Start.Load += (s, e) => Start.BeginInvoke(new Action(() => Act(Start)));
				Application.Run(Start);
			});
		}

		[Fact]
		public void ExitEndsTheProgram()
		{
			// NewFolder runs on the test thread here, which works because the forms thread shares
			// the current directory.
			Directory.CreateDirectory(Path.Combine(NewFolder(), "a"));
			RunUntilTheEnd(Start => Find<Button>(Start, "buttonExit").PerformClick());
		}

		[Fact]
		public void ClosingTheMainWindowEndsTheProgram()
		{
			Directory.CreateDirectory(Path.Combine(NewFolder(), "a"));
			RunUntilTheEnd(Start =>
			{
				ChooseAndPressOK(Start, "a");
				// Closing the main window must end the loop through Application.Exit, or the
				// 30-second join fails.
				Start.formIconForm.Close();
			});
		}
	}
}
