// Stand-in for the launcher's backend, which can't be had here: a small HTTP server on this machine.
// It lists the products in its products/ folder (one folder a product: product.json and the files
// of its build), serves each as a zip built at start with the build manifest added, its SHA-256 as
// the checksum, blank placeholder images for icon and screenshots, the launcher versions from its
// settings, and an activation endpoint that always refuses.
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using Launcher.Shared.Contracts;

namespace BackendStub;

public sealed record StubProduct(
    string Name,
    Dictionary<string, string> LocNames,
    string LatestVersion,
    string MinVersion,
    Dictionary<string, string> Descriptions,
    int Screenshots,
    string? Categories = null);

public sealed record StubSettings(string Url, string ProductsPath, string BuildManifestRelativePath, SelfVersionInfoDto SelfVersion);

public sealed class BackendServer : IDisposable
{
    private static readonly JsonSerializerOptions JSON = new(JsonSerializerDefaults.Web);
    private readonly HttpListener _listener = new();
    private readonly StubSettings _settings;
    private readonly Dictionary<string, byte[]> _packages = new();
    private readonly List<ProductRemoteInfoDto> _products = new();
    private readonly byte[] _placeholder;

    public BackendServer(StubSettings settings, string baseDirectory)
    {
        _settings = settings;
        _placeholder = File.ReadAllBytes(Path.Combine(baseDirectory, "placeholder.png"));
        var url = settings.Url.TrimEnd('/') + "/";
        foreach (var folder in Directory.GetDirectories(Path.Combine(baseDirectory, settings.ProductsPath)).Order())
        {
            var code = Path.GetFileName(folder);
            var product = JsonSerializer.Deserialize<StubProduct>(File.ReadAllText(Path.Combine(folder, "product.json")), JSON)!;
            var package = BuildPackage(folder, code, product.LatestVersion);
            _packages[code] = package;
            _products.Add(new ProductRemoteInfoDto(code, product.Name, product.LocNames, product.LatestVersion, product.MinVersion,
                package.Length, Convert.ToHexString(SHA256.HashData(package)), product.Descriptions,
                Enumerable.Range(0, product.Screenshots).Select(i => $"{url}files/{code}/screenshot_{i}.png").ToList(),
                $"{url}files/{code}/icon.png", $"{url}files/{code}/package.zip", product.Categories));
        }

        _listener.Prefixes.Add(url);
    }

    public IReadOnlyList<ProductRemoteInfoDto> Products => _products;

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(context));
            }
        });
    }

    public void Dispose() => _listener.Close();

    private byte[] BuildPackage(string folder, string code, string version)
    {
        using var memory = new MemoryStream();
        using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
        {
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Where(f => Path.GetFileName(f) != "product.json"))
            {
                zip.CreateEntryFromFile(file, Path.GetRelativePath(folder, file).Replace('\\', '/'));
            }

            using var writer = new StreamWriter(zip.CreateEntry(_settings.BuildManifestRelativePath.Replace('\\', '/')).Open());
            writer.Write(JsonSerializer.Serialize(new { ProductCode = code, Version = version }));
        }

        return memory.ToArray();
    }

    private void Serve(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        var path = request.Url!.AbsolutePath.Trim('/');
        var segments = path.Split('/');
        Console.WriteLine($"{request.HttpMethod} /{path} device={request.Headers["Device-Id"]}");
        try
        {
            switch (request.HttpMethod, path)
            {
                case ("GET", "api/products"):
                    Write(response, 200, JsonSerializer.SerializeToUtf8Bytes(_products, JSON), "application/json");
                    break;
                case ("GET", "api/products/self-version-info"):
                    Write(response, 200, JsonSerializer.SerializeToUtf8Bytes(_settings.SelfVersion, JSON), "application/json");
                    break;
                case ("POST", "api/activation/activate"):
                    Write(response, 403, "Activation refused: this licence server issues no licences."u8.ToArray(), "text/plain");
                    break;
                case ("GET", _) when segments is ["files", var code, "package.zip"] && _packages.TryGetValue(code, out var package):
                    WritePackage(request, response, package);
                    break;
                case ("GET", _) when segments is ["files", var code, _] && _packages.ContainsKey(code) && path.EndsWith(".png"):
                    Write(response, 200, _placeholder, "image/png");
                    break;
                default:
                    Write(response, 404, [], "text/plain");
                    break;
            }
        }
        catch (Exception e) when (e is HttpListenerException or IOException)
        {
            // The client went away mid-response, as a cancelled download does.
        }
        finally
        {
            response.Close();
        }
    }

    private static void WritePackage(HttpListenerRequest request, HttpListenerResponse response, byte[] package)
    {
        response.Headers["Accept-Ranges"] = "bytes";
        var range = request.Headers["Range"];
        if (range is null || !range.StartsWith("bytes="))
        {
            Write(response, 200, package, "application/zip");
            return;
        }

        var bounds = range["bytes=".Length..].Split('-');
        var from = long.Parse(bounds[0]);
        var to = bounds[1].Length > 0 ? Math.Min(long.Parse(bounds[1]), package.Length - 1) : package.Length - 1;
        if (from > to)
        {
            Write(response, 416, [], "text/plain");
            return;
        }

        response.Headers["Content-Range"] = $"bytes {from}-{to}/{package.Length}";
        Write(response, 206, package[(int)from..(int)(to + 1)], "application/zip");
    }

    private static void Write(HttpListenerResponse response, int status, byte[] body, string contentType)
    {
        response.StatusCode = status;
        response.ContentType = contentType;
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body);
    }
}
