using System;
using System.IO;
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
		private int messages=0;

		public MainFormTests()
		{
			object dte=vs.GetTransparentProxy();
			Array custom=new object[0];
			addIn.OnConnection(dte,ext_ConnectMode.ext_cm_UISetup,dte,ref custom);
			Console.SetOut(output);
			timer.Interval=50;
			timer.Tick+=delegate
			{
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
			Exec();
			TreeView tree=Exec();
			Assert.Single(Application.OpenForms);
			Assert.Equal(0,messages);
			Assert.Equal(@"A\B\M",tree.Nodes[0].Nodes[0].Nodes[0].FullPath);
			Assert.True(tree.Nodes[0].Nodes[0].IsExpanded);
			Assert.Equal("Macros.A.B.M",tree.Nodes[0].Nodes[0].Nodes[0].Tag);
			Assert.Equal("Macros.N",tree.Nodes[1].Tag);
			Array custom=new object[0];
			addIn.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed,ref custom);
			Assert.False(MainForm.IsAlive);
			Assert.Empty(Application.OpenForms);
		}
	}
}
