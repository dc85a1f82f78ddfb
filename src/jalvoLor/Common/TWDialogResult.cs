/*
 * The answers a message box can give, and the button sets it shows.
 */
namespace jalvoLor.Common;

public enum TWDialogResult
{
    OK,
    Cancel,
    Yes,
    No
}

public enum TWMessageBoxButtons
{
    OK,
    OKCancel,
    YesNo,
    YesNoCancel
}
