using System;
using System.Diagnostics;
using System.Windows;

namespace X_55_Rhino_Profiler
{
	public partial class App : System.Windows.Application
	{
		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			this.StartupUri = new System.Uri("ProfilerWindow.xaml", System.UriKind.Relative);
		}
		
		[System.STAThreadAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		[System.Diagnostics.DebuggerNonUserCode()]
		public static void Main()
		{
			App app = new App();
			app.InitializeComponent();
			app.Run();
		}
	}
}
