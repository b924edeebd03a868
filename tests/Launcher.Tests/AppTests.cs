/*
 * Drives the launcher's main window view model end to end. Each test starts a TestHost built with
 * app: true, waits for MainViewModel to finish its first load, then acts through the view models'
 * commands and checks what the window would show. Updates arrive from other threads, so state is
 * polled with DeploymentTests.WaitUntil rather than read once. StartAsync keeps the host and view
 * model in fields so Dispose can tear both down after the test. The backend serves animal-atlas,
 * cell-lab and green-house.
 */
using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;
using Launcher.App.ViewModels;
using Launcher.App.ViewModels.Dialogs;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;
using Launcher.Infrastructure.Product.Deployment;
using Launcher.Shared.Contracts;

namespace Launcher.Tests;

/// <summary>
/// The window's view models as MainViewModel joins them, over the services Program registers.
/// </summary>
public class AppTests : IDisposable
{
    /// <summary>
    /// Set by StartAsync and released in Dispose, which handles only the last host and view model
    /// stored, so each test starts once.
    /// </summary>
    private TestHost? _host;
    private MainViewModel? _main;

    /// <summary>
    /// The default self version has latest 1.0.0 and minimum 0.1.0; the dialog test passes 99.0.0
    /// instead to force the self-update dialog. Awaiting Started lets the first catalog load finish
    /// before the test acts, so cards can be looked up without racing it.
    /// </summary>
    private async Task<(TestHost Host, MainViewModel Main)> StartAsync(SelfVersionInfoDto? selfVersion = null, Dictionary<string, string?>? settings = null)
    {
        _host = new TestHost(settings, selfVersion ?? new SelfVersionInfoDto("1.0.0", "0.1.0", "http://127.0.0.1/setup.exe"), app: true);
        await _host.Host.StartAsync();
        _main = _host.Get<MainViewModel>();
        await _main.Started;
        return (_host, _main);
    }

    public void Dispose()
    {
        // WeakReferenceMessenger.Default is shared by the whole process, so without this a
        // finished test's view model could still receive messages sent during the next test until
        // it is collected.
        if (_main != null) WeakReferenceMessenger.Default.UnregisterAll(_main);
        _host?.Dispose();
    }

    /// <summary>
    /// Codes of the cards currently shown, in display order; callers sort them where order is not
    /// what is under test.
    /// </summary>
    private static IEnumerable<string> Codes(MainViewModel main) => main.ProductCatalog.Cards.Select(c => c.Code);

    /// <summary>
    /// Waits for the card to appear, then copies the collection before Single, because the list may
    /// be rebuilt on another thread and this lookup, unlike the wait, is not retried.
    /// </summary>
    private static async Task<ProductCardViewModel> CardAsync(MainViewModel main, string code)
    {
        await DeploymentTests.WaitUntil(() => main.ProductCatalog.Cards.Any(c => c.Code == code));
        return main.ProductCatalog.Cards.ToArray().Single(c => c.Code == code);
    }

    [Fact]
    public async Task Catalog_joins_remote_and_installed_products_by_code()
    {
        var (host, main) = await StartAsync();
        var remoteInfo = await host.RemoteInfoAsync("cell-lab");
        // Installs cell-lab through the real deployment pipeline; the handle's Result is only
        // checked at the end, after the catalog has settled.
        var (_, _, installed) = await host.DeployAsync(m => m.Enqueue(host.PathOf("CellLab"), remoteInfo));
        await DeploymentTests.WaitUntil(() => main.ProductCatalog.Cards.Single(c => c.Code == "cell-lab").Model.InstalledInfo.Value != null);
        // Rewriting the manifest to 1.5.0 makes the installed version older than the backend's, so
        // after the refresh the card reports an update.
        File.WriteAllText(Path.Combine(host.PathOf("CellLab"), "build_manifest.json"), JsonSerializer.Serialize(new ProductBuildManifest("cell-lab", "1.5.0")));
        // old-tool is resolved from a hand-made folder and exists only locally, so together with
        // the three backend products the refreshed catalog holds four cards.
        var local = Directory.CreateDirectory(host.PathOf("Old")).FullName;
        File.WriteAllText(Path.Combine(local, "OldTool.exe"), "exe");
        File.WriteAllText(Path.Combine(local, "build_manifest.json"), JsonSerializer.Serialize(new ProductBuildManifest("old-tool", "1.0.0")));
        await host.Get<IProductInstaller>().ResolveAsync(local, "old-tool");

        await main.ProductFilters.ResetCommand.ExecuteAsync(null);
        await DeploymentTests.WaitUntil(() => main.ProductCatalog.Cards.Count == 4);

        var cellLab = await CardAsync(main, "cell-lab");
        await DeploymentTests.WaitUntil(() => cellLab.HasUpdate);
        // No licence is installed, so the card has no access even though the product is installed.
        Assert.Equal(("Cell Lab", false), (cellLab.Name, cellLab.HasAccess));
        Assert.Equal("OldTool", (await CardAsync(main, "old-tool")).Name);
        // Lets the refresh started by Reset finish before the test ends.
        await DeploymentTests.WaitUntil(() => !main.IsLoading);
        Assert.NotNull(installed.Result);
    }

