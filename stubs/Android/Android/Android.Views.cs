// Stands in for Android.Views (Mono.Android): views with focus and key handling, view groups,
// key codes and key/touch events. The phone (AndroidHost.Phone) sends its keys and taps through
// the activity to the focused view, as Android does.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum Keycode
    {
        Num0 = 7,
        Num1 = 8,
        Num2 = 9,
        Num3 = 10,
        Num4 = 11,
        Num5 = 12,
        Num6 = 13,
        Num7 = 14,
        Num8 = 15,
        Num9 = 16,
        Enter = 66,
        Del = 67,
        Numpad0 = 144,
        Numpad1 = 145,
        Numpad2 = 146,
        Numpad3 = 147,
        Numpad4 = 148,
        Numpad5 = 149,
        Numpad6 = 150,
        Numpad7 = 151,
        Numpad8 = 152,
        Numpad9 = 153
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1
    }

    /// <summary>A touch. The tap it belongs to reaches its view when the Up event is delivered.</summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        private Action target;

        internal MotionEvent(MotionEventActions action, Action target)
        {
            Action = action;
            this.target = target;
        }

        public MotionEventActions Action { get; }

        internal void Deliver()
        {
            var run = target;
            target = null;
            run?.Invoke();
        }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public ViewStates Visibility { get; set; } = ViewStates.Visible;

        /// <summary>A focusable, visible view in an activity takes the key focus.</summary>
        public bool RequestFocus()
        {
            if (!Focusable || Visibility != ViewStates.Visible || !(Context is Activity activity))
                return false;
            activity.CurrentFocus = this;
            return true;
        }

        internal void ClearFocus()
        {
            if (Context is Activity activity && activity.CurrentFocus == this)
                activity.CurrentFocus = null;
        }

        public virtual bool OnKeyDown([Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent e) => false;

        public virtual bool OnKeyUp([Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent e) => false;
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child) => children.Add(child);
    }
}
