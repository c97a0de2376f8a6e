/*
 * Defines a marker attribute for Unity properties; it carries no data.
 */
using UnityEngine;

public class ShowOnlyAttribute : PropertyAttribute
{
}
