/*
 * Shows a picker's options as a vertical column of buttons labelled with each option's Value,
 * built in OnCreateView from the list given to the constructor. A tap raises OnItemSelected with
 * that option; the fragment does not close itself.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Button;
using Lormera.Model;

namespace Lormera.Fragments
{
    /// <summary>
    /// Pop-up list of a picker's options; tapping one raises OnItemSelected with it.
    /// </summary>
    public class PickerPopupFragment : AndroidX.Fragment.App.Fragment
    {
        public delegate void ItemSelected(Option option);

        public event ItemSelected OnItemSelected;

        private List<Option> options;

        public PickerPopupFragment(List<Option> options)
        {
            this.options = options;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            LinearLayout list = new LinearLayout(Context);
            list.Orientation = Orientation.Vertical;
            foreach (Option option in options)
            {
                MaterialButton btn = new MaterialButton(Context);
                btn.Text = option.Value;
                btn.Click += delegate
                {
                    // Each button's handler captures its own option, because foreach gives a new
                    // variable on each pass.
                    OnItemSelected?.Invoke(option);
                };
                list.AddView(btn);
            }
            return list;
        }
    }
}
