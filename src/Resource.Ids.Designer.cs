#pragma warning disable 1591
namespace Lormera {
    public partial class Resource {
        public partial class Dimension {
            
            // aapt resource value: 0x7f050000
            public const int componentTextSize = 2131034112;
            
            // aapt resource value: 0x7f050001
            public const int font_size_medium = 2131034113;
            
            // aapt resource value: 0x7f050002
            public const int questionTextSize = 2131034114;
            
            // aapt resource value: 0x7f050003
            public const int subtitleTextSize = 2131034115;
            
            // aapt resource value: 0x7f050004
            public const int titleTextSize = 2131034116;
            
            static Dimension() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Dimension() {
            }
        }
        
        public partial class Drawable {
            
            // aapt resource value: 0x7f060000
            public const int addPhoto = 2131099648;
            
            // aapt resource value: 0x7f060001
            public const int EditTextYellowFlat = 2131099649;
            
            // aapt resource value: 0x7f060002
            public const int EditTextYellowOut = 2131099650;
            
            // aapt resource value: 0x7f060003
            public const int EditTextYellowRaised = 2131099651;
            
            // aapt resource value: 0x7f060004
            public const int lightgreen_color_background = 2131099652;
            
            // aapt resource value: 0x7f060005
            public const int lightred_color_background = 2131099653;
            
            // aapt resource value: 0x7f060006
            public const int PhotoThumbnailBackground = 2131099654;
            
            // aapt resource value: 0x7f060007
            public const int placeholder_pic_background = 2131099655;
            
            // aapt resource value: 0x7f060008
            public const int white_color_background = 2131099656;
            
            static Drawable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Drawable() {
            }
        }
        
        public partial class Id {
            
            // aapt resource value: 0x7f080000
            public const int activityDownloadData_GoBackBut = 2131230720;
            
            // aapt resource value: 0x7f080001
            public const int activityRecord_DownloadBut = 2131230721;
            
            // aapt resource value: 0x7f080002
            public const int activityRecord_LastDownloadDate = 2131230722;
            
            // aapt resource value: 0x7f080003
            public const int activityRecord_LastUploadDate = 2131230723;
            
            // aapt resource value: 0x7f080004
            public const int activityRecord_UploadBut = 2131230724;
            
            // aapt resource value: 0x7f080005
            public const int back_button = 2131230725;
            
            // aapt resource value: 0x7f080006
            public const int closeButton = 2131230726;
            
            // aapt resource value: 0x7f080007
            public const int feedbackContainer = 2131230727;
            
            // aapt resource value: 0x7f080008
            public const int feedback_container = 2131230728;
            
            // aapt resource value: 0x7f080009
            public const int fragment_container = 2131230729;
            
            // aapt resource value: 0x7f08000a
            public const int guidance_text = 2131230730;
            
            // aapt resource value: 0x7f08000b
            public const int location_spinner = 2131230731;
            
            // aapt resource value: 0x7f08000c
            public const int LoginButton = 2131230732;
            
            // aapt resource value: 0x7f08000d
            public const int LoginErrorMessage = 2131230733;
            
            // aapt resource value: 0x7f08000e
            public const int nav_home = 2131230734;
            
            // aapt resource value: 0x7f08000f
            public const int nav_survey = 2131230735;
            
            // aapt resource value: 0x7f080010
            public const int next_button = 2131230736;
            
            // aapt resource value: 0x7f080011
            public const int overlay_container = 2131230737;
            
            // aapt resource value: 0x7f080012
            public const int PasswordField = 2131230738;
            
            // aapt resource value: 0x7f080013
            public const int PasswordFieldLayout = 2131230739;
            
            // aapt resource value: 0x7f080014
            public const int progress_bar = 2131230740;
            
            // aapt resource value: 0x7f080015
            public const int questioner = 2131230741;
            
            // aapt resource value: 0x7f080016
            public const int question_text = 2131230742;
            
            // aapt resource value: 0x7f080017
            public const int section_name_text = 2131230743;
            
            // aapt resource value: 0x7f080018
            public const int sequence_number_field = 2131230744;
            
            // aapt resource value: 0x7f080019
            public const int start_survey_message = 2131230745;
            
            // aapt resource value: 0x7f08001a
            public const int template_container = 2131230746;
            
            // aapt resource value: 0x7f08001b
            public const int UsernameLoginField = 2131230747;
            
            // aapt resource value: 0x7f08001c
            public const int UsernameLoginFieldLayout = 2131230748;
            
            static Id() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Id() {
            }
        }
        
        public partial class Layout {
            
            // aapt resource value: 0x7f0b0000
            public const int activityHomepage = 2131427328;
            
            // aapt resource value: 0x7f0b0001
            public const int activity_main = 2131427329;
            
            // aapt resource value: 0x7f0b0002
            public const int dataDownload = 2131427330;
            
            // aapt resource value: 0x7f0b0003
            public const int login = 2131427331;
            
            // aapt resource value: 0x7f0b0004
            public const int mainPage = 2131427332;
            
            // aapt resource value: 0x7f0b0005
            public const int support_simple_spinner_dropdown_item = 2131427333;
            
            static Layout() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Layout() {
            }
        }
        
        public partial class String {
            
            // aapt resource value: 0x7f110000
            public const int app_name = 2131820544;
            
            // aapt resource value: 0x7f110001
            public const int login_error = 2131820545;
            
            // aapt resource value: 0x7f110002
            public const int sequence_number_required = 2131820546;
            
            static String() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private String() {
            }
        }
        
        public partial class Xml {
            
            // aapt resource value: 0x7f130002
            public const int survey_form_component = 2131951618;
            
            // aapt resource value: 0x7f130003
            public const int upload_data = 2131951619;
        }
    }
}
#pragma warning restore 1591
