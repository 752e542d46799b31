namespace NorvoRa.SerenadeInstaller
{
  using System.IO;

  /// <summary>
  /// The machine's fixed drives, in the order the system lists them.
  /// </summary>
  public class DiskCollection : System.Collections.CollectionBase
  {
    public class LogicalDriveInfo
    {
      /// <summary>
      /// The drive's letter, as "C" for C:\ (empty where drives have no letters).
      /// </summary>
      public string Name;
    }

    /// <summary>
    /// Reads the drives; false when there is none.
    /// </summary>
    public bool Load()
    {
      InnerList.Clear();
      foreach (DriveInfo drive in DriveInfo.GetDrives())
      {
        if (drive.DriveType == DriveType.Fixed)
        {
          LogicalDriveInfo info = new LogicalDriveInfo();
          info.Name = drive.Name.TrimEnd('\\', '/', ':');
          InnerList.Add(info);
        }
      }
      return InnerList.Count > 0;
    }
  }
}
