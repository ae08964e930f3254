/*
 * Provides the tile that captures a photo with the Xamarin.Essentials media picker and saves a
 * reduced JPEG copy. A click checks camera support, waits for the capture, then runs SavePhoto on
 * a background task. SavePhoto raises OnPhotoAdded on the main thread twice: first with null when
 * saving starts, then with the new filename once the file is written. A failed save shows a
 * snackbar instead of the second call.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.IO;
using Google.Android.Material.Snackbar;
using Xamarin.Essentials;

namespace Lormera.Components.UI
{
    public class PhotoImageStripAddButton : ImageView
    {
        public delegate void PhotoAdded(string filename);

        public event PhotoAdded OnPhotoAdded;
        Bitmap _overlayImage;
        ViewGroup.LayoutParams _layout;

        public PhotoImageStripAddButton(Context c) : base(c)
        {
            this.Initialize();
        }

        public PhotoImageStripAddButton(Context c, IAttributeSet attrs)
            : base(c, attrs)
        {
            this.Initialize();
        }

        public void Initialize()
        {
            float width = 80 * Resources.DisplayMetrics.Density;
            float height = 110 * Resources.DisplayMetrics.Density;

            _layout = new ViewGroup.LayoutParams((int)width, (int)height);
            this.LayoutParameters = _layout;

            Background = Resources.GetDrawable(Resource.Drawable.addPhoto, null);
            this.Click += this.PhotoImageStripAddButton_Click;
        }

        /// <summary>
        /// A cancelled capture returns null and is only logged; a device without capture support
        /// gets a snackbar.
        /// </summary>
        private async void PhotoImageStripAddButton_Click(object sender, EventArgs e)
        {
            if (MediaPicker.IsCaptureSupported)
            {

                FileResult photo = await MediaPicker.CapturePhotoAsync(new MediaPickerOptions { Title = "Image" });

                if (photo == null)
                {
                    Console.WriteLine("No photo taken");
                }
                else
                {
                    try
                    {
                        // Any exception from SavePhoto surfaces at this await and is caught below,
                        // so it does not escape the async void handler.
                        await Task.Run(() =>
                        {
                            // Each capture gets a new GUID name with a .jpg extension, so later
                            // captures do not overwrite earlier ones.
                            return this.SavePhoto(photo, Guid.NewGuid().ToString() + ".jpg");
                        });
                    }
                    catch (Exception)
                    {
                        // A capture that can't be decoded or written is reported, not thrown.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Google.Android.Material.Snackbar.Snackbar.Make(this, "The photo could not be saved", Google.Android.Material.Snackbar.Snackbar.LengthLong).Show();
                        });
                    }

                }

            }
            else
            {
                Google.Android.Material.Snackbar.Snackbar snack = Google.Android.Material.Snackbar.Snackbar.Make(this, "No camera device found", Google.Android.Material.Snackbar.Snackbar.LengthLong);
                snack.Show();
            }
        }

        private async Task SavePhoto(FileResult photo, string filename)
        {
            // The null notice comes first so the listener can show its busy placeholder while
            // decoding and writing run.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                OnPhotoAdded(null);
            });

            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string path = System.IO.Path.Combine(folder, filename);


            using (var stream = await photo.OpenReadAsync())
            {
                // necessary as Android doesn't support seekable stream

                byte[] data;
                using (MemoryStream mem = new MemoryStream())
                {
                    stream.CopyTo(mem);
                    data = mem.ToArray();
                }

                // Decodes from the in-memory copy of the whole capture.
                Bitmap bmp = BitmapFactory.DecodeByteArray(data, 0, data.Length);

                // Halves both sides, then turns landscape results upright: a 4000x3000 capture
                // becomes 2000x1500, which is wider than tall, so it is rotated 90 degrees to
                // 1500x2000.
                float scale = 0.5f;
                Bitmap scaledMap = Bitmap.CreateScaledBitmap(bmp, (int)(bmp.Width * scale), (int)(bmp.Height * scale), false);
                // The full-size bitmap is released as soon as the half-size copy exists, which
                // limits how much image memory is held at once.
                bmp.Recycle();
                if (scaledMap.Width > scaledMap.Height)
                {
                    // Rotation makes a new bitmap, so the unrotated one is kept aside and
                    // released.
                    Bitmap unrotated = scaledMap;
                    scaledMap = this.RotateImage(scaledMap, 90);
                    unrotated.Recycle();
                }
                using (var destStream = File.OpenWrite(path))
                {
                    // JPEG quality 50 gives up image detail for smaller files.
                    await scaledMap.CompressAsync(Bitmap.CompressFormat.Jpeg, 50, destStream);
                }
                scaledMap.Recycle();
            }


            // Raised on the main thread because listeners add and remove views.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                OnPhotoAdded(filename);
            });
        }

        /// <summary>
        /// Returns a new rotated bitmap, with filtering to smooth the rotated pixels; the source is
        /// left for the caller to release.
        /// </summary>
        private Bitmap RotateImage(Bitmap src, float degrees)
        {
            Matrix matrix = new Matrix();

            matrix.PostRotate(degrees);

            return Bitmap.CreateBitmap(src, 0, 0, src.Width, src.Height, matrix, true);
        }
    }
}
