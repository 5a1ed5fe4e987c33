// Stand-in for the app's content server: the article lists, articles and page settings the app
// reads over HTTP, served from data.json beside this file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace red.teltavex.ar.Server
{
    public static class ContentServer
    {
        private static readonly string[] ItemFields = { "id", "title", "summary", "tag", "subcategory", "pictureurl" };

        public static WebApplication Create(string url)
        {
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            var articles = data["articles"].AsArray();
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.Urls.Add(url);

            // The category is categoryId, or for a page shown outside the shell, its page's own.
            app.MapGet("/articles", (string pageName, string categoryId, int? start, int? size) =>
            {
                string category = string.IsNullOrEmpty(categoryId) ? (string)data["pageCategories"][pageName ?? ""] : categoryId;
                var items = articles.Where(a => (string)a["category"] == category)
                    .Skip(start ?? 0).Take(size ?? 10)
                    .Select(a => new JsonObject(ItemFields.Select(f => KeyValuePair.Create(f, a[f]?.DeepClone()))));
                return Json(new JsonArray(items.ToArray()));
            });
            app.MapGet("/articles/{id}", (string id) =>
            {
                var article = articles.FirstOrDefault(a => (string)a["id"] == id);
                if (article == null)
                    return Results.NotFound();
                return Json(new JsonObject
                {
                    ["title"] = article["title"].DeepClone(),
                    ["content"] = article["content"].DeepClone(),
                    ["shareurl"] = article["shareurl"].DeepClone(),
                    ["category_value"] = int.Parse((string)article["category"])
                });
            });
            app.MapGet("/config/{pageName}", (string pageName) =>
                data["configs"][pageName] is JsonObject config ? Json(config) : Results.NotFound());
            return app;
        }

        private static IResult Json(JsonNode node) => Results.Content(node.ToJsonString(JsonOptions), "application/json; charset=utf-8");

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    }
}
