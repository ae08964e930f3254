/*
 * Shows one saved photo as an 80 by 110 dp tile and reports user gestures on it. The filename
 * constructor loads the image from the database image folder into the first layer of the tile's
 * layered background, then sets the size and gesture handlers. A long-click raises OnDeletePhoto
 * only when UserCanDeletePhoto is true, and a click raises OnSelectPhoto.
 */
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

using Xamarin.Essentials;

namespace Lormera.Components.UI
{
    public class PhotoThumbnail : ImageView
    {
        public delegate void PhotoDeleted(PhotoThumbnail sender);

        public delegate void PhotoSelected(PhotoThumbnail sender);

        public event PhotoDeleted OnDeletePhoto;

        public event PhotoSelected OnSelectPhoto;

        Bitmap _overlayImage;
        LinearLayout.LayoutParams _layout;
        string _filename;

        public PhotoThumbnail(Context c) : base(c)
        {
            this.Initialize();
        }

        public PhotoThumbnail(Context c, string filename)
            : base(c)
        {
            _filename = filename;
            this.LoadImage(filename);

            this.Initialize();
        }

        /// <summary>
        /// Defaults to true and is read at long-click time, so a change after construction takes
        /// effect.
        /// </summary>
        bool _canDelete = true;
        public bool UserCanDeletePhoto
        {
            set
            {
                _canDelete = value;
            }
            get
            {
                return _canDelete;
            }
        }

        BitmapDrawable photoDrawable;

        /// <summary>
        /// Expects the current state of the PhotoThumbnailBackground drawable to be a
        /// LayerDrawable, whose layer 0 is replaced by the photo.
        /// </summary>
        private void LoadImage(string filename)
        {
            this.Background = Resources.GetDrawable(Resource.Drawable.PhotoThumbnailBackground, null);

            Bitmap b = BitmapFactory.DecodeFile(System.IO.Path.Combine(Lormera.Model.Database.Database.ImagePath , filename));
            // A missing or undecodable file keeps the plain background.
            if (b == null)
                return;
            // Scales to 100 pixels wide and keeps the aspect ratio: a 1500x2000 file gives a ratio
            // of 1/15 and a 100x133 bitmap.
            float ratio = 100f / b.Width;
            Bitmap scaled = Bitmap.CreateScaledBitmap(b, (int)(ratio * b.Width), (int)(ratio * b.Height), false);
            this.photoDrawable = new BitmapDrawable(this.Resources, scaled);
            // A bitmap already 100 pixels wide comes back as itself and stays in use.
            if (scaled != b)
                b.Recycle();

            LayerDrawable ld = (LayerDrawable)this.Background.Current;
            ld.SetDrawable(0, this.photoDrawable);

        }

        public PhotoThumbnail(Context c, IAttributeSet attrs)
            : base(c, attrs)
        {
            this.Initialize();
        }

        public string Filename
        {
            get
            {
                return _filename;
            }
        }

        public void Initialize()
        {
            float width = 80 * Resources.DisplayMetrics.Density;
            float height = 110 * Resources.DisplayMetrics.Density;

            _layout = new LinearLayout.LayoutParams((int)width, (int)height);
            // These margins are 4 raw pixels, not density-scaled.
            _layout.SetMargins(4, 0, 4, 0);
            this.LayoutParameters = _layout;

            this.LongClick += (s, e) =>
            {
                // Delete this photo

                if (OnDeletePhoto != null && this._canDelete)
                {
                    this.OnDeletePhoto(this);
                }

            };



            // Select this photo
            this.Click += (s, e) =>
            {
                if (this.OnSelectPhoto != null)
                {
                    OnSelectPhoto(this);
                }
            };
        }
    }
}
