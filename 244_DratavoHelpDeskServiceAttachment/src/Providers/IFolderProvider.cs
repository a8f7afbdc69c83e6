/*
 * Supplies the folder paths where uploads and downloads are kept.
 */
using System.Web;
using Dratavo.HelpDesk.Framework.Security;

namespace Dratavo.HelpDesk.Service.Attachment.RestApi.Providers
{
  public interface IFolderProvider
  {
    string GetUploadPath();
    string GetDownloadPath();
  }
}