    [Fact]
    public async Task Filters_and_categories_narrow_the_catalog_and_refresh_clears_them()
    {
        var (host, main) = await StartAsync();
        var remoteInfo = await host.RemoteInfoAsync("animal-atlas");
        await host.DeployAsync(m => m.Enqueue(host.PathOf("AnimalAtlas"), remoteInfo));

        // Only animal-atlas is installed, so the Installed filter leaves just its card.
        main.ProductFilters.InstalledCommand.Execute(null);
        await DeploymentTests.WaitUntil(() => Codes(main).SequenceEqual(["animal-atlas"]));
        main.ProductFilters.AllCommand.Execute(null);
        // Cells holds cell-lab and green-house; green-house carries both Plants and Cells, so a
        // product with several categories shows under each of them.
        var cells = main.ProductCategories.Categories.Single(c => c.Category == ProductCategory.Cells);
        cells.SelectCommand.Execute(null);
        await DeploymentTests.WaitUntil(() => Codes(main).Order().SequenceEqual(["cell-lab", "green-house"]));
        Assert.True(cells.IsSelected);

        // The filter combines with the selected category: no installed product is in Cells, so the
        // list empties and the placeholder shows.
        main.ProductFilters.InstalledCommand.Execute(null);
        await DeploymentTests.WaitUntil(() => main.ProductCatalog.Cards.Count == 0);
        Assert.True(main.ProductCatalogPlaceholder.IsVisible);

        // Reset clears both the filter and the category selection and refetches, bringing back all
        // three backend cards.
        await main.ProductFilters.ResetCommand.ExecuteAsync(null);
        await DeploymentTests.WaitUntil(() => main.ProductCatalog.Cards.Count == 3);
        Assert.False(cells.IsSelected);
        Assert.False(main.ProductCatalogPlaceholder.IsVisible);
    }

    [Fact]
    public async Task Details_follow_the_selected_card_and_its_state()
    {
        var (host, main) = await StartAsync();
        var details = main.ProductDetails;
        var card = await CardAsync(main, "animal-atlas");

        // Selecting a card opens the details pane for it; the product is neither licensed nor
        // installed yet.
        card.SelectCommand.Execute(null);
        Assert.True(details.IsProductDetailsOpened);
        Assert.True(card.IsSelected);
        Assert.Equal(("Animal Atlas", false, false), (details.Title, details.IsActivated, details.IsInstalled));
        Assert.Equal(2, details.Screenshots.Count);
        Assert.Contains("**animals**", details.Description);

        // A plain file named File makes File/AnimalAtlas unusable as a destination. The first
        // install therefore fails, ends in an error dialog and leaves details not installed.
        File.WriteAllText(host.PathOf("File"), "not a folder");
        details.DeployCommand.Execute(null);
        var dialog = Assert.IsType<ProductDeploymentDialogViewModel>(main.OpenedDialog);
        dialog.SelectedPath = host.PathOf("File/AnimalAtlas");
        dialog.ConfirmCommand.Execute(null);
        await DeploymentTests.WaitUntil(() => main.OpenedDialog is ErrorDialogViewModel && !details.IsDeploying);
        var error = (ErrorDialogViewModel)main.OpenedDialog!;
        Assert.StartsWith("The installation failed: ", error.Message);
        Assert.False(details.IsInstalled);

        details.DeployCommand.Execute(null);
        dialog = Assert.IsType<ProductDeploymentDialogViewModel>(main.OpenedDialog);
        dialog.SelectedPath = host.PathOf("AnimalAtlas");
        dialog.ConfirmCommand.Execute(null);
        // A valid path closes the dialog at once; the install goes on in the background and is
        // awaited through IsInstalled.
        Assert.Null(main.OpenedDialog);
        await DeploymentTests.WaitUntil(() => details.IsInstalled && !details.IsDeploying);
        // Downgrading the recorded manifest to 1.0.0 and refreshing makes the card offer the 1.2.0
        // package as an update, which UpdateCommand then installs in place.
        File.WriteAllText(host.PathOf("AnimalAtlas/build_manifest.json"), JsonSerializer.Serialize(new ProductBuildManifest("animal-atlas", "1.0.0")));
        await main.ProductFilters.ResetCommand.ExecuteAsync(null);
        await DeploymentTests.WaitUntil(() => card.HasUpdate);
        details.UpdateCommand.Execute(null);
        await DeploymentTests.WaitUntil(() => !card.HasUpdate && !details.IsDeploying);
        Assert.Contains("1.2.0", File.ReadAllText(host.PathOf("AnimalAtlas/build_manifest.json")));

        main.ProductCatalog.ClearSelectedCardCommand.Execute(null);
        Assert.False(details.IsProductDetailsOpened);
        Assert.False(card.IsSelected);
    }

