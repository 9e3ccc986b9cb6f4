using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Thrift.Server;

namespace Synonor.Drademex.Standardize.Standalone
{
	[DesignerCategory("")]
	public class Service : ServiceBase
	{
    /// <summary>
    /// Both are set in OnStart and cleared in OnStop.
    /// </summary>
    private CancellationTokenSource tokenSource;
    private Task serverTask;

		public Service()
		{
			this.InitializeComponent();
			this.ServiceName = "DrademexStandardizeServer";
			this.CanStop = true;
		}

    #region Service Private Methods

    /// <summary>
		/// When implemented in a derived class, executes when a Start command is sent to the service by the Service Control Manager (SCM) or when the operating system starts (for a service that starts automatically). Specifies actions to take when the service starts.
		/// </summary>
		/// <param name="args">Data passed by the start command.</param>
		protected override void OnStart(string[] args)
		{
			this.tokenSource = new CancellationTokenSource();
			// CreateServer ends the process on failure, so RunAsync is only reached with a built
			// server.
			this.serverTask = this.CreateServer().RunAsync(this.tokenSource.Token);
			this.serverTask.ContinueWith(t =>
			{
				this.EventLog.WriteEntry(
					"DrademexStandardize Service server stopped: " + t.Exception.GetBaseException().Message,
					System.Diagnostics.EventLogEntryType.Error);
				this.ExitCode = -1;
				Environment.Exit(-1);
			}, TaskContinuationOptions.OnlyOnFaulted);
		}

		/// <summary>
		/// When implemented in a derived class, executes when a Stop command is sent to the service by the SCM. 
		/// </summary>
		protected override void OnStop()
		{
			// Cancelling asks the server loop to stop. The task is not awaited, so OnStop can
			// return before the loop ends.
			this.tokenSource.Cancel();
			this.tokenSource.Dispose();
			this.tokenSource = null;
			this.serverTask = null;
		}

		#endregion

		#region Server Initilization

		private TServer CreateServer()
		{
			TServer server = null;
			try
			{
				server = DrademexInitialize.CreateServer();
			}
			catch (Exception ex)
			{
				// Logs why start-up failed and then ends the process with -1, since a service
				// without a server has nothing to run.
				this.EventLog.WriteEntry(
					"Unable to start DrademexStandardize Service: " + ex.Message,
					System.Diagnostics.EventLogEntryType.Error);
				this.ExitCode = -1;
				Environment.Exit(-1);
			}

			return server;
		}

		#endregion

		#region Designers Container

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.ServiceName = "Service1";
		}

		#endregion
	}
}
