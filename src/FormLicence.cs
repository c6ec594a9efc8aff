/*
 * Shows a borderless, maximised, topmost start-up form where the user picks a folder from a tree
 * built from the current working directory. On load it reads a stored path from the "Path" value
 * under the ISE key of HKCU and selects the tree node that matches it. OK writes the chosen node's
 * path back to the registry, replaces the tree with a message label, and passes the text box path
 * to MainForm before hiding this form. Exit ends the application.
 */
using System.Windows.Forms;
using System;
using System.Drawing;
using System.IO;


namespace ISE
{
	#region FormLicence
	public class FormLicence : Form
	{
		public MainForm formIconForm;
		public string stringPath;
		public string stringUsername;
		private System.Windows.Forms.Panel panelFormlicenceTop;
		private System.Windows.Forms.PictureBox pictureBoxLogo;
		private System.Windows.Forms.Label labelApplicationName;
		private System.Windows.Forms.Label labelMailTo;
		private System.Windows.Forms.Label labelCopyright;
		private System.Windows.Forms.Panel panelFormLicenceButtons;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonExit;
		private System.Windows.Forms.Panel panelFormLicenceMiddle;
		private System.Windows.Forms.TextBox textBoxPath;
		private System.Windows.Forms.TreeView treeViewFolders;
		public System.Windows.Forms.Label labelMessage;
		private System.Windows.Forms.Label labelPath;
		private System.Windows.Forms.Label labelVersion;
		public string RegistryPath;

