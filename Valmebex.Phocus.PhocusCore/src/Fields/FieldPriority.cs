/*
 * Field priority levels; DefaultValue names Normal, value zero, and the others follow from one to
 * four.
 */
using System.ComponentModel;

namespace Valmebex.Phocus.PhocusCore.Fields
{
    [DefaultValue(FieldPriority.Normal)]

    public enum FieldPriority
    {
        Normal = 0,
        AlwaysNeverQuery,
        Always,
        OnlyWhenChanged,
        ReadOnly
    }
}
