/*
 * Base for screens with a toolbar. OnCreate inflates the layout that the subclass returns from
 * getLayoutResource and then looks up the toolbar inside it. getToolbar and setActionBarIcon
 * therefore work only after the base OnCreate has run.
 */
using Android.OS;
using Android.Widget;
using Android.Support.V7.App;

namespace CylaNo
{
	// the screens with the toolbar
	public abstract class BaseActivity : AppCompatActivity
	{
		private Android.Support.V7.Widget.Toolbar toolbar;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (getLayoutResource ());
			toolbar = FindViewById<Android.Support.V7.Widget.Toolbar> (Resource.Id.toolbar);
		}
		protected abstract int getLayoutResource ();
		public Android.Support.V7.Widget.Toolbar getToolbar ()
		{
			return toolbar;
		}
		/// <summary>
		/// Each of the four image views must exist inside the toolbar layout, because FindViewById
		/// returns null for a missing id.
		/// </summary>
		public void setActionBarIcon (int impostazioni, int logo, int notifiche, int aggiorna)
		{
			toolbar.FindViewById<ImageView> (Resource.Id.MenuIconMag).SetImageResource (impostazioni);
			toolbar.FindViewById<ImageView> (Resource.Id.MenuIconMag2).SetImageResource (logo);
			toolbar.FindViewById<ImageView> (Resource.Id.NotIcon).SetImageResource (notifiche);
			toolbar.FindViewById<ImageView> (Resource.Id.relIconMsg).SetImageResource (aggiorna);
		}
	}
}
