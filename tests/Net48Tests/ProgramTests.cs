/*
 * These tests run the Mono-built programs as child processes and check what they print. WelviTor's
 * form is built in-process instead. The PetStore box is found and dismissed on the X display
 * through xdotool. The server is reached over .NET Remoting on TCP port 8085 once it prints its
 * quit prompt.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class ProgramTests
{
  static Process Mono(string args)
  {
    ProcessStartInfo start = new ProcessStartInfo("mono", args) {
      UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
      WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory };
    // Lets Mono resolve file paths without regard to case or backslashes.
    start.EnvironmentVariables["MONO_IOMAP"] = "all";
    return Process.Start(start);
  }

  static string Xdotool(string args)
  {
    Process p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true });
    string output = p.StandardOutput.ReadToEnd().Trim();
    p.WaitForExit();
    return output;
  }

  [Fact]
  public void WelviTorChecksAllFiveBoxesWithoutCodeAccessSecurity()
  {
    using (Form form = new WelviTor.Form1())
      foreach (string name in new[] { "cbReadFile", "cbUseDNS", "cbReadEnvironment", "cbSkipVerification", "cbUnmanaged" })
        Assert.True(((CheckBox)form.Controls[name]).Checked, name);
  }

  [Fact]
  public void PetStoreWordShowsItsBoxAndReturnsOnceDismissed()
  {
    Process petstore = Mono("petstore.exe buy");
    string window = "";
    // Polls up to 100 times at 200 ms, about 20 seconds in all, for a visible window titled
    // exactly PetStore.
    for (int i = 0; i < 100 && window == ""; i++) { Thread.Sleep(200); window = Xdotool("search --onlyvisible --name ^PetStore$"); }
    Assert.NotEqual("", window);
    // The program still running while its box is shown proves that the box blocks until dismissed.
    Assert.False(petstore.HasExited);
    Xdotool("windowfocus --sync " + window + " key Return");
    Assert.True(petstore.WaitForExit(10000));
  }

  [Theory]
  [InlineData("")]
  [InlineData("sell")]
  public void PetStorePrintsUsageOnAWrongArgument(string args)
  {
    Process petstore = Mono("petstore.exe " + args);
    Assert.Equal("Usage: petstore [pet|buy|feed|give]", petstore.StandardOutput.ReadToEnd().Trim());
  }

  /// <summary>
  /// Derives from MarshalByRefObject, so the server calls GetCallerName back over the channel on
  /// this object rather than on a copy.
  /// </summary>
  public class Caller : MarshalByRefObject, IClient
  {
    public string GetCallerName() { return "test caller"; }
  }

  [Fact]
  public void ServerAnswersTheThreeCallsOverTcpAndQuitsOnEnter()
  {
    Process server = Mono("server.exe");
    // Blocks until the prompt appears, so the remoting endpoint exists before the first call.
    while (!server.StandardOutput.ReadLine().Contains("press <enter> to quit")) { }
    // Port 0 lets the system pick a free port, on which this process receives the server's
    // callback.
    ChannelServices.RegisterChannel(new TcpChannel(0), false);
    IServer remote = (IServer)Activator.GetObject(typeof(IServer), "tcp://localhost:8085/Server.rem");

    Assert.Equal("[ANONYMOUS]", remote.GetCallerName());
    Assert.Equal("test caller", remote.CallBack(new Caller()));
    remote.DoSomethingPrivileged();
    server.StandardInput.WriteLine();
    Assert.True(server.WaitForExit(10000));
    string printed = server.StandardOutput.ReadToEnd();
    Assert.Contains("SERVER: GetCallerName() was called by [ANONYMOUS]", printed);
    Assert.Contains("SERVER: Calling IClient.GetCallerName()\nSERVER:  <-- back from IClient.GetCallerName()", printed);
    Assert.Contains("SERVER: DoSomethingPrivileged was called", printed);
    // Counts one construction for each of the three remote calls made above.
    Assert.Equal(3, printed.Split(new[] { "Server object constructed" }, StringSplitOptions.None).Length - 1);
  }
}
