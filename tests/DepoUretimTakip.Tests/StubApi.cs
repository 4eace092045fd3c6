/*
 * Serves as an xUnit collection fixture: one stub server is started per collection and disposed
 * when the collection is done. Its static helpers wrap ApiService calls, fail the test on an
 * unsuccessful response and scope reads to the current company.
 */
using System.Net;
using System.Net.Sockets;
using Depo_ve_Üretim_Takip;
using Depo_ve_Üretim_Takip.Services;

namespace DepoUretimTakip.Tests;

// Starts the stub API on a free loopback port and points the app's ApiService at it.
public sealed class StubApi : IDisposable
{
    /// <summary>
    /// Static and increased atomically, so every NewCompany call gets an id no earlier test has
    /// used.
    /// </summary>
    private static int _lastCompanyId;
    private readonly ApiServer.Server _server;

    public StubApi()
    {
        // Must be set before ApiService is used, since requests go to GlobalSettings.ApiUrl.
        GlobalSettings.ApiUrl = FreeLoopbackUrl();
        _server = new ApiServer.Server(GlobalSettings.ApiUrl);
        _server.Start();
    }

    public static string FreeLoopbackUrl()
    {
        // Port 0 lets the OS pick a free port. The probe is stopped so the server can bind that
        // port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return $"http://127.0.0.1:{port}/api";
    }

    // Each test works in a company of its own, as the app does after the licence check.
    public static int NewCompany()
    {
        GlobalSettings.CurrentCompanyId = Interlocked.Increment(ref _lastCompanyId);
        GlobalSettings.CurrentUserId = 0;
        GlobalSettings.CurrentUserName = "";
        return GlobalSettings.CurrentCompanyId;
    }

    public static async Task<T> Data<T>(ApiRequest request)
    {
        var response = await ApiService.ExecuteAsync<T>(request);
        // Fails with the server's message unless Success is true.
        Assert.True(response?.Success, response?.Message);
        return response!.Data!;
    }

    public static Task<T> Create<T>(string table, object data) =>
        Data<T>(new ApiRequest { Action = "create", Table = table, Data = data });

    /// <summary>
    /// getAll is scoped by CurrentCompanyId, so a test sees only the rows of its own company.
    /// </summary>
    public static Task<List<T>> All<T>(string table) =>
        Data<List<T>>(new ApiRequest { Action = "getAll", Table = table, CompanyId = GlobalSettings.CurrentCompanyId });

    public void Dispose() => _server.Dispose();
}

/// <summary>
/// Classes marked [Collection("api")] share this one StubApi. xUnit does not run them in parallel,
/// which matters because GlobalSettings is static.
/// </summary>
[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<StubApi> { }
