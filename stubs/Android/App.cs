// Stand-in of Android.App: the activity with its content view, its dialog and its lifecycle, and
// the platform's own ids (Android.Resource). The public Show, Tap, Type and PressOk methods are
// what the phone stand-in (and a test) does to the screen.
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 0x01020002;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity : ContextWrapper
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        readonly Looper looper = Looper.MainLooper;
        readonly ViewGroup content;
        AssetManager assets;
        Resources resources;
        int layoutId;
        internal AlertDialog Dialog;
        internal View Focused;

        public Activity()
        {
            content = new ViewGroup(this) { Id = Android.Resource.Id.Content };
        }

        internal IBinder Token { get; } = new WindowToken();
        public override AssetManager Assets => assets ??= new AssetManager(System.IO.Path.GetDirectoryName(GetType().Assembly.Location));
        public override Resources Resources => resources ??= new Resources(GetType().Assembly);

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnStop() { }

        protected virtual void OnDestroy() { }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        /// <summary>Starts the activity, as the phone does after making it.</summary>
        public void PerformCreate(Bundle savedInstanceState) { OnCreate(savedInstanceState); }

        /// <summary>
        /// Finish does nothing in this stub; on Android it ends the activity, whose OnStop and
        /// OnDestroy then run.
        /// </summary>
        public void Finish() { }

        /// <summary>
        /// This stub always answers true and records nothing; on Android the request must come
        /// before SetContentView, and a later call throws.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        /// <summary>
        /// This stub always queues the action on the looper; Android runs it at once when the
        /// caller is already on the UI thread and only posts it from other threads.
        /// </summary>
        public void RunOnUiThread(Action action) { looper.Post(action); }

        /// <summary>
        /// Only the input method name is known; any other name gives null in this stub. Each call
        /// makes a new manager, where Android returns the service it holds.
        /// </summary>
        public override Java.Lang.Object GetSystemService(string name) => name == InputMethodService ? new InputMethodManager() : null;

        public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            BroadcastReceiver.Register(receiver, filter, this);
            return null;
        }

        /// <summary>Inflates Resources/layout/NAME.xml, NAME being the layout's entry name.</summary>
        public void SetContentView(int layoutResID)
        {
            string file = System.IO.Path.Combine(Resources.Folder, "layout", Resources.GetResourceEntryName(layoutResID) + ".xml");
            content.RemoveAllViews();
            content.AddView(Inflate(XDocument.Load(file).Root));
            layoutId = layoutResID;
            Focused = null;
        }

        View Inflate(XElement element)
        {
            // Only these five tags inflate in this stub, and any other tag throws; Android's
            // inflater builds any view class that a layout names.
            View view = element.Name.LocalName switch
            {
                "LinearLayout" => new LinearLayout(this),
                "TextView" => new TextView(this),
                "EditText" => new EditText(this),
                "Button" => new Button(this),
                "ImageView" => new ImageView(this),
                _ => throw new InvalidOperationException("No view " + element.Name.LocalName),
            };
            // Only android:id and android:text are read, and the id is the part after the slash,
            // so "@+id/name" looks up "name"; every other attribute, such as sizes or gravity, is
            // ignored.
            string id = (string)element.Attribute(android + "id");
            if (id != null)
            {
                view.Id = Resources.GetIdentifier(id.Substring(id.IndexOf('/') + 1), "id", null);
            }
            if (view is TextView text && element.Attribute(android + "text") != null)
            {
                text.Text = (string)element.Attribute(android + "text");
            }
            foreach (XElement child in element.Elements())
            {
                ((ViewGroup)view).AddView(Inflate(child));
            }
            return view;
        }

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View FindViewById(int id) => content.Find(id);

        /// <summary>The screen: each visible view with an id or a text, then the dialog if one is up.</summary>
        public string Show()
        {
            StringBuilder screen = new StringBuilder("[" + (layoutId == 0 ? "" : Resources.GetResourceEntryName(layoutId)) + "]\n");
            Print(content, screen);
            if (Dialog != null)
            {
                screen.Append("  dialog \"").Append(Dialog.Message.Replace("\n", "\n        ")).Append("\" [").Append(Dialog.PositiveText).Append("]\n");
            }
            return screen.ToString();
        }

        void Print(View view, StringBuilder screen)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }
            if (view.Id != 0 && view.Id != Android.Resource.Id.Content || !string.IsNullOrEmpty((view as TextView)?.Text))
            {
                StringBuilder line = new StringBuilder("  " + (view.Id == 0 ? "-" : Resources.GetResourceEntryName(view.Id)) + " " + view.GetType().Name);
                view.Describe(line);
                screen.Append(line).Append('\n');
            }
            foreach (View child in (view as ViewGroup)?.Children ?? Enumerable.Empty<View>())
            {
                Print(child, screen);
            }
        }

        /// <summary>A finger tap: focuses the view if it is focusable, then clicks it. Null when done.</summary>
        public string Tap(string idName)
        {
            if (Dialog != null)
            {
                return "A dialog is up.";
            }
            int id = Resources.GetIdentifier(idName, "id", null);
            View view = id == 0 ? null : FindViewById(id);
            if (view == null || !view.Shown)
            {
                return "No view " + idName + " on the screen.";
            }
            // This tap clicks even a view whose Enabled is false, where a touch on Android does
            // not click a disabled view.
            view.RequestFocusFromTouch();
            view.PerformClick();
            return null;
        }

        /// <summary>Appends the text to the focused view. Null when done.</summary>
        public string Type(string text)
        {
            if (!(Focused is TextView view))
            {
                return "Nothing is focused.";
            }
            view.Text += text;
            return null;
        }

        /// <summary>Presses the dialog's positive button. Null when done.</summary>
        public string PressOk()
        {
            AlertDialog dialog = Dialog;
            if (dialog == null)
            {
                return "No dialog is up.";
            }
            Dialog = null;
            dialog.Positive?.Invoke(dialog, new DialogClickEventArgs(-1));
            return null;
        }

        sealed class WindowToken : Java.Lang.Object, IBinder { }
    }

    public class AlertDialog : Java.Lang.Object
    {
        Activity owner;
        internal string Message;
        internal string PositiveText;
        internal EventHandler<DialogClickEventArgs> Positive;

        /// <summary>Makes it the screen's dialog.</summary>
        public void Show() { owner.Dialog = this; }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { dialog.owner = (Activity)context; }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.PositiveText = text;
                dialog.Positive = handler;
                return this;
            }

            /// <summary>
            /// Create returns the one dialog that the builder holds, so a second Create gives the
            /// same object; on Android each call makes a new dialog.
            /// </summary>
            public AlertDialog Create() => dialog;
        }
    }
}
