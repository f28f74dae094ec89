/*
 * Runs the app's only activity, in portrait. It loads texts and asset streams into the shared
 * static Bridge, asks for location permission, and then starts a 50 ms timer whose Loop posts work
 * to the UI thread. That work first calls control.Loading until it returns a screen value, then
 * shows one of four screens: Par_User, Par_Serv, Par_Info or the image screen. The byte field
 * layout pairs a request bit with a built bit for each screen: tab buttons set only the request
 * bit, the Set* builders then set both, and later ticks refresh the built screen. Edited
 * parameters are clamped, scaled into bytes and placed in Bridge.Letter, and the TLGM flags are
 * raised. Silence on the link can restart loading or end the process.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Content.PM;
using Android.Views.InputMethods;
using System.IO;
using Android.Views;
using Xamarin.Essentials;
using System;
using System.Threading.Tasks;
using System.Threading;
using Android.Graphics;


namespace VelriTia
{
    /// <summary>
    /// MainLauncher makes this the entry activity, and Instance gives other classes the running
    /// object.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true, Icon = "@drawable/icon",ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : Activity
    {
        public Gesturing gest;
        public BluetoothControl control;
        public InputMethodManager imm;
        public Par_User Pars;
        public Par_Serv Serv;
        public Par_Info Info;
        public Image image;
        public Bscs bsc;
        /// <summary>
        /// Row 0 holds x,y of the first pointer and row 1 those of the last pointer for zooming;
        /// OnCreate allocates both rows.
        /// </summary>
        private readonly float[][] points = new float[2][];
        private Timer timer;
        /// <summary>
        /// control.time as seen on the previous ImageMain call, so that a drop in it can be
        /// detected.
        /// </summary>
        private short time;
        int count = 1;
        /// <summary>
        /// Number of telegrams in a row that came 14 s or more after the previous one; at 5 the
        /// process ends.
        /// </summary>
        private byte Count;
        /// <summary>
        /// Set while a UI pass of Loop is running. A pass that finds it already set returns at
        /// once.
        /// </summary>
        private bool once;
        /// <summary>
        /// Bit flags per screen: bits 1/0 Par_User, 3/2 Par_Serv, 5/4 Par_Info and 7/6 image, as
        /// request/built. Tabs set 2, 8, 32 or 128 and builders set 3, 12, 48 or 192. 0 means still
        /// loading.
        /// </summary>
        private byte layout;
        /// <summary>
        /// Result of bsc.Timer on the latest tick; 0 when no new telegram arrived.
        /// </summary>
        private byte exc;
        public static MainActivity Instance { get; private set; }
        protected async override void OnCreate(Bundle savedInstanceState)
        {
            // Set before anything else so that other classes can reach the activity during the
            // rest of setup.
            Instance = this;
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(savedInstanceState);
            // Xamarin.Essentials needs this before the Permissions calls below.
            Platform.Init(this, savedInstanceState);
            // FReader fills these 200 slots from strings.txt. Any line beyond that would not fit.
            Bridge.Texts = new string[200];
            FReader reader = new FReader();
            reader.GetStrings(Assets.Open("strings.txt"));

            Bridge.Delay = Gesturing.delay;
            Bridge.Send = new byte[32];
            Bridge.once = false;

            SetContentView(Resource.Layout.Load);
            // A refusal returns before gest, the other objects and the timer exist, so nothing
            // else runs. OnTouchEvent relies on gest staying null in that case.
            if (!await GetPermission<Permissions.LocationWhenInUse>())
            {
                AlertDialog.Builder Stop = new AlertDialog.Builder(this);
                Stop.SetMessage("Aplikace vyžaduje právo na používání lokace.");
                Stop.SetPositiveButton("Ok", OkAction);
                Stop.Create().Show();
                return;
            }
            gest = new Gesturing();
            points[0] = new float[2];
            points[1] = new float[2];
            // Gesturing needs the Resources to look up drawables.
            gest.resourc = Resources;

            bsc = new Bscs();
            control = new BluetoothControl();
            Pars = new Par_User();
            Info = new Par_Info();
            Serv = new Par_Serv();
            image = new Image();

            image.ImageId = Resource.Drawable.Elektrické;



            // Each screen gets its own SendingLayout and settings object, and settings are built
            // before the per-parameter arrays below.
            Pars.Sending = new SendingLayout();
            Serv.Sending = new SendingLayout();
            Pars.set = new User_Settings();
            Pars.set.Build();
            Serv.set = new Serv_Settings();
            Serv.set.Build();
            Info.set = new Info_Settings();
            Info.set.Build();
            image.set = new Image_Settings();
            image.set.Build();

            // Every per-parameter array is sized by that screen's PARS, so the index i used in the
            // click handlers stays in range for all of them.
            Pars.fcs = new bool[Par_User.PARS];
            Serv.fcs = new bool[Par_Serv.PARS];
            Bridge.User_pars = new bool[Par_User.PARS];
            Bridge.Serv_pars = new bool[Par_Serv.PARS];
            Bridge.Ind_User = new byte[Par_User.PARS];
            Bridge.Ind_Serv = new byte[Par_Serv.PARS];
            Pars.save_value = new string[Par_User.PARS];
            Serv.save_value = new string[Par_Serv.PARS];
            Pars.MIN = new short[Par_User.PARS];
            Pars.MAX = new short[Par_User.PARS];
            Serv.MIN = new short[Par_Serv.PARS];
            Serv.MAX = new short[Par_Serv.PARS];


            // These streams stay open in Bridge. Loop disposes and reopens the one for the
            // requested screen on each tick, so that readers start at the beginning.
            Bridge.User = Assets.Open("User.txt");
            Bridge.Serv = Assets.Open("Serv.txt");
            Bridge.Info = Assets.Open("Info.txt");
            Bridge.Image = Assets.Open("Image.txt");
            Bridge.DoubleClick = Gesturing.DBC_delay;
            // 0 keeps Loop in the loading phase until control.Loading returns a screen value.
            layout = 0;
            Serv.rewritten = false;
            Pars.rewritten = false;
            Bridge.TLGM_serv = 0;
            Bridge.TLGM_user = 0;


            control.Pars = false;
            control.Serv = false;
            control.writable = false;
            control.phase = 0;
            // The status text of the Load layout, which control updates while it connects.
            control.loading = FindViewById<TextView>(Resource.Id.TrueControl);
            bsc.tab = new Button[Bscs.TABS];
            Pars.Par = new TextView[Par_User.PARS];
            Pars.Txt = new TextView[Par_User.PARS];
            Serv.Par = new TextView[Par_Serv.PARS];
            Serv.Txt = new TextView[Par_Serv.PARS];
            Info.Par = new TextView[Par_Info.PARS];
            Info.Txt = new TextView[Par_Info.PARS];
            image.par = new TextView[2];
            // Bluetooth discovery and device events go to DeviceReceiver from now on.
            IntentFilter filter = new IntentFilter();
            DeviceReceiver mReceiver = new DeviceReceiver();
            filter.AddAction(BluetoothDevice.ActionUuid);
            filter.AddAction(BluetoothAdapter.ActionDiscoveryStarted);
            filter.AddAction(BluetoothAdapter.ActionDiscoveryFinished);
            filter.AddAction(BluetoothDevice.ActionFound);
            filter.AddAction(BluetoothDevice.ActionNameChanged);
            RegisterReceiver(mReceiver, filter);
            TimerCallback callback = new TimerCallback(Loop);
            // The timer is started last because Loop uses every object built above. Due time 0
            // means the first tick comes at once, then one every 50 ms. Callbacks come on a pool
            // thread, so UI work is posted through RunOnUiThread.
            timer = new Timer(callback,null, 0, 50);
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Passes the result to Xamarin.Essentials so that a pending Permissions.RequestAsync
            // can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        /// <summary>
        /// Returns true only when the permission is granted. Any other status asks the user once;
        /// Android reports a permission that was never asked for as Denied.
        /// </summary>
        public static async Task<bool> GetPermission<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            var result1 = await Permissions.CheckStatusAsync<TPermission>();

            if (result1 == PermissionStatus.Granted)
                return true;

            // Only reached when the status is not Granted. The user gets the system prompt, or
            // Denied comes back at once if Android will no longer ask.
            var result2 = await Permissions.RequestAsync<TPermission>();

            if (result2 != PermissionStatus.Granted)
                return false;

            return true;
        }
        public override bool OnTouchEvent(MotionEvent e)
        {
            // Nothing is built when the location permission was refused.
            if (gest != null)
                GesturingTouches(e);
            return false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The socket is closed only while it is still connected.
            if (control.sock.IsConnected)
            {
                control.sock.Close();
            }
            this.Finish();
        }

        protected override void OnStop()
        {
            base.OnStop();
            // Ends the whole process whenever the activity stops, for example when it is sent to
            // the background or a dialog's Ok runs OkAction.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            OnDestroy();
        }

        /// <summary>
        /// Timer callback on a pool thread. It updates the tick counters here, then does all screen
        /// and link work in one posted UI pass.
        /// </summary>
        private void Loop(object state)
        {
            Bridge.Layout = layout;
            // Both counters count 50 ms ticks since they were last reset, and the Write buttons
            // reset Delay to 0. For example, a DBC_delay of 10 stops counting after 0.5 s, and
            // from then on DrevX/DrevY are set to -1 on every tick.
            if (Bridge.DoubleClick < Gesturing.DBC_delay)
            {
                Bridge.DoubleClick++;
            }
            else
            {
                gest.DrevX = -1;
                gest.DrevY = -1;
            }
            if (Bridge.Delay < Gesturing.delay)
            {
                Bridge.Delay++;
            }

            // UI passes run one after another on the UI thread. The once flag keeps a pass from
            // running while an earlier one is still unfinished, for instance while a dialog is
            // being shown.
            RunOnUiThread(() =>
            {
                if (once)
                {
                    return;
                }
                once= true;
                count++;
                if (layout == 0)
                {
                    // Loading is polled on every pass while layout is 0. Its result becomes the
                    // screen to show, and 255 leads to the Bluetooth dialog.
                    layout = control.Loading(this);
                    if (layout == 255)
                    {
                        // This returns without clearing once, so every later pass exits at its
                        // first check. The app waits on the dialog, whose Ok ends the process.
                        AlertDialog.Builder Stop = new AlertDialog.Builder(this);
                        Stop.SetMessage("Aplikace vyžaduje zapnutí bluetooth.");
                        Stop.SetPositiveButton("Ok", OkAction);
                        Stop.Create().Show();
                        layout = 0;
                        return;
                    }
                    // This also returns with once still set, so polling stops once discovering
                    // reaches 10 and the dialog's Ok ends the app.
                    if (control.discovering >= 10)
                    {
                        AlertDialog.Builder alert = new AlertDialog.Builder(this);
                        alert.SetMessage("Aplikace nemůže najít zařízení, se kterým by se mohlo spojit.\nProsím zkontrolujte, zda je vaše zařízení zapnuto.\nPokud zapnuto je, a přesto jej nemůže najít, tak vypněte a zapněte Bluetooth na vašem mobilu.");
                        alert.SetPositiveButton("Ok", OkAction);
                        alert.Create().Show();
                        return;
                    }

                }

                // For each screen, the request bit chooses the screen. If the built bit is also
                // set, the screen is refreshed from the latest data; otherwise it is built first.
                // The asset stream is reopened on every tick so that the readers start from the
                // beginning; the one of the previous tick is disposed first.
                if (BluetoothControl.Flag(layout, 1))
                {
                    // Disposing before reopening keeps a single open stream in Bridge.User.
                    Bridge.User.Dispose();
                    Bridge.User = Assets.Open("User.txt");
                    if (BluetoothControl.Flag(layout, 0))
                    {
                        Pars.Main(ref control);
                    }
                    else
                    {
                        SetParUser();
                    }
                }
                if (BluetoothControl.Flag(layout, 3))
                {
                    Bridge.Serv.Dispose();
                    Bridge.Serv = Assets.Open("Serv.txt");

                    if (BluetoothControl.Flag(layout, 2))
                    {
                        Serv.Main(ref control);
                    }
                    else
                    {
                        SetParServ();
                    }
                }
                if (BluetoothControl.Flag(layout, 5))
                {
                    Bridge.Info.Dispose();
                    Bridge.Info = Assets.Open("Info.txt");

                    if (BluetoothControl.Flag(layout, 4))
                    {
                        Info.Main(ref control);
                    }
                    else
                    {
                        SetParInfo();
                    }
                }
                if (BluetoothControl.Flag(layout, 7))
                {
                    Bridge.Image.Dispose();
                    Bridge.Image = Assets.Open("Image.txt");

                    if (BluetoothControl.Flag(layout, 6))
                    {
                        ImageMain();
                    }
                    else
                    {
                        SetParImage();
                    }
                }
                // Link supervision runs only after loading, that is on a screen value.
                if (layout != 0)
                {
                    // exc is 0 until a new telegram comes, then the seconds since the one before.
                    // A gap under 14 s is a normal exchange and resets the counter; 14 s or more
                    // counts as a fault.
                    exc = bsc.Timer(ref control);

                    // When control.time divided by Bscs.PARTS goes above 35, loading restarts. The
                    // pass goes on with layout 0, so no screen bit is set until Loading succeeds
                    // again.
                    if (control.time / Bscs.PARTS > 35)
                    {
                        Restart();
                    }
                    // No new telegram this tick: Count is left as it is.
                    if (exc == 0)
                    {
                        once = false;
                        return;
                    }
                    if (exc < 14)
                    {
                        Count = 0;
                    }
                    else
                    {
                        Count += 1;
                    }
                    // Count changes only on ticks with a new telegram. For example, gaps of 15,
                    // 20, 14, 30 and 16 s in a row reach 5, while one gap of 10 s brings it back
                    // to 0.
                    if (Count >= 5)
                    {
                        OnStop();
                    }
                }
                once = false;
                return;
            });
        }

        /// <summary>
        /// Goes back to the Load layout and the first loading phase; the next tick calls
        /// control.Loading again.
        /// </summary>
        private void Restart()
        {
            SetContentView(Resource.Layout.Load);
            control.loading = FindViewById<TextView>(Resource.Id.TrueControl);
            control.phase = 0;
            layout = 0;
        }

        /// <summary>
        /// Ok handler shared by all stop dialogs: it ends the process.
        /// </summary>
        public void OkAction(object sender, DialogClickEventArgs e)
        {
            OnStop();
        }
        /// <summary>
        /// Builds the Par_User screen on fresh views. Its handlers are attached to new buttons, so
        /// they do not pile up between builds. It ends by setting layout to 3, so later ticks call
        /// Pars.Main instead.
        /// </summary>
        private void SetParUser()
        {
            SetContentView(Resource.Layout.User);
            Basics();
            Pars.Control = FindViewById<TextView>(Resource.Id.TrueControl);
            Pars.Par[0] = FindViewById<TextView>(Resource.Id.MixedSignal);
            Pars.Par[1] = FindViewById<TextView>(Resource.Id.MixedStandard);
            Pars.Par[2] = FindViewById<TextView>(Resource.Id.InvertSignal);
            Pars.Par[3] = FindViewById<TextView>(Resource.Id.InvertStandard);
            Pars.Par[4] = FindViewById<TextView>(Resource.Id.MaxFreq);
            Pars.Par[5] = FindViewById<TextView>(Resource.Id.MinFreq);
            Pars.Txt[0] = FindViewById<TextView>(Resource.Id.Text1);
            Pars.Txt[1] = FindViewById<TextView>(Resource.Id.Text2);
            Pars.Txt[2] = FindViewById<TextView>(Resource.Id.Text3);
            Pars.Txt[3] = FindViewById<TextView>(Resource.Id.Text4);
            Pars.Txt[4] = FindViewById<TextView>(Resource.Id.Text5);
            Pars.Txt[5] = FindViewById<TextView>(Resource.Id.Text6);
            Pars.TLGM = FindViewById<TextView>(Resource.Id.prompt);
            Pars.Write = FindViewById<Button>(Resource.Id.button4);
            Pars.Send = FindViewById<Button>(Resource.Id.button1);
            // Reads the screen description from the asset stream that Loop reopened on this tick.
            Pars.ChangeState(Bridge.User);
            // The fields are filled from the received values only when the first byte of
            // Bridge.Msg is 238.
            if(Bridge.Msg[0]== 238)
            {
                Pars.ChangePars();
            }

            // Fields start read-only; only Pars.count of them are touched here.
            for (int i = 0; i < Pars.count; i++)
            {
                Pars.Par[i].Focusable = false;
            }
            Pars.Send.Visibility = ViewStates.Gone;
            control.writable = false;
            HideKeyboard();

            // Toggles edit mode. Entering it makes only the fields marked in set.which editable
            // and numeric. Leaving it locks them and ChangePars rewrites them with the current
            // values.
            Pars.Write.Click += delegate {
                Bridge.Delay = 0;
                if (!control.writable)
                {
                    for (int i = 0; i < Par_User.PARS; i++)
                    {
                        if (Pars.set.which[i])
                        {
                            Pars.Par[i].Focusable = true;
                            Pars.Par[i].Enabled = true;
                            Pars.Par[i].Clickable = true;
                            Pars.Par[i].SetCursorVisible(true);
                            Pars.Par[i].FocusableInTouchMode = true;
                            Pars.Par[i].InputType = Android.Text.InputTypes.ClassNumber;
                        }
                    }
                    Pars.Write.Text = "zpět";
                    Pars.Send.Visibility = ViewStates.Visible;
                    control.writable = true;
                }
                else
                {
                    for (int i = 0; i < Par_User.PARS; i++)
                    {
                        if (Pars.set.which[i])
                        {
                            Pars.Par[i].Focusable = false;
                        }
                    }

                    control.writable = false;
                    Pars.Send.Visibility = ViewStates.Gone;
                    Pars.ChangePars();
                    Pars.Write.Text = "změnit";
                    HideKeyboard();
                }
            };
        // Send handler. First, any field whose text is not a valid short is put back to its saved
        // value. Then, unless a telegram is still pending, it converts each marked field and
        // queues it.
        Pars.Send.Click += delegate {
                for (int i = 0; i < Par_User.PARS; i++)
                {
                    try
                    {
                        // Convert.ToInt16 throws on text that is not a number or lies outside
                        // -32768..32767. The catch then restores the saved text.
                        Convert.ToInt16(Pars.Par[i].Text);
                    }
                    catch
                    {
                        Pars.Par[i].Text = Pars.save_value[i];
                    }
                }
                // A nonzero TLGM_user means the previous user telegram is not finished yet. The
                // handler stops here and the screen stays in edit mode.
                if (Bridge.TLGM_user != 0)
                {
                    return;
                }
                for (int i = 0; i < Par_User.PARS; i++)
                {
                    Pars.Par[i].Focusable = false;
                }
                control.writable = false;
                Pars.Send.Visibility = ViewStates.Gone;
                Pars.Write.Text = "změnit";
                // Adding 2 sets bit 1 of Letter[6] only when it is clear; the bit is never added
                // twice. The service handler uses bit 0 in the same way.
                if (!BluetoothControl.Flag(Bridge.Letter[6], 1))
                {
                    Bridge.Letter[6] += 2;
                }
                for (byte i = 0; i < Par_User.PARS; i++)
                {
                    if (Pars.set.which[i])
                    {
                        short Par;
                        try
                        {
                            Par = Convert.ToInt16(Pars.Par[i].Text);
                        }
                        catch
                        {
                            // A field that still does not parse falls back to the saved value,
                            // which must itself be a valid short.
                            Par = Convert.ToInt16(Pars.save_value[i]);
                        }
                        // The shown text and the value sent below are clamped to the allowed range.
                        if (Par < Pars.set.SPARS[i].MIN)
                        {
                            Pars.Par[i].Text = Pars.set.SPARS[i].MIN.ToString();
                            Par = Pars.set.SPARS[i].MIN;
                        }
                        if(Par > Pars.set.SPARS[i].MAX)
                        {
                            Pars.Par[i].Text = Pars.set.SPARS[i].MAX.ToString();
                            Par = Pars.set.SPARS[i].MAX;
                        }
                        // For example, Par 50 with divide 2, times 10, sub 5 and add 0 gives
                        // 100/10+5 = 15. The result must fit into 0..255 for the byte cast to keep
                        // its value.
                        byte g = (byte)((Par * Pars.set.SPARS[i].divide) / Pars.set.SPARS[i].times + Pars.set.SPARS[i].sub - Pars.set.SPARS[i].add);
                        // The byte goes to the Letter position mapped from the parameter index.
                        // Ind_User keeps which position each parameter used.
                        Bridge.Letter[MsgLetterTranslate(Pars.set.SPARS[i].index.index)] = g;
                        Bridge.Ind_User[i] = MsgLetterTranslate(Pars.set.SPARS[i].index.index);
                    }
                }
                // Marks a pending user telegram. Until this is cleared elsewhere, further Send
                // clicks only check the texts.
                Bridge.TLGM_user = 1;
                Pars.rewritten = true;
                Pars.ChangePars();
                HideKeyboard();
            };
            Pars_Init(Par_User.PARS, Pars.set.which, Pars.MIN, Pars.MAX);
            // Request and built bits for Par_User.
            layout = 3;
        }
        /// <summary>
        /// Builds the Par_Serv screen in the same way as SetParUser, ending with layout 12.
        /// </summary>
        private void SetParServ()
        {
            SetContentView(Resource.Layout.Serv);
            Basics();
            Serv.Control = FindViewById<TextView>(Resource.Id.TrueControl);
            Serv.Par[0] = FindViewById<TextView>(Resource.Id.ArticleNumber1);
            Serv.Par[1] = FindViewById<TextView>(Resource.Id.ArticleNumber2);
            Serv.Par[2] = FindViewById<TextView>(Resource.Id.Year);
            Serv.Par[3] = FindViewById<TextView>(Resource.Id.Month);
            Serv.Par[4] = FindViewById<TextView>(Resource.Id.MaxFreq);
            Serv.Par[5] = FindViewById<TextView>(Resource.Id.MinFreq);
            Serv.Txt[0] = FindViewById<TextView>(Resource.Id.Text1);
            Serv.Txt[1] = FindViewById<TextView>(Resource.Id.Text2);
            Serv.Txt[2] = FindViewById<TextView>(Resource.Id.Text3);
            Serv.Txt[3] = FindViewById<TextView>(Resource.Id.Text4);
            Serv.Txt[4] = FindViewById<TextView>(Resource.Id.Text5);
            Serv.Txt[5] = FindViewById<TextView>(Resource.Id.Text6);
            Serv.TLGM = FindViewById<TextView>(Resource.Id.prompt);
            Serv.Write = FindViewById<Button>(Resource.Id.button4);
            Serv.Send = FindViewById<Button>(Resource.Id.button1);
            Serv.ChangeState(Bridge.Serv);
            if (Bridge.Msg[0] == 238)
            {
                Serv.ChangePars();
            }
            for (int i = 0; i < Serv.count; i++)
            {
                Serv.Par[i].Focusable = false;
            }
            Serv.Send.Visibility = ViewStates.Gone;
            control.writable = false;
            HideKeyboard();


            // Unlike the user screen, edit mode here enables all Par_Serv.PARS fields, whether or
            // not set.which marks them.
            Serv.Write.Click += delegate {
                Bridge.Delay = 0;
                if (!control.writable)
                {
                    for (int i = 0; i < Par_Serv.PARS; i++)
                    {
                        Serv.Par[i].Focusable = true;
                        Serv.Par[i].Enabled = true;
                        Serv.Par[i].Clickable = true;
                        Serv.Par[i].SetCursorVisible(true);
                        Serv.Par[i].FocusableInTouchMode = true;
                        Serv.Par[i].InputType = Android.Text.InputTypes.ClassNumber;
                    }
                    Serv.Write.Text = "zpět";
                    Serv.Send.Visibility = ViewStates.Visible;
                    control.writable = true;
                }
                else
                {
                    for (int i = 0; i < Par_Serv.PARS; i++)
                    {
                        Serv.Par[i].Focusable = false;
                    }
                    control.writable = false;
                    Serv.Send.Visibility = ViewStates.Gone;
                    Serv.ChangePars();
                    Serv.Write.Text = "změnit";
                    HideKeyboard();
                }
            };
            Serv.Send.Click += delegate {
                for (int i = 0; i < Par_Serv.PARS; i++)
                {
                    try
                    {
                        Convert.ToInt16(Serv.Par[i].Text);
                    }
                    catch
                    {
                        Serv.Par[i].Text = Serv.save_value[i];
                    }
                }
                if (Bridge.TLGM_serv != 0)
                {
                    return;
                }
                for (int i = 0; i < Par_Serv.PARS; i++)
                {
                    Serv.Par[i].Focusable = false;
                }
                control.writable = false;
                Serv.Send.Visibility = ViewStates.Gone;
                Serv.Write.Text = "změnit";
                // Clamping is done on the field text, which is then parsed again for the byte. The
                // value formula is the same as on the user screen.
                for (int i = 0; i < Par_Serv.PARS; i++)
                {
                    if (Serv.set.which[i])
                    {
                        if (Convert.ToInt16(Serv.Par[i].Text) < Serv.set.SPARS[i].MIN)
                        {
                            Serv.Par[i].Text = Serv.set.SPARS[i].MIN.ToString();
                        }
                        if (Convert.ToInt16(Serv.Par[i].Text) > Serv.set.SPARS[i].MAX)
                        {
                            Serv.Par[i].Text = Serv.set.SPARS[i].MAX.ToString();
                        }
                        byte Val;
                        try
                        {
                            Val = (byte)((Convert.ToInt16(Serv.Par[i].Text) * Serv.set.SPARS[i].divide) / Serv.set.SPARS[i].times + Serv.set.SPARS[i].sub - Serv.set.SPARS[i].add);
                        }
                        catch
                        {
                            Val = (byte)((Convert.ToInt16(Serv.save_value[i]) * Serv.set.SPARS[i].divide) / Serv.set.SPARS[i].times + Serv.set.SPARS[i].sub - Serv.set.SPARS[i].add);
                        }
                        Bridge.Letter[MsgLetterTranslate(Serv.set.SPARS[i].index.index)] = Val;
                        Bridge.Ind_Serv[i] = MsgLetterTranslate(Serv.set.SPARS[i].index.index);
                    }
                }
                // Adding 1 sets bit 0 of Letter[6] only when that bit is clear.
                if (!BluetoothControl.Flag(Bridge.Letter[6], 0))
                {
                    Bridge.Letter[6] += 1;
                }
                Serv.rewritten = true;
                Bridge.TLGM_serv = 1;
                Serv.ChangePars();
                HideKeyboard();
            };
            Serv_Init(Par_Serv.PARS, Serv.set.which, Serv.MIN, Serv.MAX);
            layout = 12;
        }

        /// <summary>
        /// Binds the tab bar and timer text in whichever layout has just been set. Each tab sets
        /// only its request bit, and the next tick builds that screen.
        /// </summary>
        private void Basics()
        {
            bsc.tab[0] = FindViewById<Button>(Resource.Id.User);
            bsc.tab[1] = FindViewById<Button>(Resource.Id.Serv);
            bsc.tab[2] = FindViewById<Button>(Resource.Id.Info);
            bsc.tab[3] = FindViewById<Button>(Resource.Id.Image);
            bsc.timer = FindViewById<TextView>(Resource.Id.Time);
            bsc.tab[0].Click += delegate { HideKeyboard(); layout = 2; };
            bsc.tab[1].Click += delegate { HideKeyboard(); layout = 8; };
            bsc.tab[2].Click += delegate { HideKeyboard(); layout = 32; };
            bsc.tab[3].Click += delegate { HideKeyboard(); layout = 128; };
            bsc.timer.Text = control.time.ToString();
        }

        /// <summary>
        /// Read-only screen: its fields are filled once from the asset and the received values,
        /// then refreshed through Info.Main. layout ends at 48.
        /// </summary>
        private void SetParInfo()
        {
            SetContentView(Resource.Layout.Main);
            Basics();
            Info.Par[0] = FindViewById<TextView>(Resource.Id.X4_F1);
            Info.Par[1] = FindViewById<TextView>(Resource.Id.X3_F1);
            Info.Par[2] = FindViewById<TextView>(Resource.Id.X4_F2);
            Info.Par[3] = FindViewById<TextView>(Resource.Id.X3_F2);
            Info.Par[4] = FindViewById<TextView>(Resource.Id.X4_F3);
            Info.Par[5] = FindViewById<TextView>(Resource.Id.X3_F3);
            Info.Par[6] = FindViewById<TextView>(Resource.Id.X4_F4);
            Info.Par[7] = FindViewById<TextView>(Resource.Id.X3_F4);
            Info.Par[8] = FindViewById<TextView>(Resource.Id.X4_AB);
            Info.Par[9] = FindViewById<TextView>(Resource.Id.X3_AB);

            Info.Par[10] = FindViewById<TextView>(Resource.Id.ARTICLE1);
            Info.Par[11] = FindViewById<TextView>(Resource.Id.ARTICLE2);
            Info.Par[12] = FindViewById<TextView>(Resource.Id.YEAR);
            Info.Par[13] = FindViewById<TextView>(Resource.Id.MONTH);
            Info.Par[14] = FindViewById<TextView>(Resource.Id.LANGUAGE);

            Info.Txt[0] = FindViewById<TextView>(Resource.Id.TXT1);
            Info.Txt[1] = FindViewById<TextView>(Resource.Id.TXT2);
            Info.Txt[2] = FindViewById<TextView>(Resource.Id.TXT3);
            Info.Txt[3] = FindViewById<TextView>(Resource.Id.TXT4);
            Info.Txt[4] = FindViewById<TextView>(Resource.Id.TXT5);
            Info.Txt[5] = FindViewById<TextView>(Resource.Id.TXT6);
            Info.Txt[6] = FindViewById<TextView>(Resource.Id.TXT7);
            Info.Txt[7] = FindViewById<TextView>(Resource.Id.TXT8);
            Info.Txt[8] = FindViewById<TextView>(Resource.Id.TXT9);
            Info.Txt[9] = FindViewById<TextView>(Resource.Id.TXT10);

            Info.Txt[10] = FindViewById<TextView>(Resource.Id.TXT11);
            Info.Txt[11] = FindViewById<TextView>(Resource.Id.TXT12);
            Info.Txt[12] = FindViewById<TextView>(Resource.Id.TXT13);
            Info.Txt[13] = FindViewById<TextView>(Resource.Id.TXT14);
            Info.Txt[14] = FindViewById<TextView>(Resource.Id.TXT15);
            Info.ChangeState(Bridge.Info);
            Info.ChangePars();
            layout = 48;
        }
        /// <summary>
        /// Binds the image screen. The switch button swaps between two schematic drawables and sets
        /// the gesture sensitivity and percentage for each. layout ends at 192.
        /// </summary>
        private void SetParImage()
        {
            SetContentView(Resource.Layout.image);
            Basics();
            image.image = FindViewById<ImageView>(Resource.Id.imageView1);
            image.par[0] = FindViewById<TextView>(Resource.Id.state);
            image.par[1] = FindViewById<TextView>(Resource.Id.votes);
            image.Text = FindViewById<TextView>(Resource.Id.WhatState);
            image.Change = FindViewById<Button>(Resource.Id.button2);
            if (image.ImageId== Resource.Drawable.Funkční)
            {
                image.Change.Text = "->Funkční schéma zapojení";
                image.Change.SetTextColor(Color.Argb(255, 0, 230, 0));
            }
            else
            {
                image.Change.Text = "->Elektrické schéma zapojení";
                image.Change.SetTextColor(Color.Blue);
            }


            image.Change.Click += delegate {
                if (image.ImageId== Resource.Drawable.Funkční)
                {
                    image.ImageId = Resource.Drawable.Elektrické;
                    image.Change.Text = "->Elektrické schéma zapojení";
                    image.Change.SetTextColor(Color.Blue);
                    gest.sensitivity = 20;
                    gest.perc = 80;
                }
                else 
                {
                    image.ImageId = Resource.Drawable.Funkční;
                    image.Change.Text = "->Funkční schéma zapojení";
                    image.Change.SetTextColor(Color.Argb(255, 0, 170, 0));
                    gest.sensitivity = 10;
                    gest.perc = 40;
                }

                ChangeImage();
            };
            // ChangeState must run before ChangeImage, because it loads the offset and text that
            // ChangeImage shows.
            ChangeState();
            ChangeImage();
            layout = 192;
        }

        /// <summary>
        /// Maps a parameter's message index to its Bridge.Letter position; for example, 27 gives 12
        /// and 9 gives 14. Any index not listed gives 0, so its value is written to Letter[0].
        /// </summary>
        private byte MsgLetterTranslate(byte Msg)
        {
            if (Msg == 12)
            {
                return 15;
            }
            if (Msg == 13)
            {
                return 16;
            }
            if (Msg == 14)
            {
                return 17;
            }
            if (Msg == 15)
            {
                return 18;
            }
            if (Msg == 27)
            {
                return 12;
            }
            if (Msg == 18)
            {
                return 10;
            }
            if (Msg == 19)
            {
                return 11;
            }
            if (Msg == 9)
            {
                return 14;
            }
            if (Msg == 20)
            {
                return 19;
            }
            if (Msg == 25)
            {
                return 13;
            }
            if (Msg == 17)
            {
                return 9;
            }
            if (Msg == 16)
            {
                return 8;
            }
            return 0;
        }
        /// <summary>
        /// Hides the soft keyboard for the whole content view, whichever field has focus.
        /// </summary>
        private void HideKeyboard()
        {
            imm = (InputMethodManager)GetSystemService(InputMethodService);
            imm.HideSoftInputFromWindow(FindViewById(Android.Resource.Id.Content).WindowToken, 0);
        }

        /// <summary>
        /// Routes touches. Double-click, zoom and panning act only on the image screen (layout
        /// 192), while MoveLayout runs on every screen.
        /// </summary>
        private void GesturingTouches(MotionEvent e)
        {
            if (layout == 192)
            {
                gest.DoubleClick(ref image.image, (int)e.GetX(0), (int)e.GetY(0), e.HistorySize);
            }
            // HistorySize 0 means the event carries no batched moves, as with a first touch.
            // Gesture tracking is reset to -1/false then, so a new gesture does not continue the
            // previous one.
            if (e.HistorySize == 0)
            {
                if ((layout == 3) || (layout == 12))
                {
                    int ammo = 0;
                    HideKeyboard();
                    if (layout == 3)
                    {
                        ammo = Pars.Sending.ammo;
                        for (int i = 0; i < ammo; i++)
                        {
                            // Switching Focusable off and back on drops the focus from the first
                            // ammo fields while keeping them focusable.
                            Pars.Par[i].Focusable = false;
                            Pars.Par[i].Focusable = true;
                        }
                    }
                    else
                    {
                        ammo = Serv.Sending.ammo;
                        for (int i = 0; i < ammo; i++)
                        {
                            Serv.Par[i].Focusable = false;
                            Serv.Par[i].Focusable = true;
                        }
                    }
                }

                gest.xPrev = -1;
                gest.yPrev = -1;
                gest.prevX = -1;
                gest.prevY = -1;
                gest.once = false;
                gest.twice = false;
                gest.MvTest = false;
            }
            // layout is passed by ref, so a swipe can switch screens here; the checks below then
            // see the new value.
            gest.MoveLayout(image.image, (int)e.GetX(0), (int)e.GetY(0), e.PointerCount, ref layout);
            points[0][0] = e.GetX(0);
            points[0][1] = e.GetY(0);
            // With one finger, both rows hold the same point.
            points[1][0] = e.GetX(e.PointerCount - 1);
            points[1][1] = e.GetY(e.PointerCount - 1);
            if (layout == 192)
            {
                gest.Zooming(points[0], points[1], e.PointerCount, ref image.image);
            }
            if (layout == 192)
            {
                gest.ImgMoving(ref image.image, e.PointerCount, (int)e.GetX(0), (int)e.GetY(0));
            }
        }
        /// <summary>
        /// Called on ticks while the image screen is built. It redraws only when control.time is
        /// lower than on the previous call.
        /// </summary>
        private void ImageMain()
        {

            if (time > control.time)
            {
                ChangeState();
                ChangeImage();
            }
            time = control.time;
        }

        private void ChangeImage()
        {
            // The drawable is chosen as the base id plus an offset from Image.txt. This needs the
            // drawable resource ids of each set to be consecutive.
            image.image.SetImageResource(image.ImageId + image.set.offset);
            gest.Basics(image.ImageId + image.set.offset);
            string svotes = "";
            string Value = "";
            byte votes = Bridge.Msg[29];
            int maxpow = 1;
            // Finds the highest power of two not above votes. For votes 5: 5/1 > 1 gives 2, 5/2 >
            // 1 gives 4, 5/4 = 1 stops, so maxpow is 4 and Value becomes "101".
            while (votes / maxpow > 1)
            {
                maxpow *= 2;
            }

            while (maxpow > 0)
            {
                Value += (char)(votes / maxpow % 2 + '0');
                maxpow /= 2;
            }
            // Pads on the left to four digits, so "101" becomes "0101" and 0 becomes "0000".
            for (int i = 0; i + Value.Length < 4; i++)
            {
                svotes += "0";
            }
            svotes += Value;
            Value = "";
            // Reverses the first four characters, so the lowest bit comes first: "0101" becomes
            // "1010". For votes 16 and above, only the four highest bits are shown; for example,
            // 16 gives "0001".
            for (int i = 0; i < 4; i++)
            {
                Value += svotes[3 - i];
            }
            svotes = Value;

            image.par[0].Text = Bridge.Msg[28].ToString();
            image.par[1].Text = svotes;
            image.Text.Text = image.set.text;
        }

        /// <summary>
        /// Reads the image description again only when bytes 28 or 29 of Bridge.Msg differ from the
        /// cached pair. The cache is updated before reading.
        /// </summary>
        private void ChangeState()
        {
            if ((Bridge.Msg[28] == image.set.Last_SW1) && (Bridge.Msg[29] == image.set.Last_SW2))
            {
                return;
            }
            image.set.Last_SW1 = Bridge.Msg[28];
            image.set.Last_SW2 = Bridge.Msg[29];
            FReader reader = new FReader();
            reader.GetImages(Bridge.Image, Bridge.Msg[29], Bridge.Msg[28], ref image.set);
        }

        /// <summary>
        /// Binds the rows of the sending panel and hands the limits to SendingLayout.Inicialize.
        /// Serv_Init below does the same for Par_Serv.
        /// </summary>
        private void Pars_Init(int NUM, bool[] which, short[] Min, short[] Max)
        {
            Pars.Sending.last = false;
            Pars.Sending.layout = FindViewById<LinearLayout>(Resource.Id.SendLayout);
            for (int i = 0; i < SendingLayout.ROWS; i++)
            {
                // Adding i to RightPar1, txt1 and LeftPar1 requires the generated ids of each row
                // group to be consecutive. Note that MIN is bound to the RightPar views and MAX to
                // the LeftPar views.
                Pars.Sending.MIN[i] = FindViewById<TextView>(Resource.Id.RightPar1 + i);
                Pars.Sending.VAL[i] = FindViewById<TextView>(Resource.Id.txt1 + i);
                Pars.Sending.MAX[i] = FindViewById<TextView>(Resource.Id.LeftPar1 + i);
            }
            Pars.Sending.Inicialize(false, NUM, which, Min, Max);
        }
        private void Serv_Init(int NUM, bool[] which, short[] Min, short[] Max)
        {
            Serv.Sending.last = false;
            Serv.Sending.layout = FindViewById<LinearLayout>(Resource.Id.SendLayout);
            for (int i = 0; i < SendingLayout.ROWS; i++)
            {
                Serv.Sending.MIN[i] = FindViewById<TextView>(Resource.Id.RightPar1 + i);
                Serv.Sending.VAL[i] = FindViewById<TextView>(Resource.Id.txt1 + i);
                Serv.Sending.MAX[i] = FindViewById<TextView>(Resource.Id.LeftPar1 + i);
            }
            Serv.Sending.Inicialize(false, NUM, which, Min, Max);
        }
    }
}