    [Fact]
    public async Task Dialogs_open_on_their_messages_and_close()
    {
        // Both latest and minimum are 99.0.0, so the update is forced: the self-update dialog
        // opens as critical and cannot be dismissed.
        var (host, main) = await StartAsync(new SelfVersionInfoDto("99.0.0", "99.0.0", "http://127.0.0.1/setup.exe", "notes"));
        await DeploymentTests.WaitUntil(() => main.OpenedDialog is SelfUpdateDialogViewModel);
        var selfUpdate = (SelfUpdateDialogViewModel)main.OpenedDialog!;
        Assert.Equal((true, false, "notes"), (selfUpdate.IsCritical, selfUpdate.CanClose, selfUpdate.ReleaseNotes));

        // Each open replaces OpenedDialog. After Support is closed no dialog is left open, so
        // earlier ones are not kept underneath.
        main.MenuBar.OpenAboutCommand.Execute(null);
        Assert.IsType<AboutDialogViewModel>(main.OpenedDialog);
        main.MenuBar.OpenSupportCommand.Execute(null);
        var support = Assert.IsType<SupportDialogViewModel>(main.OpenedDialog);
        support.CloseCommand.Execute(null);
        Assert.False(main.IsDialogOpened);

        (await CardAsync(main, "animal-atlas")).SelectCommand.Execute(null);
        main.ProductDetails.OpenImageCommand.Execute(main.ProductDetails.Screenshots[0]);
        var image = Assert.IsType<ImageDialogViewModel>(main.OpenedDialog);
        Assert.Equal((1, true, true), (image.Index, image.HasPrevious, image.HasNext));
        image.NextCommand.Execute(null);
        Assert.Equal((2, false), (image.Index, image.HasNext));

        main.ProductDetails.ResolveInstallationCommand.Execute(null);
        var find = Assert.IsType<ProductInstallationResolveDialogViewModel>(main.OpenedDialog);
        // An empty folder is refused with a message, and the dialog stays open for another choice.
        find.SelectedPath = Directory.CreateDirectory(host.PathOf("Empty")).FullName;
        await find.ChooseCommand.ExecuteAsync(null);
        Assert.Equal("the folder has no program.", find.ErrorMessage);
        Assert.Same(find, main.OpenedDialog);

        main.ProductDetails.ActivateCommand.Execute(null);
        var activation = Assert.IsType<LicenseActivationDialogViewModel>(main.OpenedDialog);
        // The command stays disabled until a key is typed; the test backend refuses this key, and
        // the refusal surfaces as an error dialog.
        Assert.False(activation.ActivateCommand.CanExecute(null));
        activation.LicenseKey = "KEY-1234";
        await activation.ActivateCommand.ExecuteAsync(null);
        await DeploymentTests.WaitUntil(() => main.OpenedDialog is ErrorDialogViewModel);
        Assert.Contains("refused", ((ErrorDialogViewModel)main.OpenedDialog!).Message);
    }

    [Fact]
    public async Task Deployment_bars_show_progress_and_cancel_all_stops_it()
    {
        // 100 bytes per second keeps the download running long enough to watch the bars and cancel
        // it midway.
        var (host, main) = await StartAsync(settings: new() { ["ProductBackend:MaximumBytesPerSecond"] = "100" });
        var active = main.ProductActiveDeployment;
        var global = main.ProductGlobalDeployment;
        (await CardAsync(main, "green-house")).SelectCommand.Execute(null);
        main.ProductDetails.DeployCommand.Execute(null);
        var dialog = (ProductDeploymentDialogViewModel)main.OpenedDialog!;
        // A relative path is rejected inside the dialog, which stays open; only a full path starts
        // the deployment.
        dialog.SelectedPath = "relative";
        dialog.ConfirmCommand.Execute(null);
        Assert.Contains("not a full path", dialog.ErrorMessage);
        dialog.SelectedPath = host.PathOf("GreenHouse");
        dialog.ConfirmCommand.Execute(null);

        await DeploymentTests.WaitUntil(() => active.IsActive && active.IsBytesVisible && active.ProcessedBytes > 0);
        Assert.Equal((1, true), (global.DownloadingCount, global.IsDownloading));
        Assert.True(main.ProductDetails.IsDeploying);
        // Cancelling everything stops the one download, clears both bars and leaves the product
        // uninstalled.
        global.CancelAllCommand.Execute(null);

        await DeploymentTests.WaitUntil(() => !active.IsActive && !global.IsDownloading && !main.ProductDetails.IsDeploying);
        Assert.False(main.ProductDetails.IsInstalled);
    }
}
