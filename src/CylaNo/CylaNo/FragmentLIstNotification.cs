/*
 * Shows the list of notifications for this device, fetched from a REST endpoint, and opens a
 * tapped one in NotificationActivity. OnCreate sets up the toolbar, the three panels and the
 * adapter, then calls LoadData. The response arrives off the UI thread, so it is parsed on the UI
 * thread and appended to the list the adapter also holds, which then refreshes the rows. An empty
 * or failed response shows the text panel. The adapter builds one row per ListNot and downloads
 * each row's image once, keeping the bitmap on the item for later redraws.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Support.V7.App;
using Android.Text;
using Android.Graphics;
using Android.Util;
using RestSharp;
using System.Json;
using System.Net;
using System.Threading.Tasks;
using System.Collections.Generic;
using Android.Views;
        
namespace CylaNo
{
    [Activity(Label = "FragmentLIstNotification", Theme="@style/AppTheme",ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class FragmentLIstNotification : BaseActivity
    {
        public ImageView menuIcon;
        public ImageView backIcon;
        public ImageView notIcon;
        public ImageView relIcon;

        /// <summary>
        /// The adapter keeps this same list reference, so items added here appear in the ListView
        /// once NotifyDataSetChanged is called.
        /// </summary>
        private List<ListNot> notificationList = new List<ListNot>();
        private ListView list;
    
        private ListNotAdapter Adapter;
        /// <summary>
        /// LoadL (spinner), ListL (list) and TextL (empty message) act as alternatives: each branch
        /// of LoadData leaves exactly one of them visible.
        /// </summary>
        public RelativeLayout LoadL;
        public RelativeLayout ListL;
        public RelativeLayout TextL;

        protected override void OnCreate(Bundle bundle)
        {

            base.OnCreate(bundle);

            this.setActionBarIcon(Resource.Drawable.ic_settin, Resource.Drawable.ic_logo, Resource.Drawable.ic_not_off, Resource.Drawable.ic_aggiorna);
                        
            menuIcon = this.getToolbar().FindViewById<Android.Widget.ImageView>(Resource.Id.MenuIconMag);
            backIcon = this.getToolbar().FindViewById<Android.Widget.ImageView>(Resource.Id.MenuIconMag2);
            notIcon = this.getToolbar().FindViewById<Android.Widget.ImageView>(Resource.Id.NotIcon);
            relIcon = this.getToolbar().FindViewById<Android.Widget.ImageView>(Resource.Id.relIconMsg);
            relIcon.Visibility = ViewStates.Invisible;
            notIcon.Visibility = ViewStates.Invisible;

            menuIcon.Click += (c, e) =>
            {
                Intent i = new Intent(this, typeof(FragmentSettings));
                StartActivity(i);
                // Finishing here means the settings screen replaces this one rather than stacking
                // on top of it, so Back from settings will not return to this list.
                this.Finish();
            };

            backIcon.Click += (c, e) =>
            {
                Intent i = new Intent(this, typeof(HomePageActivity));
                StartActivity(i);
                this.Finish();
            };

            Typeface tf = Typeface.CreateFromAsset(this.Assets, "fonts/Lato.ttf");

            // Writes to the static HomePageActivity instance, so that activity must already have
            // set Instance before this screen is created.
            HomePageActivity.Instance.LastPg = 2;
            
            this.FindViewById<ProgressBar>(Resource.Id.progressBarLoad).IndeterminateDrawable.SetColorFilter(Color.Rgb(255,204,0), PorterDuff.Mode.Multiply);
            this.FindViewById<TextView>(Resource.Id.TxtView).Typeface = tf;
            LoadL = this.FindViewById<RelativeLayout>(Resource.Id.SpinL);
            ListL = this.FindViewById<RelativeLayout>(Resource.Id.LL);
            TextL = this.FindViewById<RelativeLayout>(Resource.Id.NotML);
            // Only the spinner is visible until the request completes.
            LoadL.Visibility = ViewStates.Visible;
            ListL.Visibility = ViewStates.Gone;
            TextL.Visibility = ViewStates.Gone;

            Adapter = new ListNotAdapter(this, notificationList);

            list = this.FindViewById<ListView>(Resource.Id.listViewLst);
            // The adapter is bound before LoadData runs, so the later NotifyDataSetChanged reaches
            // this ListView.
            list.Adapter=(Adapter);
            list.SetFooterDividersEnabled(false);
            list.SetHeaderDividersEnabled(false);
            // An alpha of 0 hides the divider lines between rows without removing them.
            list.Divider.SetAlpha(0);
            list.ItemClick += NotificationListItemClick;

            LoadData();
        }

        public void NotificationListItemClick(object sender, AdapterView.ItemClickEventArgs item)
        {
            selectItem(item.Position);
        }

        /// <summary>
        /// The position indexes notificationList directly. This works because no header views are
        /// added, so ListView positions match list indices.
        /// </summary>
        public void selectItem(int position)
        {
            Console.WriteLine(position);
            list.SetItemChecked(position, false);
            Intent launchIntent = new Intent(this, typeof(NotificationActivity));
            launchIntent.PutExtra("url", notificationList[position].Url);
            StartActivity(launchIntent);
        }

        public void LoadData()
        {
            RestClient rc = new RestClient("http://api.eventguide.example/");


            // The device serial forms part of the path, so the server returns the notifications
            // for this device only.
            RestRequest rr = new RestRequest("devices/" + Android.OS.Build.Serial + "/notifications?os=Android", Method.GET);

            foreach (Parameter p in rr.Parameters)
            {
                Console.WriteLine(p.Name + "|" + p.ContentType + "|" + p.Value + "|" + p.Type);
            }

            // The callback runs off the UI thread, which is why every view change below goes
            // through RunOnUiThread.
            rc.ExecuteAsync(rr, (s, e) =>
            {

                Console.WriteLine("Result ListNOT:" + s.StatusCode + "|" + s.Content);
                if (s.StatusCode == HttpStatusCode.OK)
                {

                    RunOnUiThread(() =>
                    {
                        List<ListNot> receivedList = new List<ListNot>();

                        // Each element must carry url, name, image and a category object with its
                        // own name. These map to the ListNot constructor as name, url, image,
                        // category.
                        foreach (JsonValue obj in JsonArray.Parse(s.Content))
                        {
                            string _url = (string)obj["url"];
                            string _name = (string)obj["name"];
                            string _image = (string)obj["image"];
                            string _category = (string)obj["category"]["name"];
                            receivedList.Add(new ListNot(_name, _url, _image, _category));
                        }

                        // An empty array gives the same screen as a non-OK status: the text panel.
                        if (receivedList.Count == 0)
                        {
                            LoadL.Visibility = ViewStates.Gone;
                            ListL.Visibility = ViewStates.Gone;
                            TextL.Visibility = ViewStates.Visible;
                        }

                        else
                        {
                            // Items are appended from last to first, so a response [A, B, C] is
                            // shown as C, B, A.
                            for (int si = receivedList.Count - 1; si >= 0; si--)
                            {
                                this.notificationList.Add(receivedList[si]);

                            }

                            Adapter.NotifyDataSetChanged();
                            LoadL.Visibility = ViewStates.Gone;
                            ListL.Visibility = ViewStates.Visible;
                        }

                    });

                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        LoadL.Visibility = ViewStates.Gone;
                        ListL.Visibility = ViewStates.Gone;
                        TextL.Visibility = ViewStates.Visible;
                    });
                }
            });

            
        }

        /// <summary>
        /// Back always returns to the home page and closes this screen, whatever the activity stack
        /// holds.
        /// </summary>
        public override void OnBackPressed()
        {
            Intent i = new Intent(this, typeof(HomePageActivity));
            StartActivity(i);
            this.Finish();
        }


        /// <summary>
        /// With Orientation and ScreenSize declared in ConfigurationChanges, rotation calls this
        /// method instead of recreating the activity, so the loaded list survives.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

        protected override int getLayoutResource()
        {
            return Resource.Layout.ListNotLayout;
        }

    }

    /// <summary>
    /// Renders ListNot items as rows, using the owning activity for assets and its layout inflater.
    /// </summary>
    public class ListNotAdapter : BaseAdapter
    {

        FragmentLIstNotification super;
        public List<ListNot> listNot;

        public ListNotAdapter(FragmentLIstNotification context, List<ListNot> lc)
        {
            this.super = context;
            listNot = lc;
        }

        public override int Count
        {
            get { return listNot.Count; }
        }
       

        /// <summary>
        /// Returns the position itself, boxed as a Java object, not the ListNot. Use
        /// GetItemAtPosition for the data.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return position;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Inflates a fresh row and loads the typeface on every call. convertView is not reused.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Typeface tf = Typeface.CreateFromAsset(super.Assets, "fonts/Lato.ttf");
            var view = super.LayoutInflater.Inflate(Resource.Layout.ListNotItem, parent, false);
            ListNot item = listNot[position];
            view.FindViewById<TextView>(Resource.Id.TxtView).Typeface = tf;
            view.FindViewById<TextView>(Resource.Id.TxtView).Text = item.Nome;
            view.FindViewById<TextView>(Resource.Id.TxtDes).Typeface = tf;
            view.FindViewById<TextView>(Resource.Id.TxtDes).Text = item.Category;

            // The first time an item is shown, its image is downloaded. Once ImgBtm is set, later
            // calls use the cached bitmap. A row redrawn before its download finishes starts
            // another download.
            if (item.ImgBtm == null)
                caricaImmagineAsync(item.Img, view.FindViewById<ImageView>(Resource.Id.Image), item);
            else
                view.FindViewById<ImageView>(Resource.Id.Image).SetImageBitmap(item.ImgBtm);
            return view;
        }

        public ListNot GetItemAtPosition(int position)
        {
            return listNot[position];
        }

        /// <summary>
        /// Download failures and cancellation are only logged, and the row keeps its layout's
        /// default image. On success the bitmap is set on the given view and cached on obj for
        /// later GetView calls.
        /// </summary>
        private async void caricaImmagineAsync(string uri, ImageView immagine_view, ListNot obj)
        {
            WebClient webClient = new WebClient();
            byte[] bytes;
            try
            {
                bytes = await webClient.DownloadDataTaskAsync(uri);
            }

            catch (TaskCanceledException)
            {
                System.Console.WriteLine("Task Canceled!**************************************");
                return;
            }

            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                return;
            }

            var bmap = await Android.Graphics.BitmapFactory.DecodeByteArrayAsync(bytes, 0, bytes.Length);
            immagine_view.SetImageBitmap(bmap);
            obj.ImgBtm = bmap;
            System.Console.WriteLine("Immagine caricata!");
        }
    }

    /// <summary>
    /// Data for one list row; ImgBtm stays null until its image has been downloaded.
    /// </summary>
    public class ListNot
    {
        public string Nome;
        public string Url;
        public string Img;
        public string Category;

        public Bitmap ImgBtm;

        public ListNot(string n, string u, string i, string c)
        {
            Nome = n;
            Url = u;
            Img = i;
            Category = c;
            ImgBtm = null;
        }
    }
}
