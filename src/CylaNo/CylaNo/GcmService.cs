/*
 * Receives push messages and turns each one into a system notification that opens MainActivity
 * when tapped. GcmBroadcastReceiver names GcmService as its handler type and supplies the sender
 * ids that the service constructor passes on. On registration the token is stored on
 * MainActivity.Instance, so that activity must already exist. A message's title and url become the
 * notification text, and the url is also passed to MainActivity as an extra.
 */
using System;
using Android.App;
using Android.Content;
using Gcm.Client;

namespace CylaNo
{
	public class GcmBroadcastReceiver : GcmBroadcastReceiverBase<GcmService>
	{
		public static string[] SENDER_IDS = new string[] { "000000000000" };
	}

	public class GcmService : GcmServiceBase
	{
		/// <summary>
		/// This counter is shared by all messages and serves as both the PendingIntent request code
		/// and the notification id. Each message therefore gets its own notification and intent
		/// instead of replacing the previous one.
		/// </summary>
		private static int contatore = 0;

		public GcmService () : base (GcmBroadcastReceiver.SENDER_IDS)
		{
		}
		protected override void OnRegistered (Context context, string registrationId)
		{
			System.Console.WriteLine ("GCM registered: " + registrationId);
			MainActivity.Instance.PushToken = registrationId;
		}
		protected override void OnUnRegistered (Context context, string registrationId)
		{
			System.Console.WriteLine ("GCM unregistered: " + registrationId);
		}
		protected override void OnMessage (Context context, Intent intent)
		{
			string url = intent.GetStringExtra ("url");
			string title = intent.GetStringExtra ("title");
			System.Console.WriteLine ("GCM message: " + title + " " + url);
			Intent notificationIntent = new Intent (this, typeof(MainActivity));
			notificationIntent.PutExtra ("Notification", true);
			notificationIntent.PutExtra ("url", url);
			PendingIntent pendingIntent = PendingIntent.GetActivity (this, contatore, notificationIntent, PendingIntentFlags.UpdateCurrent);
			Notification.Builder builder = new Notification.Builder (this).SetContentTitle (title).SetContentText (url).SetSmallIcon (Resource.Drawable.ic_logo).SetContentIntent (pendingIntent).SetAutoCancel (true);
			NotificationManager notificationManager = (NotificationManager)GetSystemService (NotificationService);
			notificationManager.Notify (contatore++, builder.Build ());
		}
		protected override void OnError (Context context, string errorId)
		{
			System.Console.WriteLine ("GCM error: " + errorId);
		}
	}
}
