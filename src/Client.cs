/*
 * Base class for the terminal's server client. Its constructor switches the device into unattended
 * power mode, forces the device named "gpd0:" to full power, starts a background thread that
 * resets the system idle timer, and registers itself as the shared instance. Subclasses supply
 * login, order and command operations that return Deferred results. Close, or the finalizer,
 * releases the power requirement, leaves unattended mode and stops the reset thread.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using Common;
using static Common.Remoting;

namespace TaxiTerminal
{
	abstract class Client
	{
		public const int PPN_UNATTENDEDMODE = 3;

		[DllImport("coredll.dll")]
		public extern static bool PowerPolicyNotify(int dwMessage, bool dwData);

		public enum CedevicePowerStateState
		{
			PwrDeviceUnspecified = -1,
			D0,
			D1,
			D2,
			D3,
			D4
		}

		public const int POWER_NAME = 0x00000001;
		public const int POWER_FORCE = 0x00001000;
		[DllImport("coredll.dll", EntryPoint = "SetPowerRequirement", SetLastError = true)]
		public extern static IntPtr SetPowerRequirement(
		 string pvDevice,
		 CedevicePowerStateState deviceState,
		 uint deviceFlags,
		 string pvSystemState,
		 uint stateFlags);

		[DllImport("coredll.dll", SetLastError = true)]
		public extern static int ReleasePowerRequirement(IntPtr hPowerReq);

		[DllImport("coredll.dll")]
		public static extern void SystemIdleTimerReset();

		/// <summary>
		/// Set by the most recently constructed Client and returned by GetInstance, so it stays
		/// null until a subclass is created, and a second instance replaces the first.
		/// </summary>
		protected static Client instance;

		protected Order currentOrder;

		private IntPtr gpsPowerHandle;

		private Thread timerResetThread;

		/// <summary>
		/// Polled by the reset loop, so after Dispose sets it the thread exits within one 30-second
		/// sleep.
		/// </summary>
		private bool stopThread = false;

		public OrdersAddedDelegate onOrdersAdded;

		public OrdersRemovedDelegate onOrdersRemoved;

		public DistanceChangedDelegate onDistanceChanged;

		public GPSStatusChangedDelegate onGPSStatusChanged;

		protected NLog.Logger logger = NLog.LogManager.GetLogger("Common.Client");

		protected Client()
		{
			PowerPolicyNotify(PPN_UNATTENDEDMODE, true);
			// The flags combine to 0x1001, and no system state is given. The returned handle is
			// kept so Dispose can release it.
			gpsPowerHandle = SetPowerRequirement("gpd0:",
				CedevicePowerStateState.D0,
				POWER_NAME | POWER_FORCE,
				null,
				0);
			timerResetThread = new Thread(ResetIdleTimer);
			timerResetThread.IsBackground = true;
			timerResetThread.Start();
			instance = this;
		}

		public static Client GetInstance()
		{
			return instance;
		}

		public Order CurrentOrder
		{
			get { return currentOrder; }
			set { currentOrder = value; }
		}

		public abstract Deferred<bool> Login(string login, string pass);

		public abstract Deferred SetOrderStatus(Order order, OrderStatus status, int driveUp);

		public abstract Deferred SendCommand(string command);

		public abstract Deferred<Order> GetOrder(int orderId);

		private void ResetIdleTimer()
		{
			while (!stopThread)
			{
				SystemIdleTimerReset();
				// Resetting every 30 seconds keeps the idle timer from reaching any timeout longer
				// than that.
				Thread.Sleep(30000);
			}
		}

		/// <summary>
		/// The finalizer passes true and Close passes false. Only Close suppresses finalization, so
		/// cleanup does not run a second time from the finalizer.
		/// </summary>
		protected virtual void Dispose(bool finalizing)
		{
			stopThread = true;
			ReleasePowerRequirement(gpsPowerHandle);
			PowerPolicyNotify(PPN_UNATTENDEDMODE, false);
			if (!finalizing)
				GC.SuppressFinalize(this);
		}

		~Client()
		{
			// Exceptions are swallowed so that cleanup failures never escape the finalizer.
			try { Dispose(true); }
			catch { }
		}

		public void Close()
		{
			Dispose(false);
		}
	}
}
