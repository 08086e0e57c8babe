// Stand-in for the Gcm.Client component and Google's push service, whose messages come from the stand-in Device.
using System;
using System.Linq;
using System.Reflection;
using Android;
using Android.Content;
using Android.OS;

namespace Gcm.Client
{
	public static class GcmClient
	{
		/// <summary>
		/// Both checks do nothing in this stub, whereas the real client throws when the device or
		/// the manifest does not support push messaging.
		/// </summary>
		public static void CheckDevice(Context context) { }
		public static void CheckManifest(Context context) { }
		/// <summary>
		/// The real client registers with Google's service and receives the id back from it. This
		/// stub instead builds the id from the device serial and the first sender id, and delivers
		/// it to a newly created instance of the app's service.
		/// </summary>
		public static void Register(Context context, params string[] senderIds) =>
			Device.Current.Post(() => Consegna(context.GetType().Assembly, s => s.OnRegistered(context, Build.Serial + ":" + senderIds[0])));

		// The app's service is the T of its GcmBroadcastReceiverBase<T>.
		internal static void Consegna(Assembly app, Action<GcmServiceBase> azione) => azione((GcmServiceBase)Activator.CreateInstance(app.GetTypes()
			.Select(t => t.BaseType).First(b => b is { IsGenericType: true } && b.GetGenericTypeDefinition() == typeof(GcmBroadcastReceiverBase<>)).GetGenericArguments()[0]));
	}

	public abstract class GcmBroadcastReceiverBase<T> where T : GcmServiceBase { }

	public abstract class GcmServiceBase : Android.App.Service
	{
		protected GcmServiceBase(params string[] senderIds) { }
		public override IBinder OnBind(Intent intent) => null;
		protected internal abstract void OnRegistered(Context context, string registrationId);
		protected internal abstract void OnUnRegistered(Context context, string registrationId);
		protected internal abstract void OnMessage(Context context, Intent intent);
		protected internal abstract void OnError(Context context, string errorId);
	}
}
