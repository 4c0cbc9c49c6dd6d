/*
 * Builds the web host with Serilog console logging, controllers whose JSON keeps property names as
 * declared, SignalR, and the JwtSettings section as a singleton. It then seeds a newly created
 * database, maps the controllers and the chat hub at /chatHub, and runs.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System.Text.RegularExpressions;

var builder = WebApplication.CreateBuilder(args);

Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
builder.Host.UseSerilog();

builder.Services.AddControllers().AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);
builder.Services.AddSignalR();
builder.Services.AddSingleton(builder.Configuration.GetSection("JwtSettings").Get<JwtSettings>());

var app = builder.Build();

// a new database gets its schema, then the procedures and first rows of db/*.sql, batch by batch (split on GO)
using (var db = new DornevioDbContext())
{
    // EnsureCreated returns false when the database already exists, so the scripts run only on
    // first creation.
    if (db.Database.EnsureCreated())
        foreach (string script in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "db"), "*.sql").Order())
            foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(x => x.Trim() != ""))
                db.Database.ExecuteSqlRaw(batch);
}

app.MapControllers();
app.MapHub<ChatHub>("/chatHub");

app.Run();

public partial class Program { }
