/*
 * Shows the macros listed in an XML file as a tree and runs the one double-clicked through the
 * host environment's ExecuteCommand. On load, if the file is missing beside the executable, it is
 * first written from a template embedded in the assembly. Nodes are built from the children of the
 * Root element, recursing into every child element; only Macro elements get a command name in Tag
 * and an icon index. A static pseudo-singleton keeps one window: GetInstance caches it, Load marks
 * it alive and Closed clears both before disposing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Reflection;
using EnvDTE;


namespace MacrosManager
{
	public class MainForm : System.Windows.Forms.Form
	{

		private System.Windows.Forms.ImageList imageList1;

		/// <summary> 
		/// Variable nécessaire au concepteur.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Shared cache used by GetInstance; reset to null on close so the next call builds a new
		/// window.
		/// </summary>
		private static MainForm thisInstance=null;
		/// <summary>
		/// True only between Load and Closed, so it tells whether a window is on screen.
		/// </summary>
		private static bool isAlive=false;
		private System.Windows.Forms.TreeView tvMacros;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.LinkLabel lblFichierXML;
		private string XmlPath="";
		private EnvDTE._DTE app=null;

		public MainForm(EnvDTE._DTE appli)
		{
			//
			// Requis pour la prise en charge du Concepteur Windows Forms
			//
			InitializeComponent();

			// The XML file always sits in the application's startup folder, not the current
			// directory.
			XmlPath=Path.Combine(Application.StartupPath,"MacrosManager_Macros.xml");
			app=appli;
		}

		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Code généré par le concepteur Windows Form
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.tvMacros = new System.Windows.Forms.TreeView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.lblFichierXML = new System.Windows.Forms.LinkLabel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tvMacros
			// 
			this.tvMacros.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvMacros.ImageList = this.imageList1;
			this.tvMacros.Location = new System.Drawing.Point(0, 0);
			this.tvMacros.Name = "tvMacros";
			this.tvMacros.SelectedImageIndex = 1;
			this.tvMacros.Size = new System.Drawing.Size(552, 454);
			this.tvMacros.TabIndex = 0;
			this.tvMacros.DoubleClick += new System.EventHandler(this.tvMacros_DoubleClick);
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.lblFichierXML);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 454);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(552, 48);
			this.panel1.TabIndex = 1;
			// 
			// lblFichierXML
			// 
			this.lblFichierXML.Location = new System.Drawing.Point(360, 16);
			this.lblFichierXML.Name = "lblFichierXML";
			this.lblFichierXML.Size = new System.Drawing.Size(184, 23);
			this.lblFichierXML.TabIndex = 0;
			this.lblFichierXML.TabStop = true;
			this.lblFichierXML.Text = "Open XML file with notepad";
			this.lblFichierXML.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblFichierXML_LinkClicked);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(552, 502);
			this.Controls.Add(this.tvMacros);
			this.Controls.Add(this.panel1);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Macros Manager";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Closed += new System.EventHandler(this.MainForm_Closed);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Returns the cached window when one exists, so the passed host object is used only on the
		/// first call after a close.
		/// </summary>
		public static MainForm GetInstance(EnvDTE._DTE app)
		{
			if (thisInstance==null)
				return(thisInstance= new MainForm(app));
			else
				return(thisInstance);
		}

		private void MainForm_Closed(object sender, System.EventArgs e)
		{
			// Clearing both statics before Dispose lets GetInstance create a fresh window next
			// time.
			thisInstance=null;
			IsAlive=false;
			this.Dispose();
		}
		public static bool IsAlive
		{
			get
			{
				return isAlive;
			}
			set
			{
				isAlive=value;
			}
		}
		private void initPseudoSingleton()
		{
			thisInstance			= this;
			IsAlive	= true;
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			bool bLoadNodes=true;
			try
			{
				// Sets the statics here as well, so a window built with the constructor directly
				// is still tracked.
				initPseudoSingleton();
				if (!File.Exists(XmlPath))
				{
					MessageBox.Show("Le fichier "+XmlPath+" n'est pas dans le répertoire de l'application... Un fichier modèle va être crée!");
					if (!CreateXmlFromModel())
					{
						MessageBox.Show("Impossible de créer le fichier XML...");
						bLoadNodes=false;
					}				
				}
				// When the template could not be written, the tree stays empty rather than failing
				// on a missing file.
				if (bLoadNodes)
				{
					LoadNodesFromXML();
					tvMacros.ExpandAll();
				}	
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}

		}

		private bool CreateXmlFromModel()
		{
			StreamReader readerModel=null;
			StreamWriter writerXML=null;
			Stream myStream=null;
			string ligne="";
			try
			{

				Assembly myAssembly = Assembly.GetExecutingAssembly();
				// The resource name is the default namespace plus the file name; if it is not
				// found the stream is null and the StreamReader constructor throws, so the method
				// returns false.
				myStream=myAssembly.GetManifestResourceStream("MacrosManager.MacrosManager_Macros.xml");
				readerModel=new StreamReader(myStream);
				writerXML=new StreamWriter(XmlPath,false);
				// Copies line by line, so the file ends with a newline even if the template does
				// not.
				while((ligne=readerModel.ReadLine())!=null)
					writerXML.WriteLine(ligne);

				return(true);
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
				return(false);
			}
			finally
			{
				if (readerModel!=null)
					readerModel.Close();
				// Closing the writer flushes the copied text to disk; this runs after the return
				// value is chosen.
				if (writerXML!=null)
					writerXML.Close();
				if (myStream!=null)
					myStream.Close();
			}
		}

		private void AddSubNodes(TreeNode tnParent,System.Xml.XmlNode xmlNode)
		{
			TreeNode tn = null;
			string strMacroStrongName="";
			for (int i=0;i<xmlNode.ChildNodes.Count;i++)
			{
				try
				{
					// A child with no Name attribute throws here; the message is shown and that
					// child with its subtree is skipped, while its siblings still load.
					tn = new TreeNode(xmlNode.ChildNodes[i].Attributes["Name"].Value);
					if (xmlNode.ChildNodes[i].Name=="Macro")
					{
						strMacroStrongName=xmlNode.ChildNodes[i].Attributes["MacroStrongName"].Value;
						tn.Tag=strMacroStrongName;
						tn.ImageIndex=int.Parse(xmlNode.ChildNodes[i].Attributes["ImageIndex"].Value);
					}

					// Recurses before adding, so each node is complete when it joins its parent.
					AddSubNodes(tn, xmlNode.ChildNodes[i]);
					tnParent.Nodes.Add(tn);
				}
				catch(Exception ex)
				{			
					MessageBox.Show(ex.Message);
				}
			}
		}
		private void LoadNodesFromXML()
		{
			tvMacros.Nodes.Clear();
			XmlDocument xmldoc=null;
			TreeNode tn = null;
			string strMacroStrongName="";

			try
			{
				xmldoc=new XmlDocument();
				// With no resolver, external references such as a DTD are not fetched during load.
				xmldoc.XmlResolver=null;
				xmldoc.Load(XmlPath);
				foreach(XmlNode nodeCourant in xmldoc.ChildNodes)
				{
					// Only elements named Root at document level contribute top-level nodes;
					// others are ignored.
					if (nodeCourant.Name=="Root")
					{
						for (int i=0;i<nodeCourant.ChildNodes.Count;i++)
						{
							try
							{
								tn = new TreeNode(nodeCourant.ChildNodes[i].Attributes["Name"].Value);
								if (nodeCourant.ChildNodes[i].Name=="Macro")
								{
									strMacroStrongName=nodeCourant.ChildNodes[i].Attributes["MacroStrongName"].Value;
									tn.Tag=strMacroStrongName;
									tn.ImageIndex=int.Parse(nodeCourant.ChildNodes[i].Attributes["ImageIndex"].Value);
								}

								AddSubNodes(tn, nodeCourant.ChildNodes[i]);
								tvMacros.Nodes.Add(tn);
							}
							catch(Exception ex)
							{			
								MessageBox.Show(ex.Message);
							}
						}
					}
				}
			}
			catch (Exception er)
			{
				MessageBox.Show(er.Message);
			}
		}

		private void tvMacros_DoubleClick(object sender, System.EventArgs e)
		{
			// Folder nodes have no Tag, so double-clicking them does nothing and keeps the window
			// open.
			if (tvMacros.SelectedNode==null || tvMacros.SelectedNode.Tag==null)
				return;
			string strMacroStrongName=(string)tvMacros.SelectedNode.Tag;
			try
			{
				app.ExecuteCommand(strMacroStrongName,"");

			}
			catch(Exception er)
			{
				MessageBox.Show(er.Message);
			}
			finally
			{
				// The window closes after a macro runs, whether or not the command succeeded.
				this.Close();
			}
		}

		private void lblFichierXML_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				// Opens the same file the tree was read from; edits show only after the window is
				// reopened.
				System.Diagnostics.Process.Start("notepad.exe",XmlPath);
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

	}
}
