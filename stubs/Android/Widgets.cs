// Stand-in for the Android platform (no Android workload here): Android.Widget and Material widgets.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public enum LayoutRules { CenterInParent = 13 }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs = null, int defStyleAttr = 0, int defStyleRes = 0) : base(context, attrs) { }
        public LinearLayout(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Orientation Orientation { get; set; }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public List<LayoutRules> Rules { get; } = new();
            public void AddRule(LayoutRules verb) => Rules.Add(verb);
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class TextView : View
    {
        string text = "";

        public TextView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        /// <summary>Setting a different text raises TextChanged.</summary>
        public string Text
        {
            get => text;
            set
            {
                value ??= "";
                // Setting the same text again raises nothing in this stub; Android calls its text
                // watchers on every set.
                if (value == text) return;
                text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs(value));
            }
        }

        public string Hint { get; set; }
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public float TextSize { get; set; } = 14f;
        public TypefaceStyle TypefaceStyle { get; private set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>
        /// The typeface is ignored in this stub and only the style is kept; Android applies both.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => TypefaceStyle = style;
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (value == isChecked) return;
                isChecked = value;
                if (value && Parent is RadioGroup group) group.ChildChecked(this);
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
        protected override void OnTapped() => Checked = !Checked;
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
        protected override void OnTapped() => Checked = true;
    }

    /// <summary>Keeps at most one of its RadioButton children checked.</summary>
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        internal void ChildChecked(CompoundButton button)
        {
            for (int i = 0; i < ChildCount; i++)
                if (GetChildAt(i) is RadioButton other && other != button) other.Checked = false;
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
        public Bitmap Bitmap { get; private set; }
        public void SetImageBitmap(Bitmap bm) => Bitmap = bm;
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
        public int Min { get; set; }
        /// <summary>
        /// Lowering Max or raising Min leaves Progress out of range in this stub; Android's setters
        /// pull Progress back in.
        /// </summary>
        public int Max { get; set; } = 100;
        int progress;
        /// <summary>Kept within Min..Max, as Android's is.</summary>
        public int Progress { get => progress; set => progress = Math.Clamp(value, Min, Max); }
    }

    public interface ISpinnerAdapter
    {
        int Count { get; }
        object GetItem(int position);
    }

    public class ArrayAdapter<T> : ISpinnerAdapter
    {
        readonly IList<T> items;
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { items = objects; }
        public int Count => items.Count;
        public T GetItem(int position) => items[position];
        object ISpinnerAdapter.GetItem(int position) => items[position];
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }

    public class Spinner : AdapterView
    {
        ISpinnerAdapter adapter;

        public Spinner(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public ISpinnerAdapter Adapter
        {
            get => adapter;
            set { adapter = value; SelectedItemPosition = value != null && value.Count > 0 ? 0 : -1; }
        }

        public int SelectedItemPosition { get; private set; } = -1;
        public object SelectedItem => SelectedItemPosition >= 0 ? adapter.GetItem(SelectedItemPosition) : null;

        /// <summary>Raises ItemSelected only when the selection changes.</summary>
        public void SetSelection(int position)
        {
            if (adapter == null || position < 0 || position >= adapter.Count)
                throw new ArgumentOutOfRangeException(nameof(position), $"no item {position} in this spinner");
            if (position == SelectedItemPosition) return;
            SelectedItemPosition = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }
    }
}

namespace Google.Android.Material.Button
{
    public class MaterialButton : global::Android.Widget.Button
    {
        public MaterialButton(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.ProgressIndicator
{
    public class LinearProgressIndicator : global::Android.Widget.ProgressBar
    {
        public LinearProgressIndicator(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.Snackbar
{
    public class Snackbar
    {
        public const int LengthLong = 0;
        readonly string text;
        Snackbar(string text) { this.text = text; }
        /// <summary>
        /// The view and duration are ignored in this stub; Material's Make throws when the view has
        /// no suitable parent.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(text);
        /// <summary>Shown by the device: the text goes to Device.Messages.</summary>
        public void Show() => global::Android.StandIn.Device.Messages.Add(text);
    }
}
