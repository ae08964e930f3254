// Stand-in for the Android platform (no Android workload here): Java.Util.Zip (handed on to System.IO.Compression) and the device side of Xamarin.Essentials.
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Android.StandIn;

namespace Java.Util.Zip
{
    public class ZipEntry
    {
        public ZipEntry(string name) { Name = name; }
        public string Name { get; }
    }

    public class ZipOutputStream
    {
        readonly ZipArchive archive;
        Stream entry;

        public ZipOutputStream(Stream output) { archive = new ZipArchive(output, ZipArchiveMode.Create); }

        public void PutNextEntry(ZipEntry e)
        {
            CloseEntry();
            entry = archive.CreateEntry(e.Name).Open();
        }

        public void Write(byte[] buffer) => Write(buffer, 0, buffer.Length);
        public void Write(byte[] buffer, int offset, int count) =>
            (entry ?? throw new IOException("no current ZIP entry")).Write(buffer, offset, count);

        public void CloseEntry()
        {
            entry?.Dispose();
            entry = null;
        }

        /// <summary>Finishes the archive and closes the underlying stream, as Java does.</summary>
        public void Close()
        {
            CloseEntry();
            archive.Dispose();
        }

    }
}

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Device.Post(action);
    }

    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class MediaPicker
    {
        public static bool IsCaptureSupported => true;

        /// <summary>The picture file the device was handed (Device.CameraFile), used once; null (cancelled) when none.</summary>
        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null)
        {
            string path = Device.CameraFile;
            Device.CameraFile = null;
            return Task.FromResult(path == null ? null : new FileResult(path));
        }
    }
}
