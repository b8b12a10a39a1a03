// The interfaces a remote client of Server calls and implements (for the callback).

public interface IServer
{
  string GetCallerName();
  string CallBack(IClient c);
  void DoSomethingPrivileged();
}

public interface IClient
{
  string GetCallerName();
}
