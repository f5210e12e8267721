namespace Selroto.Controls.Wpf
{
  /// <summary>
  /// Specifies the combination and order of buttons displayed in a message dialog.
  /// </summary>
  public enum MessageDialogButton
  {
    /// <summary>
    /// The message dialog displays an OK button.
    /// </summary>
    OK,
    /// <summary>
    /// The message dialog displays a Cancel button.
    /// </summary>
    Cancel,
    /// <summary>
    /// The message dialog displays OK and Cancel buttons.
    /// </summary>
    OKCancel,
    /// <summary>
    /// The message dialog displays Yes and No buttons.
    /// </summary>
    YesNo,
    /// <summary>
    /// The message dialog displays Yes, No, and Cancel buttons.
    /// </summary>
    YesNoCancel,
    /// <summary>
    /// The message dialog displays no button; code closes it.
    /// </summary>
    None
  }
}
