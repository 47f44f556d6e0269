namespace Valmebex.Phocus.PhocusCore.Fields
{
    /// <summary>
    /// Callback to perform field data validation.
    /// </summary>
    /// <param name="sender">Sender reference.</param>
    /// <param name="args">Validation arguments.</param>
    /// <returns>True if the data is valid; otherwise false.</returns>

    public delegate bool FieldValidationCallback(object sender, FieldValidationArgs args);
}
