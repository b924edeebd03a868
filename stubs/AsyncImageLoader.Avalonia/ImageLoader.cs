// Stand-in for the AsyncImageLoader.Avalonia package, which no registry here serves: only the
// attached ImageLoader.Source that the views set. It loads a file path or an http(s) address into
// the Image off the UI thread; an image that can't be loaded leaves the Image empty.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Threading;

namespace AsyncImageLoader;

public static class ImageLoader
{
    private static readonly HttpClient HTTP = new();

    public static readonly AttachedProperty<string?> SourceProperty =
        AvaloniaProperty.RegisterAttached<Image, string?>("Source", typeof(ImageLoader));

    static ImageLoader()
    {
        SourceProperty.Changed.AddClassHandler<Image>((image, args) => _ = LoadAsync(image, args.GetNewValue<string?>()));
    }

    public static string? GetSource(Image element) => element.GetValue(SourceProperty);

    public static void SetSource(Image element, string? value) => element.SetValue(SourceProperty, value);

    private static async Task LoadAsync(Image image, string? source)
    {
        image.Source = null;
        if (string.IsNullOrWhiteSpace(source))
        {
            return;
        }

        Bitmap? bitmap;
        try
        {
            bitmap = await Task.Run(async () =>
            {
                var isHttp = Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https";
                await using Stream stream = isHttp ? new MemoryStream(await HTTP.GetByteArrayAsync(uri)) : File.OpenRead(source);
                return new Bitmap(stream);
            });
        }
        catch (Exception)
        {
            return;
        }

        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            if (GetSource(image) == source)
            {
                image.Source = bitmap;
            }
        });
    }
}
