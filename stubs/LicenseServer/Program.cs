// Stand-in for the licence server, not the real one: a small HTTP server on loopback that answers every
// request (trial, activate, deactivate) with a refusal and a message, and never grants a licence.
using System.Net;
using System.Text.Json;

var prefix = args.FirstOrDefault() ?? "http://127.0.0.1:5080/";
using var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine($"License server stand-in refusing every request at {prefix}");
while (true)
{
    var context = await listener.GetContextAsync();
    var action = context.Request.Url!.AbsolutePath.Trim('/');
    Console.WriteLine($"Refused: {action}");
    context.Response.ContentType = "application/json";
    await JsonSerializer.SerializeAsync(context.Response.OutputStream,
        new { granted = false, message = $"The license server stand-in grants no license ({action})." });
    context.Response.Close();
}
