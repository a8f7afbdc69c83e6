/*
 * Four named kinds of installer button: back, next, cancel, and a catch-all for any other.
 */
namespace Dratavo.Connect.Installer {

    enum ButtonTypeEnum
    {
        BACK, NEXT, CANCEL, OTHER
    }
}
