// Plain stand-in for SolvaRia.DoorCam's reader of door cameras: it fetches still images over HTTP(S). GetImageFromUrl
// returns the picture the camera answers with (null when none answers with one); a reader from ConnectDoorCam asks
// once a second and raises each picture it gets, so it raises nothing while no camera answers. Video streams
// (MJPEG, RTSP) are not decoded.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SolvaRia.DoorCam;

public interface IDoorCamReader : IDisposable
{
    IObservable<WriteableBitmap> WritableBitmapChanged { get; }
}

public static class DoorCamReader
{
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(5) };

    public static IDoorCamReader ConnectDoorCam(string url) => new Reader(url);

    public static ImageSource GetImageFromUrl(string url, string user, string password)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (!string.IsNullOrEmpty(user))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue(
                    "Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            }

            using var response = Client.Send(request);
            response.EnsureSuccessStatusCode();
            using var stream = new MemoryStream();
            response.Content.ReadAsStream().CopyTo(stream);
            stream.Position = 0;
            var image = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            image.Freeze();
            return image;
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException or InvalidOperationException
                                              or NotSupportedException or ArgumentException or UriFormatException or FileFormatException)
        {
            return null;
        }
    }

    private sealed class Reader : IDoorCamReader
    {
        private readonly IConnectableObservable<WriteableBitmap> _frames;
        private readonly IDisposable _connection;

        public Reader(string url)
        {
            _frames = Observable.Interval(TimeSpan.FromSeconds(1))
                .Select(_ => GetImageFromUrl(url, null, null))
                .OfType<BitmapSource>()
                .Select(image =>
                {
                    var bitmap = new WriteableBitmap(image);
                    bitmap.Freeze();
                    return bitmap;
                })
                .Publish();
            _connection = _frames.Connect();
        }

        public IObservable<WriteableBitmap> WritableBitmapChanged => _frames;

        public void Dispose() => _connection.Dispose();
    }
}
