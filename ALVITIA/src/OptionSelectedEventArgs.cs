/*
 * Holds the previous and the new option of a selection change. A null option is replaced by
 * EmptyOption, so the key accessors and HasChanged never receive null.
 */
using System;

public class OptionSelectedEventArgs : EventArgs
{
    public readonly Option OldOption;
    public readonly Option NewOption;

    public OptionKey OldOptionKey => this.OldOption.Key;
    public OptionKey NewOptionKey => this.NewOption.Key;

    public bool HasChanged => this.NewOption != this.OldOption;

    public OptionSelectedEventArgs(Option? oldItem, Option? newItem)
    {
        this.OldOption = oldItem ?? Option.EmptyOption;
        this.NewOption = newItem ?? Option.EmptyOption;
    }
}