		/// <summary>
		/// Keeps the MainForm so that IconScanMessage can initialise and show it later.
		/// </summary>
		public FormLicence(MainForm MotherForm)
		{
			//
			// Requis pour la prise en charge du Concepteur Windows Forms
			//
			InitializeComponent();
			formIconForm = MotherForm;
		}

		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region code généré par le Concepteur Windows Form
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLicence));
			this.panelFormlicenceTop = new System.Windows.Forms.Panel();
			this.labelPath = new System.Windows.Forms.Label();
			this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
			this.labelApplicationName = new System.Windows.Forms.Label();
			this.labelVersion = new System.Windows.Forms.Label();
			this.labelMailTo = new System.Windows.Forms.Label();
			this.labelCopyright = new System.Windows.Forms.Label();
			this.panelFormLicenceButtons = new System.Windows.Forms.Panel();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonExit = new System.Windows.Forms.Button();
			this.panelFormLicenceMiddle = new System.Windows.Forms.Panel();
			this.labelMessage = new System.Windows.Forms.Label();
			this.textBoxPath = new System.Windows.Forms.TextBox();
			this.treeViewFolders = new System.Windows.Forms.TreeView();
			this.panelFormlicenceTop.SuspendLayout();
			this.panelFormLicenceButtons.SuspendLayout();
			this.panelFormLicenceMiddle.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelFormlicenceTop
			// 
			this.panelFormlicenceTop.Controls.AddRange(new System.Windows.Forms.Control[] {
																							   this.labelPath,
																							   this.pictureBoxLogo,
																							   this.labelApplicationName,
																							   this.labelVersion,
																							   this.labelMailTo,
																							   this.labelCopyright});
			this.panelFormlicenceTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelFormlicenceTop.Location = new System.Drawing.Point(0, 0);
			this.panelFormlicenceTop.Name = "panelFormlicenceTop";
			this.panelFormlicenceTop.Size = new System.Drawing.Size(240, 138);
			// 
			// labelPath
			// 
			this.labelPath.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelPath.Location = new System.Drawing.Point(0, 123);
			this.labelPath.Name = "labelPath";
			this.labelPath.Size = new System.Drawing.Size(237, 12);
			this.labelPath.Text = "Répertoire d\'installation des icônes :";
			// 
			// pictureBoxLogo
			// 
			this.pictureBoxLogo.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxLogo.Image")));
			this.pictureBoxLogo.Location = new System.Drawing.Point(0, 2);
			this.pictureBoxLogo.Name = "pictureBoxLogo";
			this.pictureBoxLogo.Size = new System.Drawing.Size(112, 56);
			// 
			// labelApplicationName
			// 
			this.labelApplicationName.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelApplicationName.Location = new System.Drawing.Point(0, 54);
			this.labelApplicationName.Name = "labelApplicationName";
			this.labelApplicationName.Size = new System.Drawing.Size(208, 22);
			this.labelApplicationName.Text = "Icon Syntax Editor";
			// 
			// labelVersion
			// 
			this.labelVersion.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelVersion.Location = new System.Drawing.Point(0, 76);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(208, 12);
			this.labelVersion.Text = "Version 2.0.2";
			// 
			// labelMailTo
			// 
			this.labelMailTo.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelMailTo.Location = new System.Drawing.Point(0, 88);
			this.labelMailTo.Name = "labelMailTo";
			this.labelMailTo.Size = new System.Drawing.Size(208, 12);
			this.labelMailTo.Text = "mail to author@mail.example";
			// 
			// labelCopyright
			// 
			this.labelCopyright.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelCopyright.Location = new System.Drawing.Point(0, 100);
			this.labelCopyright.Name = "labelCopyright";
			this.labelCopyright.Size = new System.Drawing.Size(237, 13);
			this.labelCopyright.Text = "Copyright Jean Exemple mai 2004";
			// 
			// panelFormLicenceButtons
			// 
			this.panelFormLicenceButtons.Controls.AddRange(new System.Windows.Forms.Control[] {
																								   this.buttonOK,
																								   this.buttonExit});
			this.panelFormLicenceButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelFormLicenceButtons.Location = new System.Drawing.Point(0, 292);
			this.panelFormLicenceButtons.Name = "panelFormLicenceButtons";
			this.panelFormLicenceButtons.Size = new System.Drawing.Size(240, 28);
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(65, 3);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(64, 22);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonExit
			// 
			this.buttonExit.Location = new System.Drawing.Point(144, 3);
			this.buttonExit.Name = "buttonExit";
			this.buttonExit.Size = new System.Drawing.Size(64, 22);
			this.buttonExit.TabIndex = 1;
			this.buttonExit.Text = "Exit";
			this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
			// 
			// panelFormLicenceMiddle
			// 
			this.panelFormLicenceMiddle.Controls.AddRange(new System.Windows.Forms.Control[] {
																								  this.labelMessage,
																								  this.textBoxPath,
																								  this.treeViewFolders});
			this.panelFormLicenceMiddle.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelFormLicenceMiddle.Location = new System.Drawing.Point(0, 138);
			this.panelFormLicenceMiddle.Name = "panelFormLicenceMiddle";
			this.panelFormLicenceMiddle.Size = new System.Drawing.Size(240, 154);
			// 
			// labelMessage
			// 
			this.labelMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelMessage.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelMessage.Location = new System.Drawing.Point(0, 19);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(240, 135);
			this.labelMessage.Visible = false;
			// 
			// textBoxPath
			// 
			this.textBoxPath.Dock = System.Windows.Forms.DockStyle.Top;
			this.textBoxPath.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.textBoxPath.Location = new System.Drawing.Point(0, 0);
			this.textBoxPath.Name = "textBoxPath";
			this.textBoxPath.Size = new System.Drawing.Size(240, 19);
			this.textBoxPath.TabIndex = 24;
			// 
			// treeViewFolders
			// 
			this.treeViewFolders.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeViewFolders.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.treeViewFolders.Indent = 15;
			this.treeViewFolders.Location = new System.Drawing.Point(0, 0);
			this.treeViewFolders.Name = "treeViewFolders";
			this.treeViewFolders.PathSeparator = System.IO.Path.DirectorySeparatorChar.ToString();
			this.treeViewFolders.Size = new System.Drawing.Size(240, 154);
			this.treeViewFolders.TabIndex = 23;
			this.treeViewFolders.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewFolders_AfterSelect);
			// 
			// FormLicence
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.panelFormLicenceMiddle,
																		  this.panelFormLicenceButtons,
																		  this.panelFormlicenceTop});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "FormLicence";
			this.TopMost = true;
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.FormLicence_Load);
			this.panelFormlicenceTop.ResumeLayout(false);
			this.panelFormLicenceButtons.ResumeLayout(false);
			this.panelFormLicenceMiddle.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void buttonOK_Click(System.Object sender, System.EventArgs e)
		{
			// With no selection nothing happens and both buttons stay enabled.
			if(treeViewFolders.SelectedNode == null) return;
			DisableButtons();
			// The root node's text is the absolute current directory and PathSeparator is the
			// directory separator, so FullPath is a real folder path. For example, root "\Program
			// Files\ISE" with child "Icons" gives "\Program Files\ISE\Icons".
			RegistryPath = treeViewFolders.SelectedNode.FullPath;
			WriteRegistryValues();
			IconScanMessage(textBoxPath.Text);
		}

		private void buttonExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		
		private void DisableButtons()
		{
			buttonExit.Enabled = false;
			buttonOK.Enabled   = false;
			treeViewFolders.Hide();
			textBoxPath.SendToBack();
			labelMessage.Show();
			// Forces a repaint now, so the message label shows before MainForm's initialisation
			// runs on this thread.
			this.Update();
		}

		private void LoadRegistryValues()
		{
			try
			{
				UIntPtr hKey=UIntPtr.Zero;
				Registry.RegOpenKeyEx(Registry.HKCU,"ISE",0,Registry.KeyAccess.None,ref hKey);
				 byte[] Value=null;
				 UInt32 ValueLen=0;
				  Registry.KeyType dKeyType=Registry.KeyType.None;
				 //Get length of value
				 Registry.RegQueryValueEx(hKey,"Path",IntPtr.Zero,ref dKeyType,null,ref ValueLen);
				  // The first query only reports the size in bytes, and that size is used here for
				  // the buffer.
				  Value=new byte[ValueLen];
				  dKeyType=Registry.KeyType.None;
				//Get value
				Registry.RegQueryValueEx(hKey,"Path",IntPtr.Zero,ref dKeyType,Value,ref ValueLen);
				// The bytes are decoded as UTF-16. A terminating null stored with the value stays
				// as the last character and is stripped in FormLicence_Load.
				RegistryPath = System.Text.Encoding.Unicode.GetString(Value,0,Value.Length);
				Registry.RegCloseKey(hKey);
			}
			catch( Exception e)
			{
				// On any failure the error is shown and RegistryPath keeps its previous value.
				string MessageTitle= "FormLicence : LoadRegistryValues ";
				string MessageString= e.ToString();
				MessageBox.Show(MessageString,MessageTitle,MessageBoxButtons.OK,MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button1);
			}

		}

		private void IconScanMessage(string PicturesPath)
		{
			formIconForm.Init_ISE(PicturesPath);
			formIconForm.Show();
			this.Hide();
		}

		/// <summary>
		/// Walks the tree depth-first. A subfolder whose children cannot be listed throws in the
		/// recursive call, and its node is removed, so unreadable folders do not appear.
		/// </summary>
		private void FormLicence_AddNodetoTreeNode(TreeNode node, DirectoryInfo StartPath)
		{
			TreeNode tnode;
			foreach (DirectoryInfo d in StartPath.GetDirectories())
			{
				tnode = new TreeNode();
				tnode.Text = d.Name;
				node.Nodes.Add(tnode);
				try
				{
					FormLicence_AddNodetoTreeNode(tnode,d);
				}
				catch(UnauthorizedAccessException)
				{
					tnode.Remove();
				}
			}
		}

		public void WriteRegistryValues()
		{
			try
			{
				UIntPtr hKey=UIntPtr.Zero;
				UInt32 Disposition=0;
				//Create key
				Registry.RegCreateKeyEx(Registry.HKCU,"ISE",0,null,0,Registry.KeyAccess.None,IntPtr.Zero,ref hKey,ref Disposition);
				Registry.RegCloseKey(hKey);
				hKey=UIntPtr.Zero;
				Registry.RegOpenKeyEx(Registry.HKCU,"ISE",0,Registry.KeyAccess.None,ref hKey);
				byte[] Value;
				Value = System.Text.Encoding.Unicode.GetBytes(RegistryPath);
				// The length is in bytes and no null terminator is added. A 6-character path gives
				// 12 bytes.
				Registry.RegSetValueEx(hKey,"Path",0,Registry.KeyType.String,Value,(UInt32) Value.Length);
				Registry.RegCloseKey(hKey);
			}
			catch( Exception e)
			{
				string MessageTitle= "FormLicence : WriteRegistryValues";
				string MessageString= e.ToString();
				MessageBox.Show(MessageString,MessageTitle,MessageBoxButtons.OK,MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button1);
			}
	}

		
		private void FormLicence_Load(object sender, System.EventArgs e)
		{
			// Any exception here ends loading silently, which can leave the tree partly built and
			// nothing selected.
			try
			{
				LoadRegistryValues();
				DirectoryInfo StartPath = new DirectoryInfo(Environment.CurrentDirectory);
				TreeNode tnsrc = new TreeNode();
				tnsrc.Text = StartPath.FullName;
				FormLicence_AddNodetoTreeNode(tnsrc, StartPath);
				treeViewFolders.Nodes.Add(tnsrc);
				treeViewFolders.Nodes[0].Expand();
				// Null or empty values are skipped, so Substring is only called on strings that
				// have at least one character.
				if(!string.IsNullOrEmpty(RegistryPath) && RegistryPath.Substring(RegistryPath.Length-1,1) == "\0")
				{
					RegistryPath = RegistryPath.Substring(0,RegistryPath.Length-1);
				}
				TreeViewFoldersSearch(treeViewFolders.Nodes[0],RegistryPath);
				// Centres the two buttons with equal gaps. For a width of 240 and buttons of 64,
				// OK.Left is (240-128)/3 = 37 and Exit.Left is 74+64 = 138.
				buttonOK.Left = (panelFormLicenceButtons.Width - (buttonOK.Width*2))/3;
				buttonExit.Left = ((buttonOK.Left*2) + (buttonOK.Width));
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Visits children before their parent and selects any node whose FullPath equals Path
		/// exactly. Selecting fires AfterSelect, which fills the text box. If no node matches,
		/// nothing is selected.
		/// </summary>
		private void TreeViewFoldersSearch(TreeNode TreeViewFoldersNode,string Path)
		{
			int i,t;
			t = TreeViewFoldersNode.GetNodeCount(false);
			for(i=0;i<t;i++)
			{
				TreeViewFoldersSearch(TreeViewFoldersNode.Nodes[i],Path);
			}
			if(TreeViewFoldersNode.FullPath == Path)
			{
				treeViewFolders.SelectedNode = TreeViewFoldersNode;
				treeViewFolders.SelectedNode.EnsureVisible();
				treeViewFolders.Show();
			}
		}

		private void treeViewFolders_AfterSelect(object sender,TreeViewEventArgs e)
		{
			textBoxPath.Text = treeViewFolders.SelectedNode.FullPath;
			textBoxPath.Update();
		}

	}
	#endregion
}
