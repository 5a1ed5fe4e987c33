using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using red.teltavex.ar.Server;
using red.teltavex.ar.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace red.teltavex.ar.Tests
{
    /// <summary>
    /// The content server stand-in on a free port, with the app pointed at it.
    /// </summary>
    public static class TestServer
    {
        private static WebApplication app;

        public static async Task Start()
        {
            if (app == null)
            {
                app = ContentServer.Create("http://127.0.0.1:0");
                await app.StartAsync();
            }
            ArticleViewModel.ServerUrl = app.Urls.First() + "/";
        }

        /// <summary>Points the app at a port where nothing listens.</summary>
        public static void Stop() => ArticleViewModel.ServerUrl = "http://127.0.0.1:1/";
    }
}
