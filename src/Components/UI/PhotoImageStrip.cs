/*
 * Shows a vertical panel with a validation message above a horizontally scrolling row of photo
 * thumbnails, followed by an add tile that captures new photos. The add tile reports each capture
 * twice through UpdateViewWithNewPhoto. First it passes null, which marks the strip busy and shows
 * a placeholder. Then it passes the saved filename, which replaces the placeholder with a
 * PhotoThumbnail and records the name in the Thumbnails list. Deletion goes through a confirmation
 * dialog started by a thumbnail's long-click. Thumbnail count, busy state and MinimumPhotos decide
 * validity, which is reported through OnValidChanged and shown by the panel background.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Widget;
using Android.Util;
using Android.Views;
using Android.Graphics;

using Android.App;
using Android.Content.Res;
using Lormera.Model;

namespace Lormera.Components.UI
{
    public class PhotoImageStrip : LinearLayout
    {
        public delegate void ValidationChanged(bool valid);

        /// <summary>
        /// Raised by UpdateValidation with the current IsValidated value every time validation
        /// runs, not only when it changes; it is not raised while validation is off.
        /// </summary>
        public event ValidationChanged OnValidChanged;

        public delegate void Busy(bool busy);

        /// <summary>
        /// Raised with true when a capture starts and with false when a filename arrives.
        /// </summary>
        public event Busy OnBusyChanged;

        TextView _validationText;

        public delegate void PhotoAdded(string filename);

        /// <summary>
        /// Raised after a thumbnail has been added to the row and its filename recorded.
        /// </summary>
        public event PhotoAdded OnPhotoAdded;
        public event PhotoDeleted OnPhotoDeleted;

        /// <summary>
        /// True from the null notice that starts a capture until a filename arrives; while it is
        /// set, IsValidated is false and the add tile stays hidden.
        /// </summary>
        bool _isBusy;

        bool _allowAddPhotos = true;
        bool _validates = true;
        /// <summary>
        /// Upper limit on thumbnails; once NumberOfImages reaches it, the add tile is not shown.
        /// </summary>
        const int MAX_THUMBS = 5;
        Context _context;
        PhotoImageStripAddButton _addPhotoButton;
        /// <summary>
        /// Wanted visibility of the add tile; UpdateAddPhotoButton makes the row match it.
        /// </summary>
        bool _addPhotoButtonShown;
        LinearLayout _thumbnailContainer;
        /// <summary>
        /// Filenames in the order they were added; the thumbnail views, not this list, are what
        /// validation counts.
        /// </summary>
        List<string> _thumbnails;

        int _minimumPhotos;
        /// <summary>
        /// Placeholder shown while a capture is being saved; null otherwise.
        /// </summary>
        PhotoImagePlaceholder _pip;

        public delegate void PhotoDeleted(string filename);

        public PhotoImageStrip(Context c)
            : base(c)
        {
            // _context must be set before Initialize, which hands it to the add tile.
            _context = c;
            _allowAddPhotos = true;
            this.Initialize();
        }

        public PhotoImageStrip(Context c, IAttributeSet attrs)
            : base(c, attrs)
        {
            _allowAddPhotos = true;
            _context = c;
            this.Initialize();
        }

        public bool AllowAddPhotos
        {
            set
            {
                _allowAddPhotos = value;
                // Allowing again shows the button while there is room for a photo and no capture.
                if (value)
                    _addPhotoButtonShown = NumberOfImages < MAX_THUMBS && !_isBusy;
                // Disallowing removes the tile even if the flag says it should be shown.
                this.UpdateAddPhotoButton();
            }
            get
            {
                return _allowAddPhotos;
            }
        }

        /// <summary>
        /// Zero makes photos optional and turns validation off, which gives the flat background and
        /// no OnValidChanged. Any other value requires that many photos and turns validation on.
        /// </summary>
        public int MinimumPhotos
        {
            set
            {
                _minimumPhotos = value;
                if (this._validationText != null)
                {
                    if (_minimumPhotos == 0)
                    {
                        _validationText.Text = "You may provide up to " + MAX_THUMBS + " images (optional)";
                        _validationText.SetTypeface(null, TypefaceStyle.Italic);
                        _validates = false;
                    }
                    else
                    {
                        _validationText.Text = "Required - provide between " + _minimumPhotos + " and " + MAX_THUMBS + " images";
                        _validationText.SetTypeface(null, TypefaceStyle.Bold);
                        _validates = true;
                    }
                    this.UpdateValidation();
                }
            }
        }

        /// <summary>
        /// Setting this after MinimumPhotos overrides the on/off choice that MinimumPhotos made.
        /// </summary>
        public bool PerformsValidation
        {
            set
            {
                _validates = value;
                this.UpdateValidation();
            }
        }

        /// <summary>
        /// Replaces the requirement text without changing the minimum or the validation mode.
        /// </summary>
        public void SetInstruction(string str)
        {
            if (this._validationText != null)
            {
                _validationText.Text = str;
                _validationText.SetTypeface(null, TypefaceStyle.Italic);
            }
        }

        public bool IsValidated
        {
            get
            {
                // Example: with MinimumPhotos 2 and one thumbnail this is false; with two
                // thumbnails it is true unless a capture is still being saved.
                return (this.NumberOfImages >= _minimumPhotos && !_isBusy);
            }
        }

        private void Initialize()
        {
            LinearLayout.LayoutParams matchWrap = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);

            this.Orientation = Orientation.Vertical;
            // Four density-independent pixels converted to device pixels (e.g. 8 at density 2);
            // this unit drives the padding, margins and elevation.
            int padding = (int)(Resources.DisplayMetrics.Density * 4);

            // Left padding is three units, so 24 pixels at density 2.
            base.SetPadding(3 * padding, padding, padding, padding);

            ViewGroup.MarginLayoutParams mg = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            mg.TopMargin = 2 * padding;
            mg.BottomMargin = 2 * padding;
            mg.RightMargin = padding;
            mg.LeftMargin = padding;


            base.LayoutParameters = mg;

            base.Elevation = padding * 2;


            _validationText = new TextView(base.Context);
            _validationText.Text = "Validation here";
            _validationText.SetTypeface(null, TypefaceStyle.Bold);
            _validationText.LayoutParameters = matchWrap;
            ((LinearLayout.LayoutParams)_validationText.LayoutParameters).BottomMargin = padding * 2;
            base.AddView(_validationText);

            HorizontalScrollView scroll = new HorizontalScrollView(base.Context);
            scroll.SetPadding((int)(8 * Resources.DisplayMetrics.Density), 0, (int)(4 * Resources.DisplayMetrics.Density), 0);
            base.AddView(scroll);

            _thumbnailContainer = new LinearLayout(base.Context);
            _thumbnailContainer.Orientation = Orientation.Horizontal;
            // The row is fixed at 118 dp tall, which fits the 110 dp thumbnails and add tile.
            LayoutParams lpThumb = new LayoutParams(LayoutParams.WrapContent, (int)(118 * Resources.DisplayMetrics.Density));
            _thumbnailContainer.LayoutParameters = lpThumb;
            scroll.AddView(_thumbnailContainer);


            _addPhotoButton = new PhotoImageStripAddButton(_context);
            // Both the capture-start null and the final filename from the tile go straight into
            // UpdateViewWithNewPhoto.
            _addPhotoButton.OnPhotoAdded += (filename) =>
            {
                UpdateViewWithNewPhoto(filename);
            };


            // Both constructors set _allowAddPhotos true before calling here, so the tile starts
            // in the row.
            if (_allowAddPhotos)
            {
                _addPhotoButtonShown = true;
                this.UpdateAddPhotoButton();
            }

            _thumbnails = new List<string>();

            // Starts with the raised background, the same one UpdateValidation uses for an invalid
            // strip.
            Background = Resources.GetDrawable(Resource.Drawable.EditTextYellowRaised, null);
        }

        /// <summary>
        /// Returns the live list; ResetAll replaces it, so a list taken earlier keeps the old
        /// names.
        /// </summary>
        public List<string> Thumbnails
        {
            get { return _thumbnails; }
        }

        /// <summary>
        /// Null means a capture has begun: the strip turns busy, hides the add tile, shows a
        /// placeholder and returns null. A filename builds a thumbnail and appends it to the row
        /// and the list. It then clears busy, revalidates, raises OnPhotoAdded and returns the new
        /// thumbnail.
        /// </summary>
        public PhotoThumbnail UpdateViewWithNewPhoto(string filename, bool canDelete = true)
        {
            if (filename != null)
            { 
                // The tile is removed before the thumbnail is added, so that when it is re-added
                // below it stays at the end of the row.
                _addPhotoButtonShown = false;
                UpdateAddPhotoButton();

                if (_pip != null)
                {
                    _thumbnailContainer.RemoveView(_pip);
                    _pip = null;
                }



                Console.WriteLine("Filename loaded {0}", filename);

                PhotoThumbnail thumb = new PhotoThumbnail(base.Context, filename);

                thumb.UserCanDeletePhoto = canDelete;
                thumb.OnDeletePhoto += Photo_OnDeletePhoto;

                _thumbnailContainer.AddView(thumb);


                // Counted after the new thumbnail is in place: adding the fifth photo gives five,
                // which is not below MAX_THUMBS, so the tile stays hidden.
                if (NumberOfImages < MAX_THUMBS && _allowAddPhotos)
                {
                    _addPhotoButtonShown = true;
                    this.UpdateAddPhotoButton();
                }

                this._thumbnails.Add(filename);
                // Busy is cleared here even for thumbnails that callers add directly, not only for
                // those that follow a capture.
                _isBusy = false;

                if (this.OnBusyChanged != null)
                    this.OnBusyChanged(false);

                this.UpdateValidation();

                if (this.OnPhotoAdded != null)
                    OnPhotoAdded(filename);

                return thumb;
            }
            else
            {
                // No thumbnail is created in this branch; the placeholder stands in until the
                // filename call removes it.
                _isBusy = true;
                if (this.OnBusyChanged != null)
                    this.OnBusyChanged(true);

                _addPhotoButtonShown = false;
                UpdateAddPhotoButton();

                _pip = new PhotoImagePlaceholder(base.Context);
                _thumbnailContainer.AddView(_pip);
            }

            return null;
        }

        /// <summary>
        /// Adds or removes the tile only when its presence differs from _addPhotoButtonShown, so
        /// repeated calls never add it twice. When photos are not allowed, the tile is removed and
        /// the flag cleared.
        /// </summary>
        void UpdateAddPhotoButton()
        {
            if (_allowAddPhotos)
            {
                if (_addPhotoButtonShown && _addPhotoButton.Parent == null)
                {
                    _thumbnailContainer.AddView(_addPhotoButton);
                }
                else if (!_addPhotoButtonShown && _addPhotoButton.Parent != null)
                {
                    _thumbnailContainer.RemoveView(_addPhotoButton);
                }
            }
            else
            {
                if (_addPhotoButton.Parent != null)
                { 
                    _addPhotoButtonShown = false;
                    _thumbnailContainer.RemoveView(_addPhotoButton);
                }
            }
        }

        void UpdateValidation()
        {
            // With validation on, OnValidChanged gets IsValidated and the background shows valid
            // (out) or invalid (raised). With validation off, the background is flat and no event
            // is raised.
            if (_validates)
            { 
                if (this.OnValidChanged != null)
                    this.OnValidChanged(this.IsValidated);

                if (IsValidated)
                    Background = Resources.GetDrawable(Resource.Drawable.EditTextYellowOut, null);
                else
                    Background = Resources.GetDrawable(Resource.Drawable.EditTextYellowRaised, null);
            }
            else
            {
                Background = Resources.GetDrawable(Resource.Drawable.EditTextYellowFlat, null);
            }
        }

        /// <summary>
        /// Nothing changes until the user confirms; No closes the dialog without acting.
        /// </summary>
        void Photo_OnDeletePhoto(PhotoThumbnail sender)
        {

            AlertDialog.Builder builder = new AlertDialog.Builder(this.Context);
            builder.SetPositiveButton("Delete", (sender2, e) =>
            {
                // Removes only the first matching filename, so with duplicate names one entry goes
                // per delete.
                this._thumbnails.Remove(sender.Filename);
                _thumbnailContainer.RemoveView(sender);
                sender.Dispose();
                // Validation runs before the tile returns. The tile is then added straight to the
                // end of the row rather than through UpdateAddPhotoButton.
                UpdateValidation();

                if (NumberOfImages < MAX_THUMBS && _allowAddPhotos && !_addPhotoButtonShown)
                {
                    _thumbnailContainer.AddView(_addPhotoButton);
                    _addPhotoButtonShown = true;
                }
                if (this.OnPhotoDeleted != null)
                    this.OnPhotoDeleted(sender.Filename);
            });

            builder.SetNegativeButton("No", (sender2, e) =>
            {

            });

            builder.SetTitle("Confirm delete");
            builder.SetMessage("Do you want to delete this image?");
            builder.Show();
        }

        /// <summary>
        /// Counts only children whose exact type is PhotoThumbnail, so neither the add tile nor a
        /// capture placeholder is counted.
        /// </summary>
        int NumberOfImages
        {
            get
            {
                int count = 0;
                for (int i = 0; i < _thumbnailContainer.ChildCount; i++)
                {
                    if (_thumbnailContainer.GetChildAt(i).GetType() == typeof(PhotoThumbnail) && _thumbnailContainer.GetChildAt(i) != this._addPhotoButton)
                        count++;
                }
                return count;
            }
        }

        public void ResetAll()
        {
            // Walks backwards so that removing a child does not shift the indexes still to be
            // visited.
            for (int i = _thumbnailContainer.ChildCount - 1; i >= 0; i--)
            {
                if (_thumbnailContainer.GetChildAt(i).GetType() == typeof(PhotoThumbnail) && _thumbnailContainer.GetChildAt(i) != this._addPhotoButton)
                    _thumbnailContainer.RemoveViewAt(i);
            }
            _thumbnails = new List<string>();
            // A capture placeholder goes too, and the add button comes back for new photos.
            if (_pip != null)
            {
                _thumbnailContainer.RemoveView(_pip);
                _pip = null;
            }
            _isBusy = false;
            // If photos are not allowed, UpdateAddPhotoButton keeps the tile out despite this
            // flag.
            _addPhotoButtonShown = true;
            this.UpdateAddPhotoButton();
            this.UpdateValidation();
        }

        public bool SaveImages(Guid jobId, int questionIdPK, bool deleteExisting = true)
        {
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            return true;
        }
    }
}
