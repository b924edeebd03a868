/*
 * Checks the product catalog and self-update logic over TestHost's backend. It covers fetching
 * products with their categories, localized names and licence state, and mapping remote DTOs while
 * dropping entries that cannot be parsed. It also covers choosing a self-update mode by comparing
 * the backend's latest and minimum versions with the entry assembly's own version.
 */
using Launcher.Core.License;
using Launcher.Core.Product.Models;
using Launcher.Core.Product.Services;
using Launcher.Core.SelfUpdate;
using Launcher.Infrastructure.Product.Info;
using Launcher.Shared.Contracts;
using Microsoft.Extensions.Logging.Abstractions;
using System.Reflection;
using Semver;

namespace Launcher.Tests;

public class CatalogTests
{
    [Fact]
    public async Task Catalog_fetch_returns_the_backend_products_with_their_categories()
    {
        using var host = new TestHost();
        var manager = host.Get<ProductModelManager>();

        await manager.FetchAsync();
        // Items fill asynchronously after FetchAsync, so the count is polled.
        await DeploymentTests.WaitUntil(() => manager.Items.Count == 3);

        Assert.Equal(["animal-atlas", "cell-lab", "green-house"], manager.Items.Select(i => i.Code).Order());
        var greenHouse = manager.Get("green-house")!;
        Assert.Equal(ProductCategories.Plants | ProductCategories.Cells, greenHouse.RemoteInfo.Value.Categories);
        Assert.Equal("Serra", greenHouse.RemoteInfo.Value.LocNames.Map["it"]);
        // No licence file exists in the test host, so validation reports FileNotFound.
        Assert.Equal(LicenseValidationStatus.FileNotFound, greenHouse.LicenseValidationResult.Value.Status);
    }

    [Fact]
    public async Task Remote_info_mapping_drops_a_bad_entry()
    {
        var good = new ProductRemoteInfoDto("a", "A", new Dictionary<string, string> { ["en"] = "A" }, "1.0.0", "1.0.0", 1, "AB",
            new Dictionary<string, string> { ["en"] = "d" }, ["s.png"], "i.png", "p.zip", "Animals");
        // b has an unparsable latest version and c an empty set of localized names. Both are
        // dropped and only a remains, with its category string mapped to the Animals flag.
        var api = new FixedRemoteInfoApi([good, good with { ProductCode = "b", LatestVersion = "one" }, good with { ProductCode = "c", LocNames = new Dictionary<string, string>() }]);

        var infos = await new ProductRemoteInfoRepository(api, NullLogger<ProductRemoteInfoRepository>.Instance).FetchAllAsync();

        var info = Assert.Single(infos);
        Assert.Equal(("a", ProductCategories.Animals), (info.Code, info.Categories));
    }

    [Fact]
    public async Task Self_update_decision_follows_the_backend_versions()
    {
        // The current version is the entry assembly's informational version; newer bumps only its
        // major part, so 1.2.3 would give 2.2.3.
        var current = SemVersion.Parse(Assembly.GetEntryAssembly()!.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion);
        var newer = current.WithMajor(current.Major + 1).ToString();
        // Each decision gets its own host, and .Result blocks on the check because this local
        // function is synchronous.
        SelfUpdateMode Decide(string latest, string min)
        {
            using var host = new TestHost(selfVersion: new SelfVersionInfoDto(latest, min, "http://127.0.0.1/setup.exe", "notes"));
            return host.Get<SelfUpdateService>().CheckAsync().Result.Mode;
        }

        // A latest equal to current gives None, a newer latest with a low minimum gives Soft, and
        // a minimum above current gives Force.
        Assert.Equal(SelfUpdateMode.None, Decide(current.ToString(), "0.0.1"));
        Assert.Equal(SelfUpdateMode.Soft, Decide(newer, "0.0.1"));
        Assert.Equal(SelfUpdateMode.Force, Decide(newer, newer));
    }

    /// <summary>
    /// Serves a fixed list so the repository's mapping can be tested without the backend.
    /// </summary>
    private sealed class FixedRemoteInfoApi(IReadOnlyList<ProductRemoteInfoDto> dtos) : IProductRemoteInfoApi
    {
        public Task<IReadOnlyList<ProductRemoteInfoDto>> FetchAllAsync(CancellationToken cancellationToken = default) => Task.FromResult(dtos);
    }
}
