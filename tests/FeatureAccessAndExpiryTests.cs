/*
 * Checks how FeatureAccessLevel settles its feature list and how ExpiryMenu writes its date file
 * and counts days. Network tests redirect the WWW stub to loopback through WWW_URL_MAP: to a
 * python http.server over a content folder, to a port where nothing listens, or to a listener that
 * accepts and never answers. They then run frames until the component takes the server list or
 * falls back to the list stored in MANAGER_UserManagement. Dispose stops the server and clears the
 * map so no redirection carries into the next test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Level = Object_User.UserAccessLevel;
using Access = FeatureAccessLevel.FeatureAccess;
using ID = FeatureAccessLevel.FeatureID;
using static Object_User.UserAccessLevel;

public class FeatureAccessAndExpiryTests : TestScene, IDisposable
{
    static readonly string ExpiryFile = Path.Combine(Application.streamingAssetsPath, "expiry.json");
    Process server;

    public void Dispose()
    {
        server?.Kill();
        server?.Dispose();
        Environment.SetEnvironmentVariable("WWW_URL_MAP", null);
    }

    static string ContentServer()
    {
        // Climbs from the test binaries' folder to the one holding the solution file, so the tests
        // must run somewhere below it.
        DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(d.FullName + "/VentSim.slnx")) d = d.Parent;
        return d.FullName + "/stubs/content-server";
    }

    static TcpListener Listen(out int port)
    {
        // Port 0 lets the system choose a free port. The listener comes back still open: stopping
        // it at once leaves a port that refuses connections, keeping it leaves one that accepts
        // but never replies.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        port = ((IPEndPoint)l.LocalEndpoint).Port;
        Environment.SetEnvironmentVariable("WWW_URL_MAP", "https://www.ventsim.example=http://127.0.0.1:" + port);
        return l;
    }

    void Serve(string dir)
    {
        // The port is freed just before python binds it, then polled up to 200 times at 25 ms,
        // about five seconds; after the last try the method returns without error.
        Listen(out int port).Stop();
        server = Process.Start(new ProcessStartInfo("python3", $"-m http.server --bind 127.0.0.1 {port} --directory \"{dir}\"") { RedirectStandardError = true });
        for (int i = 0; i < 200; i++)
        {
            try { new TcpClient("127.0.0.1", port).Dispose(); return; }
            catch (SocketException) { Thread.Sleep(25); }
        }
    }

    static MANAGER_UserManagement Users() => Make<MANAGER_UserManagement>("Users");

    static FeatureAccessLevel Features(Level pvTool, float timeout = 12)
    {
        GameObject go = Inactive("Features");
        FeatureAccessLevel f = go.AddComponent<FeatureAccessLevel>();
        // Fields are set while the object is inactive so that activation starts the component with
        // the one-entry PVTool list and the given timeout.
        EngineHost.SetField(f, "list_features", new List<Access> { new Access { ID = ID.PVTool, accesslevel = pvTool } });
        EngineHost.SetField(f, "f_timeOutOnCheck", timeout);
        go.SetActive(true);
        return f;
    }

    static void RunUntil(Func<bool> done, int frames = 1000)
    {
        // Each frame advances 20 ms of engine time and the 5 ms sleep gives the background HTTP
        // task wall-clock time; 1000 frames is 20 s of engine time.
        for (int i = 0; i < frames && !done(); i++) { EngineHost.RunFrame(0.02f); Thread.Sleep(5); }
    }

    [Fact]
    public void ServerListReplacesTheInspectorListAndIsStored()
    {
        Serve(ContentServer());
        Users();
        FeatureAccessLevel f = Features(Basic);
        // Hold_exp is absent from the inspector list, so it reads NONE until the server list
        // replaces it.
        RunUntil(() => f.GetAccessLevel(ID.Hold_exp) != NONE);

        Assert.Equal(Expert, f.GetAccessLevel(ID.PVTool));
        Assert.Equal(Advanced, f.GetAccessLevel(ID.Hold_insp));
        Assert.Equal(Basic, f.GetAccessLevel(ID.Hold_exp));
        SimpleJSON.JSONNode stored = MANAGER_UserManagement.Instance.GetFeatureAccesslevel();
        // The stored copy holds the four server entries, and each maps through the string mappers
        // to the level the component reports.
        Assert.Equal(4, stored.Count);
        for (int i = 0; i < stored.Count; i++)
            Assert.Equal(f.GetAccessLevelFromString(stored[i]["AccessLevel"]), f.GetAccessLevel(f.GetFeatureIDFromString(stored[i]["FeatureName"])));
    }

    [Fact]
    public void WithoutServerTheInspectorListIsStoredThenUsed()
    {
        // With nothing listening the request fails, so the first component stores its Basic list,
        // and the second, set up with Expert, switches to that stored Basic.
        Listen(out _).Stop();
        Users();
        Features(Basic);
        RunUntil(() => MANAGER_UserManagement.Instance.GetFeatureAccesslevel() != null);
        FeatureAccessLevel second = Features(Expert);
        RunUntil(() => second.GetAccessLevel(ID.PVTool) != Expert);

        Assert.Equal(Basic, second.GetAccessLevel(ID.PVTool));
    }

    [Fact]
    public void ServerErrorAndEmptyListFallBackToTheStoredList()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        // Metadata exists for C3 only, so C6 gets a 404 and C3 an empty list; both must keep the
        // Advanced list stored beforehand.
        string meta = Directory.CreateDirectory(dir + "/.rest/nodes/v1/dam/Static/sim/C3").FullName;
        File.WriteAllText(meta + "/featureAccessLevel.json", "{\"@identifier\":\"empty\"}");
        File.WriteAllText(Directory.CreateDirectory(dir + "/dam").FullName + "/jcr:empty", "");
        Serve(dir);
        Users().SetFeatureAccesslevel(new List<Access> { new Access { ID = ID.PVTool, accesslevel = Advanced } });

        EngineHost.SetProductName("Sim C6"); // no C6 metadata: 404
        FeatureAccessLevel c6 = Features(Expert);
        RunUntil(() => c6.GetAccessLevel(ID.PVTool) != Expert);
        EngineHost.SetProductName("Sim C3");
        FeatureAccessLevel c3 = Features(Expert);
        RunUntil(() => c3.GetAccessLevel(ID.PVTool) != Expert);

        Assert.Equal(Advanced, c6.GetAccessLevel(ID.PVTool));
        Assert.Equal(Advanced, c3.GetAccessLevel(ID.PVTool));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void TimeoutFallsBackToTheStoredList()
    {
        // The open listener never replies, so only the 0.3 timeout, reached within 60 frames or
        // 1.2 s of engine time, ends the check.
        TcpListener silent = Listen(out _);
        Users().SetFeatureAccesslevel(new List<Access> { new Access { ID = ID.PVTool, accesslevel = Advanced } });
        FeatureAccessLevel f = Features(Expert, 0.3f);
        RunUntil(() => false, 60);
        silent.Stop();

        Assert.Equal(Advanced, f.GetAccessLevel(ID.PVTool));
    }

    [Fact]
    public void WithoutUserManagerTheInspectorListStays()
    {
        Serve(ContentServer());
        // No MANAGER_UserManagement exists, so even with the server up the Basic inspector entry
        // is kept.
        FeatureAccessLevel f = Features(Basic);
        RunUntil(() => false, 100);

        Assert.Equal(Basic, f.GetAccessLevel(ID.PVTool));
    }

    [Fact]
    public void GetAccessLevelSkipsDebugEntriesAndTakesTheFirstMatch()
    {
        FeatureAccessLevel f = Make<FeatureAccessLevel>("Features");
        // The debug PVTool entry is skipped, leaving PVTool at NONE, and of the two IASV entries
        // the first, Basic, wins.
        EngineHost.SetField(f, "list_features", new List<Access> {
            new Access { ID = ID.PVTool, accesslevel = Expert, debug = true },
            new Access { ID = ID.IASV, accesslevel = Basic },
            new Access { ID = ID.IASV, accesslevel = Expert } });

        Assert.Equal(NONE, f.GetAccessLevel(ID.PVTool));
        Assert.Equal(Basic, f.GetAccessLevel(ID.IASV));
        Assert.Equal(NONE, f.GetAccessLevel(ID.Hold_exp));
    }

    [Fact]
    public void MappersAcceptTheirSpellingsAndGiveNoneOtherwise()
    {
        FeatureAccessLevel f = Make<FeatureAccessLevel>("Features");
        // Feature names match in any case, joined by nothing, a hyphen, an underscore or a space;
        // a dot gives ID.NONE.
        foreach ((ID id, string a, string b) in new[] { (ID.PVTool, "pv", "Tool"), (ID.Hold_insp, "Hold", "insp"), (ID.Hold_exp, "hold", "EXP"), (ID.IASV, "i", "asv") })
            foreach (string sep in new[] { "", "-", "_", " " })
                Assert.Equal(id, f.GetFeatureIDFromString(a + sep + b));
        foreach (Level level in new[] { Basic, Advanced, Expert })
            Assert.Equal(level, f.GetAccessLevelFromString(level.ToString().ToLower()));

        // Regular is accepted as Basic; an unknown level name gives NONE.
        Assert.Equal(Basic, f.GetAccessLevelFromString("Regular"));
        Assert.Equal(NONE, f.GetAccessLevelFromString("admin"));
        Assert.Equal(ID.NONE, f.GetFeatureIDFromString("hold.insp"));
    }

    [Fact]
    public void ExpiryMenuWritesTheShippedFileAndShowsItsDate()
    {
        byte[] shipped = File.ReadAllBytes(ExpiryFile);
        try
        {
            // Starting from a file holding only {} shows that WriteDate puts the shipped bytes
            // back.
            File.WriteAllText(ExpiryFile, "{}");
            Text date = Make<Text>("Date");
            ExpiryMenu menu = Inactive("Expiry").AddComponent<ExpiryMenu>();
            EngineHost.SetField(menu, "txt_date", date);
            menu.WriteDate();
            Assert.Equal(shipped, File.ReadAllBytes(ExpiryFile));

            menu.gameObject.SetActive(true);
            EngineHost.RunFrame(0.02f);
            // After one active frame the shown date appears quoted in the decrypted file and has
            // already expired.
            Assert.Contains("\"" + date.text + "\"", menu.EncryptDecrypt(File.ReadAllText(ExpiryFile)));
            Assert.True(menu.HasExpired(date.text));

            File.Delete(ExpiryFile);
            menu.WriteDate();
            Assert.False(File.Exists(ExpiryFile));
        }
        finally { File.WriteAllBytes(ExpiryFile, shipped); }
    }

    [Fact]
    public void CheckDateCallsItsSubscribersAndNeedsNone()
    {
        ExpiryMenu menu = Make<ExpiryMenu>("Expiry");
        // Clearing the static event first shows CheckDate runs with no subscribers; clearing it
        // again keeps the handler out of other tests.
        ExpiryMenu.onDateChecked = null;
        menu.CheckDate();
        int calls = 0;
        ExpiryMenu.onDateChecked += () => calls++;
        menu.CheckDate();
        ExpiryMenu.onDateChecked = null;

        Assert.Equal(1, calls);
    }

    [Fact]
    public void DatesCountWholeDaysAndExpireOnTheirDay()
    {
        ExpiryMenu menu = Make<ExpiryMenu>("Expiry");
        string Day(int d) => DateTime.Today.AddDays(d).ToString("yyyy/MM/dd");

        Assert.Equal(10, menu.CompareDates(Day(-10)));
        // Days are truncated toward zero, so ten days back gives 10 but ten days ahead gives -9
        // rather than -10.
        Assert.Equal(-9, menu.CompareDates(Day(10))); // truncated toward zero
        Assert.True(menu.HasExpired(Day(-1)));
        // A date expires on its own day; tomorrow's has not.
        Assert.True(menu.HasExpired(Day(0)));
        Assert.False(menu.HasExpired(Day(1)));
    }
}
