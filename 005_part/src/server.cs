/// <summary>
/// Hosts remoting objects: Main applies the remoting setup from a config file beside the
/// executable, then waits for Enter so the process keeps serving. Server reports the caller's
/// identity and can call back into a client-supplied object.
/// </summary>
class App
{
  static void Main()
  {
    // Change to the path where your .config file exists
    string baseDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
    string ConfigFilePath = baseDirectory + "\\server.exe.config";
    System.Console.WriteLine("SERVER: configuring System.Runtime.Remoting from {0}\n",ConfigFilePath);
    // Configure registers what the file lists; remote calls are served only while Main stays
    // blocked on ReadLine below.
    System.Runtime.Remoting.RemotingConfiguration.Configure(ConfigFilePath);
    System.Console.WriteLine("SERVER: press <enter> to quit\n\n");
    System.Console.ReadLine();
  }
}

public class Server : System.MarshalByRefObject, IServer
{
    public Server()
    {
        System.Console.WriteLine("Server object constructed");
    }

    public string GetCallerName()
    {
        System.Security.Principal.IIdentity ident =
            System.Threading.Thread.CurrentPrincipal.Identity;

        // Unauthenticated callers get the fixed label "[ANONYMOUS]" instead of a name.
        string name = ident.IsAuthenticated ? ident.Name : "[ANONYMOUS]";

        System.Console.WriteLine(
            "SERVER: GetCallerName() was called by {0}", name);

        return name;
    }

    public string CallBack(IClient c)
    {
      System.Console.WriteLine("SERVER: Calling IClient.GetCallerName()");
      // The client's answer is logged around and returned unchanged.
      string res = c.GetCallerName();
            System.Console.WriteLine("SERVER:  <-- back from IClient.GetCallerName()");
            return res;
    }

    public void DoSomethingPrivileged()
    {
      System.Console.WriteLine("SERVER: DoSomethingPrivileged was called");
    }
}
