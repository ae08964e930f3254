// Stand-in for the Android platform (no Android workload here): views, layout params, inflater, util and runtime bits.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Util
{
    /// <summary>The attributes of one XML element, as the inflater hands them to a view's constructor.</summary>
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics
    {
        /// <summary>
        /// Density is fixed at 2 in this stub; on Android it comes from the device's screen.
        /// </summary>
        public float Density { get; set; } = 2.0f;
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { ClassText = 1, ClassNumber = 2, NumberFlagDecimal = 8192 }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text) { Text = text; }
        public IEnumerable<char> Text { get; }
    }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View : IDisposable
    {
        public View(Context context, IAttributeSet attrs = null, int defStyleAttr = 0, int defStyleRes = 0) { Context = context; }
        public View(nint javaReference, JniHandleOwnership transfer) { }

        public Context Context { get; }
        public Resources Resources => Context?.Resources ?? Resources.App;
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ViewGroup Parent { get; internal set; }
        public float Elevation { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        /// <summary>
        /// A view with no parent counts as shown in this stub; Android's IsShown is false for any
        /// view not attached to a window.
        /// </summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;

        /// <summary>
        /// Padding is dropped in this stub, whereas Android keeps it and lays the view out with it.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }

        /// <summary>A tap: does nothing on a disabled view.</summary>
        public bool PerformClick()
        {
            if (!Enabled) return false;
            OnTapped();
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public bool PerformLongClick()
        {
            if (!Enabled || LongClick == null) return false;
            var e = new LongClickEventArgs(true);
            LongClick(this, e);
            return e.Handled;
        }

        protected virtual void OnTapped() { }

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id ? this : null;

        public void Dispose() { }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new();

        public ViewGroup(Context context, IAttributeSet attrs = null, int defStyleAttr = 0, int defStyleRes = 0) : base(context, attrs) { }
        public ViewGroup(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public virtual void AddView(View child)
        {
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child)) child.Parent = null;
        }

        public void RemoveViewAt(int index) => RemoveView(children[index]);

        public void RemoveAllViews()
        {
            foreach (var c in children) c.Parent = null;
            children.Clear();
        }

        internal override View Find(int id)
        {
            if (Id == id) return this;
            foreach (var c in children)
                if (c.Find(id) is View v) return v;
            return null;
        }

        public class LayoutParams
        {
            public const int MatchParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    /// <summary>Builds views from the app's layout XML (see Android.StandIn.ResourceTable).</summary>
    public class LayoutInflater
    {
        readonly Context context;
        public LayoutInflater(Context context) { this.context = context; }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Android.StandIn.ResourceTable.InflateLayout(context, resource);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }
}
