// Starts the backend stand-in with the settings in backend.json (or the file named as the first
// argument) and serves until Enter or Ctrl+C.
using System.Text.Json;
using BackendStub;

var baseDirectory = AppContext.BaseDirectory;
var settingsPath = args.Length > 0 ? args[0] : Path.Combine(baseDirectory, "backend.json");
var settings = JsonSerializer.Deserialize<StubSettings>(File.ReadAllText(settingsPath), new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
using var server = new BackendServer(settings, baseDirectory);
server.Start();
Console.WriteLine($"Backend stand-in listening on {settings.Url} with {server.Products.Count} products");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
