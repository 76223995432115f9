using System;
using QUANOVAN.Soldario.TmsClient.Wraps;
using QUANOVAN.Soldario.Util;

namespace QUANOVAN.Soldario.TmsClient.Misc {
  /// <summary>
  /// One connection to a server: Server is the machine (location), Pipe the server name.
  /// </summary>
  public class TmsConnection {
    public string Server { get; set; }
    public string Pipe { get; set; }
    public string User { get; set; }

    /// <summary>
    /// Connection id for the Tmconn and HiLevel calls; 0 while not connected.
    /// </summary>
    public int Cid { get; private set; }

    public void EnsureConnected() {
      if (Cid != 0) {
        return;
      }
      int cid = Tmconn.tmcConnect(Server ?? string.Empty, Pipe ?? string.Empty, User ?? string.Empty);
      if (cid == 0) {
        throw new ConnectException(string.Format("Сервер {0}\\{1} не отвечает", Server, Pipe), true);
      }
      Cid = cid;
    }

    public void Close() {
      if (Cid == 0) {
        return;
      }
      Tmconn.tmcDisconnect(Cid);
      Cid = 0;
    }
  }
}
