/*
 * Keeps one shared fragment per app section in static fields, so every caller that reads a
 * property gets the same object. The home and survey getters build a default fragment on their
 * first read. The tools and settings getters only return what their setters stored. Each setter
 * replaces the cached instance, and setting home or survey to null makes the next read build a
 * fresh one.
 */
using Lormera.Fragments;
using Lormera.Model.Interfaces;

namespace Lormera
{
    public static class FragmentStore
    {
        private static IActivityFragment _homeFragment;
        private static IActivityFragment _toolsFragment;
        private static IActivityFragment _settingsFragment;
        private static IActivityFragment _surveyFragment;

        public static IActivityFragment HomeFragment
        {
            get
            {
                if (_homeFragment == null)
                {
                    _homeFragment = new HomepageFragment();
                }

                return _homeFragment;
            }
            set
            {
                _homeFragment = value;
            }
        }
        /// <summary>
        /// Unlike HomeFragment, no default is created here, so reads before any assignment return
        /// null.
        /// </summary>
        public static IActivityFragment ToolsFragment
        {
            get
            {
                return _toolsFragment;
            }
            set
            {
                _toolsFragment = value;
            }
        }
        public static IActivityFragment SettingsFragment
        {
            get
            {
                return _settingsFragment;
            }
            set
            {
                _settingsFragment = value;
            }
        }
        public static IActivityFragment SurveyFragment
        {
            get
            {
                if (_surveyFragment == null)
                {
                    _surveyFragment = new MainPageFragment();
                }

                return _surveyFragment;
            }
            set
            {
                _surveyFragment = value;
            }
        }
    }
}
