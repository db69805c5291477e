// Stand-in for the app's web service, written from the app's calls: users and passwords from
// appsettings.json, tokens and work records in memory. Login is a POST of a form, so that the password
// stays out of the address; all other calls are GET with query parameters.
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;

namespace WebService;

/// <summary>One recorded start or stop of work ("Work") or of a break ("Break"); Syg and Fri mark a sick or free day.</summary>
public record Record(int Id, string Kind, bool Start, DateTime Time, string Latitude, string Longitude, bool Syg, bool Fri = false);

/// <summary>The service's data: logged-in tokens and each user's records.</summary>
public class Store
{
    public readonly Dictionary<string, string> Tokens = new();
    public readonly Dictionary<string, List<Record>> Records = new();
    int lastId;

    public List<Record> Of(string user) => Records.TryGetValue(user, out var list) ? list : Records[user] = new();
    public void Add(string user, string kind, bool start, DateTime time, string latitude, string longitude, bool syg, bool fri = false) =>
        Of(user).Add(new Record(++lastId, kind, start, time, latitude, longitude, syg, fri));
    public IEnumerable<Record> Work(string user) => Of(user).Where(r => r.Kind == "Work").OrderBy(r => r.Time).ThenBy(r => r.Id);
}

public static class Server
{
    const string ManFormat = "dd-MM-yyyy-HH-mm";

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        builder.Services.AddSingleton<Store>();
        var app = builder.Build();
        var users = app.Configuration.GetSection("Users");
        var store = app.Services.GetRequiredService<Store>();

        // Runs a Work call for the token's user, one call at a time; an unknown token is refused.
        IResult Work(string token, Func<string, object> call)
        {
            lock (store)
                return token != null && store.Tokens.TryGetValue(token, out var user) ? Results.Json(call(user)) : Results.Unauthorized();
        }

        app.MapPost("/login/login", ([FromForm] string username, [FromForm] string password) =>
        {
            if (username == null || password == null || users[username] != password)
                return Results.Json(new { result = "Forkert brugernavn eller kode" });
            var token = Guid.NewGuid().ToString("N");
            lock (store) store.Tokens[token] = username;
            return Results.Json(new { result = "Ok", token });
        }).DisableAntiforgery();
        app.MapGet("/login/logout", (string token) =>
        {
            lock (store) store.Tokens.Remove(token ?? "");
            return Results.Ok();
        });
        // Work and breaks are recorded alike: a start (1) or stop (0) at the server's time, with the position sent.
        foreach (var kind in new[] { "Work", "Break" })
            app.MapGet("/Work/Set" + kind, (string token, string StartStop, string latitude, string longitude) => Work(token, user =>
            {
                store.Add(user, kind, StartStop == "1", DateTime.Now, latitude, longitude, false);
                return new { Message = "ok" };
            }));
        app.MapGet("/Work/GetWorkStart", (string token) => Work(token, user =>
        {
            // The latest recorded, not the latest in time: a period registered by hand may lie ahead.
            var last = store.Work(user).MaxBy(r => r.Id);
            return last is { Start: true }
                ? new { Message = "ok", ReturnVal = last.Time.ToString("dd-MM-yyyy HH:mm"), Id = last.Id }
                : new { Message = "Ingen arbejdstid startet", ReturnVal = "", Id = 0 };
        }));
        app.MapGet("/Work/SetManWork", (string token, string Start, string Slut, string syg, string fri) => Work(token, user =>
        {
            if (!DateTime.TryParseExact(Start, ManFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var start)
                || !DateTime.TryParseExact(Slut, ManFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var end))
                return new { Message = "Forkert tidspunkt" };
            bool sick = string.Equals(syg, "True", StringComparison.OrdinalIgnoreCase), free = string.Equals(fri, "True", StringComparison.OrdinalIgnoreCase);
            store.Add(user, "Work", true, start, "", "", sick, free);
            store.Add(user, "Work", false, end, "", "", sick, free);
            return new { Message = "ok" };
        }));
        app.MapGet("/Work/DeleteWork", (string token, int id) => Work(token, user =>
        {
            store.Of(user).RemoveAll(r => r.Id == id);
            return new { Message = "ok" };
        }));
        // The periods go out as a JSON string whose text is the array, as the app expects.
        app.MapGet("/Work/ListWork", (string token) => Work(token, user =>
        {
            var periods = new List<object>();
            Record start = null;
            foreach (var r in store.Work(user))
            {
                if (r.Start) start = r;
                else if (start != null)
                {
                    periods.Add(new { startId = start.Id, endId = r.Id, start = start.Time, end = r.Time, syg = start.Syg, color = "White" });
                    start = null;
                }
            }
            return JsonSerializer.Serialize(periods);
        }));
        return app;
    }
}
