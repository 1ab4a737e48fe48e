/*
 * Declares four empty marker attributes derived from PropertyAttribute, carrying no data, for
 * tagging serialized fields.
 */
using UnityEngine;

namespace DralaLia
{
    public class DialogAttribute : PropertyAttribute
    {

    }

    public class DialogGroupAttribute : PropertyAttribute
    {

    }

    public class PopUpDialogAttribute : PropertyAttribute
    {

    }

    public class PopUpDialogCategoryAttribute : PropertyAttribute
    {

    }
}
