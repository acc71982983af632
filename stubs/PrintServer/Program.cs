// Stand-in for the remote print server, which cannot be had: a small in-memory server on
// http://127.0.0.1:8000 that answers the calls NetworkPrinter makes. The jobs are the *.gcode
// files of the folder given with --jobs, in name order.
//
//   dotnet run --project stubs/PrintServer -- --jobs <folder> [--user <name>] [--material <name>] [--color <#RRGGBB>]
using System.Security.Cryptography;

var builder = WebApplication.CreateBuilder(args);
var jobsFolder = builder.Configuration["jobs"] ?? ".";
var user = builder.Configuration["user"] ?? "guest";
var material = builder.Configuration["material"] ?? "PLA";
var color = builder.Configuration["color"] ?? "#FF903D";
// Keeps the console to the server's own lines about the printer.
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

var gate = new object();
var nextId = 1;
var finished = new HashSet<string>();

// The first job that is not finished yet, or null when none is left.
string? CurrentJob()
{
    return Directory.GetFiles(jobsFolder, "*.gcode")
        .OrderBy(path => path, StringComparer.Ordinal)
        .FirstOrDefault(path => !finished.Contains(path));
}

app.MapPost("/p/createnew/", () =>
{
    int id;
    lock (gate)
    {
        id = nextId++;
    }
    var key = RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", 32);
    Console.WriteLine($"Registered printer {id}");
    return Results.Json(new { identifier = id, private_key = key });
});

foreach (var ping in new[] { "hello", "syncdata" })
{
    app.MapGet($"/p/{ping}/", (string? status, string? progress) =>
    {
        Console.WriteLine($"{ping}: status {status}, progress {progress}");
        return Results.Ok();
    });
}

app.MapGet("/p/nextprint/", (HttpContext context) =>
{
    string? job;
    lock (gate)
    {
        job = CurrentJob();
    }
    if (job == null)
        return Results.NoContent();

    context.Response.Headers["X-Printable-Name"] = Path.GetFileNameWithoutExtension(job);
    context.Response.Headers["X-Username"] = user;
    context.Response.Headers["X-Printable-Material"] = material;
    context.Response.Headers["X-Printable-Thumbnail"] = color;
    return Results.Bytes(File.ReadAllBytes(job), "text/plain");
});

app.MapGet("/p/gcodedone/", () =>
{
    lock (gate)
    {
        Console.WriteLine($"G-code done: {CurrentJob()}");
    }
    return Results.Ok();
});

app.MapPost("/p/printdone/", () =>
{
    lock (gate)
    {
        var job = CurrentJob();
        if (job != null)
        {
            finished.Add(job);
            Console.WriteLine($"Print finished: {job}");
        }
    }
    return Results.Ok();
});

app.Run("http://127.0.0.1:8000");
