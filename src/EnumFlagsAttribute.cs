using UnityEngine;

// inspector drawer for [Flags] enums
public class EnumFlagsAttribute : PropertyAttribute
{
}
