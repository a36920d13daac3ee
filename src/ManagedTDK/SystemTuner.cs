/*
 * Checks five system settings (defrag, RST cache, ReadyBoost, SuperFetch and DIPM) through native
 * config objects and can change those that are not optimal. scan resets status, starts a fresh
 * SystemTunerItems list and fills it on the background worker with one item per setting;
 * runWorkerCompleted then records completion and raises OnStopped. execute optimizes each
 * non-optimal setting on the caller's thread, then starts a scan so the list reflects the new
 * state. Dispose or the finalizer deletes all five native objects.
 */
using Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ManagedTDK
{
	public partial class SystemTuner : Interfaces.ISystemTuner, IDisposable
	{
		private bool isDisposed = false;
		private bool isPortable;
		private BackgroundWorker worker;
		private List<Interfaces.IDevice> devices;
		private unsafe tdk.features.system_tuner.ConfigDefrag* configDefrag;
		private unsafe tdk.features.system_tuner.ConfigRSTCache* configRSTCache;
		private unsafe tdk.features.system_tuner.ConfigReadyBoost* configReadyBoost;
		private unsafe tdk.features.system_tuner.ConfigSuperFetch* configSuperfetch;
		private unsafe tdk.features.system_tuner.ConfigDIPM* configDIPM;

		/// <summary> 
		/// Initializes a new instance of the <see cref="SystemTuner"/> class. 
		/// </summary>
		/// <param name="devices">The PC's drives.</param>
		/// <param name="isPortable">Whether the PC is portable, which decides the optimal DIPM setting.</param>
		public unsafe SystemTuner(List<Interfaces.IDevice> devices, [MarshalAs(UnmanagedType.U1)] bool isPortable)
		{
			this.devices = devices;
			this.isPortable = isPortable;
			this.configDefrag = Module1.fopen_ConfigDefrag();
			this.configRSTCache = Module1.fopen_ConfigRSTCache();
			this.configReadyBoost = Module1.fopen_ConfigReadyBoost();
			this.configSuperfetch = Module1.fopen_ConfigSuperFetch();
			this.configDIPM = Module1.fopen_ConfigDIPM(this.isPortable);
			// The worker is always created because scan uses it unconditionally;
			// runWorkerCompleted hides the inherited handler with new.
			this.worker = new BackgroundWorker();
			this.worker.DoWork += new DoWorkEventHandler(doWork);
			this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(runWorkerCompleted);
		}

		~SystemTuner()
		{
			Dispose(false);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		public sealed override void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
				DisposeManagedResources();
			else
				DisposeUnmanagedResources();
		}

		private void DisposeManagedResources()
		{
			if (!this.isDisposed)
			{
				// Dispose managed resources
				worker?.Dispose();

				DisposeUnmanagedResources();
				this.isDisposed = true;
			}
		}

		private unsafe void DisposeUnmanagedResources()
		{
			Module1.delete(this.configDefrag);
			this.configDefrag = null;
			Module1.delete(this.configRSTCache);
			this.configRSTCache = null;
			Module1.delete(this.configReadyBoost);
			this.configReadyBoost = null;
			Module1.delete(this.configSuperfetch);
			this.configSuperfetch = null;
			Module1.delete(this.configDIPM);
			this.configDIPM = null;
		}

		/// <summary>
		/// tunes each setting that is not optimal, then scans again
		/// </summary>
		public override unsafe void execute()
		{
			// Each setting is checked before optimizing, so settings already optimal are left
			// untouched; these checks and changes run synchronously and do not consult IsCanceled.
			if (!Module1.isOptimal_ConfigDefrag(this.configDefrag))
				Module1.optimize_ConfigDefrag(this.configDefrag);
			if (!Module1.isOptimal_ConfigRSTCache(this.configRSTCache))
				Module1.optimize_ConfigRSTCache(this.configRSTCache);
			if (!Module1.isOptimal_ConfigReadyBoost(this.configReadyBoost))
				Module1.optimize_ConfigReadyBoost(this.configReadyBoost);
			if (!Module1.isOptimal_ConfigSuperFetch(this.configSuperfetch))
				Module1.optimize_ConfigSuperFetch(this.configSuperfetch);
			if (!Module1.isOptimal_ConfigDIPM(this.configDIPM))
				Module1.optimize_ConfigDIPM(this.configDIPM);
			// scan runs asynchronously, so execute returns before the refreshed items are filled;
			// if a scan is already running, this call starts nothing.
			scan();
		}

		public override void cancel()
		{
			this.IsCanceled = true;
		}

		/// <summary>
		/// scans the Pc and populates optimization items
		/// </summary>
		public override void scan()
		{
			if (worker.IsBusy != true)
			{
				this.IsCanceled = false;
				this.IsComplete = false;
				IsRunning = true;
				OnStarted();
				// The list is created before RunWorkerAsync, so doWork appends to an empty list; a
				// caller holding the old list keeps the previous results.
				SystemTunerItems = new List<SystemTunerItem>();
				worker.RunWorkerAsync();
			}
		}

		private unsafe void doWork(object sender, DoWorkEventArgs e)
		{
			// Items are appended in a fixed order, Defrag first and DIPM last, one per native
			// config.
			SystemTunerItems.Add(new SystemTunerItem("Defrag", Module1.isOptimal_ConfigDefrag(this.configDefrag)));
			SystemTunerItems.Add(new SystemTunerItem("RST cache", Module1.isOptimal_ConfigRSTCache(this.configRSTCache)));
			SystemTunerItems.Add(new SystemTunerItem("ReadyBoost", Module1.isOptimal_ConfigReadyBoost(this.configReadyBoost)));
			SystemTunerItems.Add(new SystemTunerItem("SuperFetch", Module1.isOptimal_ConfigSuperFetch(this.configSuperfetch)));
			SystemTunerItems.Add(new SystemTunerItem("DIPM", Module1.isOptimal_ConfigDIPM(this.configDIPM)));
		}

		private new void runWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// A scan that ended with an error is not complete: its item list may be partial.
			this.IsComplete = e.Error == null;
			// IsRunning is cleared before OnStopped so handlers see the final state.
			this.IsRunning = false;
			OnStopped();
		}
	}
}
