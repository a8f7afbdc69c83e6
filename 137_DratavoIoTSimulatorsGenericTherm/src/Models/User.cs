/*
 * Lazily created single holder of the configured user name and password. The first GetInstance
 * call fixes both values; later calls return that same instance and ignore the settings they pass.
 */
using Dratavo.IoT.Simulators.GenericThermal.Config;

namespace Dratavo.IoT.Simulators.GenericThermal.Models;
public class User
{
  private static User userInstance;
  private readonly string username;
  private readonly string password;

  private User(AppSettings Settings)
  {
      username = Settings.UserName;
      password = Settings.Password;
  }


  public static User GetInstance(AppSettings Settings)
  {
      return userInstance ??= new User(Settings);
  }

  public string GetUserName()
  {
      return username;
  }

  public string GetPassword()
  {
      return password;
  }
}
