// Stand-in of Android.Content, Android.Content.PM and Android.Content.Res: contexts, intents and
// broadcast receivers, the app's assets and resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        public abstract AssetManager Assets { get; }
        public abstract Resources Resources { get; }
        public abstract Java.Lang.Object GetSystemService(string name);
        public abstract Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter);
    }

    public class ContextWrapper : Context
    {
        readonly Context baseContext;

        protected ContextWrapper() { }

        public ContextWrapper(Context @base) { baseContext = @base; }

        public override AssetManager Assets => baseContext.Assets;
        public override Resources Resources => baseContext.Resources;
        public override Java.Lang.Object GetSystemService(string name) => baseContext.GetSystemService(name);
        public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => baseContext.RegisterReceiver(receiver, filter);
    }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, Java.Lang.Object> extras = new Dictionary<string, Java.Lang.Object>();

        public Intent(string action) { Action = action; }

        public string Action { get; }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            extras[name] = value;
            return this;
        }

        public Java.Lang.Object GetParcelableExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();

        public void AddAction(string action) { actions.Add(action); }

        public bool HasAction(string action) => actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        static readonly List<(BroadcastReceiver receiver, IntentFilter filter, Context context)> registered =
            new List<(BroadcastReceiver, IntentFilter, Context)>();

        public abstract void OnReceive(Context context, Intent intent);

        internal static void Register(BroadcastReceiver receiver, IntentFilter filter, Context context)
        {
            lock (registered) registered.Add((receiver, filter, context));
        }

        /// <summary>Hands the intent to each receiver whose filter takes it; call on the UI thread.</summary>
        internal static void Deliver(Intent intent)
        {
            List<(BroadcastReceiver receiver, IntentFilter filter, Context context)> all;
            lock (registered) all = registered.ToList();
            foreach (var r in all.Where(r => r.filter.HasAction(intent.Action)))
            {
                r.receiver.OnReceive(r.context, intent);
            }
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content.Res
{
    /// <summary>Opens the files of Assets/ beside the app.</summary>
    public class AssetManager : Java.Lang.Object
    {
        readonly string folder;

        internal AssetManager(string folder) { this.folder = folder; }

        public Stream Open(string fileName) => new MemoryStream(File.ReadAllBytes(Path.Combine(folder, "Assets", fileName)));
    }

    /// <summary>
    /// The app's resources: ids from the Resource class that its ResourceDesigner attribute names,
    /// files from Resources/ beside the app.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        readonly Type designer;

        internal Resources(Assembly app)
        {
            Folder = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
            designer = app.GetType(app.GetCustomAttribute<ResourceDesignerAttribute>().FullName);
        }

        internal string Folder { get; }

        public string GetResourceEntryName(int resid)
        {
            foreach (Type type in designer.GetNestedTypes())
            {
                FieldInfo field = type.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == resid);
                if (field != null)
                {
                    return field.Name;
                }
            }
            // An unknown id throws ArgumentException in this stub; Android throws
            // Resources.NotFoundException.
            throw new ArgumentException("No resource 0x" + resid.ToString("x8"));
        }

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            Type type = designer.GetNestedTypes().FirstOrDefault(t => string.Equals(t.Name, defType, StringComparison.OrdinalIgnoreCase));
            FieldInfo field = type?.GetField(name);
            // defPackage is ignored, and the name must be the bare entry name; Android also
            // accepts a full "package:type/entry" name here. As on Android, an unknown name gives
            // 0.
            return field == null ? 0 : (int)field.GetRawConstantValue();
        }
    }
}
