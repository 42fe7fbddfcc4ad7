// Stand-in for Unity's Android interop (AndroidJavaObject/Class/Runnable): a tiny table of the Android OS calls the app makes, printed with "[Android]".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public partial class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public partial class AndroidJavaObject : IDisposable
    {
        internal string m_Class;
        internal object m_Value;
        internal readonly Dictionary<string, object> m_Extras = new Dictionary<string, object>();

        internal AndroidJavaObject(string className, object value, bool raw) { m_Class = className; m_Value = value; }
        public AndroidJavaObject(string className, params object[] args)
        {
            m_Class = className;
            AndroidOS.Invoke(this, "<init>", args ?? new object[] { null });
        }

        public void Call(string methodName, params object[] args) { AndroidOS.Invoke(this, methodName, args ?? new object[] { null }); }
        public T Call<T>(string methodName, params object[] args) { return AndroidOS.Cast<T>(AndroidOS.Invoke(this, methodName, args ?? new object[] { null })); }
        /// <summary>
        /// CallStatic takes the same table lookup as Call, so static and instance calls are not
        /// told apart, unlike Unity, which reaches static Java members through JNI.
        /// </summary>
        public void CallStatic(string methodName, params object[] args) { AndroidOS.Invoke(this, methodName, args ?? new object[] { null }); }
        public T CallStatic<T>(string methodName, params object[] args) { return AndroidOS.Cast<T>(AndroidOS.Invoke(this, methodName, args ?? new object[] { null })); }
        public T GetStatic<T>(string fieldName) { return AndroidOS.Cast<T>(AndroidOS.GetStatic(m_Class, fieldName)); }
        /// <summary>
        /// Does nothing here, whereas Unity's Dispose releases the underlying Java reference.
        /// </summary>
        public void Dispose() { }
        public override string ToString() { return Convert.ToString(m_Value); }
    }

    public partial class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, null, true) { }
    }

    internal static class AndroidOS
    {
        static AndroidJavaObject s_Activity;
        static AndroidJavaObject Activity { get { return s_Activity ?? (s_Activity = new AndroidJavaObject("android.app.Activity", "UnityPlayerActivity", true)); } }
        static AndroidJavaObject Obj(string cls, object value) { return new AndroidJavaObject(cls, value, true); }
        static void Print(string line) { Console.WriteLine("[Android] " + line); }

        /// <summary>
        /// Each field value is a fixed string or a HostSettings value, and currentActivity is a
        /// placeholder object that can only do what the Activity entries below allow, unlike the
        /// real activity Unity returns.
        /// </summary>
        static readonly Dictionary<string, Func<object>> s_Statics = new Dictionary<string, Func<object>>
        {
            ["android.content.Intent.ACTION_SEND"] = () => "android.intent.action.SEND",
            ["android.content.Intent.EXTRA_STREAM"] = () => "android.intent.extra.STREAM",
            ["android.content.Intent.EXTRA_SUBJECT"] = () => "android.intent.extra.SUBJECT",
            ["android.content.Intent.EXTRA_TEXT"] = () => "android.intent.extra.TEXT",
            ["com.unity3d.player.UnityPlayer.currentActivity"] = () => Activity,
            ["android.os.Environment.DIRECTORY_PICTURES"] = () => "Pictures",
            ["android.os.Build$VERSION.SDK_INT"] = () => HostSettings.sdkInt,
            ["android.provider.MediaStore$Images$Media.EXTERNAL_CONTENT_URI"] = () => Obj("android.net.Uri", "content://media/external/images/media"),
            ["android.provider.MediaStore$Images$Media.INTERNAL_CONTENT_URI"] = () => Obj("android.net.Uri", "content://media/internal/images/media"),
        };

        /// <summary>
        /// Unlike real Android, startActivity, sendBroadcast, scanFile and Toast.show only print a
        /// line, and runOnUiThread runs the runnable at once on the calling thread instead of
        /// posting it to the UI thread.
        /// </summary>
        static readonly Dictionary<string, Func<AndroidJavaObject, object[], object>> s_Methods = new Dictionary<string, Func<AndroidJavaObject, object[], object>>
        {
            ["android.content.Intent.<init>"] = (o, a) => { if (a.Length > 0) o.m_Extras["action"] = a[0]; if (a.Length > 1) o.m_Extras["data"] = a[1]; return null; },
            ["android.content.Intent.setAction"] = (o, a) => { o.m_Extras["action"] = a[0]; return o; },
            ["android.content.Intent.setType"] = (o, a) => { o.m_Extras["type"] = a[0]; return o; },
            ["android.content.Intent.putExtra"] = (o, a) => { o.m_Extras[(string)a[0]] = a[1]; return o; },
            ["android.content.Intent.createChooser"] = (o, a) =>
            {
                var c = Obj("android.content.Intent", null);
                c.m_Extras["action"] = "android.intent.action.CHOOSER";
                c.m_Extras["android.intent.extra.INTENT"] = a[0];
                c.m_Extras["android.intent.extra.TITLE"] = a[1];
                return c;
            },
            ["android.net.Uri.parse"] = (o, a) => Obj("android.net.Uri", a[0]),
            ["android.net.Uri.fromFile"] = (o, a) => Obj("android.net.Uri", "file://" + ((AndroidJavaObject)a[0]).m_Value),
            ["java.io.File.<init>"] = (o, a) => { o.m_Value = a[0]; return null; },
            ["java.io.File.getAbsolutePath"] = (o, a) => Path.GetFullPath((string)o.m_Value),
            ["android.os.Environment.getExternalStorageDirectory"] = (o, a) => Obj("java.io.File", HostSettings.externalStoragePath),
            ["android.media.MediaScannerConnection.scanFile"] = (o, a) => { foreach (var p in (string[])a[1]) Print("MediaScanner scanFile " + p); return null; },
            ["android.widget.Toast.makeText"] = (o, a) => Obj("android.widget.Toast", a[1]),
            ["android.widget.Toast.show"] = (o, a) => { Print("Toast: " + o.m_Value); return null; },
            ["android.app.Activity.runOnUiThread"] = (o, a) => { ((AndroidJavaRunnable)a[0])(); return null; },
            ["android.app.Activity.startActivity"] = (o, a) => { Print("startActivity " + Describe((AndroidJavaObject)a[0])); return null; },
            ["android.app.Activity.sendBroadcast"] = (o, a) => { Print("sendBroadcast " + Describe((AndroidJavaObject)a[0])); return null; },
            ["android.app.Activity.managedQuery"] = (o, a) => Query(Convert.ToString(((AndroidJavaObject)a[0]).m_Value), (string[])a[1]),
            ["android.database.Cursor.moveToFirst"] = (o, a) => { var c = (CursorData)o.m_Value; c.row = 0; return c.rows.Count > 0; },
            ["android.database.Cursor.moveToNext"] = (o, a) => { var c = (CursorData)o.m_Value; c.row++; return c.row < c.rows.Count; },
            ["android.database.Cursor.getColumnIndex"] = (o, a) => Array.IndexOf(((CursorData)o.m_Value).columns, (string)a[0]),
            ["android.database.Cursor.getString"] = (o, a) => { var c = (CursorData)o.m_Value; return c.rows[c.row][(int)a[0]]; },
        };

        class CursorData { public string[] columns; public List<string[]> rows = new List<string[]>(); public int row = -1; }

        /// <summary>
        /// Builds the cursor by scanning the host's external-storage folder for image file
        /// extensions, sorted by ordinal path, instead of querying MediaStore; only the _data and
        /// _display_name columns get values, and every other column is null.
        /// </summary>
        static AndroidJavaObject Query(string uri, string[] projection)
        {
            var c = new CursorData { columns = projection };
            string root = HostSettings.externalStoragePath;
            if (uri.StartsWith("content://media/external/images") && Directory.Exists(root))
            {
                var exts = new[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp" };
                foreach (var f in Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal))
                    if (exts.Contains(Path.GetExtension(f).ToLowerInvariant()))
                        c.rows.Add(projection.Select(col => col == "_data" ? Path.GetFullPath(f) : col == "_display_name" ? Path.GetFileName(f) : null).ToArray());
            }
            return Obj("android.database.Cursor", c);
        }

        static string Describe(AndroidJavaObject intent)
        {
            var e = intent.m_Extras;
            object inner;
            if (e.TryGetValue("android.intent.extra.INTENT", out inner))
                return "chooser \"" + e["android.intent.extra.TITLE"] + "\": " + Describe((AndroidJavaObject)inner);
            return "action=" + Get(e, "action") + " type=" + Get(e, "type") + " data=" + Get(e, "data") + " stream=" + Get(e, "android.intent.extra.STREAM")
                + " subject=" + Get(e, "android.intent.extra.SUBJECT") + " text=" + Get(e, "android.intent.extra.TEXT");
        }
        static string Get(Dictionary<string, object> e, string k) { object v; return e.TryGetValue(k, out v) ? Convert.ToString(v) : ""; }

        internal static object GetStatic(string cls, string field)
        {
            Func<object> f;
            if (!s_Statics.TryGetValue(cls + "." + field, out f)) throw new AndroidJavaException("java.lang.NoSuchFieldError: " + cls + "." + field);
            return f();
        }

        internal static object Invoke(AndroidJavaObject self, string method, object[] args)
        {
            Func<AndroidJavaObject, object[], object> m;
            if (!s_Methods.TryGetValue(self.m_Class + "." + method, out m))
            {
                // A constructor call with no arguments on a class missing from the table succeeds
                // with no effect here, while Unity would create a real Java object.
                if (method == "<init>" && args.Length == 0) return null;
                throw new AndroidJavaException("java.lang.NoSuchMethodError: " + self.m_Class + "." + method);
            }
            return m(self, args);
        }

        internal static T Cast<T>(object v)
        {
            if (v == null) return default(T);
            if (v is T t) return t;
            return (T)Convert.ChangeType(v, typeof(T));
        }
    }
}
