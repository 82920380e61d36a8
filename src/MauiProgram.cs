/*
 * Builds the MAUI app. It registers the API, FCM and PDF services as one shared instance each, and
 * the rates view model and pages as new objects per request.
 */
using Microsoft.Extensions.DependencyInjection;
using solver.mandi.app.ui.Pages;
using solver.mandi.app.ui.Services;
using solver.mandi.app.ui.ViewModels;
using solver.mandi.shared.Services;

namespace solver.mandi.app.ui;

public static class MauiProgram
{
    public static IServiceProvider Services { get; private set; } = null!;

    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        builder.Services.AddSingleton<MandiApiService>();
        builder.Services.AddSingleton<FcmService>();
        builder.Services.AddSingleton<IHtmlToPdfService, HtmlToPdfService>();
        builder.Services.AddTransient<MandiRatesViewModel>();
        builder.Services.AddTransient<MandiRatesPage>();
        builder.Services.AddTransient<ActivateSubscriptionPage>();

        var app = builder.Build();
        // Services stays null until this line runs, so code may read it only after CreateMauiApp
        // returns.
        Services = app.Services;
        return app;
    }
}
