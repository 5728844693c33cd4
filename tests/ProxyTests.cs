/*
 * Runs the host under mono in its own process for each set of method names, and judges the
 * library's proxy handling by exit code and combined output. The constructor copies the built
 * library, and the host with its template, into two fresh temporary folders, which Dispose
 * deletes, so each test starts with no proxy file. Tests then edit the template or its write time
 * between runs to see when the proxy is rebuilt.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Each test puts the library and Host.exe with its template in two new folders, as the host's are,
// and runs the host under mono, so that the static constructor runs once for each run.
public class ProxyTests : IDisposable
{
    static readonly string BuildFolder = AppContext.BaseDirectory;
    /// <summary>
    /// The name of the folder above the test build folder is taken as the configuration, so the
    /// library and host are copied from the same configuration's output.
    /// </summary>
    static readonly string Configuration = new DirectoryInfo(BuildFolder).Parent.Name;
    /// <summary>
    /// Four levels up from the build folder is the folder holding both src and example.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(BuildFolder, "../../../.."));
    const string Line = " Multicarril_derecho 8a1b044e8fe343549b223a1f6bc7b0dc.xaml 13.5.131.0\n";
    readonly string libraryFolder = Directory.CreateTempSubdirectory().FullName;
    readonly string hostFolder = Directory.CreateTempSubdirectory().FullName;
    readonly string library;
    readonly string proxy;
    readonly string template;

    public ProxyTests()
    {
        library = Path.Combine(libraryFolder, "Multicarril_derecho.dll");
        proxy = Path.Combine(libraryFolder, "8a1b044e8fe343549b223a1f6bc7b0dc_Proxy.dll");
        template = Path.Combine(hostFolder, "ProxyDllTemplate.tpl");
        string hostBuild = Path.Combine(Root, "example", "bin", Configuration, "net48");
        File.Copy(Path.Combine(Root, "src", "bin", Configuration, "net48", "Multicarril_derecho.dll"), library);
        File.Copy(Path.Combine(hostBuild, "Host.exe"), Path.Combine(hostFolder, "Host.exe"));
        File.Copy(Path.Combine(hostBuild, "ProxyDllTemplate.tpl"), template);
    }

    public void Dispose()
    {
        Directory.Delete(libraryFolder, true);
        Directory.Delete(hostFolder, true);
    }

    (int exitCode, string output) Run(params string[] methods)
    {
        ProcessStartInfo start = new ProcessStartInfo("mono");
        start.RedirectStandardOutput = true;
        start.RedirectStandardError = true;
        start.ArgumentList.Add(Path.Combine(hostFolder, "Host.exe"));
        start.ArgumentList.Add(library);
        foreach (string method in methods)
        {
            start.ArgumentList.Add(method);
        }
        using (Process process = Process.Start(start))
        {
            // Standard output comes before standard error in the combined text, which is what the
            // assertions compare against.
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }
    }

    [Fact]
    public void BuildsTheProxyAndForwardsTheFourCalls()
    {
        Assert.Equal((0, "Draw" + Line + "GetLogicalNames" + Line + "GetInputParameters" + Line + "GetOutputParameters" + Line),
            Run("Draw", "GetLogicalNames", "GetInputParameters", "GetOutputParameters"));
        Assert.True(File.Exists(proxy));
    }

    [Fact]
    public void RebuildsTheProxyOnlyWhenTheTemplateIsNewer()
    {
        Assert.Equal((0, "Draw" + Line), Run("Draw"));
        // The edited template makes a rebuilt proxy print a "Changed " prefix, so a rebuild shows
        // in the output.
        File.WriteAllText(template, File.ReadAllText(template).Replace("Console.WriteLine(method", "Console.WriteLine(\"Changed \" + method"));
        DateTime proxyTime = File.GetLastWriteTime(proxy);

        // A write time equal to the proxy's is not newer, so the old proxy is kept.
        File.SetLastWriteTime(template, proxyTime);
        Assert.Equal((0, "Draw" + Line), Run("Draw"));

        File.SetLastWriteTime(template, proxyTime.AddMinutes(1));
        Assert.Equal((0, "Changed Draw" + Line), Run("Draw"));

        // With no template left, the existing proxy is still used.
        File.Delete(template);
        Assert.Equal((0, "Changed Draw" + Line), Run("Draw"));
    }

    [Fact]
    public void TemplateThatDoesNotCompileFailsAndLeavesNoProxy()
    {
        Assert.Equal(0, Run("Draw").exitCode);
        File.WriteAllText(template, "not C#");
        File.SetLastWriteTime(template, File.GetLastWriteTime(proxy).AddMinutes(1));

        (int exitCode, string output) = Run("Draw");

        Assert.NotEqual(0, exitCode);
        Assert.Contains("Failed to compile assembly from source!", output);
        // A failed compile leaves no proxy file behind.
        Assert.False(File.Exists(proxy));
    }
}
