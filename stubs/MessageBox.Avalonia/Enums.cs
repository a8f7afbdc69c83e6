// Stands in for the MessageBox.Avalonia package: the enums of MsBox.Avalonia.Enums that the admin utility uses.
namespace MsBox.Avalonia.Enums;

public enum ButtonEnum { Ok, YesNo, OkCancel, YesNoCancel }

public enum ButtonResult { Ok, Yes, No, Abort, Cancel, None }

public enum Icon { None, Error, Forbidden, Info, Question, Success, Warning }
