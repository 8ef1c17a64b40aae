// Stand-in for the remote analysis service, so that the library can be run here. It keeps the
// analyses in memory and computes plain figures from the uploaded file's size and the batch size;
// it does no manufacturing analysis.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Text.Json;

const int PENDING_POLLS = 2;
const int OPTIMIZATION_PENDING_POLLS = 3;
var profiles = new[] {
    new { profile_id = "full-costs", profile_name = "Full cost calculation" },
    new { profile_id = "nonsufficient-costs", profile_name = "Without cost figures" }
};
var analyses = new ConcurrentDictionary<string, Analysis>();
var app = WebApplication.Create(args);

app.Use(async (context, next) => {
    var authorization = context.Request.Headers.Authorization.ToString();
    if (!authorization.StartsWith("Bearer ") || authorization.Length == "Bearer ".Length) {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next();
});

app.MapGet("/v4/analysis-profile-info", (HttpRequest request) => Results.Json(new { user_id = UserId(request), profiles }));

app.MapPost("/v3/analysis", async (HttpRequest request) => {
    var form = await request.ReadFormAsync();
    var file = form.Files["file"];
    if (file == null || profiles.All(p => p.profile_id != form["profile_id"])
        || !int.TryParse(form["batch_size"], out var batchSize) || batchSize < 1)
        return Results.BadRequest();
    var analysis = new Analysis(Guid.NewGuid().ToString("N"), form["material"], batchSize, file.FileName, file.Length,
        form["profile_id"] == profiles[0].profile_id);
    analyses[analysis.Id] = analysis;
    return Results.Created($"{request.Scheme}://{request.Host}/v3/analysis/{analysis.Id}", null);
});

app.MapGet("/v3/analysis/{id}", (string id) => {
    if (!analyses.TryGetValue(id, out var analysis)) return Results.NotFound();
    var polls = Interlocked.Increment(ref analysis.Polls);
    return Results.Json(new {
        id, state = polls <= PENDING_POLLS ? "pending" : "finished", material = analysis.Material,
        batch_size = analysis.BatchSize, file_name = analysis.FileName,
        result = polls <= PENDING_POLLS ? null : Result(analysis, polls - PENDING_POLLS > OPTIMIZATION_PENDING_POLLS)
    });
});

app.Run();

static string UserId(HttpRequest request) {
    try {
        var payload = request.Headers.Authorization.ToString().Split('.')[1];
        return JsonDocument.Parse(Base64Url.DecodeFromChars(payload)).RootElement.GetProperty("sub").GetString();
    }
    catch (Exception) {
        return "anonymous";
    }
}

static object Result(Analysis analysis, bool optimized) {
    if (analysis.Size == 0)
        return new {
            type = "issues", issues = new[] { new { name = "empty_model", preview_url = "" } },
            design_advice = new { addressed_issues = new[] { "empty_model" }, file_url = "" }
        };
    var massKg = analysis.Size / 1000.0;
    var batch = analysis.BatchSize;
    var parts = new Dictionary<string, Dictionary<string, double>> {
        ["material"] = Costs(0, massKg * 0.9 * batch, ("price_per_metric_ton", 900)),
        ["scrap"] = Costs(0, massKg * 0.09 * batch),
        ["cutting"] = Costs(15, massKg * 0.2 * batch, ("feed_rate", 2500)),
        ["bending"] = Costs(20, 0.5 * batch),
        ["welding"] = Costs(10, massKg * 0.1 * batch, ("feed_rate", 600))
    };
    var total = Math.Round(parts.Values.Sum(part => part["total_costs"]), 2);
    object costCalculation = analysis.FullCosts
        ? new { status = "success", currency = "EUR", total_costs = total, material = parts["material"],
            scrap = parts["scrap"], cutting = parts["cutting"], bending = parts["bending"], welding = parts["welding"] }
        : new { status = "nonsufficient" };
    object optimization = optimized
        ? new {
            status = "finished", original = Suggestion("Original", 0, total, 1),
            suggestions = new[] { Suggestion("Larger bend radii", 1, total, 0.9), Suggestion("Fewer weld seams", 2, total, 0.8) }
        }
        : new { status = "pending" };
    return new { type = "cost_calculation", cost_calculation = costCalculation, optimization_result = optimization };
}

static Dictionary<string, double> Costs(double preparation, double processing, params (string, double)[] extra) {
    var costs = new Dictionary<string, double> {
        ["total_costs"] = Math.Round(preparation + processing, 2), ["preparation_costs"] = preparation,
        ["processing_costs"] = Math.Round(processing, 2)
    };
    foreach (var (name, value) in extra) costs[name] = value;
    return costs;
}

static object Suggestion(string title, int modelId, double originalTotal, double factor) {
    return new {
        cost_calculation = new { total_costs = Math.Round(originalTotal * factor, 2) },
        cost_saving = $"{Math.Round((1 - factor) * 100)}%", title, model_id = modelId
    };
}

record Analysis(string Id, string Material, int BatchSize, string FileName, long Size, bool FullCosts) {
    public int Polls;
}
