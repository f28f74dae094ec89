// Stand-in of Android.Views, Android.Widget, Android.Views.InputMethods and Android.Text: views
// that hold their state (text, visibility, colours, focus, clicks). There is no layout pass: each
// view is at (0,0), and an ImageView is as large as its image.
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { Left = 3, Right = 5, Center = 17 }

    public enum WindowFeatures { NoTitle = 1 }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float[] xs;
        readonly float[] ys;

        /// <summary>A touch with one finger per point; historySize 1 marks the touch moved.</summary>
        public MotionEvent(float[] xs, float[] ys, int historySize)
        {
            this.xs = xs; this.ys = ys; HistorySize = historySize;
        }

        public int HistorySize { get; }
        public int PointerCount => xs.Length;

        public float GetX(int pointerIndex) => xs[pointerIndex];

        public float GetY(int pointerIndex) => ys[pointerIndex];
    }

    public class View : Java.Lang.Object
    {
        bool focusable;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        internal ViewGroup Parent { get; set; }
        internal Color? Background { get; private set; }

        /// <summary>Setting it false takes the focus from the view.</summary>
        public bool Focusable
        {
            get => focusable;
            set
            {
                focusable = value;
                if (!value && IsFocused)
                {
                    Window.Focused = null;
                }
            }
        }

        public bool IsFocused => Window.Focused == this;
        public IBinder WindowToken => Window.Token;
        public virtual int Width => 0;
        public virtual int Height => 0;
        Activity Window => (Activity)Context;

        /// <summary>Visible, and so is every view that holds it.</summary>
        internal bool Shown => Visibility == ViewStates.Visible && (Parent == null || Parent.Shown);

        public event EventHandler Click;

        /// <summary>
        /// This stub checks only Focusable; in touch mode Android also needs FocusableInTouchMode,
        /// and it refuses focus to a view that is not visible.
        /// </summary>
        public bool RequestFocusFromTouch()
        {
            if (focusable)
            {
                Window.Focused = this;
            }
            return focusable;
        }

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public void GetLocationOnScreen(int[] location)
        {
            location[0] = 0;
            location[1] = 0;
        }

        public void SetBackgroundColor(Color color) { Background = color; }

        internal virtual View Find(int id) => Id == id ? this : null;

        /// <summary>The view's line for the screen print, after its id and type.</summary>
        internal virtual void Describe(StringBuilder line)
        {
            if (Background != null) line.Append(" background ").Append(Background);
            if (IsFocused) line.Append(" focused");
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public void AddView(View child)
        {
            // This stub does not check the child's parent; Android throws when the child already
            // has a parent.
            child.Parent = this;
            Children.Add(child);
        }

        public void RemoveAllViews() { Children.Clear(); }

        internal override View Find(int id)
        {
            View found = base.Find(id);
            for (int i = 0; found == null && i < Children.Count; i++)
            {
                found = Children[i].Find(id);
            }
            return found;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public void SetVerticalGravity(GravityFlags verticalGravity) { }
    }

    public class TextView : View
    {
        Color? textColor;

        public TextView(Context context) : base(context) { }

        public string Text { get; set; } = "";
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; }

        public void SetTextColor(Color color) { textColor = color; }

        public void SetCursorVisible(bool visible) { }

        internal override void Describe(StringBuilder line)
        {
            line.Append(" \"").Append(Text?.Replace("\n", "\n        ")).Append('"');
            if (textColor != null) line.Append(" text ").Append(textColor);
            base.Describe(line);
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
            FocusableInTouchMode = true;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        Bitmap bitmap;

        public ImageView(Context context) : base(context) { }

        public Drawable Drawable { get; private set; }
        public override int Width => bitmap?.Width ?? 0;
        public override int Height => bitmap?.Height ?? 0;

        public void SetImageResource(int resId) { SetImageBitmap(BitmapFactory.DecodeResource(Context.Resources, resId)); }

        public void SetImageBitmap(Bitmap bm)
        {
            bitmap = bm;
            Drawable = new BitmapDrawable(Context.Resources, bm);
        }

        internal override void Describe(StringBuilder line)
        {
            if (bitmap != null) line.Append(' ').Append(bitmap.Describe());
            base.Describe(line);
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0 }

    /// <summary>The phone stand-in has no soft keyboard, so there is nothing to hide.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => windowToken != null;
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { ClassNumber = 2 }
}
