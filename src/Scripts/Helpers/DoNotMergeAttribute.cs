/*
 * An empty marker attribute that can be placed only on fields.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class DoNotMergeAttribute : Attribute
{
}
