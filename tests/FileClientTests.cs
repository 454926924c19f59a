/*
 * Runs the program whose entry point lives in PwbClient's assembly against a PlmServer stub on a
 * free loopback port, with a fresh temporary folder for each test. Run passes the 17 positional
 * arguments the program expects, or fewer to provoke an argument error, and returns the exit code.
 * The tests check that an upload followed by a download restores file contents, what both logs
 * record, and which exit codes the failures give.
 */
using PlmServerStub;
using PwbArasClientsCommon;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

public class FileClientTests : IDisposable
{
    private readonly string FDir = Directory.CreateTempSubdirectory().FullName;
    private readonly string FUrl;
    private readonly PlmServer FServer;

    public FileClientTests()
    {
        TcpListener FPort = new TcpListener(IPAddress.Loopback, 0);
        FPort.Start();
        // Binding port 0 lets the system choose a free port; it is read and released so the stub
        // can listen on it.
        FUrl = "http://127.0.0.1:" + ((IPEndPoint)FPort.LocalEndpoint).Port + "/";
        FPort.Stop();
        FServer = new PlmServer(FUrl, "plm", "admin", "secret");
        // The list names a.prt and b.asm with an empty line between them.
        File.WriteAllText(Path.Combine(FDir, "list.txt"), "a.prt\n\nb.asm\n");
    }

    private int Run(string Action, string Password, int Count = 17)
    {
        string[] FArgs = { Action, FDir, Path.Combine(FDir, "list.txt"), "admin", Password, "<Login><DATABASE>plm</DATABASE></Login>",
            FUrl, "true", "CAD Document", "Tab|Rel", "-", "2024", "CadTool", "false", "1", "false", "-" };
        // The whole array is one element of the argument list, matching an entry point that takes
        // string[].
        return (int)typeof(PwbClient).Assembly.EntryPoint.Invoke(null, new object[] { FArgs.Take(Count).ToArray() });
    }

    [Fact]
    public void UploadThenDownloadMovesTheFilesAndLogsTheCall()
    {
        byte[] FPart = { 0, 1, 2, 255 };
        File.WriteAllBytes(Path.Combine(FDir, "a.prt"), FPart);
        File.WriteAllText(Path.Combine(FDir, "b.asm"), "assembly");
        Assert.Equal(0, Run("Upload", "secret"));
        // Removing the files first means the Download can only pass by writing them back from what
        // the server stored.
        File.Delete(Path.Combine(FDir, "a.prt"));
        File.Delete(Path.Combine(FDir, "b.asm"));

        Assert.Equal(0, Run("Download", "secret"));
        Assert.Equal(FPart, File.ReadAllBytes(Path.Combine(FDir, "a.prt")));
        Assert.Equal("assembly", File.ReadAllText(Path.Combine(FDir, "b.asm")));
        string FLog = File.ReadAllText(Path.Combine(FDir, "FileClientExe.log"));
        Assert.Contains("Action: 'Upload'", FLog);
        Assert.Contains("CadDesignTableMainClass: 'Tab'", FLog);
        // The password given as an argument must not appear in the log.
        Assert.DoesNotContain("secret", FLog);
        Assert.Contains("Result: 0", File.ReadAllText(Path.Combine(FDir, "PwbClient.log")));
    }

    [Fact]
    public void ErrorsGiveTheirExitCodes()
    {
        Assert.Equal(1, Run("Upload", "secret", 16));
        Assert.Contains("expected 17", File.ReadAllText(Path.Combine(FDir, "FileClientExe.log")));
        File.WriteAllText(Path.Combine(FDir, "a.prt"), "part");
        File.WriteAllText(Path.Combine(FDir, "b.asm"), "assembly");
        Assert.Equal(-20, Run("Upload", "wrong"));
        // xUnit builds a new instance, and so a new empty server, for each test, so this get finds
        // no Item; the stub's fault then gives -20, just as the rejected login does.
        Assert.Equal(-20, Run("Download", "secret"));
        Assert.Equal(-1, Run("Delete", "secret"));
    }

    public void Dispose()
    {
        FServer.Dispose();
        Directory.Delete(FDir, true);
    }
}
