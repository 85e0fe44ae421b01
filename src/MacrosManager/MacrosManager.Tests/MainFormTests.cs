/*
 * Runs the add-in the way its host would, using a proxy _DTE that answers only the calls the
 * add-in makes. Each test connects a fresh Connect, writes or removes the macro XML, runs the
 * command through QueryStatus and Exec, and checks the tree in the window that opens. A timer
 * closes each message box as it appears and counts it, so tests assert how many problems were
 * reported without anyone clicking. Dispose disconnects the add-in and deletes the XML so the next
 * test starts clean.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;
using Xunit;

namespace MacrosManager.Tests
{
	public class MainFormTests : IDisposable
	{
		private string xmlPath=Path.Combine(Application.StartupPath,"MacrosManager_Macros.xml");
		private VisualStudio.VisualStudio vs=new VisualStudio.VisualStudio(typeof(Connect).FullName);
		private Connect addIn=new Connect();
		private StringWriter output=new StringWriter();
		private Timer timer=new Timer();
		/// <summary>
		/// Message boxes closed by the timer so far, which tests compare with the number of reports
		/// they expect.
		/// </summary>
		private int messages=0;

		public MainFormTests()
		{
			object dte=vs.GetTransparentProxy();
			Array custom=new object[0];
			addIn.OnConnection(dte,ext_ConnectMode.ext_cm_UISetup,dte,ref custom);
			// The proxy prints each ExecuteCommand call to the console, so capturing it shows
			// which macro was run.
			Console.SetOut(output);
			timer.Interval=50;
			// The tick runs on the UI thread, and a message box's modal loop keeps pumping
			// messages, so a box shown during Exec or a click is closed and counted before that
			// call returns.
			timer.Tick+=delegate
			{
				// Walks backwards because closing a form removes it from OpenForms.
				for (int i=Application.OpenForms.Count-1;i>=0;i--)
				{
					if (Application.OpenForms[i].GetType().Name=="MessageBoxForm")
					{
						Application.OpenForms[i].Close();
						messages++;
					}
				}
			};
			timer.Start();
		}

		public void Dispose()
		{
			timer.Dispose();
			Array custom=new object[0];
			addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown,ref custom);
			File.Delete(xmlPath);
		}

		private TreeView Exec()
		{
			vsCommandStatus status=vsCommandStatus.vsCommandStatusUnsupported;
			object text=null, varIn=null, varOut=null;
			bool handled=false;
			addIn.QueryStatus(vs.Command,vsCommandStatusTextWanted.vsCommandStatusTextWantedNone,ref status,ref text);
			Assert.Equal(vsCommandStatus.vsCommandStatusSupported|vsCommandStatus.vsCommandStatusEnabled,status);
			addIn.Exec(vs.Command,vsCommandExecOption.vsCommandExecOptionDoDefault,ref varIn,ref varOut,ref handled);
			Assert.True(handled);
			return (TreeView)Application.OpenForms["MainForm"].Controls[0];
		}

		[Fact]
		public void CommandOpensOneWindowWithTheTreeAndUnloadingClosesIt()
		{
			File.WriteAllText(xmlPath,"<Root><Folder Name='A'><Folder Name='B'><Macro Name='M' MacroStrongName='Macros.A.B.M' ImageIndex='1'/></Folder></Folder><Macro Name='N' MacroStrongName='Macros.N' ImageIndex='0'/></Root>");
			// A second Exec must reuse the open window rather than open another.
			Exec();
			TreeView tree=Exec();
			Assert.Single(Application.OpenForms);
			Assert.Equal(0,messages);
			// FullPath joins node texts with the TreeView's default backslash, so A\B\M is macro M
			// inside folder B inside folder A.
			Assert.Equal(@"A\B\M",tree.Nodes[0].Nodes[0].Nodes[0].FullPath);
			Assert.True(tree.Nodes[0].Nodes[0].IsExpanded);
			Assert.Equal("Macros.A.B.M",tree.Nodes[0].Nodes[0].Nodes[0].Tag);
			Assert.Equal("Macros.N",tree.Nodes[1].Tag);
			Array custom=new object[0];
			addIn.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed,ref custom);
			Assert.False(MainForm.IsAlive);
			Assert.Empty(Application.OpenForms);
		}

		[Fact]
		public void FirstRunWritesTheModelOrSaysItCannot()
		{
			File.Delete(xmlPath);
			TreeView tree=Exec();
			// With no XML file, one message is shown and the file is written holding the sample
			// tree.
			Assert.Equal(1,messages);
			Assert.True(File.Exists(xmlPath));
			Assert.Equal(@"Samples\Utilities\TurnOnLineNumbers",tree.Nodes[0].Nodes[0].Nodes[0].FullPath);
			tree.FindForm().Close();
			File.Delete(xmlPath);
			// A directory at the XML path can be neither read nor written, so the tree comes up
			// empty and three more messages appear, taking the count from 1 to 4.
			Directory.CreateDirectory(xmlPath);
			try
			{
				Assert.Empty(Exec().Nodes);
				Assert.Equal(4,messages);
			}
			finally
			{
				// Must go before Dispose, whose File.Delete cannot remove a directory.
				Directory.Delete(xmlPath);
			}
		}

		[Fact]
		public void BadNodesAndBadXmlAreReported()
		{
			File.WriteAllText(xmlPath,"<Root><Folder/><Folder Name='A'><Macro Name='M' MacroStrongName='X' ImageIndex='x'/><Macro Name='N' MacroStrongName='Y' ImageIndex='0'/></Folder><Macro Name='O' MacroStrongName='Z' ImageIndex='0'/></Root>");
			TreeView tree=Exec();
			// The nameless Folder and macro M, whose ImageIndex x is not a number, are both
			// dropped with two reports between them, so A keeps only N and O is second at the
			// root.
			Assert.Equal(2,messages);
			Assert.Equal(@"A\N",((TreeNode)Assert.Single(tree.Nodes[0].Nodes)).FullPath);
			Assert.Equal("O",tree.Nodes[1].Text);
			tree.FindForm().Close();
			File.WriteAllText(xmlPath,"<Root>");
			// XML that does not parse gives an empty tree and one more report.
			Assert.Empty(Exec().Nodes);
			Assert.Equal(3,messages);
		}

		[Fact]
		public void DoubleClickRunsTheSelectedMacroAndClosesButNotOnAFolder()
		{
			File.WriteAllText(xmlPath,"<Root><Folder Name='F'/><Macro Name='M' MacroStrongName='Macros.M' ImageIndex='0'/></Root>");
			TreeView tree=Exec();
			// OnDoubleClick is protected, so reflection raises the event without mouse input.
			MethodInfo doubleClick=typeof(Control).GetMethod("OnDoubleClick",BindingFlags.NonPublic|BindingFlags.Instance);
			tree.SelectedNode=null;
			doubleClick.Invoke(tree,new object[] { EventArgs.Empty });
			tree.SelectedNode=tree.Nodes[0];
			doubleClick.Invoke(tree,new object[] { EventArgs.Empty });
			// Double-clicking with no selection, or on a folder, runs nothing and leaves the
			// window open.
			Assert.Equal("",output.ToString());
			Assert.True(MainForm.IsAlive);
			tree.SelectedNode=tree.Nodes[1];
			doubleClick.Invoke(tree,new object[] { EventArgs.Empty });
			// A macro node passes its Tag to ExecuteCommand with empty arguments, then closes the
			// window.
			Assert.Equal("ExecuteCommand(Macros.M, \"\")"+Environment.NewLine,output.ToString());
			Assert.False(MainForm.IsAlive);
			Assert.NotSame(tree,Exec());
		}

		[Fact]
		public void LinkOpensTheXmlInNotepadOrSaysItCannot()
		{
			File.WriteAllText(xmlPath,"<Root/>");
			string dir=Directory.CreateDirectory(Path.Combine(Path.GetTempPath(),"MacrosManager.Tests")).FullName;
			string args=Path.Combine(dir,"args");
			// The script, named notepad.exe, writes its first argument (the path it was asked to
			// open) to the args file.
			File.WriteAllText(Path.Combine(dir,"notepad.exe"),"#!/bin/sh\necho \"$1\" >"+args+"\n");
			System.Diagnostics.Process.Start("chmod","+x "+Path.Combine(dir,"notepad.exe")).WaitForExit();
			Control link=Exec().FindForm().Controls[1].Controls[0];
			MethodInfo linkClicked=typeof(LinkLabel).GetMethod("OnLinkClicked",BindingFlags.NonPublic|BindingFlags.Instance);
			string path=Environment.GetEnvironmentVariable("PATH");
			try
			{
				// Putting the temporary directory first in PATH makes starting notepad.exe find
				// the script.
				Environment.SetEnvironmentVariable("PATH",dir+":"+path);
				linkClicked.Invoke(link,new object[] { new LinkLabelLinkClickedEventArgs(null) });
				// The script runs in another process, so this waits up to five seconds for a
				// complete line.
				System.Threading.SpinWait.SpinUntil(() => File.Exists(args) && File.ReadAllText(args).EndsWith("\n"),5000);
				Assert.Equal(xmlPath+"\n",File.ReadAllText(args));
				Assert.Equal(0,messages);
				// A PATH naming a missing directory makes the launch fail, which must show exactly
				// one message.
				Environment.SetEnvironmentVariable("PATH",Path.Combine(dir,"none"));
				linkClicked.Invoke(link,new object[] { new LinkLabelLinkClickedEventArgs(null) });
				Assert.Equal(1,messages);
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH",path);
				Directory.Delete(dir,true);
			}
		}
	}
}
