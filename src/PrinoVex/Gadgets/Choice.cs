namespace PrinoVex.Gadgets
{
    /// <summary>
    /// Buttons of an alert (see Util.ShowAlert); each maps to MessageBoxButtons.
    /// </summary>
    public enum Choice
    {
        OK,
        OKCANCEL,
        YESNO,
        YESNOCANCEL
    }
}
