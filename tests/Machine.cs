using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using GBConfig;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// A fresh stand-in machine for each test: the sandbox's games and browsers in a new folder,
	/// which is also the working folder, holding an empty Map Records folder.
	/// </summary>
	public static class Machine
	{
		static readonly string[] userKeys = { @"software\mapdownloader", @"software\2015", @"Software\UDP Soft", @"Software\GameSpy" };
		static readonly string[] machineKeys = { @"Software\EA Games", @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\xfire.exe" };

		public static string make()
		{
			string dir = Path.Combine(Path.GetTempPath(), "mdtest-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "mdtest-registry"));
			foreach (string key in userKeys) Registry.CurrentUser.DeleteSubKeyTree(key, false);
			foreach (string key in machineKeys) Registry.LocalMachine.DeleteSubKeyTree(key, false);
			Stubs.Sandbox.make(dir);
			Directory.CreateDirectory(dir + "/Map Records");
			Environment.CurrentDirectory = dir;
			return dir;
		}

		public static void waitFor(Func<bool> done, int seconds = 30)
		{
			for (int i = 0; i < seconds * 20 && !done(); i++) Thread.Sleep(50);
			Xunit.Assert.True(done(), "timed out");
		}
	}

	/// <summary>
	/// A program's form (GBConfig's unless another is given) run as its Main runs it, on its own
	/// STA thread; for GBConfig, until the start-up checks have finished.
	/// </summary>
	public class Running : IDisposable
	{
		public Form form;
		Thread thread;

		public Running(bool waitForControls = true, Func<Form> start = null)
		{
			ManualResetEvent loaded = new ManualResetEvent(false);
			thread = new Thread(() =>
			{
				form = start == null ? new Interface() : start();
				form.Load += (s, e) => loaded.Set();
				Application.Run(form);
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			loaded.WaitOne();
			if (waitForControls)
			{
				Machine.waitFor(() => find<ListBox>("browsers").Enabled);
				// lets enableControls finish filling the first browser's titles on the form's thread
				ui(() => { });
			}
		}

		public void waitForExit()
		{
			Xunit.Assert.True(thread.Join(60000), "still running");
		}

		public T find<T>(string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		public Label message
		{
			get { return form.Controls.OfType<Label>().Single(); }
		}

		public void ui(Action a)
		{
			form.Invoke(a);
		}

		public void Dispose()
		{
			if (thread.IsAlive) ui(() => form.Close());
			thread.Join();
		}
	}
}
