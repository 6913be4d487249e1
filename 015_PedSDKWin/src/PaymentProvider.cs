/*
 * Wraps a natively allocated payment provider in a managed, disposable class. The constructor
 * allocates a native block, builds the provider in it with the mock flag, and records itself as
 * the static Instance. Callers then pass host-side delegates through setCallbacks, which stores
 * them in fields before it calls setProviderCallbacks. Dispose releases the native provider
 * through ReleaseNativeProvider.
 */
using System;
using System.Runtime.InteropServices;
 
namespace PedSDK_Win
{
	public sealed partial class PaymentProvider : IDisposable
	{
		private bool mock;

		/// <summary>
		/// Pointer to the native provider, or null if the 8-byte allocation returned null.
		/// </summary>
		private unsafe LORDERIOPaymentProvider7* paymentProvider;

		/// <summary>
		/// Only the disposing path releases the native provider; a false argument does nothing.
		/// </summary>
		protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				ReleaseNativeProvider();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public unsafe PaymentProvider([MarshalAs(UnmanagedType.U1)] bool mock)
		{
			this.mock = mock;
			// Allocates an 8-byte native block, and the provider is constructed in place inside
			// it.
			LORDERIOPaymentProvider7* allocated = (LORDERIOPaymentProvider7*)NativeModule.@new(8u);
			LORDERIOPaymentProvider7* created = null;
			bool constructed = false;
			try
			{
				if (allocated != null)
				{
					created = NativeModule.ConstructPaymentProvider(allocated, mock);
				}
				constructed = true;
			}
			finally
			{
				// If construction throws, the block is freed before the exception propagates; if
				// construction succeeds, the block is kept.
				if (!constructed)
				{
					NativeModule.delete((void*)allocated, 8u);
				}
			}
			this.paymentProvider = created;
			// Each new instance replaces the previous one as the static Instance.
			PaymentProvider.m_Instance = this;
		}

		/// <summary>
		/// The delegates are held in fields, so they stay reachable for as long as this object is.
		/// </summary>
		private CallbackDelegate m_CallbackDelegate;

		private EventDelegate m_EventDelegate;

		private PedWriteDelegate m_PedWriteDelegate;

		private PedReadDelegate m_PedReadDelegate;

		private DeviceInfoDelegate m_DeviceInfoDelegate;

		private GetFromVaultDelegate m_GetFromVaultDelegate;

		private SetToVaultDelegate m_SetToVaultDelegate;

		private WriteDataFileDelegate m_WriteDataFileDelegate;

		private ReadDataFileDelegate m_ReadDataFileDelegate;

		private HostCommDelegate m_HostCommDelegate;

		private static PaymentProvider m_Instance;

		public static PaymentProvider Instance
		{
			get
			{
				return PaymentProvider.m_Instance;
			}
		}

		public void setCallbacks(EventDelegate eventDelegate, PedWriteDelegate pedWriteDelegate, PedReadDelegate pedReadDelegate, HostCommDelegate hostCommDelegate, DeviceInfoDelegate deviceInfoDelegate, SetToVaultDelegate setToVaultDelegate, GetFromVaultDelegate getFromVaultDelegate, WriteDataFileDelegate writeDataFileDelegate, ReadDataFileDelegate readDataFileDelegate, CallbackDelegate CallbackDelegate)
		{
			this.m_EventDelegate = eventDelegate;
			this.m_PedWriteDelegate = pedWriteDelegate;
			this.m_PedReadDelegate = pedReadDelegate;
			this.m_DeviceInfoDelegate = deviceInfoDelegate;
			this.m_GetFromVaultDelegate = getFromVaultDelegate;
			this.m_SetToVaultDelegate = setToVaultDelegate;
			this.m_WriteDataFileDelegate = writeDataFileDelegate;
			this.m_ReadDataFileDelegate = readDataFileDelegate;
			this.m_HostCommDelegate = hostCommDelegate;
			this.m_CallbackDelegate = CallbackDelegate;
			// This call runs only after every delegate field has been assigned.
			setProviderCallbacks();
		}
	}
}
